using System.Linq;
using JALLATIX.CU.CameraManagement.ViewModel;
using JALLATIX.CU.Common.ViewModel;
using Xunit;

namespace JALLATIX.CU.CameraManagement.Tests
{
    public class TreeTests
    {
        [Fact]
        public void LoadInfoGivesDomainsWithTheirGroups()
        {
            var tree = new CameraTreeViewViewModel();
            tree.LoadInfo();
            Assert.Equal(new[] { "Headquarters", "Branch office" }, tree.RootDataSource.Select(p => p.DisplayText));
        }
    }
}
