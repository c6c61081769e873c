/*
 * Wraps one VideoInChanInfo as a camera tree node, exposing its name, an edit buffer and device
 * details for binding, and deriving its device type from the camera type. VideoItemComparer orders
 * such nodes by CameraCode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Extensions;

namespace JALLATIX.CU.CameraManagement.ViewModel
{
    public class VideoTreeItemViewModel : CameraTreeItemViewModel
    {
        public string RealCameraName
        {
            // Returns empty when no entity is set; the setter needs an entity and raises no change
            // notification.
            get { return this.Entity == null ? string.Empty : this.Entity.RealCameraName; }
            set 
            {
                if (value != null && this.Entity.RealCameraName == value)
                    return;
                this.Entity.RealCameraName = value;
            }
        }

        /// <summary>
        /// Reads and writes the same RealCameraName as the property above, but this setter
        /// notifies, and only for DisplayText.
        /// </summary>
        public override string DisplayText
        {
            get { return this.Entity.RealCameraName; }
            set
            {
                this.Entity.RealCameraName = value;
                NotifyPropertyChanged(() => DisplayText);
            }
        }


        /// <summary>
        /// Separate from the entity's name; setting it changes nothing on the entity.
        /// </summary>
        private string _editText;

        /// <summary>
        /// 用于编辑的Text.
        /// </summary>
        public string EditText
        {
            get { return _editText; }
            set
            {
                // Equal values return early, so no change notification fires.
                if (_editText == value)
                {
                    return;
                }
                _editText = value;
                NotifyPropertyChanged(() => EditText);
            }
        }

        /// <summary>
        /// 摄像机的创建时间
        /// </summary>
        public string DevCreateTime
        {
            get
            {
                if (this.Entity != null)
                    return this.Entity.DevCreateTime;
                return string.Empty;
            }
        }
        /// <summary>
        /// 摄像机类型
        /// </summary>
        public string CameraTypeName
        {
            // Localized text looked up from the camera type.
            get { return Entity.CameraType.FindResource(true); }
        }
        /// <summary>
        /// 摄像机厂商
        /// </summary>
        public string VendorName
        {
            get
            {
                return this.Entity.DevVendorType;
            }
        }
        /// <summary>
        /// 安装位置
        /// </summary>
        public string CameraLocation
        {
            get
            {
                return Entity.CameraLocation;
            }
        }
        /// <summary>
        /// 产品类型
        /// </summary>
        public string DevFormType
        {
            get
            {
                return Entity.DevFormType.ToString();
            }
        }
        /// <summary>
        /// 产品型号
        /// </summary>
        public string DevModelType
        {
            get
            {
                return Entity.DevModelType;
            }
        }

        public VideoTreeItemViewModel(VideoInChanInfo entity)
            : base(entity)
        {
        }
        public VideoTreeItemViewModel()
        {
        }
        public override object EntityObject
        {
            get
            {
                return Entity;
            }
            set
            {
                // An object that is not a VideoInChanInfo leaves Entity null.
                Entity = value as VideoInChanInfo;
            }
        }
        public override string DisplayTypeName
        {
            get
            {
                // Text comes from the derived DeviceType; assignments are ignored.
                return this.DeviceType.FindResource(true);
            }
            set { }
        }
        public override DevEnum DeviceType
        {
            get
            {
                // Camera types map onto DevEnum with an offset of 20, e.g. a CameraType whose
                // integer value is 1 gives DevEnum value 21; the setter ignores assignments.
                return (DevEnum)((int)this.CameraType + 20);
            }
            set { }
        }
    }
    public class VideoItemComparer : IComparer<CameraTreeItemViewModel>
    {
        /// <summary>
        /// One shared instance, exposed through Comparer.
        /// </summary>
        static readonly VideoItemComparer StaticComparer = new VideoItemComparer();
        internal static VideoItemComparer Comparer
        {
            get { return StaticComparer; }
        }
        public int Compare(CameraTreeItemViewModel x, CameraTreeItemViewModel y)
        {
            // Culture-sensitive comparison of CameraCode only, so display names do not affect the
            // order.
            return string.Compare(x.CameraCode, y.CameraCode, StringComparison.CurrentCulture);
        }

    }
}
