// Stand-in for the video platform server that the business layer talks to: one in-memory store, loaded
// from the data file Data/platform.xml, that every business call reads or changes. Errors come back as
// IVSException, as the server's answers do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Exceptions;

namespace JALLATIX.CU.CommonBusiness
{
    internal static class PlatformServer
    {
        private const string Root = "0";

        private class StoredGroup
        {
            public string Code, Domain, Parent, Name, Remark;
            public bool ExDomain;
        }

        private class StoredCamera
        {
            public string Code, Domain, Name, Vendor, Location, Ip;
            public CameraType Type;
            public bool Online;
            public List<string> Places;
        }

        private static readonly object Gate = new object();
        private static readonly List<string> Vendors = new List<string>();
        private static readonly List<DomainEntity> DomainList = new List<DomainEntity>();
        private static readonly List<StoredGroup> GroupList = new List<StoredGroup>();
        private static readonly List<StoredCamera> CameraList = new List<StoredCamera>();
        private static int nextGroup;

        static PlatformServer()
        {
            XElement data;
            using (var stream = typeof(PlatformServer).Assembly.GetManifestResourceStream("platform.xml"))
            {
                data = XElement.Load(stream);
            }
            Vendors.AddRange(data.Elements("vendor").Select(p => (string)p.Attribute("name")));
            DomainList.AddRange(data.Elements("domain").Select(p => new DomainEntity
            {
                DomainCode = (string)p.Attribute("code"),
                DomainName = (string)p.Attribute("name")
            }));
            GroupList.AddRange(data.Elements("group").Select(p => new StoredGroup
            {
                Code = (string)p.Attribute("code"),
                Domain = (string)p.Attribute("domain"),
                Parent = (string)p.Attribute("parent"),
                Name = (string)p.Attribute("name"),
                Remark = (string)p.Attribute("remark") ?? string.Empty,
                ExDomain = (bool?)p.Attribute("exdomain") ?? false
            }));
            CameraList.AddRange(data.Elements("camera").Select(p => new StoredCamera
            {
                Code = (string)p.Attribute("code"),
                Domain = (string)p.Attribute("domain"),
                Places = ((string)p.Attribute("places")).Split(' ').ToList(),
                Name = (string)p.Attribute("name"),
                Type = (CameraType)Enum.Parse(typeof(CameraType), (string)p.Attribute("type")),
                Vendor = (string)p.Attribute("vendor"),
                Location = (string)p.Attribute("location"),
                Ip = (string)p.Attribute("ip"),
                Online = (bool)p.Attribute("online")
            }));
        }

        public static List<string> VendorNames()
        {
            lock (Gate) return Vendors.ToList();
        }

        public static List<DomainEntity> Domains()
        {
            lock (Gate) return DomainList.Select(p => new DomainEntity { DomainCode = p.DomainCode, DomainName = p.DomainName }).ToList();
        }

        /// <summary>Every group, linked to its parent group, its children and its domain.</summary>
        public static List<DeviceGroupEntity> Groups()
        {
            lock (Gate)
            {
                Dictionary<string, DomainEntity> domains = Domains().ToDictionary(p => p.DomainCode);
                List<DeviceGroupEntity> groups = GroupList.Select(p => ToEntity(p, domains[p.Domain])).ToList();
                Dictionary<string, DeviceGroupEntity> byCode = groups.ToDictionary(p => p.GroupCode);
                foreach (DeviceGroupEntity group in groups)
                {
                    DeviceGroupEntity parent;
                    if (byCode.TryGetValue(group.ParentCode, out parent))
                    {
                        group.Parent = parent;
                        parent.ChildrenGroup.Add(group);
                    }
                    else
                    {
                        group.domain.Children.Add(group);
                    }
                }
                return groups;
            }
        }

