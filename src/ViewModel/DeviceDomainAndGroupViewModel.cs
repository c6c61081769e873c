/*
 * Shows one domain with its local device groups as a nested tree and returns the user's choice
 * through DialogResult. The constructor loads all domains and adds the one whose DomainCode
 * matches to RootDataSource. For that root it copies the domain's non-exception-domain groups into
 * _groupList, sorts them and picks the top-level groups. GroupFindParent then attaches each
 * group's descendants recursively. The two commands only set DialogResult: true to confirm, false
 * to cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.CoreService;

namespace JALLATIX.CU.CameraManagement.ViewModel
{
    /// <summary>
    /// 设备域组织树
    /// Picker tree limited to one domain and its local groups, used when copying or moving
    /// cameras.
    /// </summary>
    internal class DeviceDomainAndGroupViewModel : DomainTreeViewModel
    {
        public DeviceTreeBusiness deviceTreeBusiness = new DeviceTreeBusiness();
        /// <summary>
        /// Flat, sorted list of all groups loaded for the tree; GroupFindParent finds children in
        /// it by ParentCode.
        /// </summary>
        public List<DeviceGroupEntity> _groupList = new List<DeviceGroupEntity>();
        public bool? DialogResult
        {
            get { return Get(() => DialogResult); }
            set { Set(() => DialogResult, value); }
        }
        /// <summary>
        /// 摄像机复制和移动按钮命令
        /// </summary>
        public ICommand DeviceCopyAndMoveCommand
        {
            // A new DelegateCommand is built on every read of this property.
            get { return new DelegateCommand(this.CamerasCopyAndMove, null); }
        }
        /// <summary>
        /// 取消按钮命令
        /// </summary>
        public ICommand CancelCommand
        {
            get { return new DelegateCommand(this.CancelDeviceCopy, null); }
        }
        private void CamerasCopyAndMove()
        {
            DialogResult = true;
        }
        private void CancelDeviceCopy()
        {
            DialogResult = false;
        }
        /// <summary>
        /// SelectedItem
        /// </summary>
        public TreeItemViewModelBase SelectedItem
        {
            get { return Get(() => SelectedItem); }
            set { Set(() => SelectedItem, value); }
        }
        public DeviceDomainAndGroupViewModel(string domainCode)
        {
            try
            {
                DeviceManageBusiness deviceManageBusiness = new DeviceManageBusiness();
                //Domain
                List<DomainEntity> domainList = deviceManageBusiness.GetDomainInfoInTree();
                // Only the domain whose DomainCode equals the argument is added; with no match
                // RootDataSource stays empty and the loop below adds no groups.
                StartDataUpdate(() =>
                {
                    foreach (var item in domainList.Where(p => p.DomainCode == domainCode))
                    {
                        DomainTreeItem domainTreeItemViewModel =
                            new DomainTreeItem(item);
                        RootDataSource.Add(domainTreeItemViewModel);
                    }
                }, true, DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                // Load errors are logged and not rethrown, so the constructor still completes,
                // possibly with an empty tree.
                LogService.Error("Load Domain Error:" + ex);
            }
            foreach (DomainTreeItem domainTreeItemViewModel in RootDataSource)
            {
                //Remove all device group before loading, in case of loading twice
                domainTreeItemViewModel.Children.Clear();
                //Group
                var groupEntities =
                    DeviceTreeBusiness.DeviceGroupList.Where(
                        p => p.IsExDomain==false && p.Domain.DomainCode == domainTreeItemViewModel.Entity.DomainCode).Select(p =>
                        {
                            DeviceGroupEntity entity = p.Copy<DeviceGroupEntity>();
                            entity.domain = domainTreeItemViewModel.Entity;
                            return entity;
                        }).ToList();
                _groupList.AddRange(groupEntities);
                _groupList.Sort();
                // A group is top-level when its ParentCode is "0#" followed by its DomainCode, or
                // is "0".
                var groups = _groupList.FindAll(p => (p.ParentCode == "0#" + p.DomainCode||p.ParentCode=="0"));
                foreach (var item in _groupList)
                {
                    // Groups whose parent is not in the list are promoted to top level too.
                    // Example: A with parent "0", B with A's GroupCode as parent, and C whose
                    // parent matches no group give top-level A and C, and B goes under A through
                    // GroupFindParent.
                    if (_groupList.FindAll(p => p.GroupCode == item.ParentCode).Count == 0 && !groups.Contains(item))
                    {
                        groups.Add(item);
                    }
                }

                foreach (var item in groups)
                {
                    domainTreeItemViewModel.Children.Add(new DeviceGroupItem(item));
                }

                foreach (DeviceGroupItem deviceGroupTreeItemVM in domainTreeItemViewModel.Children.OfType<DeviceGroupItem>())
                {
                    this.GroupFindParent(deviceGroupTreeItemVM, this._groupList);
                }
            }
        }

        /// <summary>
        /// Adds each group whose ParentCode equals this item's GroupCode as a child, then recurses
        /// into every DeviceGroupItem child, building the whole subtree depth first.
        /// </summary>
        private void GroupFindParent(DeviceGroupItem deviceGroupTreeItemVM, List<DeviceGroupEntity> deviceGroupEntities)
        {
            List<DeviceGroupEntity> subDeviceGroups = deviceGroupEntities.FindAll(p => p.ParentCode == deviceGroupTreeItemVM.Entity.GroupCode).ToList();
            foreach (DeviceGroupEntity item in subDeviceGroups)
            {
                deviceGroupTreeItemVM.Children.Add(new DeviceGroupItem(item));
            }
            foreach (DeviceGroupItem groupitem in deviceGroupTreeItemVM.Children.OfType<DeviceGroupItem>())
            {
                // Each recursive step searches this._groupList.
                this.GroupFindParent(groupitem, this._groupList);
            }
        }
    }


}
