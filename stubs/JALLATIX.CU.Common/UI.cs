// Stand-in for the host's UI library (JALLATIX.CU.Common.UI): the main control with its navigation bar and
// content area, the bases of the plug-in's controls and dialogs, and the host's message and confirm boxes.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Exceptions;

namespace JALLATIX.CU.Common.UI
{
    /// <summary>A screen with a navigation bar on the left and its content on the right, laid out once loaded.</summary>
    public class MainControl : UserControl
    {
        private readonly Grid layout = new Grid();
        private bool controlsSet;

        public MainControl()
        {
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            Content = layout;
            Loaded += (s, e) =>
            {
                if (controlsSet) return;
                controlsSet = true;
                SetControls();
            };
        }

        protected virtual void SetControls()
        {
        }

        protected void DisableHiddeNavBar()
        {
            layout.ColumnDefinitions[0].Width = new GridLength(0);
        }

        protected void AddControls(UIElement left, UIElement right)
        {
            if (left != null) layout.Children.Add(left);
            if (right != null)
            {
                Grid.SetColumn(right, 1);
                layout.Children.Add(right);
            }
        }
    }

    internal static class DialogPanel
    {
        public static StackPanel Create(out Button ok, params UIElement[] elements)
        {
            ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 });
            var panel = new StackPanel { Margin = new Thickness(10) };
            foreach (UIElement element in elements) panel.Children.Add(element);
            panel.Children.Add(buttons);
            return panel;
        }
    }

    internal static class ValidationCheck
    {
        /// <summary>True when a binding below the element holds an invalid value.</summary>
        public static bool HasErrors(DependencyObject element)
        {
            if (Validation.GetHasError(element)) return true;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                if (HasErrors(VisualTreeHelper.GetChild(element, i))) return true;
            }
            return false;
        }
    }

    /// <summary>A control that hands itself to its view model as the view that checks its fields.</summary>
    public class BaseUserControl : UserControl, IValidateView
    {
        public BaseUserControl()
        {
            DataContextChanged += (s, e) =>
            {
                var viewModel = e.NewValue as IVSViewModelBase;
                if (viewModel != null) viewModel.IValidateView = this;
            };
        }

        public bool GetValidationErrors(bool showMessage)
        {
            return ValidationCheck.HasErrors(this);
        }
    }

    /// <summary>A dialog that checks its fields for its view model and closes with the DialogResult that the view model sets.</summary>
    public class BaseWindow : Window, IValidateView
    {
        private bool closed;

        public BaseWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContextChanged += (s, e) =>
            {
                var viewModel = e.NewValue as IVSViewModelBase;
                if (viewModel == null) return;
                viewModel.IValidateView = this;
                viewModel.PropertyChanged += OnViewModelChanged;
            };
        }

        public bool GetValidationErrors(bool showMessage)
        {
            return ValidationCheck.HasErrors(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            closed = true;
            base.OnClosed(e);
        }

        private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "DialogResult" || closed) return;
            var result = (bool?)sender.GetType().GetProperty("DialogResult").GetValue(sender, null);
            if (result != null) DialogResult = result;
        }
    }

    public static class MessageBoxDialog
    {
        public static void ShowIVSException(IVSException ex, Window owner = null, string caption = null)
        {
            Show(ex.Message, caption ?? "Error", MessageBoxImage.Error);
        }

        public static void ShowMessage(string message, string caption, bool isError)
        {
            Show(message, caption, isError ? MessageBoxImage.Error : MessageBoxImage.Information);
        }

        private static void Show(string message, string caption, MessageBoxImage image)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show(message, caption, MessageBoxButton.OK, image)));
        }
    }

    /// <summary>A confirm box with a "do not ask again" check box (ShowMore).</summary>
    public class WinTipActConfirm : Window
    {
        private readonly TextBlock message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 360 };
        private readonly CheckBox doNotAskAgain = new CheckBox { Content = "Do not ask again", Margin = new Thickness(0, 10, 0, 10) };

        public WinTipActConfirm()
        {
            Button ok;
            Content = DialogPanel.Create(out ok, message, doNotAskAgain);
            ok.Click += (s, e) => DialogResult = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current == null ? null : Application.Current.MainWindow;
        }

        public bool ShowMore
        {
            get { return doNotAskAgain.IsChecked == true; }
        }

        public bool AskConfirmOrCancelQuestion(string question, string title)
        {
            message.Text = question;
            Title = title;
            return ShowDialog() == true;
        }
    }
}
