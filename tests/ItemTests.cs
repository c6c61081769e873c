/*
 * Unit tests for single tree rows and dialogs, built from small entity objects with no loaded
 * store. Helper factories wrap entities in view-model rows, and the tests check sort order,
 * write-through renaming, camera type mapping and dialog results.
 */
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.CameraManagement.ViewModel;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using Xunit;

namespace JALLATIX.CU.CameraManagement.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Wraps a new group entity in a row; the flag sets IsExDomain, which the tree sort uses to
        /// rank other-domain groups ahead of the rest.
        /// </summary>
        private static DeviceGroupItem Group(string name, bool otherDomain = false)
        {
            return new DeviceGroupItem(new DeviceGroupEntity { GroupName = name, IsExDomain = otherDomain });
        }

        /// <summary>
        /// Camera rows default to a fixed camera, so only the PTZ test has to pass a type.
        /// </summary>
        private static VideoTreeItemViewModel Camera(string code, string name, CameraType type = CameraType.Fixed)
        {
            return new VideoTreeItemViewModel(new VideoInChanInfo { CameraCode = code, RealCameraName = name, CameraType = type });
        }

        [Fact]
        public void CompareItemPutsOtherDomainsGroupsThenGroupsThenCamerasEachByName()
        {
            var items = new List<TreeItemBase>
            {
                Camera("C1", "Yard"), Group("Stairs"), Camera("C2", "Gate"), Group("Zone", true), Group("Annex")
            };

            // Trace: Zone is an other-domain group, so it leads despite its name; Annex precedes
            // Stairs; the cameras come last as Gate then Yard.
            items.Sort(CameraTreeViewViewModel.CompareItem);

            Assert.Equal(new[] { "Zone", "Annex", "Stairs", "Gate", "Yard" }, items.Select(p => p.DisplayText));
        }

        [Fact]
        public void ACameraRowRenamesItsEntityAndMapsItsTypeAndOrdersByCode()
        {
            VideoTreeItemViewModel camera = Camera("C7", "Gate", CameraType.Ptz);
            var changed = new List<string>();
            camera.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The setter writes through to the entity's RealCameraName and raises exactly one
            // change notice, for DisplayText.
            camera.DisplayText = "North gate";

            Assert.Equal("North gate", camera.Entity.RealCameraName);
            Assert.Equal(new[] { "DisplayText" }, changed);
            Assert.Equal(DevEnum.PtzCamera, camera.DeviceType);
            var rows = new List<CameraTreeItemViewModel> { Camera("C9", "A"), camera, Camera("C1", "Z") };
            // The comparer orders by camera code only, so "Z" with C1 comes first and "A" with C9
            // comes last.
            rows.Sort(new VideoItemComparer());
            Assert.Equal(new[] { "C1", "C7", "C9" }, rows.Select(p => p.CameraCode));
        }

        [Fact]
        public void TheRemarkDialogClosesTrueOnOkAndFalseOnCancel()
        {
            var dialog = new DeviceGroupRemarkSettingViewModel(Group("Annex"));

            // Both commands set DialogResult on the same instance, so running Cancel after OK
            // overwrites true with false.
            dialog.OKCommand.Execute(null);
            Assert.True(dialog.DialogResult);

            dialog.CancelCommand.Execute(null);
            Assert.False(dialog.DialogResult);
        }
    }
}
