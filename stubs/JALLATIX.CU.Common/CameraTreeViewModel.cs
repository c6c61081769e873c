// Stand-in for the host's camera tree engine (JALLATIX.CU.Common.ViewModel.CameraTreeViewModel): builds the
// tree of domains, groups and cameras from the stand-in server, as the settings that a derived tree sets ask.
// Changes to the tree are made on the synchronization context that the tree was made on (the UI thread's).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DevExpress.Xpf.Grid;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.CU.Common.ViewModel
{
    public class CameraTreeViewModel : IVSViewModelBase
    {
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;
        private readonly HashSet<TreeItemBase> loadedItems = new HashSet<TreeItemBase>();

        public CameraTreeViewModel()
        {
            RootDataSource = new ObservableCollectionAdv<TreeItemBase>();
            ParentDict = new Dictionary<string, TreeItemBase>();
            CheckedDictionary = new Dictionary<string, bool>();
            DataProvider = new DeviceTreeDataProvider<VideoInChanInfo, CameraTreeItemViewModel>();
        }

        public event EventHandler Loaded;

        public bool IsDummyItem { get; set; }

        public bool IsExceptExdomain { get; set; }

        public IVSDeviceType ShowDeviceType { get; set; }
        public bool ShowEmptyGroups { get; set; }

        public bool IsLazyLoad { get; set; }

        public bool IsCalcTotal { get; set; }

        public Func<VideoInChanInfo, bool> PreFilter { get; set; }

        public ObservableCollectionAdv<TreeItemBase> RootDataSource { get; private set; }

        public IEnumerable<TreeItemBase> DataSource
        {
            get { return RootDataSource; }
        }

        public object DataProvider { get; private set; }

        /// <summary>The items that can hold others: domains under "0#" and their code, groups under their code.</summary>
        public Dictionary<string, TreeItemBase> ParentDict { get; private set; }

        public Dictionary<string, bool> CheckedDictionary { get; private set; }

        public TreeItemBase SelectedSingleItem
        {
            get { return Get(() => SelectedSingleItem); }
            set { Set(() => SelectedSingleItem, value); }
        }

        public Action<TreeItemBase> ExpandToRow { get; set; }
        public Action ShowIVSProgressBar { get; set; }

        private List<CameraTreeItemViewModel> Items
        {
            get { return ((DeviceTreeDataProvider<VideoInChanInfo, CameraTreeItemViewModel>)DataProvider).ItemsList; }
        }

        /// <summary>Adds the domains with their groups to the tree; a node's cameras load when it is opened.</summary>
        public void LoadInfo()
        {
            if (ShowIVSProgressBar != null) ShowIVSProgressBar();
            DeviceTreeViewModel.LoadDataSource(false);
            List<DomainEntity> domains = new DeviceManageBusiness().GetDomainInfoInTree();
            List<DeviceGroupEntity> groups = Groups();
            OnUi(() =>
            {
                foreach (DomainEntity domain in domains)
                {
                    var domainItem = new DomainTreeItem(domain);
                    ParentDict["0#" + domain.DomainCode] = domainItem;
                    AddGroups(domainItem, domain.DomainCode, "0", groups);
                    RootDataSource.Add(domainItem);
                }
                OnLoaded();
            });
        }

        public void Reload()
        {
            OnUi(ClearTree);
            LoadInfo();
        }

        private void ClearTree()
        {
            RootDataSource.Clear();
            Items.Clear();
            ParentDict.Clear();
            loadedItems.Clear();
        }

        protected virtual void OnLoaded()
        {
            if (Loaded != null) Loaded(this, EventArgs.Empty);
        }

        protected virtual CameraTreeItemViewModel CreateCameraItem(VideoInChanInfo entity)
        {
            return new CameraTreeItemViewModel(entity);
        }

        public DomainTreeItem GetDomainItem(string domainCode)
        {
            return RootDataSource.OfType<DomainTreeItem>().FirstOrDefault(p => p.Entity.DomainCode == domainCode);
        }

        public bool HasLoaded(TreeListNode node)
        {
            var item = node.Content as TreeItemBase;
            return item != null && loadedItems.Contains(item);
        }

        /// <summary>Loads the cameras that stand directly in the node's domain root or group.</summary>
        public void GetDeviceListInGreatNet<T>(TreeListNode node, IVSDeviceType deviceType)
        {
            var item = node.Content as TreeItemBase;
            if (item == null || item.Children == null) return;
            List<VideoInChanInfo> cameras = Cameras(item);
            OnUi(() => AddCameras(item, cameras));
        }

        /// <summary>Shows only the cameras that the query finds, with the domains and groups that lead to them.</summary>
        public void QuerySubDevInGreatNet(DevSearchParamEntity param, List<IVSDeviceType> deviceTypes)
        {
            List<VideoInChanInfo> found = PlatformServer.Query(param).Where(Shows).ToList();
            DeviceTreeViewModel.LoadDataSource(false);
            Dictionary<string, DeviceGroupEntity> groups = Groups().ToDictionary(p => p.GroupCode);
            List<DomainEntity> domains = new DeviceManageBusiness().GetDomainInfoInTree();
            OnUi(() =>
            {
                ClearTree();
                foreach (DomainEntity domain in domains.Where(p => found.Any(c => c.DomainCode == p.DomainCode)))
                {
                    var domainItem = new DomainTreeItem(domain);
                    ParentDict["0#" + domain.DomainCode] = domainItem;
                    loadedItems.Add(domainItem);
                    RootDataSource.Add(domainItem);
                }
                foreach (VideoInChanInfo camera in found)
                {
                    TreeItemBase parent = SearchedParent(camera.DomainCode, camera.GroupCode, groups);
                    if (parent != null) AddCamera(parent, camera);
                }
                OnLoaded();
            });
        }

        private TreeItemBase SearchedParent(string domainCode, string groupCode, Dictionary<string, DeviceGroupEntity> groups)
        {
            TreeItemBase item;
            if (ParentDict.TryGetValue(groupCode == "0" ? "0#" + domainCode : groupCode, out item)) return item;
            DeviceGroupEntity entity;
            if (!groups.TryGetValue(groupCode, out entity) || entity.DomainCode != domainCode) return null;
            TreeItemBase parent = SearchedParent(domainCode, entity.ParentCode, groups);
            if (parent == null) return null;
            var groupItem = new DeviceGroupItem(entity) { Parent = parent };
            parent.Children.Add(groupItem);
            ParentDict[entity.GroupCode] = groupItem;
            loadedItems.Add(groupItem);
            return groupItem;
        }

        private List<DeviceGroupEntity> Groups()
        {
            lock (DeviceTreeBusiness.DeviceGroupList)
            {
                return DeviceTreeBusiness.DeviceGroupList.Where(p => !(IsExceptExdomain && p.IsExDomain)).ToList();
            }
        }

        private void AddGroups(TreeItemBase parent, string domainCode, string parentCode, List<DeviceGroupEntity> groups)
        {
            List<DeviceGroupEntity> children = groups.Where(p => p.DomainCode == domainCode && p.ParentCode == parentCode).ToList();
            children.Sort();
            foreach (DeviceGroupEntity entity in children)
            {
                var item = new DeviceGroupItem(entity) { Parent = parent };
                ParentDict[entity.GroupCode] = item;
                parent.Children.Add(item);
                AddGroups(item, domainCode, entity.GroupCode, groups);
            }
        }

        private List<VideoInChanInfo> Cameras(TreeItemBase item)
        {
            var group = item as DeviceGroupItem;
            var domain = item as DomainTreeItem;
            List<VideoInChanInfo> cameras = group != null
                ? PlatformServer.Cameras(group.Entity.DomainCode, group.Entity.GroupCode)
                : domain != null ? PlatformServer.Cameras(domain.Entity.DomainCode, "0") : new List<VideoInChanInfo>();
            return cameras.Where(Shows).OrderBy(p => p.RealCameraName, StringComparer.CurrentCulture).ToList();
        }

        private bool Shows(VideoInChanInfo camera)
        {
            return !(IsExceptExdomain && camera.IsExDomain) && (PreFilter == null || PreFilter(camera));
        }

        private void AddCameras(TreeItemBase parent, List<VideoInChanInfo> cameras)
        {
            cameras.ForEach(p => AddCamera(parent, p));
            loadedItems.Add(parent);
        }

        private void AddCamera(TreeItemBase parent, VideoInChanInfo camera)
        {
            CameraTreeItemViewModel item = CreateCameraItem(camera);
            item.Parent = parent;
            parent.Children.Add(item);
            Items.Add(item);
        }

        private void OnUi(Action action)
        {
            if (uiContext == null)
            {
                action();
            }
            else
            {
                uiContext.Send(p => action(), null);
            }
        }
    }
}
