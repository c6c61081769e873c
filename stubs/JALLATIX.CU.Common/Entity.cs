// Stand-in for the host's entity library (JALLATIX.CU.Entity): the data objects and enums that the
// platform server, the business layer and the plug-in pass around.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace JALLATIX.CU.Entity.Enums
{
    public enum CameraType { All, Fixed, Ptz, Dome, Track }

    /// <summary>Device kinds; the camera types sit 20 above their CameraType values.</summary>
    public enum DevEnum
    {
        MainDevice = 1,
        Camera = 20,
        FixedCamera = 21,
        PtzCamera = 22,
        DomeCamera = 23,
        TrackCamera = 24
    }

    public enum OnlineStatueType { All, Online, Offline }

    public enum IVSDeviceType { VideoIn, Camera }

    public enum QueryType { Equal, Like }
}

namespace JALLATIX.CU.Entity.DTO
{
    using JALLATIX.CU.Entity.Enums;

    /// <summary>A camera (video input channel) in one place of the tree: a group, or the domain root ("0").</summary>
    public class VideoInChanInfo
    {
        public string CameraCode { get; set; }
        public string DomainCode { get; set; }
        public string GroupCode { get; set; }
        public string RealCameraName { get; set; }
        public CameraType CameraType { get; set; }
        public string DevVendorType { get; set; }
        public string CameraLocation { get; set; }
        public string DevIP { get; set; }
        public OnlineStatueType IsOnline { get; set; }
        public bool IsExDomain { get; set; }
        public string DevCreateTime { get; set; }
        public string DevFormType { get; set; }
        public string DevModelType { get; set; }
    }

    public class DomainEntity
    {
        public DomainEntity()
        {
            Children = new List<DeviceGroupEntity>();
        }

        public string DomainCode { get; set; }
        public string DomainName { get; set; }

        public List<DeviceGroupEntity> Children { get; set; }
    }

    /// <summary>A camera group; a top-level group has the parent code "0".</summary>
    public class DeviceGroupEntity : IComparable<DeviceGroupEntity>
    {
        public DomainEntity domain;

        public DeviceGroupEntity()
        {
            ChildrenGroup = new List<DeviceGroupEntity>();
        }

        public string GroupCode { get; set; }
        public string GroupName { get; set; }
        public string DomainCode { get; set; }
        public string ParentCode { get; set; }
        public string GroupRemark { get; set; }
        public bool IsExDomain { get; set; }
        public DeviceGroupEntity Parent { get; set; }
        public List<DeviceGroupEntity> ChildrenGroup { get; set; }

        public DomainEntity Domain
        {
            get { return domain; }
        }

        /// <summary>The parent's code under the name that moves use.</summary>
        public string ParentGroupID
        {
            get { return ParentCode; }
            set { ParentCode = value; }
        }

        public int CompareTo(DeviceGroupEntity other)
        {
            return string.Compare(GroupName, other.GroupName, StringComparison.CurrentCulture);
        }
    }

    public class MainDevice
    {
    }

    public class Vender
    {
        public string VenderName { get; set; }
        public List<MainDevice> MainList { get; set; }
        public bool IsAll { get; set; }
    }

    public class QueryField
    {
        public string Field { get; set; }
        public QueryType QueryType { get; set; }
        public string Value { get; set; }
    }

    public class QueryCondition
    {
        public QueryCondition()
        {
            QueryFieldList = new List<QueryField>();
        }

        public List<QueryField> QueryFieldList { get; set; }
    }

    public class PageInfo
    {
        public int PageSize { get; set; }
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
        public QueryCondition QueryCondition { get; set; }
    }

    public class DevSearchParamEntity
    {
        public string DomainCode { get; set; }
        public int GetDomainType { get; set; }
        public string GroupID { get; set; }
        public PageInfo PageInfo { get; set; }
    }

    /// <summary>The search fields of the camera management screen; a device IP that is set must be an IPv4 address.</summary>
    public class DevSearchEntity : IDataErrorInfo
    {
        public string CameraName { get; set; }
        public CameraType CamType { get; set; }
        public Vender DevVender { get; set; }
        public string Position { get; set; }
        public OnlineStatueType OnlineStatue { get; set; }
        public string DeviceIP { get; set; }

        /// <summary>True while every field holds its reset value: no condition is set.</summary>
        public bool IsReseted
        {
            get
            {
                return string.IsNullOrEmpty(CameraName) && CamType == CameraType.All
                    && (DevVender == null || DevVender.IsAll) && string.IsNullOrEmpty(Position)
                    && OnlineStatue == OnlineStatueType.All && string.IsNullOrEmpty(DeviceIP);
            }
        }

        public string Error
        {
            get { return this["DeviceIP"]; }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName != "DeviceIP" || string.IsNullOrEmpty(DeviceIP)) return null;
                string[] parts = DeviceIP.Split('.');
                byte part;
                return parts.Length == 4 && parts.All(p => byte.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out part))
                    ? null
                    : "The device IP is not an IPv4 address.";
            }
        }
    }
}
