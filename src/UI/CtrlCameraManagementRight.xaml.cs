/*
 * Hosts the editable camera-management tree: it builds a view model, wires its delegates and
 * events to the tree control, and loads the tree once the control first loads. Expanding or
 * double-clicking a node fetches its devices on a background task, then on the dispatcher trims
 * duplicate camera nodes and expands the node. Drag and drop runs in three stages that share this
 * instance's fields. StartDrag and DragOver decide whether a move is allowed and set canDrop. Drop
 * records each dragged item's original parent in sourceTree. Dropped rearranges the children
 * collections, calls the view model's Move on a background task, and restores the recorded parents
 * with MoveBack when the move is declined or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using DevExpress.Xpf.Bars;
using DevExpress.XtraEditors.DXErrorProvider;

using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.CameraManagement.ViewModel;
using JALLATIX.CU.Entity.DTO;
using System.Windows.Input;
using System.Windows.Threading;

using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Exceptions;
using System.Text.RegularExpressions;



namespace JALLATIX.CU.CameraManagement.UI
{
    /// <summary>
    /// CtrlCameraManagementRight.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlCameraManagementRight : BaseUserControl
    {
        #region 变量

        /// <summary>
        /// Result of the last DragOver check; dragDropManager_Dropped does nothing while it is
        /// false.
        /// </summary>
        private bool canDrop = true;
        /// <summary>
        /// Out-flag written by FindItemInChildren; it must be reset to false before each call
        /// because the recursion only ever sets it to true.
        /// </summary>
        private bool isInChildren;

        /// <summary>
        /// 是否第一次加载根节点下域
        /// </summary>
        private bool isFirstRootExpanded;

        /// <summary>
        /// 查询出的摄像头节点
        /// </summary>
        private List<TreeListNode> videoTreeNodes = new List<TreeListNode>();  //  保存摄像头TreeNode
        /// <summary>
        /// 已加载
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Out-flag written by SetNewDragItems: true when the walk up from an original parent
        /// reached a parentless item without meeting another dragged item.
        /// </summary>
        private bool isFirst;

        /// <summary>
        /// Dragged items that had no dragged ancestor; only these are passed to the view model's
        /// Move, since nested ones travel with their ancestor.
        /// </summary>
        private List<TreeItemBase> newDraggedItems = new List<TreeItemBase>();

        #endregion 变量

        /// <summary>
        /// 关联的设备源
        /// </summary>
        public CameraManagementRightViewModel ViewModel { get; set; }

        /// <summary>
        /// showSearchArea only turns on the header and the search-condition check box (checked);
        /// with false they keep their XAML state. The same view model instance serves as
        /// DataContext and as ViewModel, and its collapse, expand, rename and progress delegates
        /// are pointed at this control.
        /// </summary>
        public CtrlCameraManagementRight(bool showSearchArea = true)
        {
            this.InitializeComponent();
            this.DataContext = this.ViewModel = new CameraManagementRightViewModel();
            this.ViewModel.ctrlCameraManagementRight = this;
            this.ViewModel.ShowAdornerEvent += this.ShowAdorner;
            this.ViewModel.UnshowAdornerEvent += this.UnshowAdorner;

            if (showSearchArea)
            {
                this.lblHeader.Visibility = Visibility.Visible;
                this.chkSearchCondition.Visibility = Visibility.Visible;
                this.chkSearchCondition.IsChecked = true;
            }

            this.Loaded += this.CtrlCameraManagementRight_Loaded;
            this.ViewModel.CollapseAll = this.view.CollapseAllNodes;
            this.ViewModel.TreeViewModel.ExpandToRow = this.ExpandToRow;
            this.ViewModel.ExpandAll = this.view.ExpandAllNodes;
            this.ViewModel.TreeViewModel.Loaded += this.TreeViewModel_Loaded;
            this.ViewModel.RenamedProcess = this.RenamedProcess;
            this.ViewModel.TreeViewModel.ShowIVSProgressBar = this.ShowIVSProgressBar;
        }


        #region 事件

        /// <summary>
        /// Assigned to TreeViewModel.ShowIVSProgressBar in the constructor; TreeViewModel_Loaded
        /// clears the flag again.
        /// </summary>
        private void ShowIVSProgressBar()
        {
            this.ViewModel.IsLoading = true;
        }

        private void TreeViewModel_Loaded(object sender, EventArgs e)
        {
            this.ViewModel.IsLoading = false;
        }

        /// <summary>
        /// Assigned to TreeViewModel.ExpandToRow. It expands the ancestors of row by walking Parent
        /// links, then refreshes the expand button of the row's node if that node exists.
        /// </summary>
        private void ExpandToRow(TreeItemBase row)
        {
            CameraTreeTool.ExpandToRow(row, this.treeList, p => p.Parent, true);

            TreeListNode node = this.view.GetNodeByContent(row);
            if (node != null)
            {
                DXTreeListHelper.ProcessNodeExpandButtonVisible(node);
            }
        }

        private void ShowAdorner()
        {
            LoadingUtils.ShowLoadingAdornerManual(this.treeList, true);
        }

        private void UnshowAdorner()
        {
            LoadingUtils.ShowLoadingAdornerManual(this.treeList, false);
        }

        /// <summary>
        /// Runs its body only on the first Loaded event, because WPF raises Loaded again each time
        /// the control re-enters the visual tree. The search, refresh and reset buttons start
        /// disabled here.
        /// </summary>
        private void CtrlCameraManagementRight_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isLoaded)
            {
                return;
            }
            this.isLoaded = true;

            this.SetButtonIsEnabled(false);

            // 关联DataContext到TreeListView.如果之前已经查询过。就显示之前的结果
            this.ViewModel = this.DataContext as CameraManagementRightViewModel;
            // Begin/EndDataUpdate are hooked here rather than in the constructor, after the view
            // model has been read back from DataContext.
            if (this.ViewModel != null)
            {
                this.ViewModel.BeginDataUpdate += this.TreeViewModel_BeginDataUpdate;
                this.ViewModel.EndDataUpdate += this.TreeViewModel_EndDataUpdate;
            }

            this.ViewModel.IsLoading = true;
            this.ViewModel.TreeViewModel.LoadInfo();

            // Puts focus on the first row, the root, after loading starts.
            treeList.View.MoveFocusedRow(0);
        }
        private void ExpandNode(TreeListNode node)
        {
            node.ExpandAll();
            if (node.Nodes.Count > 0)
            {
                foreach (TreeListNode subNode in node.Nodes)
                {
                    ExpandNode(subNode);
                }
            }
        }

        /// <summary>
        /// Handler for ViewModel.RefreshExpandNodes; the sender is the list of camera view models
        /// that matched the search. Every node is expanded first so the recursive walk can reach
        /// nested camera nodes. Then the tree is collapsed and only the paths leading to the
        /// matches are reopened.
        /// </summary>
        private void ViewModel_RefreshExpandNodes(object sender, EventArgs e)
        {
            //  树节点匹配查询结果的摄像头节点  

            List<VideoTreeItemViewModel> filterVideoList = sender as List<VideoTreeItemViewModel>;
            videoTreeNodes.Clear();

            treeList.View.ExpandAllNodes();
            treeList.View.Nodes.ForEach(p => this.GetVideoNodes(p, filterVideoList));
            treeList.View.CollapseAllNodes();

            videoTreeNodes.ForEach(ExpandSearchNodes);
        }

        //  获取树节点匹配查询结果的摄像头节点
        private void GetVideoNodes(TreeListNode node, List<VideoTreeItemViewModel> filterVideoList)
        {
            if (node.Content is VideoTreeItemViewModel)
            {
                if (filterVideoList.Contains(node.Content as VideoTreeItemViewModel))
                {
                    videoTreeNodes.Add(node);
                }
            }

            node.Nodes.ForEach(p => this.GetVideoNodes(p, filterVideoList));
        }

        /// <summary>
        /// Expands node and each ancestor in turn, stopping after the first DomainTreeItem or when
        /// the parent is null. For camera C under group G under domain D, it expands C, then G,
        /// then D.
        /// </summary>
        private void ExpandSearchNodes(TreeListNode node)
        {
            if (node == null)
                return;
            if (node.Content is DomainTreeItem)
            {
                treeList.View.ExpandNode(node.RowHandle);
            }
            else
            {
                treeList.View.ExpandNode(node.RowHandle);
                this.ExpandSearchNodes(node.ParentNode);
            }
        }

        /// <summary>
        /// Invoke runs synchronously on the UI thread, so the update is open before the view model
        /// goes on changing the data, even when the event comes from another thread.
        /// </summary>
        private void TreeViewModel_BeginDataUpdate(object sender, EventArgs e)
        {
            //   开始更新树
            Application.Current.Dispatcher.Invoke(new Action(() => this.treeList.BeginDataUpdate()));
        }

        /// <summary>
        /// Ends the update on the UI thread, then refreshes the expand button of the first
        /// top-level node, because newly loaded children can change whether it has any.
        /// </summary>
        private void TreeViewModel_EndDataUpdate(object sender, EventArgs e)
        {
            //   结束更新树
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.treeList.EndDataUpdate();

                if (!this.isFirstRootExpanded)
                {
                    this.isFirstRootExpanded = true;
                }
                if (this.view.Nodes.Count > 0)
                {
                    DXTreeListHelper.ProcessNodeExpandButtonVisible(this.view.Nodes[0]);
                }

            }));

            // The search-expansion handler is attached only after a data update has finished.
            this.ViewModel.RefreshExpandNodes += ViewModel_RefreshExpandNodes;
        }

        /// <summary>
        /// Opens in-place editing of column 0 on the focused row inside a data-update bracket,
        /// handing ViewModel.RenameItem to the helper.
        /// </summary>
        private void renameGroup_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.treeList.BeginDataUpdate();
            new DXTreeListHelper().EditTreeListCell(
                    this.treeList,
                    this.view.FocusedRowHandle,
                    0,
                    this.ViewModel.RenameItem);
            this.treeList.EndDataUpdate();
        }

        //  当重命名前与前一节点摄像头名称相同，重命名之后，删除所有重名节点
        public void RenamedProcess()
        {
            // Assigned to ViewModel.RenamedProcess. Among the focused camera's siblings, it keeps
            // only the first node that carries the focused camera's CameraCode.
            if (this.view.FocusedNode != null)
            {
                if (this.view.FocusedNode.Content is VideoTreeItemViewModel)
                {
                    string existsCamera = (this.view.FocusedNode.Content as VideoTreeItemViewModel).CameraCode;

                    RemoveDoubleNodes(this.view.FocusedNode.ParentNode, new List<string> { existsCamera });
                }
            }
        }

        /// <summary>
        /// Menu visibility is recomputed on every right click, so it always follows the current
        /// selection.
        /// </summary>
        private void view_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.GetMenuStatus();
        }

        /// <summary>
        /// There are three layouts: a device group allows new, rename, delete and remark; a camera
        /// allows rename, delete, copy and move; anything else, such as a domain or no selection,
        /// shows only "new group".
        /// </summary>
        private void GetMenuStatus()
        {
            if (this.ViewModel.TreeViewModel.SelectedSingleItem is DeviceGroupItem)
            {
                this.newGroup.IsVisible = true;
                this.renameGroup.IsVisible = true;
                this.deleteGroup.IsVisible = true;
                this.remarkGroup.IsVisible = true;
                this.copyGroup.IsVisible = false;
                this.moveGroup.IsVisible = false;

                this.newGroup.IsEnabled = true;
                this.renameGroup.IsEnabled = true;
                this.deleteGroup.IsEnabled = true;

                this.copyGroup.IsEnabled = false;
                this.moveGroup.IsEnabled = false;

                //   修改右键菜单文字内容

                this.deleteGroup.Content = "Delete".FindResource();
                this.copyGroup.Content = "Camera_Copy".FindResource();
                this.moveGroup.Content = "Camera_Move".FindResource();

            }
            else if (this.ViewModel.TreeViewModel.SelectedSingleItem is VideoTreeItemViewModel)
            {
                this.newGroup.IsVisible = false;
                this.renameGroup.IsVisible = true;
                this.deleteGroup.IsVisible = true;
                this.copyGroup.IsVisible = true;
                this.moveGroup.IsVisible = true;
                this.remarkGroup.IsVisible = false;

                this.renameGroup.IsEnabled = true;
                this.deleteGroup.IsEnabled = true;

                this.copyGroup.IsEnabled = true;
                this.moveGroup.IsEnabled = true;

                //   修改右键菜单文字内容

                this.deleteGroup.Content = "Camera_RemoveOut".FindResource();
                this.copyGroup.Content = "Camera_Copy".FindResource();
                this.moveGroup.Content = "Camera_Move".FindResource();
            }
            else
            {
                this.newGroup.IsVisible = true;
                this.renameGroup.IsVisible = false;
                this.remarkGroup.IsVisible = false;
                this.deleteGroup.IsVisible = false;
                this.copyGroup.IsVisible = false;
                this.moveGroup.IsVisible = false;

                this.renameGroup.IsEnabled = true;
            }
        }

        /// <summary>
        /// Snapshots each dragged item with the Parent it has at this point. MoveBack,
        /// SetNewDragItems and the Dropped handler all read this map.
        /// </summary>
        private void dragDropManager_Drop(object sender, TreeListDropEventArgs e)
        {
            this.sourceTree.Clear();
            // Rows whose content is not a TreeItemBase become null keys here.
            List<TreeItemBase> draggedItems = e.DraggedRows.Cast<TreeListNode>().Select(p => p.Content as TreeItemBase).ToList();

            foreach (TreeItemBase item in draggedItems)
            {
                this.sourceTree.Add(item, item.Parent);
            }
        }

        private readonly Dictionary<TreeItemBase, TreeItemBase> sourceTree = new Dictionary<TreeItemBase, TreeItemBase>();

        /// <summary>
        /// Each check that fails sets e.AllowDrop, the manager's AllowDrop and canDrop to false
        /// together. Only drops onto a row are allowed, not inserts between rows. Every selected
        /// row must share the target's domain code, and a camera cannot be a target. A group being
        /// dragged cannot land on a group with TreeLevel above 9. A selected item cannot drop onto
        /// itself, onto its own parent, or onto any of its descendants.
        /// </summary>
        private void dragDropManager_DragOver(object sender, TreeListDragOverEventArgs e)
        {
            DataViewDragDropManager dropManager = sender as DataViewDragDropManager;
            if (null == dropManager)
            {
                return;
            }

            dropManager.AllowDrop = true;
            e.AllowDrop = true;

            this.canDrop = true;

            // Insert-before and insert-after are rejected, so only drops onto a row (becoming its
            // child) are possible.
            if (e.Manager.ViewInfo.DropTargetType == DropTargetType.InsertRowsBefore
                || e.Manager.ViewInfo.DropTargetType == DropTargetType.InsertRowsAfter)
            {
                e.AllowDrop = false;
                dropManager.AllowDrop = false;
                this.canDrop = false;
                return;
            }

            // A negative handle means the pointer is not over a data row.
            if (e.HitInfo.RowHandle < 0)
            {
                e.AllowDrop = false;
                dropManager.AllowDrop = false;
                this.canDrop = false;
                return;
            }

            //   目标节点
            object targetItem = this.treeList.View.GetNodeByRowHandle(e.HitInfo.RowHandle).Content;

            //   判断还TreeItem，不判断VideoTreeItemViewModel
            if (targetItem is TreeItemBase)
            {
                //   目标节点的域
                string targetDomain = GetTreeItemDomainCode(targetItem as TreeItemBase);

                //   目标树节点不能是选中的树节点，也不能是选中树节点的子节点
                if (this.treeList.View.SelectedRows
                        .Select(selectedItem => selectedItem as TreeItemBase)
                        .Any(treeItem => targetDomain != GetTreeItemDomainCode(treeItem)))
                {
                    e.AllowDrop = false;
                    dropManager.AllowDrop = false;
                    this.canDrop = false;
                    return;
                }
            }

            //   目标节点是VideoTreeItemViewModel （VideoTreeItemViewModel没有Children）
            if (targetItem is VideoTreeItemViewModel)
            {
                e.AllowDrop = false;
                dropManager.AllowDrop = false;
                this.canDrop = false;
                return;
            }

            //   不是拖动画一组摄像头，目标节点是 域的第十层
            if (e.DraggedRows.Cast<TreeListNode>().Any(p => null != (p.Content as DeviceGroupItem)))
            {
                // Levels above 9 are refused: with a group in the drag, a target group at
                // TreeLevel 10 rejects it and one at TreeLevel 9 accepts it.
                if (targetItem is DeviceGroupItem && (targetItem as DeviceGroupItem).TreeLevel > 9)
                {
                    e.AllowDrop = false;
                    dropManager.AllowDrop = false;
                    this.canDrop = false;
                    return;
                }
            }

            // The check is not cut short; each selected item is tested, and any one failure turns
            // the flags off.
            if (this.ViewModel.SelectedItems.Count > 0)
                this.ViewModel.SelectedItems.ForEach(p =>
                                                    {
                                                        if (p == targetItem)
                                                        {
                                                            e.AllowDrop = false;
                                                            dropManager.AllowDrop = false;
                                                            this.canDrop = false;
                                                        }
                                                        else
                                                        {
                                                            //  目标节点的父节点是拖动节点，目标节点不允许接受拖动
                                                            if (p.Parent == targetItem)
                                                            {
                                                                e.AllowDrop = false;
                                                                dropManager.AllowDrop = false;
                                                                this.canDrop = false;
                                                            }
                                                            else
                                                            {
                                                                this.isInChildren = false;
                                                                // Sets isInChildren if targetItem appears anywhere
                                                                // below p, which would make the drop place an item
                                                                // inside its own subtree.
                                                                FindItemInChildren(p, targetItem as TreeItemBase);

                                                                if (this.isInChildren)
                                                                {
                                                                    e.AllowDrop = false;
                                                                    dropManager.AllowDrop = false;
                                                                    this.canDrop = false;
                                                                }
                                                            }
                                                        }
                                                    });
        }

        /// <summary>
        /// Only ever sets CanDrag to false. Dragging is blocked from a column header, from row
        /// handle 0, with nothing selected, when any selected row is a DomainTreeItem, and when a
        /// multi-selection spans more than one domain code.
        /// </summary>
        private void dragDropManager_StartDrag(object sender, TreeListStartDragEventArgs e)
        {
            //  在树表头拖动时，不允许拖动
            if (e.HitInfo.HitTest == TreeListViewHitTest.ColumnHeader)
            {
                e.CanDrag = false;
            }

            // 拖动根节点时
            if (e.HitInfo.RowHandle == 0)
            {
                e.CanDrag = false;
            }

            // 无选中时
            if (this.treeList.View.SelectedRows.Count <= 0)
            {
                e.CanDrag = false;
            }

            // 包含根节点
            if (this.treeList.View.SelectedRows.OfType<DomainTreeItem>().Any())
            {
                e.CanDrag = false;
            }

            // 只能拖动同一个域类型的节点
            if (this.treeList.View.SelectedRows.Count > 1)
            {
                // The first selected row's domain is the reference. A null code (content that is
                // not one of the three known item types) blocks the drag at once.
                var firstItem = this.treeList.View.SelectedRows[0] as TreeItemBase;
                string firstDomainCode = GetTreeItemDomainCode(firstItem);

                if (firstDomainCode == null)
                {
                    e.CanDrag = false;
                    return;
                }

                for (int i = 1; i < this.treeList.View.SelectedRows.Count; i++)
                {
                    var item = this.treeList.View.SelectedRows[i] as TreeItemBase;

                    if (firstDomainCode != GetTreeItemDomainCode(item))
                    {
                        e.CanDrag = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reads DomainCode from the entity of the three known item types; any other type, or null,
        /// gives null.
        /// </summary>
        private static string GetTreeItemDomainCode(TreeItemBase treeItem)
        {
            if (treeItem is DeviceGroupItem)
            {
                return (treeItem as DeviceGroupItem).Entity.DomainCode;
            }
            else if (treeItem is VideoTreeItemViewModel)
            {
                return (treeItem as VideoTreeItemViewModel).Entity.DomainCode;
            }
            else if (treeItem is DomainTreeItem)
            {
                return (treeItem as DomainTreeItem).Entity.DomainCode;
            }
            return null;
        }

        /// <summary>
        /// Acts only if the last DragOver allowed the drop. If ConfirmMoveCamera returns false, the
        /// recorded parents are restored and the data is reloaded. Otherwise the children
        /// collections are updated locally, and the move is sent to the view model on a background
        /// task.
        /// </summary>
        private void dragDropManager_Dropped(object sender, TreeListDroppedEventArgs e)
        {
            if (!this.canDrop)
            {
                return;
            }

            CameraManagementRightViewModel viewModel = this.DataContext as CameraManagementRightViewModel;

            if (viewModel != null && !viewModel.ConfirmMoveCamera())
            {
                // BeginInvoke queues MoveBack, so it runs after the current drop handling has
                // finished.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.MoveBack(this.sourceTree)));

                // 根据原始指针重新创建
                DeviceTreeViewModel.LoadDataSource(true);
                viewModel.Reload();
            }
            else
            {
                if (e.TargetNode == null)
                {
                    return;
                }

                List<TreeItemBase> draggedItems = e.DraggedRows.Cast<TreeListNode>().Select(p => p.Content as TreeItemBase).ToList();

                //   Drop根节点下面，从根节点下移动到根节点
                if (e.HitInfo.RowHandle == 0)
                {
                    //  老节点没有父节点
                    if (this.sourceTree.Any(pair => pair.Key.Parent == null))
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => this.MoveInRoot(this.sourceTree)));
                    }
                }

                try
                {
                    object targetItem = null;

                    // Only a domain or a device group can be a target; any other content leaves
                    // targetItem null, and then nothing is moved or sent.
                    if (e.TargetNode.Content is DomainTreeItem)
                    {
                        targetItem = e.TargetNode.Content as DomainTreeItem;
                    }
                    else if (e.TargetNode.Content is DeviceGroupItem)
                    {
                        targetItem = e.TargetNode.Content as DeviceGroupItem;
                    }

                    if (targetItem != null)
                    {
                        this.newDraggedItems = new List<TreeItemBase>();

                        // For each dragged item, SetNewDragItems checks whether one of its
                        // original ancestors was also dragged. If so, the item is taken out of the
                        // target and put back under its recorded parent, so it moves together with
                        // that ancestor. If not, it is recorded in newDraggedItems and attached to
                        // the target. For example, dragging group G together with its camera C
                        // moves only G, and C stays inside G.
                        draggedItems.ForEach(p =>
                                                 {
                                                     this.isFirst = false;
                                                     // This indexer throws if p was not recorded by
                                                     // dragDropManager_Drop.
                                                     this.SetNewDragItems(this.sourceTree[p]);

                                                     if (!this.isFirst)
                                                     {
                                                         if (targetItem as TreeItemBase != null)
                                                         {
                                                             (targetItem as TreeItemBase).Children.Remove(p);
                                                         }
                                                         this.sourceTree[p].Children.Add(p);
                                                     }
                                                     else
                                                     {
                                                         this.newDraggedItems.Add(p);

                                                         //   父节点不为空，且父节点包含目标节点
                                                         if (targetItem as TreeItemBase != null
                                                             && (targetItem as TreeItemBase).Parent != null)
                                                         {
                                                             if ((targetItem as TreeItemBase).Parent.Children.Contains(p))
                                                             {
                                                                 (targetItem as TreeItemBase).Parent.Children.Remove(p);
                                                             }
                                                         }

                                                         if (targetItem as TreeItemBase != null
                                                                 && !(targetItem as TreeItemBase).Children.Contains(p))
                                                         {
                                                             p.Parent = targetItem as TreeItemBase;
                                                             (targetItem as TreeItemBase).Children.Add(p);
                                                         }
                                                     }
                                                 });

                        this.ViewModel.IsLoading = true;
                        // Move and the reload run off the UI thread. An IVSException also queues
                        // MoveBack and shows the error. Any other exception is only logged and the
                        // data reloaded, without MoveBack.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                if (viewModel != null)
                                {
                                    viewModel.Move(this.newDraggedItems, this.sourceTree, targetItem);
                                }

                                // 根据原始指针重新创建
                                DeviceTreeViewModel.LoadDataSource(true);
                            }
                            catch (IVSException ex)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.MoveBack(this.sourceTree)));
                                // 根据原始指针重新创建
                                DeviceTreeViewModel.LoadDataSource(true);
                                if (viewModel != null)
                                {
                                    viewModel.Reload();
                                }
                                MessageBoxDialog.ShowIVSException(ex, null, null);
                            }
                            catch (Exception ex)
                            {
                                LogService.Error("Dropped error." + ex);
                                // 根据原始指针重新创建
                                DeviceTreeViewModel.LoadDataSource(true);
                                if (viewModel != null)
                                {
                                    viewModel.Reload();
                                }
                            }

                            this.ViewModel.IsLoading = false;
                        });
                    }
                }
                catch (IVSException ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => this.MoveBack(this.sourceTree)));
                    // 根据原始指针重新创建
                    DeviceTreeViewModel.LoadDataSource(true);
                    if (viewModel != null)
                    {
                        viewModel.Reload();
                    }
                    MessageBoxDialog.ShowIVSException(ex, null, null);
                    this.ViewModel.IsLoading = false;

                }
                catch (Exception ex)
                {
                    LogService.Error("Dropped error." + ex);
                    // 根据原始指针重新创建
                    DeviceTreeViewModel.LoadDataSource(true);
                    if (viewModel != null)
                    {
                        viewModel.Reload();
                    }
                    this.ViewModel.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Detaches each recorded item from its current parent's children, or from RootDataSource
        /// if it has no parent. It then appends the item to the children of RootDataSource[0] and
        /// points its Parent there.
        /// </summary>
        private void MoveInRoot(Dictionary<TreeItemBase, TreeItemBase> sourceTree)
        {
            this.treeList.BeginDataUpdate();

            CameraManagementRightViewModel viewModel = this.DataContext as CameraManagementRightViewModel;
            if (null != viewModel)
            {
                var theRoot = viewModel.TreeViewModel.RootDataSource[0] as DomainTreeItem;
                foreach (KeyValuePair<TreeItemBase, TreeItemBase> pair in sourceTree)
                {
                    if (pair.Key.Parent != null)
                    {
                        pair.Key.Parent.Children.Remove(pair.Key);
                    }
                    else
                    {
                        viewModel.TreeViewModel.RootDataSource.Remove(pair.Key as DomainTreeItem);
                    }

                    theRoot.Children.Add(pair.Key);
                    pair.Key.Parent = theRoot;
                }
            }

            this.treeList.EndDataUpdate();
        }

        /// <summary>
        /// Undoes a move using the parents recorded in dragDropManager_Drop. Each item is taken out
        /// of its current parent, or out of RootDataSource when it has no parent. It is then added
        /// back to the children of its recorded parent, and its Parent is set to that recorded
        /// value.
        /// </summary>
        private void MoveBack(Dictionary<TreeItemBase, TreeItemBase> sourceTree)
        {
            this.treeList.BeginDataUpdate();

            foreach (KeyValuePair<TreeItemBase, TreeItemBase> pair in sourceTree)
            {
                if (pair.Key.Parent != null)
                {
                    pair.Key.Parent.Children.Remove(pair.Key);
                }
                else
                {
                    CameraManagementRightViewModel viewModel = this.DataContext as CameraManagementRightViewModel;
                    if (viewModel != null) viewModel.TreeViewModel.RootDataSource.Remove(pair.Key as DomainTreeItem);
                }

                if (pair.Value != null)
                {
                    pair.Value.Children.Add(pair.Key);
                }

                pair.Key.Parent = pair.Value;
            }

            this.treeList.EndDataUpdate();
        }

        /// <summary>
        /// Recursive search below parent for targetItem. It stops descending into a branch once a
        /// direct match is found and skips items whose Children is null.
        /// </summary>
        private void FindItemInChildren(TreeItemBase parent, TreeItemBase targetItem)
        {
            if (parent.Children == null)
                return;
            if (parent.Children.Contains(targetItem))
            {
                this.isInChildren = true;
            }
            else
            {
                parent.Children.ForEach(p => this.FindItemInChildren(p, targetItem));
            }
        }

        /// <summary>
        /// Walks up from an original parent. If it first meets an item that is a key in sourceTree,
        /// isFirst becomes false. If it reaches an item with no Parent, isFirst becomes true. With
        /// C dragged out of G and G also dragged, the walk starts at G, finds it among the keys,
        /// and reports false.
        /// </summary>
        private void SetNewDragItems(TreeItemBase parent)
        {
            // 遍历到根节点
            if (parent.Parent == null)
            {
                this.isFirst = true;
            }
            else
            {
                if (this.sourceTree.Keys.Contains(parent))
                {
                    this.isFirst = false;
                }
                else
                    this.SetNewDragItems(parent.Parent);
            }
        }

        #region 摄像头树改名时处理

        private void view_ValidateCell(object sender, TreeListCellValidationEventArgs e)
        {
            // The {PARAM} placeholders are replaced with 1 and 40, giving {1,40} repetitions. Each
            // repetition is an optional character outside the listed set, optionally followed by a
            // hyphen that is not followed by another hyphen. This keeps out the listed characters
            // and "--".
            Regex nameRegex = new Regex("^([^'|\"|)|;|<|>|$|%|@|\\-|:|/|?|*|\\\\|\\|]?(-(?!-))?){{PARAM=0},{PARAM=1}}$".Replace("{PARAM=0}", "1").Replace("{PARAM=1}", "40"));

            // A null, empty or longer-than-40 value fails before the regex runs. The message
            // substitutes the same 1 and 40 limits into its {0} and {1} placeholders.
            if ((e.Value == null) ||
                (e.Value.ToString().Length > 40) ||
                (e.Value.ToString().Length == 0) ||
                !nameRegex.Match(e.Value.ToString()).Success)
            {
                e.SetError("VALIDATE_COMMON_NAME_SPEC_CHARACTER".FindResource().Replace("{0}", "1").Replace("{1}", "40"), ErrorType.Critical);
            }
        }

        /// <summary>
        /// When the tree becomes hidden, an edit with a validation error is cancelled, so the
        /// invalid value is not left pending.
        /// </summary>
        private void treeList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)  //  节点隐藏之前取消编辑
            {
                if (this.view.HasValidationError)
                {
                    this.view.CancelRowEdit();
                }
            }
        }

        private void btnAllShrink_Click(object sender, RoutedEventArgs e)
        {
            if (this.view.HasValidationError)
            {
                this.view.CancelRowEdit();
            }
        }

        /// <summary>
        /// A node whose devices have not been loaded is loaded, and LoadDevices then expands it. A
        /// node that is already loaded just toggles its expanded state.
        /// </summary>
        private void view_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            int handle = e.HitInfo.RowHandle;
            // Content of row data, this is very important
            TreeListNode node = this.view.GetNodeByRowHandle(handle);
            if (!this.ViewModel.TreeViewModel.HasLoaded(node))
            {
                this.LoadDevices(node);
            }
            else
            {
                node.IsExpanded = !node.IsExpanded;
            }
        }

        private void view_NodeExpanding(object sender, TreeListNodeAllowEventArgs e)
        {
            // Lazy loading happens only outside search mode, only while btnSearch is enabled, and
            // only for nodes not yet loaded. LoadDevices disables btnSearch, so expanding during a
            // load does not start a second one.
            if (!this.ViewModel.IsSearch && this.btnSearch.IsEnabled && !this.ViewModel.TreeViewModel.HasLoaded(e.Node))
            {
                this.LoadDevices(e.Node);
            }
        }

        /// <summary>
        /// 根据节点类型，异步加载具体数据
        /// </summary>
        /// <param name="node"></param>
        private void LoadDevices(TreeListNode node)
        {
            // Camera nodes have no devices to load.
            if (node.Content is VideoTreeItemViewModel)
            {
                return;
            }

            this.SetButtonIsEnabled(false);

            // Codes of cameras already shown under this node are collected before loading.
            // Afterwards only these codes are checked for duplicates created by the load.
            List<string> existsCamera = new List<string>();
            foreach (TreeListNode subNode in node.Nodes)
            {
                if (subNode.Content is VideoTreeItemViewModel)
                {
                    existsCamera.Add((subNode.Content as VideoTreeItemViewModel).CameraCode);
                }
            }

            this.ViewModel.IsLoading = true;
            Task.Factory.StartNew(
                () =>
                    {
                        //  加载分页数据
                        try
                        {
                            // A failed load is logged, and the dispatcher step below still runs,
                            // so the buttons are re-enabled and the loading flag is cleared.
                            this.ViewModel.TreeViewModel.GetDeviceListInGreatNet<VideoInChanInfo>(node, this.ViewModel.TreeViewModel.ShowDeviceType);
                        }
                        catch (Exception ex)
                        {
                            LogService.Error(ex);
                        }

                        Application.Current.Dispatcher.CheckAndInvoke(
                            () =>
                                {
                                    // 过滤重名的节点
                                    RemoveDoubleNodes(node, existsCamera);

                                    DXTreeListHelper.ProcessNodeExpandButtonVisible(node);

                                    node.IsExpanded = true;

                                    this.SetButtonIsEnabled(true);
                                    this.ViewModel.IsLoading = false;
                                });
                    });
        }

        /// <summary>
        /// Enables or disables search, refresh and reset together, wrapping the change in the
        /// dispatcher's CheckAndInvoke.
        /// </summary>
        public void SetButtonIsEnabled(bool enable)
        {
            Application.Current.Dispatcher.CheckAndInvoke(() =>
            {
                this.btnSearch.IsEnabled = enable;
                this.btnRefresh.IsEnabled = enable;
                this.btnReset.IsEnabled = enable;
            });
        }

        /// <summary>
        /// Looks only at direct camera children of node. For each code in existsCamera, it keeps
        /// the first child with that code and removes the rest. With children A, B, A, A and codes
        /// ["A"], the second and third A are removed. A null node, a null list or an empty list
        /// does nothing.
        /// </summary>
        private static void RemoveDoubleNodes(TreeListNode node, List<string> existsCamera)
        {
            if (null == node || null == existsCamera || 0 == existsCamera.Count) return;
            {
                try
                {
                    var items = node.Nodes.Where(p => p.Content is VideoTreeItemViewModel);
                    if (null != items)
                    {
                        foreach (string item in existsCamera)
                        {
                            // ToList fixes the matches before removal starts, so the removals do
                            // not disturb this iteration.
                            List<TreeListNode> theDoubles = items.Where(
                                p => (p.Content as VideoTreeItemViewModel).CameraCode == item).ToList();

                            if (theDoubles != null && theDoubles.Count > 1)
                            {
                                for (int i = 1; i < theDoubles.Count; i++)
                                {
                                    node.Nodes.Remove(theDoubles[i]);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed; a failed trim leaves the duplicates in the
                    // tree.
                    LogService.Error(ex);
                }
            }
        }

        #endregion

        #endregion 事件
    }
}
