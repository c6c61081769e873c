/*
 * Integration tests for the camera management tree, run against the data store named below. They
 * load domains and groups, look groups up by code, rebuild the tree on refresh, run a name search
 * and expand to each match, and add a group after the load. Events and callbacks on the tree are
 * used to observe state while loading and searching.
 */
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.CameraManagement.ViewModel;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using Xunit;

namespace JALLATIX.CU.CameraManagement.Tests
{
    /// <summary>The management tree on the stand-in store (stubs/JALLATIX.CU.Common/Data/platform.xml).</summary>
    public class TreeTests
    {
        private static IEnumerable<string> Names(IEnumerable<TreeItemBase> items)
        {
            return items.Select(p => p.DisplayText);
        }

        [Fact]
        public void LoadInfoGivesDomainsWithTheirGroupsAndRefreshCameraListReloadsThem()
        {
            var tree = new CameraTreeViewViewModel();
            bool loadedWhileRefreshBlocked = false;
            // Captures whether refresh was blocked at the moment DataLoaded fired; the later
            // assert shows it is enabled again once loading ends.
            tree.DataLoaded += (s, e) => loadedWhileRefreshBlocked = !tree.CanRefreshData;

            tree.LoadInfo();

            Assert.True(loadedWhileRefreshBlocked);
            Assert.True(tree.CanRefreshData);
            Assert.Equal(new[] { "Headquarters", "Branch office" }, Names(tree.RootDataSource));
            TreeItemBase headquarters = tree.RootDataSource[0];
            // The empty group "Parking" stays; the other domain's group "Partner site" is left out.
            Assert.Equal(new[] { "Building A", "Parking" }, Names(headquarters.Children));
            Assert.Equal(new[] { "Floor 1", "Floor 2" }, Names(headquarters.Children[0].Children));
            Assert.Equal(new[] { "Lobby" }, Names(tree.RootDataSource[1].Children));
            // Lookup is by group code; an unknown code yields null rather than throwing.
            Assert.Same(headquarters.Children[0].Children[1], tree.GetDeviceGroup("G3"));
            Assert.Null(tree.GetDeviceGroup("X1"));

            tree.RefreshCameraList();

            Assert.Equal(new[] { "Headquarters", "Branch office" }, Names(tree.RootDataSource));
            // Refresh builds new row objects, and the code lookup then returns the new rows, not
            // the old ones.
            Assert.NotSame(headquarters, tree.RootDataSource[0]);
            Assert.Same(tree.RootDataSource[0].Children[0], tree.GetDeviceGroup("G1"));
        }

        [Fact]
        public void ASearchShowsTheMatchesUnderTheirGroupsAndExpandsToEach()
        {
            var tree = new CameraTreeViewViewModel();
            var expanded = new List<string>();
            // Records parent and name together, so that the two cameras both named Stairs can be
            // told apart.
            tree.ExpandToRow = p => expanded.Add(p.Parent.DisplayText + "/" + p.DisplayText);
            // Expanding from DataLoaded means it runs only after the search results have filled
            // the tree.
            tree.DataLoaded += (s, e) => tree.ExpandSearchedItems();
            var query = new PageInfo { FromIndex = 1, ToIndex = 1024, QueryCondition = new QueryCondition() };
            // The value "STA" is expected to match both "Stairs" cameras.
            query.QueryCondition.QueryFieldList.Add(new QueryField { Field = "DevName", QueryType = Entity.Enums.QueryType.Like, Value = "STA" });

            tree.QuerySubDevInGreatNet(new DevSearchParamEntity { DomainCode = string.Empty, GroupID = string.Empty, PageInfo = query }, null);

            // Only branches that hold a match survive; Branch office and Parking are dropped.
            Assert.Equal(new[] { "Headquarters" }, Names(tree.RootDataSource));
            Assert.Equal(new[] { "Building A" }, Names(tree.RootDataSource[0].Children));
            Assert.Equal(new[] { "Floor 1/Stairs", "Floor 2/Stairs" }, expanded.OrderBy(p => p));
        }

        [Fact]
        public void AGroupAddedAfterTheLoadIsFoundByItsCode()
        {
            var tree = new CameraTreeViewViewModel();
            tree.LoadInfo();
            var added = new DeviceGroupItem(new DeviceGroupEntity { GroupCode = "N9", GroupName = "Group1", DomainCode = "D1" });

            // Adding the group also registers it under its code, so the lookup used by
            // GetDeviceGroup finds it.
            tree.AddGroupItem(added);

            Assert.Same(added, tree.GetDeviceGroup("N9"));
        }
    }
}
