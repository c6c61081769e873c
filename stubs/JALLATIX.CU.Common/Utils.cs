// Stand-in for the host's utilities (JALLATIX.CU.Common.Utils): commands, enum lists for combo boxes, the
// collection extensions that the plug-in calls, and the tree list helpers (expand to a row, edit a cell,
// show a busy tree).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Extensions;

namespace JALLATIX.CU.Common.Utils
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<object, bool> canExecute;

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }

    public class EnumItem<T>
    {
        public EnumItem(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public string Text
        {
            get { return ((Enum)(object)Value).FindResource(true); }
        }
    }

    /// <summary>The values of an enum for a combo box: all of them, or only (or all but) the given ones.</summary>
    public class EnumDataSource<T> : List<EnumItem<T>>
    {
        public EnumDataSource()
            : this(Enumerable.Empty<T>(), false)
        {
        }

        public EnumDataSource(IEnumerable<T> values, bool include)
        {
            AddRange(Enum.GetValues(typeof(T)).Cast<T>().Where(p => values.Contains(p) == include).Select(p => new EnumItem<T>(p)));
        }
    }

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source.ToList()) action(item);
        }

        public static HashSet<TKey> ToHashSet<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return new HashSet<TKey>(source.Select(keySelector));
        }

        /// <summary>Like ToDictionary, but a later item with a key already taken replaces the earlier one.</summary>
        public static Dictionary<TKey, T> ToDictionaryDup<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var dictionary = new Dictionary<TKey, T>();
            foreach (T item in source) dictionary[keySelector(item)] = item;
            return dictionary;
        }

        /// <summary>Inserts the item before the first item that it sorts before.</summary>
        public static void InsertByOrder<T>(this IList<T> list, Comparison<T> comparison, T item)
        {
            int index = 0;
            while (index < list.Count && comparison(item, list[index]) >= 0) index++;
            list.Insert(index, item);
        }

        public static void AddRangeByOrder<T>(this IList<T> list, IEnumerable<T> items, Comparison<T> comparison)
        {
            foreach (T item in items.ToList()) list.InsertByOrder(comparison, item);
        }

        public static void RemoveList<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items.ToList()) collection.Remove(item);
        }

        /// <summary>How many items of a list sorted by the comparer compare equal to the item.</summary>
        public static int BinarySearchCount<T>(this List<T> sorted, T item, IComparer<T> comparer)
        {
            return Bound(sorted, item, comparer, true) - Bound(sorted, item, comparer, false);
        }

        private static int Bound<T>(List<T> sorted, T item, IComparer<T> comparer, bool upper)
        {
            int low = 0, high = sorted.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                int order = comparer.Compare(sorted[middle], item);
                if (order < 0 || (upper && order == 0)) low = middle + 1;
                else high = middle;
            }
            return low;
        }

        /// <summary>All the descendants of the given items that are of type TResult.</summary>
        public static List<TResult> GetChilrenRecursion<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TSource>> children)
        {
            var result = new List<TResult>();
            foreach (TSource item in source)
            {
                IEnumerable<TSource> below = children(item) ?? Enumerable.Empty<TSource>();
                result.AddRange(below.OfType<TResult>());
                result.AddRange(below.GetChilrenRecursion<TSource, TResult>(children));
            }
            return result;
        }

        public static T Copy<T>(this T source)
        {
            MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return (T)clone.Invoke(source, null);
        }
    }

    public static class CameraTreeTool
    {
        /// <summary>Expands the row's ancestors, and the row itself when asked.</summary>
        public static void ExpandToRow(TreeItemBase row, TreeListControl treeList, Func<TreeItemBase, TreeItemBase> parentOf, bool expandRow)
        {
            var path = new List<TreeItemBase>();
            for (TreeItemBase p = parentOf(row); p != null; p = parentOf(p)) path.Insert(0, p);
            if (expandRow) path.Add(row);
            foreach (TreeItemBase item in path)
            {
                TreeListNode node = treeList.View.GetNodeByContent(item);
                if (node != null) treeList.View.ExpandNode(node.RowHandle);
            }
        }
    }

    public class DXTreeListHelper
    {
        /// <summary>Shows the node's expand button only while it has child nodes.</summary>
        public static void ProcessNodeExpandButtonVisible(TreeListNode node)
        {
            node.IsExpandButtonVisible = node.Nodes.Count > 0;
        }

        /// <summary>
        /// Edits a cell: the new value must pass the view's ValidateCell; it is then written to the row, and
        /// edited is called with (row, new value, old value) when the value changed.
        /// </summary>
        public void EditTreeListCell(TreeListControl treeList, int rowHandle, int columnIndex, Action<object, object, object> edited)
        {
            TreeListNode node = treeList.View.GetNodeByRowHandle(rowHandle);
            if (node == null || columnIndex >= treeList.Columns.Count) return;
            TreeListColumn column = treeList.Columns[columnIndex];
            PropertyInfo property = node.Content.GetType().GetProperty(column.FieldName);
            object oldValue = property.GetValue(node.Content, null);

            var box = new TextBox { Text = Convert.ToString(oldValue), MinWidth = 240 };
            var error = new TextBlock { Foreground = Brushes.Red };
            Button ok;
            var window = new Window
            {
                Title = Convert.ToString(column.Header),
                Content = DialogPanel.Create(out ok, box, error),
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = Window.GetWindow(treeList),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            ok.Click += (s, e) =>
            {
                var args = new TreeListCellValidationEventArgs(box.Text);
                treeList.View.RaiseValidateCell(args);
                if (args.IsValid) window.DialogResult = true;
                else error.Text = args.ErrorContent;
            };
            box.Focus();
            if (window.ShowDialog() != true)
            {
                treeList.View.CancelRowEdit();
                return;
            }
            if (Equals(box.Text, Convert.ToString(oldValue))) return;
            property.SetValue(node.Content, box.Text, null);
            edited(node.Content, box.Text, oldValue);
        }
    }

    public static class LoadingUtils
    {
        public static void ShowLoadingAdornerManual(FrameworkElement element, bool show)
        {
            element.IsEnabled = !show;
            element.Cursor = show ? Cursors.Wait : null;
        }
    }
}
