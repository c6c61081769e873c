// Stand-in for the DevExpress WPF tree list (DevExpress.Xpf.Grid): the node model that the plug-in reads,
// built from ItemsSource through ChildNodesPath, with row handles, focus, selection, expand and collapse,
// shown in a plain ListView. Only the members that the plug-in calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.XtraEditors.DXErrorProvider;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid.DragDrop")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Information, Warning, Critical }
}

namespace DevExpress.Xpf.Grid
{
    public enum TreeDerivationMode { ChildNodesSelector }

    public enum TreeListViewHitTest { None, Row, ColumnHeader }

    public class TreeListViewHitInfo
    {
        public TreeListViewHitInfo(int rowHandle, TreeListViewHitTest hitTest)
        {
            RowHandle = rowHandle;
            HitTest = hitTest;
        }

        public int RowHandle { get; private set; }
        public TreeListViewHitTest HitTest { get; private set; }
    }

    public class TreeListNode : INotifyPropertyChanged
    {
        private bool isExpanded;
        private bool isExpandButtonVisible = true;

        internal TreeListNode(object content)
        {
            Content = content;
            Nodes = new TreeListNodeCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content { get; private set; }
        public TreeListNode ParentNode { get; internal set; }
        public TreeListNodeCollection Nodes { get; private set; }
        public int RowHandle { get; internal set; }
        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }
        public double Indent { get { return Level * 16; } }
        public string Glyph { get { return isExpanded ? "-" : "+"; } }

        /// <summary>The data list that holds this node's children (through ChildNodesPath), or null.</summary>
        internal IList ChildItems { get; set; }
        internal TreeListView View { get; set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                Notify("IsExpanded");
                Notify("Glyph");
                if (View != null) View.RefreshRows();
            }
        }

        public bool IsExpandButtonVisible
        {
            get { return isExpandButtonVisible; }
            set
            {
                isExpandButtonVisible = value;
                Notify("IsExpandButtonVisible");
            }
        }

        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (TreeListNode node in Nodes) node.ExpandAll();
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>Child nodes. Removing a node removes its content from the data list behind it.</summary>
    public class TreeListNodeCollection : Collection<TreeListNode>
    {
        private readonly TreeListNode owner;

        internal TreeListNodeCollection(TreeListNode owner)
        {
            this.owner = owner;
        }

        internal IList RootItems { get; set; }

        internal void Reset(IEnumerable<TreeListNode> nodes)
        {
            Items.Clear();
            foreach (TreeListNode node in nodes) Items.Add(node);
        }

        protected override void RemoveItem(int index)
        {
            object content = this[index].Content;
            base.RemoveItem(index);
            IList data = owner != null ? owner.ChildItems : RootItems;
            if (data != null) data.Remove(content);
        }
    }

