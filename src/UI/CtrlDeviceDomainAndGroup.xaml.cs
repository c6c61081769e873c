/*
 * Opens a window bound to a DeviceDomainAndGroupViewModel, which is built from the domain code
 * passed to its constructor.
 */
using JALLATIX.CU.CameraManagement.ViewModel;
using JALLATIX.CU.Common.UI;

using System.Windows;
using System.Windows.Controls;

namespace JALLATIX.CU.CameraManagement.UI
{
    /// <summary>
    /// CtrlDeviceDomainAndGroup.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlDeviceDomainAndGroup : BaseWindow
    {
        #region Private Members

        readonly DeviceDomainAndGroupViewModel deviceDomainAndGroupViewModel;

        #endregion Private Members

        #region Construction

        public CtrlDeviceDomainAndGroup(string domainCode)
        {
            InitializeComponent();
            deviceDomainAndGroupViewModel = new DeviceDomainAndGroupViewModel(domainCode);
            // DataContext is set only after the view model exists, so the XAML bindings resolve
            // against it. The readonly field keeps that same instance for the window's lifetime.
            DataContext = deviceDomainAndGroupViewModel;
        }

        #endregion Construction
    }
}
