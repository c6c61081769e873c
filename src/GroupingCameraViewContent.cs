using System.Windows;
using JALLATIX.CU.CameraManagement.UI;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Framework.Gui.Interface;

namespace JALLATIX.CU.CameraManagement
{
    public class GroupingCameraViewContent : ViewContentBase
    {
        #region Public Override Methods

        public override object Control
        {
            get
            {
                // The language resources are merged before the panel is built so its text resolves
                // on first load; this runs on every read of Control.
                ResourcesService.MergeLanguageByAddInNames("CUCameraManagement", false);
                // Each read creates a new panel, opened with false, unlike the main screen, which
                // passes true.
                return new CtrlCameraManagementRight(false);
            }
        }

        #endregion Public Override Methods
    }
}
