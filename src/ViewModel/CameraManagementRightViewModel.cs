/*
 * Drives the camera management pane: a tree of domains, device groups and cameras held by
 * TreeViewModel, with search criteria in SearchEntity and the current multi-selection in
 * SelectedItems. Commands that add, rename, remark, delete, copy and move items call
 * cameManagementBusiness or deviceManageBusiness first and then patch the tree nodes in place,
 * wrapping bulk tree edits in BeginDataUpdate/EndDataUpdate and falling back to Reload when the
 * target node cannot be found. Searches either run a field query on a background task or reload
 * the whole tree. TreeViewModelOnDataLoaded then hides the adorner, expands searched items and
 * re-enables the buttons of ctrlCameraManagementRight, so that control must be assigned before
 * data is loaded.
 */
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.CU.CommonBusiness.TreeView;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.CameraManagement.UI;
using JALLATIX.CU.CameraManagementBusiness;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.CU.Entity;
using ViewModelSupport;
using System.Threading.Tasks;

namespace JALLATIX.CU.CameraManagement.ViewModel
{
    public class CameraManagementRightViewModel : IVSViewModelBase
    {
        /// <summary>
        /// View that owns the search and refresh buttons; SearchCamera and
        /// TreeViewModelOnDataLoaded call into it without a null check, so it must be set before
        /// either runs.
        /// </summary>
        public CtrlCameraManagementRight ctrlCameraManagementRight = null;
        readonly CameManagementBusiness cameManagementBusiness = new CameManagementBusiness();
        readonly DeviceManageBusiness deviceManageBusiness = new DeviceManageBusiness();
        /// <summary>
        /// True only while SearchCamera runs synchronously; it is cleared at the end of that
        /// method, before any background query it started has finished.
        /// </summary>
        public bool IsSearch = false;

        /// <summary>
        /// Callback the view invokes with (item, new name, old name) after an inline edit; the
        /// constructor points it at RenameDeviceGroup.
        /// </summary>
        public Action<object, object, object> RenameItem { get; set; }
        /// <summary>
        /// Invoked after a camera rename succeeds on the server and the other tree entries for that
        /// camera have been renamed.
        /// </summary>
        public Action RenamedProcess { get; set; }
        /// <summary>
        /// Declared here but not raised anywhere in this class.
        /// </summary>
        public event EventHandler RefreshExpandNodes;
        /// <summary>
        /// Raised before and after bulk changes to tree children so the view can batch them; see
        /// BeginUpdateTree and EndUpdateTree.
        /// </summary>
        public event EventHandler BeginDataUpdate;
        public event EventHandler EndDataUpdate;
        /// <summary>
        /// While true, ConfirmMoveCamera asks before a move or delete; it turns false once the user
        /// confirms with the dialog's ShowMore option off, and stays false for the life of this
        /// instance.
        /// </summary>
        bool showTipDialog = true;