    public class TreeListColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(TreeListColumn));

        public string FieldName { get; set; }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public class TreeListCellValidationEventArgs : EventArgs
    {
        public TreeListCellValidationEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
        public string ErrorContent { get; private set; }
        public bool IsValid { get { return ErrorContent == null; } }

        /// <summary>
        /// The error type is dropped in this stub, and only the message is kept; the DevExpress
        /// validation arguments keep the ErrorType along with the ErrorContent.
        /// </summary>
        public void SetError(string errorContent, ErrorType errorType)
        {
            ErrorContent = errorContent;
        }
    }

    public class RowDoubleClickEventArgs : EventArgs
    {
        public RowDoubleClickEventArgs(TreeListViewHitInfo hitInfo)
        {
            HitInfo = hitInfo;
        }

        public TreeListViewHitInfo HitInfo { get; private set; }
    }

    public class TreeListNodeAllowEventArgs : EventArgs
    {
        public TreeListNodeAllowEventArgs(TreeListNode node)
        {
            Node = node;
            Allow = true;
        }

        public TreeListNode Node { get; private set; }
        public bool Allow { get; set; }
    }

    public delegate void TreeListCellValidationEventHandler(object sender, TreeListCellValidationEventArgs e);
    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);
    public delegate void TreeListNodeAllowEventHandler(object sender, TreeListNodeAllowEventArgs e);

    public class TreeListControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => ((TreeListControl)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(TreeListControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TreeListControl)d).View.SelectContent(e.NewValue)));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(TreeListControl));

        private TreeListView view;
        private int updateCount;

        public TreeListControl()
        {
            Columns.CollectionChanged += (s, e) => { if (view != null) view.BuildColumns(); };
            View = new TreeListView();
        }

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>A bound list that the control keeps equal to the selected rows.</summary>
        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public TreeListView View
        {
            get { return view; }
            set
            {
                view = value;
                view.DataControl = this;
                Content = view;
                view.BuildColumns();
                view.Rebuild();
            }
        }

        public void BeginDataUpdate()
        {
            updateCount++;
        }

        public void EndDataUpdate()
        {
            if (updateCount > 0) updateCount--;
            if (updateCount == 0) view.Rebuild();
        }

        internal bool IsUpdating { get { return updateCount > 0; } }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            var oldList = oldValue as INotifyCollectionChanged;
            if (oldList != null) oldList.CollectionChanged -= OnDataChanged;
            var newList = newValue as INotifyCollectionChanged;
            if (newList != null) newList.CollectionChanged += OnDataChanged;
            view.Rebuild();
        }

        internal void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsUpdating) view.Rebuild();
        }
    }

    /// <summary>The tree list's view: the nodes, their rows in a ListView, focus and selection.</summary>
    public class TreeListView : ContentControl
    {
        private readonly ListView list = new ListView { SelectionMode = SelectionMode.Extended };
        private readonly ObservableCollection<TreeListNode> rows = new ObservableCollection<TreeListNode>();
        private readonly List<TreeListNode> allNodes = new List<TreeListNode>();
        private Dictionary<object, TreeListNode> nodeByContent = new Dictionary<object, TreeListNode>();
        private readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        private bool refreshing;

        public TreeListView()
        {
            Nodes = new TreeListNodeCollection(null);
            list.ItemsSource = rows;
            list.SelectionChanged += OnSelectionChanged;
            list.MouseDoubleClick += (s, e) =>
            {
                TreeListNode node = NodeAt(e.OriginalSource as DependencyObject);
                if (node != null && RowDoubleClick != null)
                    RowDoubleClick(this, new RowDoubleClickEventArgs(new TreeListViewHitInfo(node.RowHandle, TreeListViewHitTest.Row)));
            };
            // A row takes the right button press to select itself; the view raises it again for its own handlers.
            list.AddHandler(MouseRightButtonDownEvent, new MouseButtonEventHandler((s, e) =>
            {
                if (e.Handled) RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) { RoutedEvent = MouseRightButtonDownEvent });
            }), true);
            Content = list;
        }

        public event TreeListCellValidationEventHandler ValidateCell;
        public event RowDoubleClickEventHandler RowDoubleClick;
        public event TreeListNodeAllowEventHandler NodeExpanding;

        public TreeDerivationMode TreeDerivationMode { get; set; }
        public string ChildNodesPath { get; set; }
        public TreeListControl DataControl { get; internal set; }
        public TreeListNodeCollection Nodes { get; private set; }
        public bool HasValidationError { get; set; }
        internal ListView List { get { return list; } }

        /// <summary>
        /// Focus in this stub is the list's selected item, so it moves with the selection.
        /// DevExpress tracks the focused row apart from the selected rows.
        /// </summary>
        public TreeListNode FocusedNode { get { return list.SelectedItem as TreeListNode; } }
        public object FocusedRow { get { return FocusedNode == null ? null : FocusedNode.Content; } }
        public int FocusedRowHandle { get { return FocusedNode == null ? -1 : FocusedNode.RowHandle; } }

        public IList<object> SelectedRows
        {
            get { return list.SelectedItems.Cast<TreeListNode>().Select(p => p.Content).ToList(); }
        }

        public TreeListNode GetNodeByContent(object content)
        {
            TreeListNode node;
            return content != null && nodeByContent.TryGetValue(content, out node) ? node : null;
        }

        public TreeListNode GetNodeByRowHandle(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < allNodes.Count ? allNodes[rowHandle] : null;
        }

        public void ExpandNode(int rowHandle)
        {
            TreeListNode node = GetNodeByRowHandle(rowHandle);
            if (node != null) node.IsExpanded = true;
        }

        public void ExpandAllNodes()
        {
            allNodes.ForEach(p => p.IsExpanded = true);
        }

        public void CollapseAllNodes()
        {
            allNodes.ForEach(p => p.IsExpanded = false);
        }

        public void MoveFocusedRow(int rowHandle)
        {
            TreeListNode node = GetNodeByRowHandle(rowHandle);
            if (node != null) SelectContent(node.Content);
        }

        /// <summary>
        /// In this stub this only clears HasValidationError and reverts no cell values; the
        /// DevExpress view cancels the row's pending edits.
        /// </summary>
        public void CancelRowEdit()
        {
            HasValidationError = false;
        }

        public void RaiseValidateCell(TreeListCellValidationEventArgs e)
        {
            if (ValidateCell != null) ValidateCell(this, e);
            HasValidationError = !e.IsValid;
        }

        internal void ExpandByUser(TreeListNode node)
        {
            if (!node.IsExpanded && NodeExpanding != null)
            {
                var e = new TreeListNodeAllowEventArgs(node);
                NodeExpanding(this, e);
                if (!e.Allow) return;
            }
            node.IsExpanded = !node.IsExpanded;
        }

        internal TreeListNode NodeAt(DependencyObject element)
        {
            var item = element == null ? null : ItemsControl.ContainerFromElement(list, element) as ListViewItem;
            return item == null ? null : item.Content as TreeListNode;
        }

        internal IList ChildList(object content)
        {
            if (content == null || string.IsNullOrEmpty(ChildNodesPath)) return null;
            var property = content.GetType().GetProperty(ChildNodesPath);
            return property == null ? null : property.GetValue(content, null) as IList;
        }

        internal void SelectContent(object content)
        {
            TreeListNode node = GetNodeByContent(content);
            if (node == null || list.SelectedItem == node) return;
            for (TreeListNode p = node.ParentNode; p != null; p = p.ParentNode) p.IsExpanded = true;
            list.SelectedItem = node;
        }

        /// <summary>Builds the nodes again from the data, keeping each content's node and its state.</summary>
        internal void Rebuild()
        {
            watched.ForEach(p => p.CollectionChanged -= OnChildrenChanged);
            watched.Clear();
            Dictionary<object, TreeListNode> old = nodeByContent;
            nodeByContent = new Dictionary<object, TreeListNode>();
            allNodes.Clear();
            IEnumerable source = DataControl == null ? null : DataControl.ItemsSource;
            Nodes.RootItems = source as IList;
            Nodes.Reset(BuildNodes(source, null, old));
            RefreshRows();
        }

        private List<TreeListNode> BuildNodes(IEnumerable items, TreeListNode parent, Dictionary<object, TreeListNode> old)
        {
            var nodes = new List<TreeListNode>();
            if (items == null) return nodes;
            foreach (object content in items)
            {
                if (content == null || nodeByContent.ContainsKey(content)) continue;
                TreeListNode node;
                IList childItems = ChildList(content);
                if (!old.TryGetValue(content, out node)) node = new TreeListNode(content) { IsExpandButtonVisible = childItems != null };
                node.View = this;
                node.ParentNode = parent;
                node.RowHandle = allNodes.Count;
                node.ChildItems = childItems;
                nodeByContent[content] = node;
                allNodes.Add(node);
                var changes = node.ChildItems as INotifyCollectionChanged;
                if (changes != null)
                {
                    changes.CollectionChanged += OnChildrenChanged;
                    watched.Add(changes);
                }
                node.Nodes.Reset(BuildNodes(node.ChildItems, node, old));
                nodes.Add(node);
            }
            return nodes;
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (DataControl != null) DataControl.OnDataChanged(sender, e);
        }

        internal void RefreshRows()
        {
            List<object> selected = SelectedRows.ToList();
            refreshing = true;
            rows.Clear();
            foreach (TreeListNode node in Nodes) AddRows(node);
            foreach (object content in selected)
            {
                TreeListNode node = GetNodeByContent(content);
                if (node != null && rows.Contains(node)) list.SelectedItems.Add(node);
            }
            refreshing = false;
            OnSelectionChanged(list, null);
        }

        private void AddRows(TreeListNode node)
        {
            rows.Add(node);
            if (node.IsExpanded) foreach (TreeListNode child in node.Nodes) AddRows(child);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataControl == null || refreshing) return;
            DataControl.SelectedItem = FocusedRow;
            IList bound = DataControl.SelectedItems;
            if (bound == null) return;
            bound.Clear();
            foreach (object row in SelectedRows) bound.Add(row);
        }

        internal void BuildColumns()
        {
            var grid = new GridView();
            bool first = true;
            foreach (TreeListColumn column in DataControl == null ? Enumerable.Empty<TreeListColumn>() : DataControl.Columns)
            {
                var gridColumn = new GridViewColumn { Width = first ? 260 : 110 };
                BindingOperations.SetBinding(gridColumn, GridViewColumn.HeaderProperty, new Binding("Header") { Source = column });
                string path = "Content." + column.FieldName;
                if (first)
                {
                    gridColumn.CellTemplate = NameCellTemplate(path);
                }
                else
                {
                    gridColumn.DisplayMemberBinding = new Binding(path);
                }
                grid.Columns.Add(gridColumn);
                first = false;
            }
            list.View = grid;
        }

        private DataTemplate NameCellTemplate(string path)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var indent = new FrameworkElementFactory(typeof(Border));
            indent.SetBinding(WidthProperty, new Binding("Indent"));
            var expander = new FrameworkElementFactory(typeof(Button));
            expander.SetValue(WidthProperty, 16.0);
            expander.SetBinding(ContentProperty, new Binding("Glyph"));
            expander.SetBinding(VisibilityProperty, new Binding("IsExpandButtonVisible") { Converter = new BooleanToVisibilityConverter() });
            expander.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                var node = ((FrameworkElement)s).DataContext as TreeListNode;
                if (node != null) ExpandByUser(node);
            }));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(path));
            panel.AppendChild(indent);
            panel.AppendChild(expander);
            panel.AppendChild(text);
            return new DataTemplate { VisualTree = panel };
        }
    }
}