        /// <summary>The cameras that stand directly in a group, or at the domain root for "0".</summary>
        public static List<VideoInChanInfo> Cameras(string domainCode, string groupCode)
        {
            lock (Gate)
            {
                return CameraList.Where(p => p.Domain == domainCode && p.Places.Contains(groupCode))
                                 .Select(p => ToEntity(p, groupCode)).ToList();
            }
        }

        /// <summary>
        /// The camera places that meet every condition (Like: contains, any case; Equal: the same text), in
        /// one domain and group or in all when they are empty, cut to the page's FromIndex..ToIndex (from 1).
        /// </summary>
        public static List<VideoInChanInfo> Query(DevSearchParamEntity param)
        {
            lock (Gate)
            {
                IEnumerable<VideoInChanInfo> places = CameraList
                    .Where(p => string.IsNullOrEmpty(param.DomainCode) || p.Domain == param.DomainCode)
                    .SelectMany(p => p.Places.Select(place => ToEntity(p, place)))
                    .Where(p => string.IsNullOrEmpty(param.GroupID) || p.GroupCode == param.GroupID);
                foreach (QueryField field in param.PageInfo.QueryCondition.QueryFieldList)
                {
                    Func<VideoInChanInfo, string> read = FieldReader(field.Field);
                    QueryField condition = field;
                    places = condition.QueryType == QueryType.Like
                        ? places.Where(p => (read(p) ?? string.Empty).IndexOf(condition.Value, StringComparison.OrdinalIgnoreCase) >= 0)
                        : places.Where(p => read(p) == condition.Value);
                }
                int from = Math.Max(param.PageInfo.FromIndex, 1);
                return places.Skip(from - 1).Take(param.PageInfo.ToIndex - from + 1).ToList();
            }
        }

        public static DeviceGroupEntity AddGroup(string domainCode, string parentCode, string name)
        {
            lock (Gate)
            {
                if (parentCode != Root) FindGroup(domainCode, parentCode);
                CheckFreeName(domainCode, parentCode, name, null);
                var group = new StoredGroup
                {
                    Code = "N" + (++nextGroup),
                    Domain = domainCode,
                    Parent = parentCode,
                    Name = name,
                    Remark = string.Empty
                };
                GroupList.Add(group);
                return ToEntity(group, null);
            }
        }

        public static void RenameGroup(string domainCode, string groupCode, string name)
        {
            lock (Gate)
            {
                StoredGroup group = FindGroup(domainCode, groupCode);
                CheckFreeName(domainCode, group.Parent, name, group);
                group.Name = name;
            }
        }

        public static void RenameCamera(string cameraCode, string name)
        {
            lock (Gate)
            {
                FindCamera(cameraCode).Name = name;
            }
        }

        public static string Remark(string domainCode, string groupCode)
        {
            lock (Gate) return FindGroup(domainCode, groupCode).Remark;
        }

        public static void SetRemark(string domainCode, string groupCode, string remark)
        {
            lock (Gate) FindGroup(domainCode, groupCode).Remark = remark ?? string.Empty;
        }

        public static void MoveGroup(string domainCode, string groupCode, string targetCode)
        {
            lock (Gate)
            {
                StoredGroup group = FindGroup(domainCode, groupCode);
                CheckFreeName(domainCode, targetCode, group.Name, group);
                group.Parent = targetCode;
            }
        }

        /// <summary>Deletes the groups with their subgroups, and takes the cameras out of the places they stand in.</summary>
        public static void DeleteGroupsAndCameras(IEnumerable<DeviceGroupEntity> groups, IEnumerable<VideoInChanInfo> cameras)
        {
            lock (Gate)
            {
                foreach (DeviceGroupEntity entity in groups)
                {
                    StoredGroup group = FindGroup(entity.DomainCode, entity.GroupCode);
                    foreach (StoredGroup deleted in Subtree(group).ToList())
                    {
                        GroupList.Remove(deleted);
                        CameraList.Where(p => p.Places.Contains(deleted.Code)).ToList().ForEach(p => Leave(p, deleted.Code));
                    }
                }
                RemoveCameras(cameras);
            }
        }

