// Stand-in for the host's business layer (JALLATIX.CU.CommonBusiness) and the camera management business
// layer (JALLATIX.CU.CameraManagementBusiness): each call goes to the stand-in platform server.
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.CoreService.Exceptions;

namespace JALLATIX.CU.CommonBusiness.TreeView
{
    /// <summary>The device groups that the client keeps, shared by every tree.</summary>
    public class DeviceTreeBusiness
    {
        static DeviceTreeBusiness()
        {
            DeviceGroupList = new List<DeviceGroupEntity>();
            ExceptionDomains = new Dictionary<string, IVSException>();
        }

        public static List<DeviceGroupEntity> DeviceGroupList { get; private set; }

        public static Dictionary<string, IVSException> ExceptionDomains { get; private set; }

        internal static void Load()
        {
            List<DeviceGroupEntity> groups = PlatformServer.Groups();
            lock (DeviceGroupList)
            {
                DeviceGroupList.Clear();
                DeviceGroupList.AddRange(groups);
                ExceptionDomains.Clear();
            }
        }

        internal static void Clear()
        {
            lock (DeviceGroupList)
            {
                DeviceGroupList.Clear();
                ExceptionDomains.Clear();
            }
        }
    }
}

namespace JALLATIX.CU.CommonBusiness.Device
{
    public class DeviceManageBusiness
    {
        public List<DomainEntity> GetDomainInfoInTree()
        {
            return PlatformServer.Domains();
        }

        public void RenameCamera(string cameraCode, string newName)
        {
            PlatformServer.RenameCamera(cameraCode, newName);
        }

        public void AddCameraListToGroup(string domainCode, List<VideoInChanInfo> cameras, string groupCode)
        {
            PlatformServer.AddCameras(domainCode, cameras, groupCode);
        }

        /// <summary>Takes each camera out of the group that its GroupCode names.</summary>
        public void DeleteCameraListFromGroup(string domainCode, List<VideoInChanInfo> cameras)
        {
            PlatformServer.RemoveCameras(cameras.Where(p => p.DomainCode == domainCode));
        }
    }

    public static class DeviceTemplateBusiness
    {
        public static List<Vender> GetVenderList()
        {
            return PlatformServer.VendorNames().Select(p => new Vender { VenderName = p, MainList = new List<MainDevice>() }).ToList();
        }
    }
}

namespace JALLATIX.CU.CameraManagementBusiness
{
    public class CameManagementBusiness
    {
        /// <summary>Drops the groups kept on the client, so that the next load reads them from the server.</summary>
        public void ClearData()
        {
            DeviceTreeBusiness.Clear();
        }

        public DeviceGroupEntity GetNewDevGroup(DeviceGroupEntity parent, string name)
        {
            DeviceGroupEntity group = PlatformServer.AddGroup(parent.DomainCode, parent.GroupCode, name);
            group.domain = parent.Domain;
            group.Parent = parent;
            parent.ChildrenGroup.Add(group);
            return group;
        }

        public DeviceGroupEntity GetNewDevGroup(DomainEntity domain, string name)
        {
            DeviceGroupEntity group = PlatformServer.AddGroup(domain.DomainCode, "0", name);
            group.domain = domain;
            domain.Children.Add(group);
            return group;
        }

        public void RenameGroup(string domainCode, string groupCode, string parentCode, string newName)
        {
            PlatformServer.RenameGroup(domainCode, groupCode, newName);
        }

        public void DeleteGroupAndDeviceList(List<DeviceGroupEntity> groups, List<VideoInChanInfo> cameras)
        {
            PlatformServer.DeleteGroupsAndCameras(groups, cameras);
        }

        public string ShowDeviceGroupRemark(DeviceGroupEntity group)
        {
            return PlatformServer.Remark(group.DomainCode, group.GroupCode);
        }

        public void RemarkDeviceGroup(DeviceGroupEntity group)
        {
            PlatformServer.SetRemark(group.DomainCode, group.GroupCode, group.GroupRemark);
        }

        public void MoveDeviceGroup(string domainCode, string groupCode, string targetGroupCode)
        {
            PlatformServer.MoveGroup(domainCode, groupCode, targetGroupCode);
        }
    }
}
