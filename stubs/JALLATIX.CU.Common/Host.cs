// Stand-in for the host client's framework (ICSharpCode.Core, JALLATIX.EIVS.Framework) and core services
// (JALLATIX.EIVS.CoreService): the command base, a plain desktop window that shows view contents, logging,
// the platform's exception, and the language resources that add-ins merge.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace ICSharpCode.Core
{
    public abstract class AbstractCommand
    {
        public abstract void Run();
    }
}

namespace JALLATIX.EIVS.Framework.Gui.Interface
{
    public abstract class ViewContentBase : IDisposable
    {
        public string ViewName { get; set; }
        public string TitleText { get; set; }

        public virtual object Control
        {
            get { return null; }
        }

        public virtual void Dispose()
        {
        }
    }
}

namespace JALLATIX.EIVS.Framework
{
    using JALLATIX.EIVS.Framework.Gui.Interface;

    public static class DesktopHelper
    {
        public static Desktop Desktop { get; set; }
    }

    /// <summary>The host's main window: one tab for each view content, showing its Control under its TitleText.</summary>
    public class Desktop : Window
    {
        private readonly TabControl tabs = new TabControl();

        public Desktop()
        {
            ViewContentCollection = new ObservableCollection<ViewContentBase>();
            Content = tabs;
        }

        public ObservableCollection<ViewContentBase> ViewContentCollection { get; private set; }

        public void ShowView(ViewContentBase view)
        {
            TabItem tab = tabs.Items.OfType<TabItem>().FirstOrDefault(p => p.Tag == view);
            if (tab == null)
            {
                ViewContentCollection.Add(view);
                tab = new TabItem { Header = view.TitleText, Content = view.Control, Tag = view };
                tabs.Items.Add(tab);
            }
            tabs.SelectedItem = tab;
        }
    }
}

namespace JALLATIX.EIVS.CoreService
{
    public static class LogService
    {
        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Error(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Exceptions
{
    public class IVSException : Exception
    {
        public IVSException(string message)
            : base(message)
        {
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Services
{
    /// <summary>
    /// The language strings. An add-in ships a XAML resource dictionary of strings as an embedded resource
    /// named "...{add-in name}.xaml"; merging it makes its keys readable here and, in a running application,
    /// through DynamicResource.
    /// </summary>
    public class ResourcesService
    {
        private static readonly ResourceDictionary Languages = new ResourceDictionary();

        public static void MergeLanguageByAddInNames(string addInName, bool overwrite)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(p => !p.IsDynamic))
            {
                foreach (string name in assembly.GetManifestResourceNames().Where(p => p.EndsWith("." + addInName + ".xaml")))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    {
                        var dictionary = (ResourceDictionary)XamlReader.Load(stream);
                        foreach (object key in dictionary.Keys)
                        {
                            if (overwrite || !Languages.Contains(key)) Languages[key] = dictionary[key];
                        }
                    }
                }
            }
            if (Application.Current != null && !Application.Current.Resources.MergedDictionaries.Contains(Languages))
            {
                Application.Current.Resources.MergedDictionaries.Add(Languages);
            }
        }

        /// <summary>The text for the key, or the key itself when no language file holds it.</summary>
        public static string FindLanguageResource(string key)
        {
            return Languages.Contains(key) ? Languages[key] as string : key;
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Utils
{
    /// <summary>The same language service, under the namespace that the view models import.</summary>
    public class ResourcesService : Services.ResourcesService
    {
    }
}

namespace JALLATIX.EIVS.CoreService.Extensions
{
    using JALLATIX.EIVS.CoreService.Services;

    public static class StringExtensions
    {
        public static string FindResource(this string key)
        {
            return ResourcesService.FindLanguageResource(key);
        }

        /// <summary>The text of an enum value, under the key "EnumType.Value" (or "Value" alone).</summary>
        public static string FindResource(this Enum value, bool withTypeName)
        {
            return ResourcesService.FindLanguageResource(withTypeName ? value.GetType().Name + "." + value : value.ToString());
        }
    }

    public static class DispatcherExtensions
    {
        /// <summary>Runs the action at once on the dispatcher's thread, or waits for it there from any other.</summary>
        public static void CheckAndInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
