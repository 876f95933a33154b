using System;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the view models that show an item in a staged project view: an id, a display
    /// name, the stage view context it follows and its visibility. The item is visible when it is
    /// explicitly visible (the user's choice) or implicitly visible (a subclass rule, such as
    /// being selected).
    /// </summary>
    public abstract class LORRAVIAViewModel : PropertyChangedRaiser, IComparable, IRFCProperty
    {
        private StagedProjectViewContext _stageContext;
        private bool _isExplicitlyVisible = true;

        protected LORRAVIAViewModel(string uid, string name, StagedProjectViewContext stageContext)
        {
            UID = uid;
            Name = name;
            StageContext = stageContext;
        }

        protected LORRAVIAViewModel(string uid, StagedProjectViewContext stageContext) : this(uid, null, stageContext)
        {
        }

        protected LORRAVIAViewModel(StagedProjectViewContext stageContext) : this(null, null, stageContext)
        {
        }

        /// <summary>
        /// The id of the viewed item.
        /// </summary>
        public string UID { get; protected set; }

        /// <summary>
        /// The name shown for the viewed item.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The stage view context the view model follows; its property changes reach
        /// <see cref="OnStageContextChanged"/>.
        /// </summary>
        public StagedProjectViewContext StageContext
        {
            get { return _stageContext; }
            protected set
            {
                if (_stageContext == value)
                    return;
                if (_stageContext != null)
                    _stageContext.PropertyChanged -= OnStageContextChanged;
                _stageContext = value;
                if (_stageContext != null)
                    _stageContext.PropertyChanged += OnStageContextChanged;
            }
        }

        /// <summary>
        /// Whether the user has made the item visible.
        /// </summary>
        public virtual bool IsExplicitlyVisible
        {
            get { return _isExplicitlyVisible; }
            set
            {
                if (_isExplicitlyVisible != value)
                {
                    _isExplicitlyVisible = value;
                    RaisePropertyChanged(nameof(IsExplicitlyVisible), !value, value);
                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }

        /// <summary>
        /// Whether a rule of the view model shows the item even when it is not explicitly visible.
        /// </summary>
        public virtual bool IsImplicitlyVisible => false;

        /// <summary>
        /// Whether the item is shown.
        /// </summary>
        public virtual bool IsVisible => IsExplicitlyVisible || IsImplicitlyVisible;

        /// <summary>
        /// The property tree shown for the view model; a view model has none of its own.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            return null;
        }

        /// <summary>
        /// Detaches the view model from what it listens to, when it is no longer shown.
        /// </summary>
        public virtual void detach()
        {
            disconnectListeners();
        }

        /// <summary>
        /// Unhooks the event handlers the view model hooked.
        /// </summary>
        protected virtual void disconnectListeners()
        {
            if (_stageContext != null)
                _stageContext.PropertyChanged -= OnStageContextChanged;
        }

        /// <summary>
        /// View models sort by their UID.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is LORRAVIAViewModel other)
                return string.CompareOrdinal(UID, other.UID);
            return string.CompareOrdinal(UID, obj?.ToString());
        }

        /// <summary>
        /// Called when a property of the stage view context changes, such as the current stage.
        /// </summary>
        protected virtual void OnStageContextChanged(object sender, PropertyChangedEventArgs args)
        {
        }
    }
}