        /// <summary>
        /// Raised to show a busy overlay at the start of a delete; UnshowAdornerEvent hides it
        /// after the delete and after every tree data load.
        /// </summary>
        public event Action ShowAdornerEvent;
        public event Action UnshowAdornerEvent;
        /// <summary>
        /// Bound busy flag, stored through the base class Get/Set by property expression so changes
        /// notify the view.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return Get(() => IsLoading);
            }
            set
            {
                Set(() => IsLoading, value);
            }
        }
        public ObservableCollectionAdv<DomainTreeItem> RootDataSource
        {
            get
            {
                return Get(() => RootDataSource);
            }
            private set
            {
                Set(() => RootDataSource, value);
            }
        }

        List<VideoTreeItemViewModel> filterVideoList = new List<VideoTreeItemViewModel>();
        List<TreeItemBase> selectedItems = new List<TreeItemBase>();
        /// <summary>
        /// Items selected in the tree; delete, copy and move all read this list, so the view must
        /// keep it current before invoking those commands.
        /// </summary>
        public List<TreeItemBase> SelectedItems
        {
            get
            {
                return selectedItems;
            }
            set { selectedItems = value; }
        }
        /// <summary>
        /// InitData runs first because FilterFunc, installed as the tree's PreFilter, reads
        /// DevVenderList and SearchEntity, which InitData creates.
        /// </summary>
        public CameraManagementRightViewModel()
        {
            InitData();
            RenameItem = RenameDeviceGroup;
            TreeViewModel.DataLoaded += new EventHandler(TreeViewModelOnDataLoaded);
            TreeViewModel.PreFilter = FilterFunc;
        }

        /// <summary>
        /// Runs after the tree finishes loading; this handler may run off the UI thread, so the UI
        /// work is marshalled through the dispatcher.
        /// </summary>
        private void TreeViewModelOnDataLoaded(object sender, EventArgs e)
        {
            if (null != UnshowAdornerEvent)
            {
                UnshowAdornerEvent();
            }
            System.Windows.Application.Current.Dispatcher.CheckAndInvoke(
                    () =>
                    {
                        //从搜索过来的
                        if (!SearchEntity.IsReseted)
                        {
                            // A search left SearchEntity un-reset, so the matching items are
                            // expanded to be visible; after a reset the expansion state is left
                            // alone.
                            TreeViewModel.ExpandSearchedItems();
                        }
                        //Refresh需要使其动作停止
                        ctrlCameraManagementRight.SetButtonIsEnabled(true);
                    });
        }

        /// <summary>
        /// Local filter applied to every camera the tree loads; a camera passes only if it matches
        /// every criterion in SearchEntity and does not belong to an external domain.
        /// </summary>
        public bool FilterFunc(VideoInChanInfo videoEntity)
        {
            // An empty vendor name is treated as the "All" entry, which InitData placed at index 0
            // of DevVenderList.
            if (SearchEntity.DevVender.VenderName == string.Empty)
                SearchEntity.DevVender.VenderName = DevVenderList[0].VenderName;

            // Vendor and text matches are case-insensitive substring tests; for example, vendor
            // "hik" matches device type "HIKVISION", and camera name "gate" matches "North Gate
            // 2". An empty name or position matches everything, and the All entries for vendor,
            // type and status skip their tests.
            if ((SearchEntity.DevVender.VenderName == DevVenderList[0].VenderName ||
                videoEntity.DevVendorType.ToUpper().Contains(SearchEntity.DevVender.VenderName.ToUpper()))
                && (SearchEntity.CamType == CameraType.All || videoEntity.CameraType == SearchEntity.CamType)
                && (SearchEntity.OnlineStatue == OnlineStatueType.All || videoEntity.IsOnline == SearchEntity.OnlineStatue)
                    && videoEntity.IsExDomain == false
                    && (string.IsNullOrEmpty(SearchEntity.CameraName)
                        || videoEntity.RealCameraName.ToLower().Contains(SearchEntity.CameraName.ToLower()))
                    && ((string.IsNullOrEmpty(SearchEntity.Position)
                        || videoEntity.CameraLocation.ToLower().Contains(SearchEntity.Position.ToLower()))))
            {
                return true;
            }

            return false;
        }

        public Action CollapseAll { get; set; }
        public Action ExpandAll { get; set; }
        public bool AutoExpandAllNodes
        {
            get
            {
                return Get(() => AutoExpandAllNodes);
            }
            set
            {
                Set(() => AutoExpandAllNodes, value);
            }
        }
        /// <summary>
        /// Owns the tree data, the selected node and VideoItems, the flat list of camera nodes that
        /// delete, copy and move keep in step with the tree.
        /// </summary>
        CameraTreeViewViewModel treeViewModel = new CameraTreeViewViewModel();
        public CameraTreeViewViewModel TreeViewModel
        {
            get { return treeViewModel; }
            set { treeViewModel = value; }
        }
        #region Method implements
        /// <summary>
        /// Inserts a synthetic "All" vendor at index 0 with the same localized name that
        /// InitSearchEntity and FilterFunc compare against; reordering DevVenderList would break
        /// that match.
        /// </summary>
        public void InitData()
        {
            AutoExpandAllNodes = true;
            DevVenderList = DeviceTemplateBusiness.GetVenderList();
            DevVenderList.Insert(0, new Vender()
            {
                VenderName = ResourcesService.FindLanguageResource("CameraType.All"),
                MainList = new List<MainDevice>(),
                IsAll = true
            });
            OnlineStatusList = new EnumDataSource<OnlineStatueType>();
            CameraTypeList = new EnumDataSource<CameraType>(new List<CameraType> { CameraType.Track }, false);
            InitSearchEntity();
        }

        public void InitSearchInfo()
        {
            InitSearchEntity();
        }

        public void Reload()
        {
            this.TreeViewModel.Reload();
        }

        /// <summary>
        /// Replaces SearchEntity with a fresh proxy holding default criteria: empty name and
        /// position, the All vendor, type and status, and DeviceIP left unset, so SearchCamera adds
        /// no field for it.
        /// </summary>
        private void InitSearchEntity()
        {
            var devSearch = new DevSearchEntity()
            {
                Position = string.Empty,
                CameraName = string.Empty,
                DevVender = new Vender() { VenderName = ResourcesService.FindLanguageResource("CameraType.All"), IsAll = true },
                CamType = CameraType.All,
                OnlineStatue = OnlineStatueType.All
            };
            SearchEntity = DataModelBuilder.CreateModelProxy<DevSearchEntity>(devSearch);
        }

        /// <summary>
        /// Returns the localized default name followed by the first number from 1 to 99 not already
        /// used by a group directly under the item; for example, with "Group1" and "Group2" present
        /// the result is "Group3". Only direct DeviceGroupItem children are checked.
        /// </summary>
        string GetNewDeviceGroupName(TreeItemBase item)
        {
            //Get current node name list of groups
            HashSet<string> deviceNameHashSet = item.Children.OfType<DeviceGroupItem>().ToHashSet(p => p.DisplayText);

            string defaultName = ResourcesService.FindLanguageResource("Camera_AddGroupName");
            string newGroupName = string.Empty;
            for (int i = 1; i < 100; i++)
            {
                //Get an no conficting name
                newGroupName = string.Format("{0}{1}", defaultName, i);
                if (!deviceNameHashSet.Contains(newGroupName))
                {
                    break;
                }
            }
            return newGroupName;
        }

        /// <summary>
        /// Creates a new group under the selected device group or, failing that, under the selected
        /// domain. The server entity is made first, then the node is inserted in sorted order,
        /// selected, added to DeviceTreeBusiness.DeviceGroupList and registered with TreeViewModel.
        /// </summary>
        public void AddDeviceGroup()
        {
            try
            {
                DeviceGroupItem newDeviceGroup;
                var selectItem = TreeViewModel.SelectedSingleItem as DeviceGroupItem;
                if (null != selectItem)
                {
                    string newGroupName = GetNewDeviceGroupName(selectItem);
                    var newDevGroupEntity = cameManagementBusiness.GetNewDevGroup(selectItem.Entity, newGroupName);
                    newDeviceGroup = new DeviceGroupItem(newDevGroupEntity);
                    //向父节点插入
                    selectItem.Children.InsertByOrder(CameraTreeViewViewModel.CompareItem, newDeviceGroup);

                    TreeViewModel.SelectedSingleItem = newDeviceGroup;

                    DeviceTreeBusiness.DeviceGroupList.Add(newDeviceGroup.Entity);

                    TreeViewModel.AddGroupItem(newDeviceGroup);
                    // The new node's Parent is assigned last, after the node is already inserted
                    // and registered.
                    newDeviceGroup.Parent = selectItem;
                }
                else
                {
                    var selectDomainItem = TreeViewModel.SelectedSingleItem as DomainTreeItem;
                    string newGroupName = GetNewDeviceGroupName(selectDomainItem);
                    if (null != selectDomainItem)
                    {
                        var newDevGroupEntity = cameManagementBusiness.GetNewDevGroup(selectDomainItem.Entity, newGroupName);
                        newDeviceGroup = new DeviceGroupItem(newDevGroupEntity);
                        //向父节点插入
                        selectDomainItem.Children.InsertByOrder(CameraTreeViewViewModel.CompareItem, newDeviceGroup);
                        TreeViewModel.SelectedSingleItem = newDeviceGroup;

                        DeviceTreeBusiness.DeviceGroupList.Add(newDeviceGroup.Entity);
                        TreeViewModel.AddGroupItem(newDeviceGroup);
                        newDeviceGroup.Parent = selectDomainItem;
                    }
                }
            }
            catch (IVSException iEx)
            {
                MessageBoxDialog.ShowIVSException(iEx);
            }
            catch (Exception ex)
            {
                LogService.Error(ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// Adding a group is allowed only while the tree can refresh and the single selected node
        /// is a device group or a domain.
        /// </summary>
        bool CanAddDevGroupPred(object o)
        {
            if (!CanRefresh(0))
            {
                return false;
            }
            var item = TreeViewModel.SelectedSingleItem;

            var deviceGroupItem = item as DeviceGroupItem;
            var domainItem = item as DomainTreeItem;
            if (null != deviceGroupItem || null != domainItem)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears AutoExpandAllNodes before invoking the view's collapse action.
        /// </summary>
        public void CollapseAllNode()
        {
            AutoExpandAllNodes = false;
            if(CollapseAll != null)
                CollapseAll();
        }

        /// <summary>
        /// Resets every search criterion and then searches, so a refresh always rebuilds the tree
        /// from the default criteria rather than from whatever the user last typed.
        /// </summary>
        void Refresh(FrameworkElement obj)
        {
            InitSearchEntity();
            SearchCamera();
        }
        bool CanRefresh(object o)
        {
            return TreeViewModel.CanRefreshData;
        }
        /// <summary>
        /// Pushes an inline rename to the server: a group is renamed by domain, group and parent
        /// codes; a camera is renamed by camera code, and every other tree entry with the same
        /// CameraCode gets the new display text. On any failure the entity name is set back to
        /// oldValue.
        /// </summary>
        public void RenameDeviceGroup(object selectItem, object newValue, object oldValue)
        {
            if (null == selectItem)
            {
                LogService.Error("Current Node can not be null. Please check -0-.");//I18N
                return;
            }

            try
            {
                if (selectItem is DeviceGroupItem)
                {
                    var item = selectItem as DeviceGroupItem;
                    cameManagementBusiness.RenameGroup(item.Entity.DomainCode, item.Entity.GroupCode, item.Entity.ParentCode, newValue.ToString());
                }
                else if (selectItem is VideoTreeItemViewModel)
                {
                    var node = selectItem as VideoTreeItemViewModel;

                    deviceManageBusiness.RenameCamera(node.Entity.CameraCode, newValue.ToString());
                    // The same camera can appear under several groups, so its other entries in
                    // VideoItems are updated to match; the edited node itself is skipped.
                    TreeViewModel.VideoItems.Where(p => node != p && p.CameraCode == node.Entity.CameraCode).ForEach(
                            p =>
                            {
                                p.DisplayText = newValue.ToString();
                            });
                    if (null != RenamedProcess)
                    {
                        RenamedProcess();
                    }
                }
            }
            catch (IVSException iEx)
            {
                MessageBoxDialog.ShowIVSException(iEx);
                RollBackSelectedNodeNames(selectItem, oldValue);
            }
            catch (Exception ex)
            {
                LogService.Error(ex.Message + ex.StackTrace);
                RollBackSelectedNodeNames(selectItem, oldValue);
            }
            // Runs whether the rename succeeded or failed, so the device tree's data source is
            // reloaded in both cases.
            DeviceTreeViewModel.LoadDataSource(true);
        }

        /// <summary>
        /// Restores the entity name that the inline edit changed: GroupName for a group,
        /// RealCameraName for a camera. Other item types are ignored.
        /// </summary>
        private static void RollBackSelectedNodeNames(object selectItem, object oldValue)
        {
            if (selectItem is DeviceGroupItem)
            {
                var item = selectItem as DeviceGroupItem;
                item.Entity.GroupName = oldValue.ToString();
            }
            else if (selectItem is VideoTreeItemViewModel)
            {
                var node = selectItem as VideoTreeItemViewModel;
                node.Entity.RealCameraName = oldValue.ToString();
            }
        }

        /// <summary>
        /// Result slot for SetNewDeleteItems: true when the walk up from an item reached the top
        /// without meeting another selected item.
        /// </summary>
        bool isFirst;
        /// <summary>
        /// Deletes the selected groups and cameras after confirmation. The selection is first
        /// reduced to its top-most selected items; group entities are detached from their parent
        /// entity; the server deletes everything in one call; and only then are the tree nodes
        /// removed inside a data update bracket and the device tree reloaded. The adorner is hidden
        /// even when the delete fails, because both catch blocks fall through to that line.
        /// </summary>
        public void DeleteDeviceGroupAndCamera()
        {
            if (!ConfirmMoveCamera())
            {
                return;
            }

            if (null != ShowAdornerEvent) ShowAdornerEvent();

            var selectedGroups = new List<DeviceGroupEntity>();
            var selectedCameras = new List<VideoInChanInfo>();
            var newDeleteItems = new List<TreeItemBase>();
            // Example: if group G and camera C inside G are both selected, C's walk up meets G in
            // SelectedItems, so only G is deleted and C goes with it.
            SelectedItems.ForEach(
                p =>
                {

                    // isFirst is a shared field that SetNewDeleteItems overwrites, so it must be
                    // reset before each item is checked.
                    isFirst = false;
                    SetNewDeleteItems(p.Parent);
                    if (isFirst)
                    {
                        newDeleteItems.Add(p);
                    }
                });

            try
            {
                newDeleteItems.ForEach(
                    p =>
                    {
                        var deviceGroupItem = p as DeviceGroupItem;
                        if (null != deviceGroupItem)
                        {
                            //prepare for deleting device and cameras
                            selectedGroups.Add(deviceGroupItem.Entity);
                            // A top-level group has no parent group entity, so it is detached from
                            // its domain's children instead.
                            if (deviceGroupItem.Entity.Parent != null)
                                deviceGroupItem.Entity.Parent.ChildrenGroup.Remove(deviceGroupItem.Entity);
                            else
                            {

                                deviceGroupItem.Entity.Domain.Children.Remove(deviceGroupItem.Entity);
                            }

                        }
                        else if (p is VideoTreeItemViewModel)
                        {
                            var videoTreeItemModel = p as VideoTreeItemViewModel;
                            selectedCameras.Add(videoTreeItemModel.Entity);
                        }
                    });

                // Server delete happens before any tree node is removed; if it throws, the tree is
                // left as it was, though group entities are already detached above.
                cameManagementBusiness.DeleteGroupAndDeviceList(selectedGroups, selectedCameras);

                if (null != BeginDataUpdate) BeginDataUpdate(this, null);
                RemoveSelectedItems(newDeleteItems);
                if (null != EndDataUpdate) EndDataUpdate(this, null);
                DeviceTreeViewModel.LoadDataSource(true);
            }
            catch (IVSException iEx)
            {
                MessageBoxDialog.ShowIVSException(iEx);
            }
            catch (Exception ex)
            {
                LogService.Error(ex.Message + ex.StackTrace);
            }
            if (null != UnshowAdornerEvent) UnshowAdornerEvent();

        }

        /// <summary>
        /// Recursively climbs ancestors. A null parent, or a parent with no parent of its own, ends
        /// the walk with isFirst true; meeting an ancestor that is in SelectedItems ends it with
        /// isFirst false.
        /// </summary>
        private void SetNewDeleteItems(TreeItemBase parent)
        {
            if (null == parent || null == parent.Parent)
            {
                isFirst = true;
                return;
            }
            if (SelectedItems.Contains(parent))
            {
                isFirst = false;
                return;
            }
            SetNewDeleteItems(parent.Parent);
        }

        /// <summary>
        /// Removes deleted items from the tree without losing cameras that exist only inside
        /// deleted groups. VideoItems is sorted with VideoItemComparer first, because
        /// BinarySearchCount works on that order.
        /// </summary>
        private void RemoveSelectedItems(List<TreeItemBase> newDeleteItems)
        {
            var groupByDomainItem = newDeleteItems.OfType<DeviceGroupItem>().GroupBy(p => p.Entity.DomainCode);
            treeViewModel.VideoItems.Sort(VideoItemComparer.Comparer);
            foreach (var deviceGroup in groupByDomainItem)
            {
                DomainTreeItem domainItem = TreeViewModel.GetDomainItem(deviceGroup.Key);
                // Collects every camera node below the deleted groups of this domain, at any
                // depth.
                var childCameraList = deviceGroup.GetChilrenRecursion<TreeItemBase, VideoTreeItemViewModel>(p => p.Children);

                foreach (var cameraItem in childCameraList)
                {
                    // A count of 1 is treated as the camera's only entry in the tree, so it is
                    // kept and moved to the domain node with group code "0". Any other count means
                    // the camera also sits elsewhere, and this entry is dropped from VideoItems.
                    int i = treeViewModel.VideoItems.BinarySearchCount(cameraItem, VideoItemComparer.Comparer);
                    if (i == 1)
                    {
                        domainItem.Children.Add(cameraItem);
                        cameraItem.Parent = domainItem;
                        cameraItem.Entity.GroupCode = "0";
                    }
                    else
                    {
                        treeViewModel.VideoItems.Remove(cameraItem);
                    }
                }

                // Group nodes are detached from their parents only after their cameras have been
                // rehomed or dropped.
                foreach (DeviceGroupItem item in deviceGroup)
                {
                    item.Parent.Children.Remove(item);
                }
            }

            // Directly selected cameras are handled per domain the same way: always detached from
            // their current parent, then rehomed under the domain when the count is 1, otherwise
            // dropped from VideoItems.
            var groupByDomainCam = newDeleteItems.OfType<VideoTreeItemViewModel>().GroupBy(p => p.Entity.DomainCode);
            foreach (var cam in groupByDomainCam)
            {
                DomainTreeItem domainItem = TreeViewModel.GetDomainItem(cam.Key);
                foreach (VideoTreeItemViewModel camera in cam)
                {
                    int i = treeViewModel.VideoItems.BinarySearchCount(camera, VideoItemComparer.Comparer);
                    camera.Parent.Children.Remove(camera);
                    if (i == 1)
                    {
                        if (camera.Parent != domainItem)
                        {
                            domainItem.Children.Add(camera);
                            camera.Parent = domainItem;
                            camera.Entity.GroupCode = "0";
                        }

                    }
                    else
                    {
                        treeViewModel.VideoItems.Remove(camera);
                    }
                }

            }

        }

        /// <summary>
        /// Loads the group's current remark from the server into the entity, shows the remark
        /// dialog on that item, and saves only when the dialog returns true; cancelling or closing
        /// leaves the server untouched. Nothing happens for non-group selections.
        /// </summary>
        public void RemarkDeviceGroup()
        {
            TreeViewSelectItem = TreeViewModel.SelectedSingleItem;
            if (null == TreeViewSelectItem)
            {
                LogService.Error("Current Node can not be null. Please check -0-.");//I18N
                return;
            }

            try
            {
                if (TreeViewSelectItem is DeviceGroupItem)
                {
                    var item = TreeViewSelectItem as DeviceGroupItem;
                    item.Entity.GroupRemark = cameManagementBusiness.ShowDeviceGroupRemark(item.Entity);
                    var dialog = new CtrlDeviceGroupRemarkSetting(item);
                    bool? result = dialog.ShowDialog();
                    if (result == null || !result.Value)
                    {
                        return;
                    }
                    cameManagementBusiness.RemarkDeviceGroup(item.Entity);
                }
            }
            catch (IVSException iEx)
            {
                MessageBoxDialog.ShowIVSException(iEx);
            }
            catch (Exception ex)
            {
                LogService.Error(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the selected cameras into a group chosen in a dialog. The domain of the first
        /// selected camera fixes the domain for the whole operation. When the chosen target node is
        /// found in the tree, the copies are added to it directly; otherwise the whole tree is
        /// reloaded.
        /// </summary>
        public void CameraDeviceCopy()
        {
            var domainCode = GetDomainCodeFromSelectItems();
            if (null == domainCode)
            {
                MessageBoxDialog.ShowMessage(ResourcesService.FindLanguageResource("OperateCamerasOnly"), "Hint", false);
                return;
            }
            HashSet<VideoTreeItemViewModel> copiedCameras = null;

            string targetGroupID;
            try
            {
                copiedCameras = CopyDevice(domainCode, SelectedItems, out targetGroupID);
            }
            catch (IVSException iex)
            {
                LogService.Error(iex);
                MessageBoxDialog.ShowIVSException(iex);
                return;
            }

            // Null means the dialog was cancelled or the server add failed; the tree is left
            // unchanged in both cases.
            if (copiedCameras == null)
                return;

            TreeItemBase parent;
            // Target "0" is the domain root; the copied entities then get group code "0#" plus the
            // domain code, for example "0#D01" for domain "D01".
            if (targetGroupID == "0")
            {
                targetGroupID = string.Format("0#{0}", domainCode);
                parent = TreeViewModel.GetDomainItem(domainCode);
            }
            else
            {
                parent = TreeViewModel.GetDeviceGroup(targetGroupID);
            }

            //最优性能方式.不用权重方式写入View组外触发数据,直接找到树节点
            if (parent == null)
            {
                //刷新整颗树
                this.Reload();
            }
            else
            {
                // New nodes are built over copied entities so that the group code and parent set
                // below do not change the source cameras, which stay where they were.
                var cameraItemList = copiedCameras.Select(p => new VideoTreeItemViewModel(p.Entity.Copy())).ToList();

                BeginUpdateTree();
                parent.Children.AddRangeByOrder(cameraItemList, CameraTreeViewViewModel.CompareItem);
                cameraItemList.ForEach(p =>
                {
                    p.Entity.GroupCode = targetGroupID;
                    p.Parent = parent;
                    TreeViewModel.VideoItems.Add(p);
                });
                EndUpdateTree();
            }
        }


        /// <summary>
        /// Shows the confirmation once per session until the user confirms with ShowMore unticked;
        /// cancelling returns false and leaves the prompt enabled. Delete uses the same prompt as
        /// move.
        /// </summary>
        public bool ConfirmMoveCamera()
        {
            if (showTipDialog)
            {
                var win = new WinTipActConfirm();
                if (win.AskConfirmOrCancelQuestion(string.Format(StringExtensions.FindResource("MoveCamerasTip"), 1), StringExtensions.FindResource("Hint")))
                {
                    showTipDialog = !win.ShowMore;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the selected cameras to a group chosen in a dialog. The target is read from the
        /// dialog's focused row even when the dialog is cancelled, but nothing is done unless it
        /// returns true. The server work then runs on a background task: the cameras are added to
        /// the target, removed from their old group, and the tree is patched on the UI thread.
        /// </summary>
        public void CameraDeviceMove()
        {
            var domainCode = GetDomainCodeFromSelectItems();
            if (null == domainCode)
            {
                MessageBoxDialog.ShowMessage(ResourcesService.FindLanguageResource("OperateCamerasOnly"), "Hint", false);
                return;
            }

            if (!ConfirmMoveCamera())
            {
                return;
            }

            try
            {
                //用于树刷新回调
                Action refreshTreeViewAction = null;
                var moveCameraWin = new CtrlDeviceDomainAndGroup(domainCode);
                var result = moveCameraWin.ShowDialog();
                // No focused group row means the domain itself is the target, encoded as group ID
                // "0".
                var targetViewGroup = moveCameraWin.view.FocusedRow as DeviceGroupItem;
                string targetGroupID;
                TreeItemBase treeTargetItem;
                if (null != targetViewGroup)
                {
                    targetGroupID = targetViewGroup.Entity.GroupCode;
                    treeTargetItem = TreeViewModel.GetDeviceGroup(targetGroupID);

                }
                else
                {
                    treeTargetItem = TreeViewModel.GetDomainItem(domainCode);
                    targetGroupID = "0";
                }

                if (result != null && result.Value)
                {
                    this.IsLoading = true;
                    refreshTreeViewAction = () =>
                    {
                        // The add runs first and returns only cameras not already in the target,
                        // so only those are deleted from their old group; null means the add
                        // failed and was already reported.
                        var cameraItemList = this.AddCamerasToTarget(domainCode, SelectedItems, treeTargetItem, targetGroupID);
                        if (cameraItemList != null)
                        {
                            var entityList = cameraItemList.Select(p => p.Entity).ToList();
                            try
                            {
                                deviceManageBusiness.DeleteCameraListFromGroup(domainCode, entityList);
                            }
                            catch (IVSException iex)
                            {
                                // The cameras are already in the target group on the server, so the
                                // tree is reloaded to show where they now stand.
                                LogService.Error(iex);
                                MessageBoxDialog.ShowIVSException(iex);
                                this.Reload();
                                this.IsLoading = false;
                                return;
                            }
                            TreeItemBase parent;
                            if (targetGroupID == "0")
                            {
                                targetGroupID = string.Format("0#{0}", domainCode);
                                parent = TreeViewModel.GetDomainItem(domainCode);
                            }
                            else
                            {
                                parent = TreeViewModel.GetDeviceGroup(targetGroupID);
                            }

                            //最优性能方式.不用权重方式写入View组外触发数据,直接找到树节点
                            if (parent == null)
                            {
                                this.Reload();
                            }
                            else
                            {
                                // Runs on a worker thread, so tree nodes are changed through
                                // BeginInvoke; IsLoading is cleared below without waiting for this
                                // queued update.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.BeginUpdateTree();
                                    // Cameras can come from several parents, so they are removed
                                    // per old parent before being re-parented and inserted in
                                    // sorted order under the target.
                                    var nodeGroupByDev = cameraItemList.GroupBy(p => p.Parent);
                                    foreach (var item in nodeGroupByDev)
                                    {
                                        item.Key.Children.RemoveList(item);
                                    }

                                    cameraItemList.ForEach(p =>
                                    {
                                        p.Entity.GroupCode = targetGroupID;
                                        p.Parent = parent;
                                    });
                                    parent.Children.AddRangeByOrder(cameraItemList, CameraTreeViewViewModel.CompareItem);
                                    this.EndUpdateTree();
                                }));
                            }
                        }

                        this.IsLoading = false;
                    };

                    // Fire-and-forget; exceptions thrown inside the task other than those caught
                    // around the delete are not observed here.
                    Task.Factory.StartNew(refreshTreeViewAction);
                }
            }
            catch (IVSException iex)
            {
                LogService.Error(iex);
                MessageBoxDialog.ShowIVSException(iex);
                this.IsLoading = false;
            }

        }
        /// <summary>
        /// Raises BeginDataUpdate so the view can suspend updates while tree children change; it
        /// must be paired with EndUpdateTree.
        /// </summary>
        private void BeginUpdateTree()
        {
            if (null != BeginDataUpdate)
                BeginDataUpdate(this, new EventArgs());

        }
        private void EndUpdateTree()
        {
            if (null != EndDataUpdate)
                EndDataUpdate(this, new EventArgs());

        }

        /// <summary>
        /// Shows the domain/group picker for the domain and outputs the chosen group code, or "0"
        /// for the domain root, even when the dialog is cancelled. It returns the added cameras
        /// only when the dialog returns true; otherwise it returns null.
        /// </summary>
        private HashSet<VideoTreeItemViewModel> CopyDevice(string domainCode, IEnumerable<TreeItemBase> items, out string pTargetGroupID)
        {
            var targetViewGroup = new CtrlDeviceDomainAndGroup(domainCode);
            var result = targetViewGroup.ShowDialog();
            var dataRow = targetViewGroup.view.FocusedRow as DeviceGroupItem;
            TreeItemBase targetGroup;
            if (null != dataRow)
            {
                pTargetGroupID = dataRow.Entity.GroupCode;
                targetGroup = TreeViewModel.GetDeviceGroup(pTargetGroupID);
            }
            else
            {
                targetGroup = TreeViewModel.GetDomainItem(domainCode);
                pTargetGroupID = "0";
            }
            if (result != null && result.Value)
            {
                return AddCamerasToTarget(domainCode, items, targetGroup, pTargetGroupID);
            }
            return null;
        }

        /// <summary>
        /// Adds to the target group on the server only the selected cameras that are not already
        /// among the target's children by CameraCode and are not direct children of it. For
        /// example, with A and B in the target and A, C and a group selected, only C is sent. A
        /// null target node skips the children check.
        /// </summary>
        private HashSet<VideoTreeItemViewModel> AddCamerasToTarget(string domainCode, IEnumerable<TreeItemBase> items, TreeItemBase pTargetGroup, string pTargetGroupID)
        {
            //使用HashSet加速查找过程
            var targetCameras = pTargetGroup == null ? new HashSet<string>() : pTargetGroup.Children.OfType<VideoTreeItemViewModel>().ToHashSet(p => p.CameraCode);
            var movedCameraItems = items.OfType<VideoTreeItemViewModel>().Where(p => !targetCameras.Contains(p.CameraCode) && p.Parent != pTargetGroup).ToHashSet();

            var movedCameras = movedCameraItems.Select(p => p.Entity).ToList();
            try
            {
                deviceManageBusiness.AddCameraListToGroup(domainCode, movedCameras, pTargetGroupID);
            }
            catch (IVSException ive)
            {
                LogService.Error(ive);
                MessageBoxDialog.ShowIVSException(ive);
                return null;
            }
            return movedCameraItems;
        }

        /// <summary>
        /// Variant for drag and drop, where the dropped cameras are already among the target's
        /// children. A count of 1 is the dropped entry alone, so it is moved; a count of 2 means
        /// the camera was already there, so it is left out. Unlike AddCamerasToTarget, server
        /// errors propagate to the caller.
        /// </summary>
        private HashSet<VideoTreeItemViewModel> AddCamerasToTargetOnMoved(string domainCode, IEnumerable<TreeItemBase> items, TreeItemBase pTargetGroup, string pTargetGroupID)
        {
            //先统计各个摄像机个数
            var targetCameraCount = pTargetGroup.Children.OfType<VideoTreeItemViewModel>().GroupBy(p => p.CameraCode).ToDictionary(p => p.Key, p => p.Count());
            var movedCameraItems = items.OfType<VideoTreeItemViewModel>().Where(p => !targetCameraCount.ContainsKey(p.CameraCode) || targetCameraCount[p.CameraCode] == 1).ToHashSet();

            var movedCameras = movedCameraItems.Select(p => p.Entity).ToList();
            deviceManageBusiness.AddCameraListToGroup(domainCode, movedCameras, pTargetGroupID);
            return movedCameraItems;
        }
        /// <summary>
        /// Returns the domain of the first selected camera, or null when no camera is selected;
        /// callers treat null as "nothing to operate on".
        /// </summary>
        private string GetDomainCodeFromSelectItems()
        {
            var camera = selectedItems.OfType<VideoTreeItemViewModel>().FirstOrDefault();
            if (camera == null)
            {
                return null;
            }
            return camera.Entity.DomainCode;
        }


        /// <summary>
        /// Applies a drag and drop: dropped cameras are added to the target on the server and
        /// removed from their old group, duplicates of cameras already in the target are taken out
        /// of the tree, and dropped groups are re-parented one by one. There is no exception
        /// handling here, so server errors reach the caller.
        /// </summary>
        public void Move(List<TreeItemBase> draggedItems, Dictionary<TreeItemBase, TreeItemBase> sourceTree, object pTargetGroup)
        {
            // Stays empty when the drop target is neither a group nor a domain.
            var pTargetGroupID = string.Empty;
            var targetGroup = pTargetGroup as DeviceGroupItem;
            if (null != targetGroup)
            {
                pTargetGroupID = targetGroup.Entity.GroupCode;
            }
            else
            {
                var domainItem = pTargetGroup as DomainTreeItem;
                if (null != domainItem)
                {
                    pTargetGroupID = "0";
                }
            }
            var targetItem = (TreeItemBase)pTargetGroup;
            var cameras = draggedItems.OfType<VideoTreeItemViewModel>().ToList();

            if (cameras.Count > 0)
            {
                var domainCode = cameras[0].Entity.DomainCode;

                var cameraItemList = this.AddCamerasToTargetOnMoved(domainCode, cameras, targetItem, pTargetGroupID);
                var entityList = cameras.Select(p => p.Entity).ToList();
                // All dropped cameras are deleted from their source group, including those skipped
                // as duplicates, so a duplicate drop leaves the target's existing entry as the
                // only one.
                deviceManageBusiness.DeleteCameraListFromGroup(domainCode, entityList);
                cameraItemList.ForEach(p =>
                {
                    p.Entity.GroupCode = pTargetGroupID;
                });
                Application.Current.Dispatcher.CheckAndInvoke(
                    () =>
                    {
                        // Dropped cameras left out as duplicates are removed from the target's
                        // children and from VideoItems, so the camera appears once in that group.
                        var itemNeedRemove = cameras.Where(p => !cameraItemList.Contains(p)).ToList();
                        targetItem.Children.RemoveList(itemNeedRemove);
                        itemNeedRemove.ForEach(p => this.TreeViewModel.VideoItems.Remove(p));

                        foreach (var item in cameraItemList)
                        {
                            item.Parent = targetItem;
                        }
                    }
                 );
            }

            var draggedGroups = draggedItems.OfType<DeviceGroupItem>();
            foreach (var p in draggedGroups)//items device group
            {
                // A group already under the target needs no server call.
                if (p.Entity.ParentGroupID == pTargetGroupID)//no need to do anything
                    continue;

                cameManagementBusiness.MoveDeviceGroup(p.Entity.DomainCode, p.Entity.GroupCode, pTargetGroupID);
                p.Entity.ParentGroupID = pTargetGroupID;
                p.Parent = targetItem;
            }
        }
        #region Search Relative
        public List<Vender> DevVenderList { get; set; }
        public EnumDataSource<CameraType> CameraTypeList { get; set; }
        public EnumDataSource<OnlineStatueType> OnlineStatusList { get; set; }
        /// <summary>
        /// Search criteria bound to the filter panel; replaced wholesale by InitSearchEntity rather
        /// than field by field.
        /// </summary>
        public DevSearchEntity SearchEntity
        {
            get
            {
                return Get(() => SearchEntity);
            }
            set
            {
                Set(() => SearchEntity, value);
            }
        }
        /// <summary>
        /// Forwards to TreeViewModel.SelectedSingleItem through the base Get/Set, so setting it
        /// changes the tree's selection.
        /// </summary>
        public TreeItemBase TreeViewSelectItem
        {
            get
            {
                return Get(() => TreeViewModel.SelectedSingleItem);
            }
            set
            {
                Set(() => TreeViewModel.SelectedSingleItem, value);
            }
        }

        public ICommand SearchCameraCommand
        {
            get { return new DelegateCommand(SearchCamera); }
        }

        /// <summary>
        /// Builds a server query from the non-default criteria and runs it on a background task,
        /// then expands all nodes and re-enables the buttons on the UI thread. With no criteria
        /// set, it reloads the full tree instead, and the buttons come back in
        /// TreeViewModelOnDataLoaded.
        /// </summary>
        internal void SearchCamera()
        {
            if (IValidateView.GetValidationErrors(false))
            {
                return;
            }

            IsLoading = true;
            ctrlCameraManagementRight.SetButtonIsEnabled(false);
            IsSearch = true;

            PageInfo pageInfo = new PageInfo();
            // Asks for entries 1 to 1024 in a single page.
            pageInfo.PageSize = 1024;//获取满为止
            pageInfo.FromIndex = 1;
            pageInfo.ToIndex = 1024;

            QueryCondition queryCondition = new QueryCondition();
            pageInfo.QueryCondition = queryCondition;

            if (!string.IsNullOrEmpty(SearchEntity.CameraName))
            {
                pageInfo.QueryCondition.QueryFieldList.Add(new QueryField()
                {
                    Field = "DevName",
                    QueryType = Entity.Enums.QueryType.Like,
                    Value = SearchEntity.CameraName
                });
            }

            if (SearchEntity.CamType != Entity.Enums.CameraType.All)
            {
                // Track is never sent as a type condition, so choosing it adds no type filter to
                // the server query.
                if (SearchEntity.CamType != Entity.Enums.CameraType.Track)
                {
                    pageInfo.QueryCondition.QueryFieldList.Add(new QueryField()
                    {
                        Field = "CameraType",
                        QueryType = Entity.Enums.QueryType.Equal,
                        Value = SearchEntity.CamType.ToString()
                    });
                }
            }

            if (SearchEntity.DevVender != null)
            {
                // The All vendor is recognised by its localized display name, not by its IsAll
                // flag.
                if (SearchEntity.DevVender.VenderName != StringExtensions.FindResource("CameraType.All"))
                {
                    pageInfo.QueryCondition.QueryFieldList.Add(new QueryField()
                    {
                        Field = "DevVendorType",
                        QueryType = Entity.Enums.QueryType.Like,
                        Value = SearchEntity.DevVender.VenderName

                    });
                }
            }

            if (!string.IsNullOrEmpty(SearchEntity.Position))
            {
                pageInfo.QueryCondition.QueryFieldList.Add(new QueryField()
                {
                    Field = "CameraLocation",
                    QueryType = Entity.Enums.QueryType.Like,
                    Value = SearchEntity.Position
                });
            }

            if (SearchEntity.OnlineStatue != OnlineStatueType.All)
            {
                pageInfo.QueryCondition.QueryFieldList.Add(new QueryField()
                {
                    Field = "IsOnline",
                    QueryType = Entity.Enums.QueryType.Equal,
                    Value = SearchEntity.OnlineStatue.ToString()
                });
            }

            if (!string.IsNullOrEmpty(SearchEntity.DeviceIP))
            {
                pageInfo.QueryCondition.QueryFieldList.Add(new QueryField()
                {
                    Field = "DevIP",
                    QueryType = Entity.Enums.QueryType.Equal,
                    Value = SearchEntity.DeviceIP
                });
            }

            var devSearchParamEntity = new DevSearchParamEntity()
            {
                DomainCode = string.Empty,
                GetDomainType = 1,
                GroupID = string.Empty,
                PageInfo = pageInfo
            };

            // Only a non-empty query goes to the server; an empty one would match everything, so
            // the tree is reloaded instead.
            if (pageInfo.QueryCondition.QueryFieldList.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        TreeViewModel.QuerySubDevInGreatNet(devSearchParamEntity, new List<IVSDeviceType>() { IVSDeviceType.Camera });
                    }
                    catch (Exception ex)
                    {
                        LogService.Error(ex);
                    }

                    // Runs whether or not the query threw, so the buttons and loading flag are
                    // always restored after a field search.
                    Application.Current.Dispatcher.CheckAndInvoke(() =>
                    {
                        if (null != ExpandAll)
                        {
                            ExpandAll();
                        }

                        ctrlCameraManagementRight.SetButtonIsEnabled(true);
                        IsLoading = false;
                    });
                });
            }
            else
            {
                DeviceTreeViewModel.LoadDataSource(true);
                Reload();
            }
            IsSearch = false;
        }
        #endregion
        #endregion

        #region Command

        /// <summary>
        /// Like the other command properties, this getter builds a new DelegateCommand on each
        /// read.
        /// </summary>
        public ICommand RefreshCommand
        {
            get { return new DelegateCommand<FrameworkElement>(Refresh); }
        }

        /// <summary>
        /// 添加设备目录
        /// </summary>
        public ICommand AddGroupCommand
        {
            get { return new DelegateCommand(AddDeviceGroup, CanAddDevGroupPred); }
        }


        /// <summary>
        /// 删除目录
        /// </summary>
        public ICommand DeleteGroupAndCameraCommand
        {
            get { return new DelegateCommand(DeleteDeviceGroupAndCamera); }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public ICommand RemarkDeviceGroupCommand
        {
            get { return new DelegateCommand(RemarkDeviceGroup); }
        }

        /// <summary>
        /// 复制设备
        /// </summary>
        public ICommand CameraDeviceCopyCommand
        {
            get { return new DelegateCommand(CameraDeviceCopy); }
        }

        /// <summary>
        /// 移动设备
        /// </summary>
        public ICommand CameraDeviceMoveCommand
        {
            get { return new DelegateCommand(CameraDeviceMove); }
        }

        public ICommand ResetSearchCommand
        {
            get { return new DelegateCommand(InitSearchInfo); }
        }

        /// <summary>
        /// 全部折叠
        /// </summary>
        public ICommand CollapseAllCommand
        {
            // Collapsing uses the same availability test as refresh: it is enabled only while the
            // tree can refresh.
            get { return new DelegateCommand(CollapseAllNode, CanRefresh); }
        }
        #endregion Command
    }
}
