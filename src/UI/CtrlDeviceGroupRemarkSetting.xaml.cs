/*
 * A dialog window for editing a device group's remark. Its bindings run through a view model built
 * from the group passed in.
 */
using System.Windows;
using System.Windows.Controls;
using JALLATIX.CU.CameraManagement.ViewModel;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Services;

namespace JALLATIX.CU.CameraManagement.UI
{
    public partial class CtrlDeviceGroupRemarkSetting : BaseWindow
    {
        private readonly DeviceGroupRemarkSettingViewModel deviceGroupRemarkSettingViewModel;

        public CtrlDeviceGroupRemarkSetting(DeviceGroupItem deviceGroup)
        {
            InitializeComponent();

            deviceGroupRemarkSettingViewModel = new DeviceGroupRemarkSettingViewModel(deviceGroup);
            // This is assigned after InitializeComponent, so the XAML bindings resolve against the
            // view model.
            this.DataContext = deviceGroupRemarkSettingViewModel;
            // This puts the keyboard focus in the remark box so typing can start at once.
            textRemark.Focus();
        }
    }
}
