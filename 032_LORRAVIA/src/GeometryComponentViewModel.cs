using devDept.Eyeshot.Entities;


namespace LORRAVIA
{
    /// <summary>
    /// A view model representation of a component of an RFC geometry entity (or its own entire entity, if the geometry is not compound)
    /// </summary>
    /// <remarks>
    /// <para>
    /// One GeometryComponentViewModel is created for each component of an RFCViewModel.
    /// Note that components refer to the constituent entitites contained in the geometry.
    /// This design concept allows accessing and restructuring geometry models as trees of ViewModels.
    /// </para>
    /// <para>
    /// By default, components are set to be equal to a given component of the entity, as provided by the geometry.
    /// However, when used in MVVM widgets, event handlers may alter/redefine such components by
    /// assigning different sub-entities to them.
    /// </para>
    /// </remarks>
    public class GeometryComponentViewModel : LORRAVIAViewModel, ISelectableEntityModel, ISelectableModel, IEntityContainer, IProxy<ISelectableModel>
    {
        #region public properties
        /// <summary>
        /// The entity being cached and/or viewed, if set
        /// </summary>
        public Entity Entity { get { return _entity; } }
        /// <summary>
        /// True if the entity is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Changes from the property carry this object as the context, which goes with the
                // selection event.
                setIsSelected(value, this);
            }
        }
        /// <summary>
        /// Occurs when IsSelected is changed
        /// </summary>
        public event ValueChangedEventHandler<bool> IsSelectedChangedEvent;
        /// <summary>
        /// True if the entity is highlighted
        /// </summary>
        /// 
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value != _isHighlighted)
                {
                    bool oldValue = _isHighlighted;
                    _isHighlighted = value;
                    IsHighlightedChangedEvent?.Invoke(this, new ValueChangedEventArgs<bool>(oldValue, value));
                    RaisePropertyChanged("IsHighlighted", !value, value);
                    this.CADProjectViewContext?.ViewportLayout?.InvalidateViewport();
                }
            }
        }
        /// <summary>
        /// Occurs when IsHighlighted is changed
        /// </summary>
        public event ValueChangedEventHandler<bool> IsHighlightedChangedEvent;
        /// <summary>
        /// Gets the model with which this instance is associated
        /// </summary>
        /// <remarks>
        /// <para>
        /// This feature allows the implementation of proxy views, that is, views that serve as a substitute for others.
        /// </para>
        /// <para>
        /// The proxied subject is the view model itself by default, or the selection model of the
        /// parent geometry when its components are selected as a unit.
        /// </para>
        /// </remarks>
        public ISelectableModel ProxiedSubject
        {
            get
            {
                ISelectableModel output = this;
                // When the parent selects its components as a unit, picking any one component
                // stands for the parent's whole selection model.
                if(_geometryViewModel != null && _geometryViewModel.SelectComponentsAsUnit && _geometryViewModel.SelectionModel != null)
                {
                    output = _geometryViewModel.SelectionModel;
                }
                return output;
            }
        }

        /// <summary>
        /// The view-independent node being visualized, if any
        /// </summary>
        public virtual GeometryNode ViewIndependentNode { get { return null; } }

        /// <summary>
        /// The geometry view model to which this component is a subordinate, if defined
        /// </summary>
        public GeometryViewModel GeometryViewModel { get { return _geometryViewModel; } }

        /// <summary>
        /// The CAD project view context of this component
        /// </summary>
        public CADProjectViewContext CADProjectViewContext { get { return (CADProjectViewContext)base.StageContext; } }
        #endregion public properties

        #region Constructor
        /// <summary>
        /// Initializes an instance of this class for a given geometry entity
        /// </summary>
        /// <param name="uid">The UID of this component view model.</param>
        /// <param name="name">The string name to display for this ViewModel.</param>
        /// <param name="entity">The entity that is being visualized</param>
        /// <param name="geometryViewModel">The geometry view model to which this component belongs</param>
        public GeometryComponentViewModel(string uid, string name, Entity entity, GeometryViewModel geometryViewModel) : base(uid, name, geometryViewModel?.CADContext)
        {
            setEntity(entity);
            _geometryViewModel = geometryViewModel;
        }
        #endregion Constructor

        #region private variables
        /// <summary>
        /// The variable for the public property <see cref="Entity"/>
        /// </summary>
        private Entity _entity;
        /// <summary>
        /// The variable for the public property <see cref="IsSelected"/>
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// The variable for the public property <see cref="IsHighlighted"/>
        /// </summary>
        private bool _isHighlighted;
        /// <summary>
        /// The geometry controller to which this component is a subordinate, if defined
        /// </summary>
        private GeometryViewModel _geometryViewModel;
        #endregion private variables

        #region utility functions
        /// <summary>
        /// Sets the entity of this object
        /// </summary>
        /// <param name="entity"></param>
        protected void setEntity(Entity entity)
        {
            _entity = entity;
            if(_entity != null)
            {
                // Points the entity back at this view model so that viewport picking can resolve
                // to it.
                _entity.EntityData = this;
            }
        }

        /// <summary>
        /// Sets the initial view state of this object
        /// </summary>
        public virtual void initializeViewState(bool isHighlighted, bool isSelected, bool isExplicitlyVisible)
        {
            // The fields are set directly so that starting values raise no events and do not
            // redraw; visibility goes through the property so the entity matches it.
            _isHighlighted = isHighlighted;
            _isSelected = isSelected;
            IsExplicitlyVisible = isExplicitlyVisible;
        }

        /// <summary>
        /// Records the new value for IsSelected, and fires off events 
        /// that update the view and notify of an actual change.
        /// </summary>
        public void setIsSelected(bool value, object selectionChangedContext)
        {
            bool modified = (_isSelected != value);
            _isSelected = value;
            if (modified)
            {
                IsSelectedChangedEvent?.Invoke(this, new ValueChangedEventArgs<bool>(!value, value));
                RaisePropertyChanged("IsSelected", !value, value);
                // Unlike the lines around it, this is not null-guarded, so a selection change
                // needs a context and project graph.
                this.CADProjectViewContext.CADProject.GeomGraph.GeometryDisplayControl.reportSelectionEvent(new SelectionStateChangedEventArgs(this, selectionChangedContext));
                this.CADProjectViewContext?.ViewportLayout?.InvalidateViewport();
            }
        }
        #endregion utility functions

        #region ISelectableEntityModel
        public virtual EntityLevel EntityLevel { get { return EntityLevel.ENTITY; } }
        #endregion ISelectableEntityModel

        #region RFCViewModel

        public override bool IsExplicitlyVisible
        {
            get
            {
                return base.IsExplicitlyVisible;
            }
            set
            {
                base.IsExplicitlyVisible = value;
                if (Entity != null)
                {
                    // The entity's visibility is kept in step with the view model flag.
                    Entity.Visible = value;
                }
                this.CADProjectViewContext?.ViewportLayout?.InvalidateViewport();
            }
        }
        #endregion RFCViewModel
    }
}
