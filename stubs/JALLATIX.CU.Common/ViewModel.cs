// Stand-in for the host's view-model library (JALLATIX.CU.Common.ViewModel, ViewModelSupport): the view-model
// base, the tree items and the shared device tree. These use no WPF type but the dispatcher priority that
// DomainTreeViewModel takes, so that they run outside a WPF application too.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;

namespace ViewModelSupport
{
    public static class DataModelBuilder
    {
        /// <summary>
        /// The host wraps a model in a proxy that raises its property changes; the stand-in hands the model back,
        /// which the views bind to as it is.
        /// </summary>
        public static T CreateModelProxy<T>(T model)
        {
            return model;
        }
    }
}

namespace JALLATIX.CU.Common.ViewModel
{
    public interface IValidateView
    {
        bool GetValidationErrors(bool showMessage);
    }

    /// <summary>View-model base: property values kept by name, with change notification.</summary>
    public abstract class IVSViewModelBase : INotifyPropertyChanged
    {
        private static readonly IValidateView NoView = new ValidNoView();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private IValidateView validateView;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The view bound to this view model; without one, no field is invalid.</summary>
        public IValidateView IValidateView
        {
            get { return validateView ?? NoView; }
            set { validateView = value; }
        }

        protected T Get<T>(Expression<Func<T>> property)
        {
            object value;
            return values.TryGetValue(NameOf(property), out value) ? (T)value : default(T);
        }

        protected void Set<T>(Expression<Func<T>> property, T value)
        {
            string name = NameOf(property);
            object old;
            if (values.TryGetValue(name, out old) && Equals(old, value)) return;
            values[name] = value;
            NotifyPropertyChanged(property);
        }

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(NameOf(property)));
        }

        private static string NameOf(LambdaExpression property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }

        private class ValidNoView : IValidateView
        {
            public bool GetValidationErrors(bool showMessage)
            {
                return false;
            }
        }
    }

    public class ObservableCollectionAdv<T> : ObservableCollection<T>
    {
    }

    public abstract class TreeItemBase : IVSViewModelBase
    {
        public TreeItemBase Parent { get; set; }

        /// <summary>The child items; null for an item that can hold none (a camera).</summary>
        public ObservableCollectionAdv<TreeItemBase> Children { get; protected set; }

        public abstract string DisplayText { get; set; }
    }

    public abstract class TreeItemViewModelBase : TreeItemBase
    {
        public virtual object EntityObject { get; set; }
    }

    public class DomainTreeItem : TreeItemViewModelBase
    {
        public DomainTreeItem(DomainEntity entity)
        {
            Entity = entity;
            Children = new ObservableCollectionAdv<TreeItemBase>();
        }

        public DomainEntity Entity { get; set; }

        public override string DisplayText
        {
            get { return Entity.DomainName; }
            set { Entity.DomainName = value; }
        }
    }

    public class DeviceGroupItem : TreeItemViewModelBase
    {
        public DeviceGroupItem(DeviceGroupEntity entity)
        {
            Entity = entity;
            Children = new ObservableCollectionAdv<TreeItemBase>();
        }

        public DeviceGroupEntity Entity { get; set; }

        /// <summary>The depth below the domain: 1 for a top-level group.</summary>
        public int TreeLevel
        {
            get
            {
                var parent = Parent as DeviceGroupItem;
                return parent == null ? 1 : parent.TreeLevel + 1;
            }
        }

        public override string DisplayText
        {
            get { return Entity.GroupName; }
            set
            {
                Entity.GroupName = value;
                NotifyPropertyChanged(() => DisplayText);
            }
        }
    }

    public class CameraTreeItemViewModel : TreeItemViewModelBase
    {
        public CameraTreeItemViewModel()
        {
        }

        public CameraTreeItemViewModel(VideoInChanInfo entity)
        {
            Entity = entity;
        }

        public VideoInChanInfo Entity { get; set; }

        public string CameraCode
        {
            get { return Entity.CameraCode; }
        }

        public CameraType CameraType
        {
            get { return Entity.CameraType; }
        }

        public Dictionary<string, bool> CheckDictionary { get; set; }

        public override string DisplayText
        {
            get { return Entity.RealCameraName; }
            set { Entity.RealCameraName = value; }
        }

        public virtual string DisplayTypeName { get; set; }

        public virtual DevEnum DeviceType { get; set; }
    }

    public class DeviceTreeDataProvider<TEntity, TItem>
    {
        public List<TItem> ItemsList { get; } = new List<TItem>();
    }

    public class DomainTreeViewModel : IVSViewModelBase
    {
        public DomainTreeViewModel()
        {
            RootDataSource = new ObservableCollectionAdv<TreeItemBase>();
        }

        public ObservableCollectionAdv<TreeItemBase> RootDataSource { get; private set; }

        /// <summary>Runs the update on the current thread's dispatcher, waiting for it when asked.</summary>
        protected void StartDataUpdate(Action update, bool wait, DispatcherPriority priority)
        {
            if (wait)
            {
                Dispatcher.CurrentDispatcher.Invoke(update, priority);
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(update, priority);
            }
        }
    }

    public static class DeviceTreeViewModel
    {
        /// <summary>Reads the device groups from the server when asked to, or when none are kept yet.</summary>
        public static void LoadDataSource(bool reload)
        {
            if (reload || DeviceTreeBusiness.DeviceGroupList.Count == 0)
            {
                DeviceTreeBusiness.Load();
            }
        }
    }
}
