/*
 * Backs a dialog for setting the remark of one device group. The group item passed to the
 * constructor is exposed for binding, and the two commands close the dialog by setting
 * DialogResult.
 */
using System.Linq.Expressions;
using System.Windows;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.CoreService;
using System.Windows.Input;
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.CU.CameraManagement.ViewModel
{
    public class DeviceGroupRemarkSettingViewModel : IVSViewModelBase
    {
        public DeviceGroupItem TreeViewSelectItem
        {
            get { return Get(() => TreeViewSelectItem); }
            set { Set(() => TreeViewSelectItem, value); }
        }
        public DeviceGroupRemarkSettingViewModel(DeviceGroupItem deviceGroup)
        {
            this.TreeViewSelectItem = deviceGroup;
        }

        public bool? DialogResult
        {
            get { return Get(() => DialogResult); }
            set { Set(() => DialogResult, value); }
        }

        public ICommand OKCommand
        {
            // Each read of the property builds a new DelegateCommand.
            get { return new DelegateCommand(this.SubDeviceGroupRemark, null); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(this.CancelDeviceGroupRemark, null); }
        }
      
        private void SubDeviceGroupRemark()
        {
            // When validation reports errors the dialog stays open and DialogResult is left
            // unchanged; otherwise it becomes true.
            if (IValidateView.GetValidationErrors(false))
            {
                return;
            }
            DialogResult = true;
        }
        private void CancelDeviceGroupRemark()
        {
            DialogResult = false;
        }
    }
}