        public static void AddCameras(string domainCode, IEnumerable<VideoInChanInfo> cameras, string groupCode)
        {
            lock (Gate)
            {
                if (groupCode != Root) FindGroup(domainCode, groupCode);
                foreach (StoredCamera camera in cameras.Select(p => FindCamera(p.CameraCode)))
                {
                    if (!camera.Places.Contains(groupCode)) camera.Places.Add(groupCode);
                }
            }
        }

        /// <summary>Takes each camera out of the group that its GroupCode names ("0" or "0#" and the domain: the root).</summary>
        public static void RemoveCameras(IEnumerable<VideoInChanInfo> cameras)
        {
            lock (Gate)
            {
                foreach (VideoInChanInfo entity in cameras)
                {
                    Leave(FindCamera(entity.CameraCode), entity.GroupCode == "0#" + entity.DomainCode ? Root : entity.GroupCode);
                }
            }
        }

        /// <summary>A camera that leaves its last group stands at its domain root.</summary>
        private static void Leave(StoredCamera camera, string place)
        {
            camera.Places.Remove(place);
            if (camera.Places.Count == 0) camera.Places.Add(Root);
        }

        private static IEnumerable<StoredGroup> Subtree(StoredGroup group)
        {
            yield return group;
            foreach (StoredGroup child in GroupList.Where(p => p.Domain == group.Domain && p.Parent == group.Code).ToList())
            {
                foreach (StoredGroup p in Subtree(child)) yield return p;
            }
        }

        private static void CheckFreeName(string domainCode, string parentCode, string name, StoredGroup self)
        {
            if (GroupList.Any(p => p != self && p.Domain == domainCode && p.Parent == parentCode && p.Name == name))
            {
                throw new IVSException("A group of the same parent already has the name " + name + ".");
            }
        }

        private static StoredGroup FindGroup(string domainCode, string groupCode)
        {
            StoredGroup group = GroupList.FirstOrDefault(p => p.Domain == domainCode && p.Code == groupCode);
            if (group == null) throw new IVSException("The group " + groupCode + " does not exist.");
            return group;
        }

        private static StoredCamera FindCamera(string cameraCode)
        {
            StoredCamera camera = CameraList.FirstOrDefault(p => p.Code == cameraCode);
            if (camera == null) throw new IVSException("The camera " + cameraCode + " does not exist.");
            return camera;
        }

        private static Func<VideoInChanInfo, string> FieldReader(string field)
        {
            switch (field)
            {
                case "DevName": return p => p.RealCameraName;
                case "CameraType": return p => p.CameraType.ToString();
                case "DevVendorType": return p => p.DevVendorType;
                case "CameraLocation": return p => p.CameraLocation;
                case "IsOnline": return p => p.IsOnline.ToString();
                case "DevIP": return p => p.DevIP;
                default: throw new IVSException("Unknown query field " + field + ".");
            }
        }

        private static DeviceGroupEntity ToEntity(StoredGroup group, DomainEntity domain)
        {
            return new DeviceGroupEntity
            {
                GroupCode = group.Code,
                GroupName = group.Name,
                DomainCode = group.Domain,
                ParentCode = group.Parent,
                GroupRemark = group.Remark,
                IsExDomain = group.ExDomain,
                domain = domain
            };
        }

        private static VideoInChanInfo ToEntity(StoredCamera camera, string place)
        {
            StoredGroup group = GroupList.FirstOrDefault(p => p.Domain == camera.Domain && p.Code == place);
            return new VideoInChanInfo
            {
                CameraCode = camera.Code,
                DomainCode = camera.Domain,
                GroupCode = place,
                RealCameraName = camera.Name,
                CameraType = camera.Type,
                DevVendorType = camera.Vendor,
                CameraLocation = camera.Location,
                DevIP = camera.Ip,
                IsOnline = camera.Online ? OnlineStatueType.Online : OnlineStatueType.Offline,
                IsExDomain = group != null && group.ExDomain
            };
        }
    }
}
