// Stand-in for the DevExpress tree list drag and drop manager (DevExpress.Xpf.Grid.DragDrop): it raises
// StartDrag, DragOver, Drop and Dropped with the arguments that the plug-in's handlers read, and on an
// allowed drop onto a node moves the dragged rows' contents into that node's children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Grid.DragDrop
{
    public enum DropTargetType { None, InsertRowsBefore, InsertRowsAfter, InsertRowsIntoNode }

    public class DragDropViewInfo
    {
        public DropTargetType DropTargetType { get; internal set; }
    }

    public class TreeListStartDragEventArgs : EventArgs
    {
        public TreeListStartDragEventArgs(TreeListViewHitInfo hitInfo)
        {
            HitInfo = hitInfo;
            CanDrag = true;
        }

        public TreeListViewHitInfo HitInfo { get; private set; }
        public bool CanDrag { get; set; }
    }

    public class TreeListDropEventArgs : EventArgs
    {
        public TreeListDropEventArgs(IList draggedRows)
        {
            DraggedRows = draggedRows;
        }

        public IList DraggedRows { get; private set; }
    }

    public class TreeListDragOverEventArgs : TreeListDropEventArgs
    {
        public TreeListDragOverEventArgs(DataViewDragDropManager manager, TreeListViewHitInfo hitInfo, IList draggedRows)
            : base(draggedRows)
        {
            Manager = manager;
            HitInfo = hitInfo;
            AllowDrop = true;
        }

        public DataViewDragDropManager Manager { get; private set; }
        public TreeListViewHitInfo HitInfo { get; private set; }
        public bool AllowDrop { get; set; }
    }

    public class TreeListDroppedEventArgs : TreeListDropEventArgs
    {
        public TreeListDroppedEventArgs(IList draggedRows, TreeListNode targetNode, TreeListViewHitInfo hitInfo)
            : base(draggedRows)
        {
            TargetNode = targetNode;
            HitInfo = hitInfo;
        }

        public TreeListNode TargetNode { get; private set; }
        public TreeListViewHitInfo HitInfo { get; private set; }
    }

    public delegate void TreeListStartDragEventHandler(object sender, TreeListStartDragEventArgs e);
    public delegate void TreeListDragOverEventHandler(object sender, TreeListDragOverEventArgs e);
    public delegate void TreeListDropEventHandler(object sender, TreeListDropEventArgs e);
    public delegate void TreeListDroppedEventHandler(object sender, TreeListDroppedEventArgs e);

    public class DataViewDragDropManager : DependencyObject
    {
        public DataViewDragDropManager()
        {
            ViewInfo = new DragDropViewInfo();
        }

        public bool AllowDrag { get; set; }
        public bool AllowDrop { get; set; }
        public DragDropViewInfo ViewInfo { get; private set; }
    }

    public class TreeListDragDropManager : DataViewDragDropManager
    {
        public static readonly DependencyProperty DragDropManagerProperty = DependencyProperty.RegisterAttached(
            "DragDropManager", typeof(TreeListDragDropManager), typeof(TreeListDragDropManager),
            new PropertyMetadata(null, (d, e) => ((TreeListDragDropManager)e.NewValue).Attach((TreeListView)d)));

        private TreeListView view;
        private Point? pressedAt;
        private List<TreeListNode> dragged = new List<TreeListNode>();

        public static TreeListDragDropManager GetDragDropManager(DependencyObject element)
        {
            return (TreeListDragDropManager)element.GetValue(DragDropManagerProperty);
        }

        public static void SetDragDropManager(DependencyObject element, TreeListDragDropManager value)
        {
            element.SetValue(DragDropManagerProperty, value);
        }

        public event TreeListStartDragEventHandler StartDrag;
        public event TreeListDragOverEventHandler DragOver;
        public event TreeListDropEventHandler Drop;
        public event TreeListDroppedEventHandler Dropped;

        private void Attach(TreeListView treeListView)
        {
            view = treeListView;
            ListView list = view.List;
            list.AllowDrop = true;
            list.PreviewMouseLeftButtonDown += (s, e) => pressedAt = e.GetPosition(list);
            list.PreviewMouseLeftButtonUp += (s, e) => pressedAt = null;
            list.PreviewMouseMove += OnMouseMove;
            list.DragOver += OnDragOver;
            list.Drop += OnDrop;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListView list = view.List;
            if (!AllowDrag || pressedAt == null || e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition(list) - pressedAt.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var start = new TreeListStartDragEventArgs(HitInfo(pressedAt.Value));
            pressedAt = null;
            if (StartDrag != null) StartDrag(this, start);
            if (!start.CanDrag) return;
            dragged = list.SelectedItems.Cast<TreeListNode>().ToList();
            System.Windows.DragDrop.DoDragDrop(list, new DataObject(typeof(TreeListDragDropManager), this), DragDropEffects.Move);
            dragged = new List<TreeListNode>();
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Effects = Allows(e) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private bool Allows(DragEventArgs e)
        {
            if (dragged.Count == 0) return false;
            Point point = e.GetPosition(view.List);
            TreeListViewHitInfo hitInfo = HitInfo(point);
            ViewInfo.DropTargetType = TargetType(point);
            AllowDrop = true;
            var args = new TreeListDragOverEventArgs(this, hitInfo, dragged);
            if (DragOver != null) DragOver(this, args);
            return args.AllowDrop && AllowDrop;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            TreeListViewHitInfo hitInfo = HitInfo(e.GetPosition(view.List));
            bool allowed = Allows(e);
            List<TreeListNode> rows = dragged;
            if (Drop != null) Drop(this, new TreeListDropEventArgs(rows));
            TreeListNode target = view.GetNodeByRowHandle(hitInfo.RowHandle);
            // Whatever ViewInfo.DropTargetType says, an allowed drop adds the dragged contents to
            // the end of the hit row's children in this stub, and rows in the upper or lower
            // quarter are not placed before or after it. The DevExpress manager inserts before or
            // after the row for InsertRowsBefore and InsertRowsAfter.
            if (allowed && target != null && target.ChildItems != null)
            {
                foreach (TreeListNode row in rows)
                {
                    IList from = row.ParentNode == null ? view.Nodes.RootItems : row.ParentNode.ChildItems;
                    if (from != null) from.Remove(row.Content);
                    if (!target.ChildItems.Contains(row.Content)) target.ChildItems.Add(row.Content);
                }
            }
            if (Dropped != null) Dropped(this, new TreeListDroppedEventArgs(rows, target, hitInfo));
        }

        private TreeListViewHitInfo HitInfo(Point point)
        {
            var element = view.List.InputHitTest(point) as DependencyObject;
            for (DependencyObject p = element; p != null; p = VisualTreeHelper.GetParent(p))
            {
                if (p is GridViewColumnHeader) return new TreeListViewHitInfo(-1, TreeListViewHitTest.ColumnHeader);
            }
            TreeListNode node = view.NodeAt(element);
            return node == null
                ? new TreeListViewHitInfo(-1, TreeListViewHitTest.None)
                : new TreeListViewHitInfo(node.RowHandle, TreeListViewHitTest.Row);
        }

        /// <summary>The upper and lower quarter of a row insert before or after it; the middle drops into it.</summary>
        private DropTargetType TargetType(Point point)
        {
            var item = ItemsControl.ContainerFromElement(view.List, view.List.InputHitTest(point) as DependencyObject) as ListViewItem;
            if (item == null) return DropTargetType.None;
            double y = view.List.TranslatePoint(point, item).Y;
            if (y < item.ActualHeight / 4) return DropTargetType.InsertRowsBefore;
            if (y > item.ActualHeight * 3 / 4) return DropTargetType.InsertRowsAfter;
            return DropTargetType.InsertRowsIntoNode;
        }
    }
}
