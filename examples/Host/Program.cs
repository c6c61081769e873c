using System;
using System.Windows;
using JALLATIX.CU.CameraManagement;
using JALLATIX.EIVS.Framework;

namespace Host
{
    /// <summary>
    /// Does what the host client does for the plug-in: sets its desktop, runs the plug-in's menu command and
    /// shows the grouping panel that the host reads from GroupingCameraViewContent.Control.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            application.Startup += (sender, e) =>
            {
                var desktop = new Desktop { Title = "Host", Width = 1100, Height = 700 };
                DesktopHelper.Desktop = desktop;
                application.MainWindow = desktop;
                new CommandWrapper().Run();
                desktop.ShowView(new GroupingCameraViewContent { ViewName = "GroupingCameraViewContent", TitleText = "Grouping" });
                desktop.Show();
            };
            application.Run();
        }
    }
}
