// Stand-in for the DevExpress WPF bars (DevExpress.Xpf.Bars): a BarManager holding bar button items, and a
// context menu (BarManager.DXContextMenu) made of links to those items, shown as a plain WPF ContextMenu.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarButtonItem item)
        {
            Item = item;
        }

        public BarButtonItem Item { get; private set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarButtonItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(BarButtonItem));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(BarButtonItem));

        public event ItemClickEventHandler ItemClick;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// IsVisible is a plain property in this stub, so a binding cannot target it; the
        /// DevExpress BarItem has it as a dependency property.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        internal void PerformClick()
        {
            if (ItemClick != null) ItemClick(this, new ItemClickEventArgs(this));
            // The command always runs with a null parameter, because this stub has no
            // CommandParameter; the DevExpress BarItem passes its CommandParameter to CanExecute
            // and Execute.
            if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        }
    }

    public class BarButtonItemLink : FrameworkContentElement
    {
        public string BarItemName { get; set; }
    }

    public class PopupMenu : FrameworkContentElement
    {
        public Collection<BarButtonItemLink> ItemLinks { get; } = new Collection<BarButtonItemLink>();
    }

    /// <summary>Holds the bar items (they take its DataContext) and shows its content.</summary>
    public class BarManager : ContentControl
    {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached(
            "DXContextMenu", typeof(PopupMenu), typeof(BarManager),
            new PropertyMetadata(null, (d, e) => AttachMenu((FrameworkElement)d)));

        public BarManager()
        {
            Items.CollectionChanged += (s, e) => ShareDataContext();
            DataContextChanged += (s, e) => ShareDataContext();
        }

        public ObservableCollection<BarButtonItem> Items { get; } = new ObservableCollection<BarButtonItem>();

        public static PopupMenu GetDXContextMenu(DependencyObject element)
        {
            return (PopupMenu)element.GetValue(DXContextMenuProperty);
        }

        public static void SetDXContextMenu(DependencyObject element, PopupMenu value)
        {
            element.SetValue(DXContextMenuProperty, value);
        }

        private void ShareDataContext()
        {
            foreach (BarButtonItem item in Items) item.DataContext = DataContext;
        }

        /// <summary>The menu is made anew at each opening, so that it shows the items as they are then.</summary>
        private static void AttachMenu(FrameworkElement element)
        {
            element.ContextMenu = new ContextMenu();
            element.ContextMenuOpening += (s, e) =>
            {
                BarManager manager = FindManager(element);
                element.ContextMenu.Items.Clear();
                foreach (BarButtonItemLink link in GetDXContextMenu(element).ItemLinks)
                {
                    BarButtonItem item = manager == null ? null : manager.Items.FirstOrDefault(p => p.Name == link.BarItemName);
                    if (item == null) continue;
                    var menuItem = new MenuItem
                    {
                        Header = item.Content,
                        IsEnabled = item.IsEnabled,
                        Visibility = item.IsVisible ? Visibility.Visible : Visibility.Collapsed
                    };
                    menuItem.Click += (sender, args) => item.PerformClick();
                    element.ContextMenu.Items.Add(menuItem);
                }
            };
        }

        private static BarManager FindManager(DependencyObject element)
        {
            for (DependencyObject p = element; p != null; p = VisualTreeHelper.GetParent(p))
            {
                if (p is BarManager) return (BarManager)p;
            }
            return null;
        }
    }
}
