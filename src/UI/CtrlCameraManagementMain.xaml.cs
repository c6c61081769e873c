/*
 * Builds the camera management main screen: when the MainControl base calls SetControls, it calls
 * DisableHiddeNavBar and then adds a newly created CtrlCameraManagementRight panel through
 * AddControls.
 */
using JALLATIX.CU.Common.UI;
using System.Windows;
using System.Windows.Controls;

namespace JALLATIX.CU.CameraManagement.UI
{
    /// <summary>
    /// CtrlCameraManagementMain.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlCameraManagementMain : MainControl
    {
        #region Construction

        public CtrlCameraManagementMain()
        {
            // Loads the layout defined in XAML before any other setup.
            InitializeComponent();
        }

        protected override void SetControls()
        {
            DisableHiddeNavBar();
            CtrlCameraManagementRight right = new CtrlCameraManagementRight(true);
            AddControls(null, right);
        }

        #endregion Construction
    }
}
