/*
 * Builds a lazily loaded tree of video-input cameras under domains and device groups, with extra
 * lookups for the camera management screens. The constructor sets the base tree options and clears
 * CanRefreshData. OnLoaded runs after the base load: it copies the exception-domain map, indexes
 * the loaded groups by GroupCode for GetDeviceGroup and AddGroupItem, raises DataLoaded, and only
 * then sets CanRefreshData back to true. RefreshCameraList empties everything before loading
 * again, and CompareItem gives the sort order for groups and cameras.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JALLATIX.CU.CameraManagementBusiness;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;

namespace JALLATIX.CU.CameraManagement.ViewModel
{
    public class CameraTreeViewViewModel : CameraTreeViewModel
    {
        private readonly CameManagementBusiness cameManagementBusiness = new CameManagementBusiness();

        /// <summary>
        /// 异域列表.
        /// </summary>
        public Dictionary<string, IVSException> ExceptionDomains
        {
            get { return Get(() => ExceptionDomains); }
            set { Set(() => ExceptionDomains, value); }
        }

        /// <summary>
        /// 过滤函数
        /// </summary>
        public Func<VideoInChanInfo, bool> FilterFunc { get; set; }

        /// <summary>
        /// 缓存分组数据
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<DeviceGroupItem>> groupItemListDictionary = new Dictionary<string, ObservableCollection<DeviceGroupItem>>();

        /// <summary>
        /// Tree roots, camera items and the business cache are all emptied before LoadInfo, so the
        /// reload does not add to stale items.
        /// </summary>
        public void RefreshCameraList()
        {
            RootDataSource.Clear();
            VideoItems.Clear();
            cameManagementBusiness.ClearData();
            LoadInfo();
        }

        public List<CameraTreeItemViewModel> VideoItems
        {
            get
            {
                // Camera items live in the data provider; this cast throws InvalidCastException if
                // DataProvider is any other provider type.
                return ((DeviceTreeDataProvider<VideoInChanInfo, CameraTreeItemViewModel>)DataProvider).ItemsList;
            }
        }

        /// <summary>
        /// False from construction until OnLoaded finishes.
        /// </summary>
        public bool CanRefreshData = true;

        public void InitTreeBusiness()
        {
            CanRefreshData = false;
        }

        /// <summary>
        /// DataLoaded event
        /// </summary>
        public event EventHandler DataLoaded;

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Read only after base.OnLoaded, so it reflects the load just finished; until then the
            // empty map from the constructor is used.
            ExceptionDomains = DeviceTreeBusiness.ExceptionDomains;
            // Rebuilt from every DeviceGroupItem in ParentDict on each load, keyed by GroupCode as
            // AddGroupItem also does.
            _deviceGroupDict = ParentDict.Values.OfType<DeviceGroupItem>().ToDictionaryDup(p => p.Entity.GroupCode);
            // Subscribers run while CanRefreshData is still false.
            if (DataLoaded != null)
            {
                DataLoaded(this, new EventArgs());
            }
            CanRefreshData = true;
        }


        public CameraTreeViewViewModel()
        {
            ExceptionDomains = new Dictionary<string, IVSException>();
            InitTreeBusiness();
            // The tree shows only VideoIn devices, keeps empty groups, loads lazily and skips
            // totals.
            base.IsDummyItem = false;
            base.IsExceptExdomain = true;
            base.ShowDeviceType = IVSDeviceType.VideoIn;
            base.ShowEmptyGroups = true;
            base.IsLazyLoad = true;
            base.IsCalcTotal = false;
        }

        protected override CameraTreeItemViewModel CreateCameraItem(VideoInChanInfo entity)
        {
            // Every camera item shares the tree's CheckedDictionary, so check state is held in one
            // place.
            return new VideoTreeItemViewModel(entity) { CheckDictionary = CheckedDictionary };
        }

        /// <summary>
        /// Dictionary to cache device groups
        /// </summary>
        private Dictionary<string, DeviceGroupItem> _deviceGroupDict = new Dictionary<string, DeviceGroupItem>();

        /// <summary>
        /// Returns null for a code that is not indexed, e.g. before OnLoaded has run.
        /// </summary>
        internal DeviceGroupItem GetDeviceGroup(string groupCode)
        {
            if (_deviceGroupDict.ContainsKey(groupCode))
            {
                return _deviceGroupDict[groupCode];
            }
            return null;
        }

        /// <summary>
        /// Groups sort before non-groups; among groups, exception-domain groups come first, then
        /// DisplayText under the current culture. Example: an exception-domain group "Z" against a
        /// local group "A" gives -1, so "Z" comes first.
        /// </summary>
        internal static int CompareItem(TreeItemBase itemSource, TreeItemBase itemCompare)
        {
            var groupSource = itemSource as DeviceGroupItem;
            var groupTarget = itemCompare as DeviceGroupItem;
            if (groupSource != null && groupTarget != null)
            {
                if (groupSource.Entity.IsExDomain && !groupTarget.Entity.IsExDomain)
                {
                    return -1;
                }
                else if (!groupSource.Entity.IsExDomain && groupTarget.Entity.IsExDomain)
                {
                    return 1;
                }
                return String.Compare(groupSource.DisplayText, groupTarget.DisplayText, StringComparison.CurrentCulture);
            }
            else if (groupSource == null && groupTarget == null)
            {
                var cameraSource = itemSource as VideoTreeItemViewModel;
                var cameraTarget = itemCompare as VideoTreeItemViewModel;
                if (cameraTarget != null && cameraSource != null)
                {
                    return String.Compare(itemSource.DisplayText, itemCompare.DisplayText, StringComparison.CurrentCulture);
                }
                else
                {
                    // Any other pair of non-group items returns 1.
                    return 1;
                }
            }
            if (groupSource != null)
            {
                return -1;
            }
           return 1;
        }


        /// <summary>
        /// 更新分组共用函数
        /// </summary>
        /// <param name="newItem"></param>
        internal void AddGroupItem(DeviceGroupItem newItem)
        {
            // Keyed by GroupCode, as OnLoaded keys the same dictionary, so GetDeviceGroup finds it.
            _deviceGroupDict[newItem.Entity.GroupCode] = newItem;
        }

        internal void ExpandRoot()
        {
            // Only the first top-level DomainTreeItem is expanded; with none, nothing happens.
            var domain = DataSource.OfType<DomainTreeItem>().FirstOrDefault();
            if (domain == null)
            {
                return;
            }
            ExpandToRow(domain);
        }

        internal void ExpandSearchedItems()
        {
            // When ExpandToRow is not set, nothing is expanded.
            if (ExpandToRow == null)
            {
                return;
            }

            foreach (var item in VideoItems)
            {
                ExpandToRow(item);
            }
        }
    }
}
