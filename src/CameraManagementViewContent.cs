/*
 * Wraps the camera management main control as a desktop view. Before the control is created, it
 * merges the add-in's language resources, then it sets the view name and title that the desktop
 * uses.
 */
using JALLATIX.EIVS.Framework.Gui.Interface;
using JALLATIX.CU.CameraManagement.UI;
using JALLATIX.EIVS.CoreService.Services;

namespace JALLATIX.CU.CameraManagement
{
    public class CameraManagementViewContent : ViewContentBase
    {
        private object ctrl;
        public CameraManagementViewContent()
        {
            ResourcesService.MergeLanguageByAddInNames("CUCameraManagement", false);

            ctrl = new CtrlCameraManagementMain();

            base.ViewName = "CameraManagementViewContent";
            base.TitleText = "CameraManagement";
        }

        public override object Control
        {
            get { return ctrl; }
        }
        
        public override void Dispose()
        {
            // Dispose only drops the control reference. CommandWrapper treats a null Control as a
            // dead instance and builds a fresh view.
            ctrl = null;
        }
    }
}
