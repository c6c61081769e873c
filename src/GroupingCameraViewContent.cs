using System.Windows;
using JALLATIX.CU.CameraManagement.UI;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Framework.Gui.Interface;

namespace JALLATIX.CU.CameraManagement
{
    public class GroupingCameraViewContent : ViewContentBase
    {
        private object ctrl;

        #region Public Override Methods

        public override object Control
        {
            get
            {
                // The language resources are merged before the panel is built so its text resolves
                // on first load; this runs on every read of Control.
                ResourcesService.MergeLanguageByAddInNames("CUCameraManagement", false);
                // The panel is built on the first read and kept, opened with false, unlike the main
                // screen, which passes true.
                return ctrl ?? (ctrl = new CtrlCameraManagementRight(false));
            }
        }

        #endregion Public Override Methods
    }
}
