/*
 * Keeps the Eyeshot entities that draw one model node in step with that node's identifier,
 * visibility, selection and geometry models. Each entity is wrapped in a
 * GeometryComponentViewModel in a list that may hold null slots. The constructor fills the list,
 * gives every entity its own material in the viewport layout's pool, and applies colour,
 * smoothing, line weight and transparency. Model and context events then drive visibility, colour,
 * texture and offset updates. Selection and highlight switch the entities between a selection
 * colour and a translucent default colour, or to a predefined texture material.
 * disconnectListeners and detach undo the subscriptions and remove the per-entity materials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EyeshotExtensions;
using Eyeshot3DView;
using Scenes;
using Render;

namespace LORRAVIA
{
    /// <summary>
    /// Base class for 3d geometry representations.
    /// </summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class GeometryViewModel : NodeViewModel
    {
        /// <summary>
        /// Static but not const, so it can change at run time; only objects built after a change
        /// pick it up, because _lineWeight reads it once in its initializer.
        /// </summary>
        public static float DEFAULT_LINE_WEIGHT = 2.0f;

        /// <summary>
        /// String used in PropertyChangedExtended event.
        /// </summary>
        public const string VIEWED_GEOMETRY = "ViewedGeometry";

        /// <summary>
        /// Threshold in vertices for point clouds: setZoomFitSpeed leaves clouds at or below it
        /// with speed 0 and gives larger ones a speed that grows in whole multiples of it.
        /// </summary>
        public const int MAX_NUM_VERTICES_FOR_ZOOM = 103;

        /// <summary>
        /// Number of registered components that are currently selected. registerComponent and
        /// unregisterComponent adjust it for a component's current state, and component selection
        /// events adjust it on each change.
        /// </summary>
        protected int _numComponentsSelected;

        /// <summary>
        /// Backing list of components, created lazily. Slots may be null after
        /// reserveSpaceInViewedGeometryList, and most loops below skip null components or null
        /// entities.
        /// </summary>
        private List<GeometryComponentViewModel> _viewedGeometryList;

        /// <summary>
        /// Last material name that set_texture assigned; when the next computed name is the same,
        /// set_texture skips the reassignment and the invalidation.
        /// </summary>
        private string last_set_material;

        /// <summary>
        /// True while the entities use a shared predefined texture material instead of their
        /// per-index materials; while set, applyPropertyColour and setMaterialForColour leave
        /// colours and materials alone.
        /// </summary>
        private bool is_texture;

        /// <summary>
        /// Optional renderer, set by subclasses in InitViewRenderer; when present it gets a say in
        /// visibility and is asked to release its resources on disconnect.
        /// </summary>
        protected IViewEntitiesRenderable _viewRenderer;

        /// <summary>
        /// Reapplies visibility, colour or texture, and line weight from the current model state,
        /// in the same order the selection handlers use.
        /// </summary>
        public void force_update()
        {
            updateViewedEntityVisibility();
            applyPropertyColour();
            applyLineWeight();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identifierModel"></param>
        /// <param name="visibilityOverrideSource"></param>
        /// <param name="selectionModel"></param>
        /// <param name="geometryModel"></param>
        /// <param name="labelModel"></param>
        /// <param name="viewed_geometry"></param>
        /// <param name="stage_context"></param>
        /// <param name="cad_context"></param>
        /// <param name="selectComponentsAsUnit"></param>
        protected GeometryViewModel(
            IIdentifierModel identifierModel,
            IVisibilityOverrideSource visibilityOverrideSource,
            ISelectableModel selectionModel,
            IGeometryModel geometryModel,
            IList<LabelModel> labelModels,
            devDept.Eyeshot.Entities.Entity viewed_geometry,
            StagedProjectViewContext stage_context,
            CADProjectViewContext cad_context,
            ILabelFactory labelFactory,
            ActivePieces selectionContext,
            bool selectComponentsAsUnit = true)
            : this(null, identifierModel, visibilityOverrideSource, selectionModel, geometryModel, labelModels, viewed_geometry, null, stage_context, cad_context, labelFactory, selectionContext, selectComponentsAsUnit ) { }

        /// <summary>
        /// Constructor for multiple viewed geometries
        /// </summary>
        /// <param name="identifierModel"></param>
        /// <param name="visibilityOverrideSource"></param>
        /// <param name="selectionModel"></param>
        /// <param name="geometryModel"></param>
        /// <param name="labelModels"></param>
        /// <param name="viewed_geometry_list"></param>
        /// <param name="stage_context"></param>
        /// <param name="cad_context"></param>
        /// <param name="labelFactory"></param>
        /// <param name="selectionContext"></param>
        /// <param name="selectComponentsAsUnit"></param>
        protected GeometryViewModel(
            IIdentifierModel identifierModel,
            IVisibilityOverrideSource visibilityOverrideSource,
            ISelectableModel selectionModel,
            IGeometryModel geometryModel,
            IList<LabelModel> labelModels,
            IEnumerable<devDept.Eyeshot.Entities.Entity> viewed_geometry_list,
            StagedProjectViewContext stage_context,
            CADProjectViewContext cad_context,
            ILabelFactory labelFactory,
            ActivePieces selectionContext,
            bool selectComponentsAsUnit = true)
            : this(null, identifierModel, visibilityOverrideSource, selectionModel, geometryModel, labelModels, null, viewed_geometry_list, stage_context, cad_context, labelFactory, selectionContext, selectComponentsAsUnit) { }

        /// <summary>
        /// Starts at 0.15, the same value defaultTransparency falls back to, so
        /// ConfigureTransparency in the constructor only triggers a colour update when the context
        /// supplies a different default.
        /// </summary>
        protected double _transparency = 0.15;
        protected double _lineWeight = DEFAULT_LINE_WEIGHT;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="identifierModel"></param>
        /// <param name="visibilityOverrideSource"></param>
        /// <param name="selectionModel"></param>
        /// <param name="geometryModel"></param>
        /// <param name="labelModel"></param>
        /// <param name="viewed_geometry"></param>
        /// <param name="stage_context"></param>
        /// <param name="cad_context"></param>
        /// <param name="selectComponentsAsUnit"></param>
        protected GeometryViewModel(
            CADNode node,
            IIdentifierModel identifierModel,
            IVisibilityOverrideSource visibilityOverrideSource,
            ISelectableModel selectionModel,
            IGeometryModel geometryModel,
            IList<LabelModel> labelModels,
            devDept.Eyeshot.Entities.Entity viewed_geometry,
            IEnumerable<devDept.Eyeshot.Entities.Entity> viewed_geometry_list,
            StagedProjectViewContext stage_context,
            CADProjectViewContext cad_context,
            ILabelFactory labelFactory,
            ActivePieces selectionContext,
            bool selectComponentsAsUnit = true)
            : base(node, stage_context)
        {
            // The models are stored before any subscription or geometry call, because setting the
            // viewed geometry reads SelectionModel and IsExplicitlyVisible to initialize each
            // component's state.
            IdentifierModel = identifierModel;
            VisibilityOverrideSource = visibilityOverrideSource;
            SelectionModel = selectionModel;
            GeometryModel = geometryModel;
            SelectComponentsAsUnit = selectComponentsAsUnit;

            // Subscribed before the geometry is set so that VIEWED_GEOMETRY notifications raised
            // while filling the list already reach the unregistering handler.
            PropertyChangedExtended += GeometryViewModel_PropertyChangedExtended;

            CADContext = cad_context;
            if (CADContext != null)
            {
                CADContext.ViewportLayoutChanged += OnCADContextChanged;
                CADContext.PropertyChanged += GeometryNodeView_PropertyChanged;
            }

            LabelFactory = labelFactory;

            SelectionContext = selectionContext;
            if (SelectionContext != null)
            {
                SelectionContext.SelectionFinalized += SelectionContext_SelectionFinalized;
            }
            
            LabelModels = labelModels;
            
            // A single entity takes priority; the list is used only when no single entity is
            // given, and with neither the component list stays unset until first read.
            if (viewed_geometry != null)
            {
                setViewedGeometryEntity(viewed_geometry);
            }
            else if (viewed_geometry_list != null)
            {
                setViewedGeometryEntityList(viewed_geometry_list);
            }

            // Materials must exist before applyPropertyColour, since setMaterialForColour only
            // shades materials it finds in the layout's pool under each entity's MaterialName.
            createMaterialForGeometry();
            
            // Virtual call from the base constructor, so an override runs before the derived
            // class's constructor body; it comes before applyPropertyColour, which may reach the
            // renderer through visibility updates.
            InitViewRenderer();

            applyPropertyColour();

            // A second handler on the same event: OnCADContextChanged above rebuilds materials,
            // this one reapplies the smoothing angle. disconnectListeners and
            // disconnectFromViewportLayout each remove one of them.
            if (cad_context != null)
                cad_context.ViewportLayoutChanged += OnViewportLayoutChanged;

            applySmoothingAngle();

            applyLineWeight();

            // Hook up event handlers.
            VisibilityOverrideSource.IsVisibleOverrideEvent += VisibilityOverrideSource_IsVisibleOverrideEvent;
            SelectionModel.IsHighlightedChangedEvent += SelectionModel_IsHighlightedChangedEvent;
            SelectionModel.IsSelectedChangedEvent += SelectionModel_IsSelectedChangedEvent;
            GeometryModel.GeometryListChangedEvent += GeometryModel_GeometryListChangedEvent;
            GeometryModel.OffsetChangedEvent += GeometryModel_OffsetChangedEvent;

            // Runs last, because the Transparency setter recolours entities and so needs the
            // materials and components set up above.
            ConfigureTransparency();

            this.PropertyChanged += OnViewModelPropertyChanged; 
        }

        /// <summary>
        /// When the node becomes explicitly visible, components treated as a unit are made visible
        /// first; otherwise entities whose own component flag is still false would stay hidden,
        /// since entity visibility is the node flag AND the component flag.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IsExplicitlyVisible))
            {
                if (IsExplicitlyVisible == true)
                {
                    showComponentsAsUnit();
                }

                updateViewedEntityVisibility();
            }
        }

        /// <summary>
        /// Copies the layout's smoothing angle for the current display mode onto every Solid and
        /// Mesh entity; other entity kinds and null slots are skipped, and nothing happens without
        /// a layout.
        /// </summary>
        protected void applySmoothingAngle()
        {
            if (ViewedGeometryList != null)
            {
                if (CADContext?.ViewportLayout != null)
                {
                    double new_smoothing_angle = CADContext.ViewportLayout.getSmoothingAngleForCurrentDisplayMode();

                    for (int ii = 0; ii < ViewedGeometryList.Count; ii++)
                    {
                        if (ViewedGeometryList[ii]?.Entity is Solid s)
                        {
                            s.SmoothingAngle = new_smoothing_angle;
                        }
                        else if (ViewedGeometryList[ii]?.Entity is Mesh m)
                        {
                            m.SmoothingAngle = new_smoothing_angle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every non-null entity by offset in place and refreshes its bounding box, so later
        /// bounding-box work such as deriveOffsetFromCleanEntity sees the moved position. A null
        /// offset does nothing.
        /// </summary>
        protected virtual void offsetViewedGeometry(Vector3D offset)
        {
            if (ViewedGeometryList != null && offset != (Vector3D)null)
            {
                foreach (var component in ViewedGeometryList)
                {
                    if (component?.Entity != null)
                    {
                        component.Entity.Translate(offset);
                        component.Entity.UpdateBoundingBoxSafe(null);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces slot 0 of the component list; see ForceNewViewedGeometryAt.
        /// </summary>
        public void ForceNewViewedGeometry(Entity newViewedGeometry)
        {
            ForceNewViewedGeometryAt(0, newViewedGeometry);
        }

        /// <summary>
        /// Pads the list with null slots up to index, then replaces that slot only if the entity
        /// reference differs. The new component copies highlight, selection and visibility from the
        /// old one, so swapping geometry keeps what the user sees. The VIEWED_GEOMETRY event
        /// carries the old entity, and GeometryViewModel_PropertyChangedExtended uses it to
        /// unregister the old component through its EntityData. Example: with 1 component and index
        /// 3, slots 1 and 2 become null and slot 3 gets the new component.
        /// </summary>
        public void ForceNewViewedGeometryAt(int index, Entity newViewedGeometry)
        {
            reserveSpaceInViewedGeometryList(index + 1);

            if (_viewedGeometryList[index]?.Entity != newViewedGeometry)
            {
                var old_viewed_geometry = getComponentAt(index);
                _viewedGeometryList[index] = constructAndPrepareComponent(index, newViewedGeometry, old_viewed_geometry);

                setupEntityForViewedGeometryList(_viewedGeometryList[index].Entity);

                updateViewedEntityVisibilityAt(index, IsVisible);

                RaisePropertyChanged(VIEWED_GEOMETRY, old_viewed_geometry?.Entity, _viewedGeometryList[index].Entity);
            }
        }

        /// <summary>
        /// Construction, state copy and registration in that order: registration counts the
        /// component as selected only after initializeComponentViewState has set its selection
        /// flag.
        /// </summary>
        protected virtual GeometryComponentViewModel constructAndPrepareComponent(int index, Entity entity, GeometryComponentViewModel referenceComponent = null)
        {
            var component = constructComponent(index, entity);
            initializeComponentViewState(component, referenceComponent);
            registerComponent(component);
            return component;
        }

        /// <summary>
        /// Each component gets a fresh GUID string as its identifier and a display name built from
        /// its index, such as "Component 2"; subclasses can override this to build a different
        /// component type.
        /// </summary>
        protected virtual GeometryComponentViewModel constructComponent(int index, Entity entity)
        {
            return new GeometryComponentViewModel(Guid.NewGuid().ToString(), "Component " + index.ToString(), entity, this);
        }

        /// <summary>
        /// Every registered component must later pass through unregisterComponent, or its event
        /// handlers stay attached and the selection count stays off by one.
        /// </summary>
        protected virtual void registerComponent(GeometryComponentViewModel gcvm)
        {
            gcvm.IsHighlightedChangedEvent += OnGeometryComponentViewModelIsHighlightedChanged;
            gcvm.IsSelectedChangedEvent += OnGeometryComponentViewModelIsSelectedChanged;

            if (gcvm.IsSelected == true)
                _numComponentsSelected++;
        }

        protected virtual void unregisterComponent(GeometryComponentViewModel gcvm)
        {
            gcvm.IsHighlightedChangedEvent -= OnGeometryComponentViewModelIsHighlightedChanged;
            gcvm.IsSelectedChangedEvent -= OnGeometryComponentViewModelIsSelectedChanged;

            if (gcvm.IsSelected == true)
                _numComponentsSelected--;
        }

        /// <summary>
        /// A component's highlight is forwarded to the whole node's selection model, so hovering
        /// one part highlights the node.
        /// </summary>
        protected virtual void OnGeometryComponentViewModelIsHighlightedChanged(object sender, ValueChangedEventArgs<bool> args)
        {
            if (SelectionModel != null)
            {
                SelectionModel.IsHighlighted = args.NewValue;
            }
        }

        public int NumComponentsSelected => _numComponentsSelected;

        /// <summary>
        /// Moves the counter one step per change event; the count stays right only while the
        /// component raises this event on real changes and has been registered once.
        /// </summary>
        protected virtual void OnGeometryComponentViewModelIsSelectedChanged(object sender, ValueChangedEventArgs<bool> args)
        {
            if (args.NewValue == true)
            {
                _numComponentsSelected++;
            }
            else
            {
                _numComponentsSelected--;
            }
        }

        /// <summary>
        /// With no source component, the new component takes the node's highlight, selection and
        /// explicit visibility; with a source, it copies that component's flags, as when one entity
        /// replaces another in the same slot.
        /// </summary>
        protected virtual void initializeComponentViewState(GeometryComponentViewModel destination, GeometryComponentViewModel source)
        {
            var IsHighlighted = source == null ? SelectionModel.IsHighlighted : source.IsHighlighted;
            var IsSelected = source == null ? SelectionModel.IsSelected : source.IsSelected;

            bool visible = source == null ? IsExplicitlyVisible : source.IsExplicitlyVisible;

            destination.initializeViewState(IsHighlighted, IsSelected, visible);
        }

        /// <summary>
        /// Only for point clouds with points. The vertex count is the array length divided by
        /// three. Example: 1030 vertices gives 1030 / 103 = 10, minus 1, so speed 9; 206 vertices
        /// gives speed 1; 103 or fewer gives 0.
        /// </summary>
        private void setZoomFitSpeed(devDept.Eyeshot.Entities.Entity ent)
        {
            if (ent is devDept.Eyeshot.Entities.FastPointCloud fpc)
            {
                if (fpc.PointArray != null)
                {
                    int zoomFitSpeed = 0;

                    int nVertices = fpc.PointArray.Length / 3;
                    if (MAX_NUM_VERTICES_FOR_ZOOM < nVertices)
                    {
                        zoomFitSpeed = (nVertices / MAX_NUM_VERTICES_FOR_ZOOM) - 1;
                    }

                    fpc.ZoomFitSpeed = zoomFitSpeed;
                }
            }
        }

        /// <summary>
        /// Only for point clouds. When the cloud has no colour array, builds one with a byte per
        /// vertex, each set to the alpha of the entity colour, and stores it on the cloud.
        /// </summary>
        private void setColorArray(devDept.Eyeshot.Entities.Entity ent)
        {
            if (ent is devDept.Eyeshot.Entities.FastPointCloud fpc)
            {
                int nVertices = fpc.PointArray.Length / 3;
                var colourArray = fpc.ColorArray;
                if (fpc.ColorArray == null)
                {
                    colourArray = new byte[nVertices];
                    for (int i = 0; i < nVertices; i++)
                    {
                        colourArray[i] = ent.Color.A;
                    }
                }
                if (fpc.ColorArray != colourArray)
                {
                    fpc.ColorArray = colourArray;
                }
            }
        }


        public ISubEntityNonSelectableNotifiable SubEntityNonSelectableNotification { get; set; }


        /// <summary>
        /// After a selection is finalized, every sub-selectable entity has its sub-selection
        /// cleared and then re-marked with the face, edge and vertex IDs the selection context
        /// holds for this node's UID. Entities are left untouched when the UID is null or empty;
        /// each kind of piece is applied only if the entity supports that kind.
        /// </summary>
        protected virtual void SelectionContext_SelectionFinalized(object sender)
        {
            foreach (var component in ViewedGeometryList)
            {
                ISubSelectable subent = component?.Entity as ISubSelectable;
                if (subent != null)
                {
                    string uid = getUIDFromModel();

                    if (!string.IsNullOrEmpty(uid))
                    {
                        subent.ClearSL();
                        
                        ISelectableFaces subface = component?.Entity as ISelectableFaces;
                        if (subface != null)
                        {
                            var piece_ids = SelectionContext?.GetSelectedPieceIDsForNode(EntityLevel.FACE, uid);
                            if (piece_ids != null)
                            {
                                subface.SLFaces(piece_ids, false);
                            }
                        }

                        var subedge = component?.Entity as ISelectableEdges;
                        if (subedge != null)
                        {
                            var piece_ids = SelectionContext?.GetSelectedPieceIDsForNode(EntityLevel.EDGE, uid);
                            if (piece_ids != null)
                            {
                                subedge.SLEdges(piece_ids, false);
                            }
                        }

                        var subverts = component?.Entity as ISelectableVerts;
                        if (subverts != null)
                        {
                            var piece_ids = SelectionContext?.GetSelectedPieceIDsForNode(EntityLevel.VERTEX, uid);
                            if (piece_ids != null)
                            {
                                subverts.SLVerts(piece_ids, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new viewport layout or a different view mode can change what IsVisible reports, so
        /// entity and label visibility are recomputed.
        /// </summary>
        private void GeometryNodeView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CADContext.ViewportLayout) || e.PropertyName == nameof(CADContext.CurrentViewMode))
            {
                updateViewedEntityVisibility();
            }
        }

        /// <summary>
        /// The smoothing angle is read from the LORRAVIAViewportLayout type, so other layout types
        /// are ignored here.
        /// </summary>
        protected virtual void OnViewportLayoutChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.NewValue is LORRAVIAViewportLayout)
            {
                applySmoothingAngle();
            }
        }

        /// <summary>
        /// Unregisters the components whose entities are dropped, whether the event carries one old
        /// entity (ForceNewViewedGeometryAt) or a sequence of them (setViewedGeometryEntityList).
        /// Entities whose EntityData is not a component are skipped.
        /// </summary>
        private void GeometryViewModel_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == VIEWED_GEOMETRY)
            {
                var old_entity = args.OldValue as Entity;
                if (old_entity != null)
                {
                    var component_vm = old_entity.EntityData as GeometryComponentViewModel;
                    if (component_vm != null)
                    {
                        unregisterComponent(component_vm);
                    }
                }
                else
                {
                    var old_entity_list = args.OldValue as IEnumerable<Entity>;
                    if (old_entity_list != null)
                    {
                        foreach (var ent in old_entity_list)
                        {
                            var component_vm = ent?.EntityData as GeometryComponentViewModel;
                            if (component_vm != null)
                            {
                                unregisterComponent(component_vm);
                            }
                        }
                    }
                }
            }
        }

        #region LORRAVIAViewModel methods

        /// <summary>
        /// Base detach runs first, then the per-entity materials and the renderer's resources are
        /// released.
        /// </summary>
        public override void detach()
        {
            base.detach();
            disconnectFromViewportLayout();
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions; the smoothing-angle handler on
        /// ViewportLayoutChanged is removed in disconnectFromViewportLayout instead.
        /// </summary>
        protected override void disconnectListeners()
        {
            base.disconnectListeners();

            // Unhook event handlers.
            PropertyChangedExtended -= GeometryViewModel_PropertyChangedExtended;
            if (CADContext != null)
            {
                CADContext.ViewportLayoutChanged -= OnCADContextChanged;
                CADContext.PropertyChanged -= GeometryNodeView_PropertyChanged;
            }
            if (SelectionContext != null)
            {
                SelectionContext.SelectionFinalized -= SelectionContext_SelectionFinalized;
            }
            VisibilityOverrideSource.IsVisibleOverrideEvent -= VisibilityOverrideSource_IsVisibleOverrideEvent;
            SelectionModel.IsHighlightedChangedEvent -= SelectionModel_IsHighlightedChangedEvent;
            SelectionModel.IsSelectedChangedEvent -= SelectionModel_IsSelectedChangedEvent;
            GeometryModel.GeometryListChangedEvent -= GeometryModel_GeometryListChangedEvent;
            GeometryModel.OffsetChangedEvent -= GeometryModel_OffsetChangedEvent;
        }

        /// <summary>
        /// Removes the material for each index 0..Count-1 by the same name
        /// createMaterialForGeometry used, so null slots are tried too; any exception from Remove
        /// is ignored so one failure does not stop the rest.
        /// </summary>
        protected virtual void disconnectFromViewportLayout()
        {
            if (CADContext == null)
                return;
            if (CADContext.ViewportLayout != null && ViewedGeometryList != null)
            {
                for (int ii = 0; ii < ViewedGeometryList.Count; ii++)
                {
                    var matName = getMaterialName(ii);
                    try
                    {
                        CADContext.ViewportLayout.Materials.Remove(matName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            CADContext.ViewportLayoutChanged -= OnViewportLayoutChanged;

            if (_viewRenderer is IViewContextRenderingResourcesCleanable vcrrcbl)
            {
                vcrrcbl.CleanUp(CADContext, this);
            }
        }

        /// <summary>
        /// Material names are per node and per slot index, for example "&lt;uid&gt;_entity_2" for
        /// slot 2; a different override must stay in step with createMaterialForGeometry and
        /// disconnectFromViewportLayout, which both use it.
        /// </summary>
        public virtual string getMaterialName(int entityIndex)
        {
            return getUIDFromModel() + "_entity_" + entityIndex.ToString();
        }

        #endregion 


        #region CADNodeView methods


        /// <summary>
        /// The base version ignores which sub-entity is asked about and returns the node-wide
        /// tooltip.
        /// </summary>
        public virtual string GetToolTip(ISelectableEntityModel selectableEntityModel = null)
        {
            return ToolTip;
        }

        /// <summary>
        /// Built from the context's tooltip mode: name and description give the name, a line break,
        /// then the description; name only gives the name; none and any other mode give an empty
        /// string.
        /// </summary>
        public virtual string ToolTip
        {
            get
            {
                string s = "";

                switch (CADContext.tool_tips_type)
                {
                    case ToolTipType.NAME_AND_DESCRIPTION:
                        s = s + getNameFromModel() + "\n";
                        s = s + getDescriptionFromModel();
                        break;
                    case ToolTipType.NAME:
                        s = getNameFromModel();
                        break;
                    case ToolTipType.NONE:
                        s = "";
                        break;
                    default:
                        s = "";
                        break;
                }

                return s;
            }
        }


        #endregion

        public IIdentifierModel IdentifierModel { get; }

        public IVisibilityOverrideSource VisibilityOverrideSource { get; }

        public ISelectableModel SelectionModel { get; }

        public IGeometryModel GeometryModel { get; }

        /// <summary>
        /// These three getters read the identifier model; the UID also keys material names,
        /// sub-selection lookups and the fallback material in set_texture.
        /// </summary>
        public virtual string getUIDFromModel()
        {
            return IdentifierModel.UID;
        }

        public virtual string getNameFromModel()
        {
            return IdentifierModel.Name;
        }

        public virtual string getDescriptionFromModel()
        {
            return IdentifierModel.getDescription();
        }

        public CADProjectViewContext CADContext { get; private set; }


        /// <summary>
        /// Factory for labels: invoke as needed when our geometry's label visibility changes.
        /// </summary>
        public ILabelFactory LabelFactory { get; private set; }


        /// <summary>
        /// Tracking of currently selected entities in model, structures or stage.
        /// </summary>
        public ActivePieces SelectionContext { get; private set; }


        /// <summary>
        /// Key into which entities are labelled.
        /// </summary>
        public IList<LabelModel> LabelModels { get; private set; }


        /// <summary>
        /// First slot of the list, which can be a null slot; getFirstNonNullViewedGeometry skips
        /// empty slots.
        /// </summary>
        public GeometryComponentViewModel ViewedGeometry => _viewedGeometryList?.FirstOrDefault();

        /// <summary>
        /// Never returns null: reading it creates an empty list when none exists, so code that uses
        /// this property instead of the field can loop without a null check.
        /// </summary>
        public IReadOnlyList<GeometryComponentViewModel> ViewedGeometryList
        {
            get
            {
                instanceViewedGeometryListIfNull();

                return _viewedGeometryList;
            }
        }

        public bool SelectComponentsAsUnit { get; }

        /// <summary>
        /// Replaces any existing list without unregistering its components.
        /// </summary>
        protected void instanceViewedGeometryList(int capacity = 0)
        {
            _viewedGeometryList = new List<GeometryComponentViewModel>(capacity);
        }

        protected void instanceViewedGeometryListIfNull(int capacity = 0)
        {
            if (_viewedGeometryList == null)
            {
                instanceViewedGeometryList(capacity);
            }
        }

        /// <summary>
        /// False when the list was never created, is empty, or holds only null slots or components
        /// without an entity.
        /// </summary>
        public bool getAreAnyViewedGeometries()
        {
            if (_viewedGeometryList != null)
            {
                return _viewedGeometryList.Any(c => c?.Entity != null);
            }

            return false;
        }

        public GeometryComponentViewModel getFirstNonNullViewedGeometry()
        {
            return _viewedGeometryList?.FirstOrDefault(gcvm => gcvm?.Entity != null);
        }

        /// <summary>
        /// Returns null for a missing list, an index out of range, or a null slot.
        /// </summary>
        public GeometryComponentViewModel getComponentAt(int index)
        {
            return _viewedGeometryList?.ElementAtOrDefault(index);
        }

        /// <summary>
        /// The new component's index is the list count before the add, so names stay in step with
        /// positions; it is not passed to setupEntityForViewedGeometryList here.
        /// </summary>
        public void addInViewedGeometryList(devDept.Eyeshot.Entities.Entity e)
        {
            instanceViewedGeometryListIfNull();

            var component = constructAndPrepareComponent(_viewedGeometryList.Count, e);
            _viewedGeometryList.Add(component);
        }

        /// <summary>
        /// The counter is captured by the lambda and advances once per entity while AddRange
        /// enumerates the query, so entities get consecutive indexes starting at the current count.
        /// </summary>
        public void addRangeInViewedGeometryList(IEnumerable<devDept.Eyeshot.Entities.Entity> range)
        {
            instanceViewedGeometryListIfNull();

            int index = _viewedGeometryList.Count;
            _viewedGeometryList.AddRange(range.Select(e => constructAndPrepareComponent(index++, e)));
        }

        /// <summary>
        /// Unregisters the component before removal, even if it turns out not to be in the list;
        /// returns false when the list was never created.
        /// </summary>
        public bool removeInViewedGeometryList(GeometryComponentViewModel c)
        {
            bool wasEntityRemoved = false;

            if (_viewedGeometryList != null)
            {
                if (c != null)
                    unregisterComponent(c);

                wasEntityRemoved = _viewedGeometryList.Remove(c);
            }

            return wasEntityRemoved;
        }

        /// <summary>
        /// Unregisters only the slots that exist inside the range, then removes them;
        /// List.RemoveRange throws when index and count run past the end of the list.
        /// </summary>
        public void removeRangeInViewedGeometryList(int index, int count)
        {
            if (_viewedGeometryList != null)
            {
                for (int ii = index; ii < _viewedGeometryList.Count && (ii - index) < count; ++ii)
                {
                    if (_viewedGeometryList[ii] != null)
                    {
                        unregisterComponent(_viewedGeometryList[ii]);
                    }
                }

                _viewedGeometryList.RemoveRange(index, count);
            }
        }

        /// <summary>
        /// The predicate is called twice per component, once to unregister and once by RemoveAll,
        /// so it must give the same answer both times. Null entries are passed to it as well.
        /// </summary>
        public int removeAllInViewedGeometryList(Predicate<GeometryComponentViewModel> match)
        {
            int number_removed = 0;

            if (_viewedGeometryList != null)
            {
                foreach (var component in _viewedGeometryList)
                {
                    if (match.Invoke(component))
                    {
                        unregisterComponent(component);
                    }
                }

                number_removed = _viewedGeometryList.RemoveAll(match);
            }

            return number_removed;
        }

        /// <summary>
        /// Copies the layout's entities into a hash set so each membership test is constant time
        /// instead of a scan of the layout's entity list.
        /// </summary>
        protected void removeEntitiesFromViewportLayout()
        {
            if (ViewedGeometryList != null && ViewedGeometryList.Any())
            {
                if (CADContext?.ViewportLayout != null)
                {
                    var vle_entities = new HashSet<Entity>(CADContext.ViewportLayout.Entities);

                    foreach (var component in ViewedGeometryList)
                    {
                        if (component?.Entity != null && vle_entities.Contains(component.Entity) == true)
                        {
                            CADContext.ViewportLayout.Entities.Remove(component.Entity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters every non-null component before clearing, so the selection count and event
        /// handlers match an empty list.
        /// </summary>
        public void clearViewedGeometryList()
        {
            if (_viewedGeometryList != null)
            {
                foreach (var c in _viewedGeometryList)
                {
                    if (c != null)
                    {
                        unregisterComponent(c);
                    }
                }

                _viewedGeometryList.Clear();
            }
        }

        /// <summary>
        /// Grows the list with null slots until it holds at least size entries; it never shrinks
        /// it. Example: count 2 and size 5 adds three null slots.
        /// </summary>
        protected void reserveSpaceInViewedGeometryList(int size)
        {
            if (_viewedGeometryList == null)
            {
                instanceViewedGeometryList(size);
            }
            else if (_viewedGeometryList.Capacity < size)
            {
                _viewedGeometryList.Capacity = size;
            }

            for (int ii = _viewedGeometryList.Count; ii < size; ++ii)
            {
                _viewedGeometryList.Add(null);
            }
        }

        /// <summary>
        /// Counts null slots from the end back to the last non-null one and removes them. Example:
        /// [a, null, b, null, null] becomes [a, null, b]; a list of only nulls becomes empty.
        /// </summary>
        protected void trimTrailingSpaceInViewedGeometryList()
        {
            if (_viewedGeometryList != null)
            {
                int number_nullable_trailing_slots = 0;
                for (int ii = _viewedGeometryList.Count - 1; 0 <= ii; --ii)
                {
                    if (_viewedGeometryList[ii] != null)
                        break;
                    
                    number_nullable_trailing_slots++;
                }

                _viewedGeometryList.RemoveRange(_viewedGeometryList.Count - number_nullable_trailing_slots, number_nullable_trailing_slots);
            }
        }

        /// <summary>
        /// Prepares an entity before it is shown: default layer, not selectable on its own,
        /// point-cloud zoom speed and colours, texture mapping. A material name missing from the
        /// layout's pool is cleared so the entity does not point at an absent material; with no
        /// pool available the name is kept.
        /// </summary>
        protected void setupEntityForViewedGeometryList(devDept.Eyeshot.Entities.Entity ent)
        {
            if (ent != null)
            {
                ent.LayerName = CADContext?.ViewportLayout?.DefaultLayerName;
                ent.Selectable = false;       // always, all, the time

                setZoomFitSpeed(ent);

                setColorArray(ent);

                apply_texture(ent);

                if (ent.MaterialName != null)
                {
                    if (CADContext?.ViewportLayout?.Materials != null)
                    {
                        if (CADContext.ViewportLayout.Materials.Contains(ent.MaterialName) == false)
                        {
                            ent.MaterialName = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills slot 0, then trims trailing null slots so a single-entity node keeps no empty
        /// padding.
        /// </summary>
        protected virtual void setViewedGeometryEntity(Entity viewed_geometry)
        {
            setViewedGeometryEntityAt(0, viewed_geometry);
            trimTrailingSpaceInViewedGeometryList();
        }

        protected virtual void setViewedGeometryEntityAt(int index, Entity viewed_geometry)
        {
            var entity = preProcessEntityForViewedGeometryList(viewed_geometry);
            ForceNewViewedGeometryAt(index, entity);
        }

        /// <summary>
        /// Rebuilds the whole list from the given entities, each passed through
        /// preProcessEntityForViewedGeometryList. New components take their state from the node,
        /// not from the components they replace. The old entities go out in the VIEWED_GEOMETRY
        /// event so their components get unregistered. A null argument leaves the field null, and
        /// the next read of ViewedGeometryList creates an empty list.
        /// </summary>
        protected virtual void setViewedGeometryEntityList(IEnumerable<Entity> viewed_geometry_list)
        {
            if (_viewedGeometryList != viewed_geometry_list)
            {
                var old_list = _viewedGeometryList?.Select(c => c?.Entity)?.ToList();

                int index = 0;
                var entities = viewed_geometry_list?.Select(e => preProcessEntityForViewedGeometryList(e));
                _viewedGeometryList = entities?.Select(e => constructAndPrepareComponent(index++, e)).ToList();

                if (_viewedGeometryList != null)
                {
                    foreach (var component in _viewedGeometryList)
                    {
                        setupEntityForViewedGeometryList(component?.Entity);
                    }
                }

                updateViewedEntityVisibilityAll(IsVisible);

                RaisePropertyChanged(VIEWED_GEOMETRY, old_list, _viewedGeometryList?.Select(c => c?.Entity));
            }
        }

        /// <summary>
        /// This base implementation returns the entity unchanged.
        /// </summary>
        /// <param name="entity">Entity to be lifted from for this viewmodel.</param>
        /// <returns>Same entity or an adjusted version, for this viewmodel.</returns>
        public virtual devDept.Eyeshot.Entities.Entity preProcessEntityForViewedGeometryList(devDept.Eyeshot.Entities.Entity entity)
        {
            return entity;
        }

        /// <summary>
        /// Solids always get origami texture mapping; meshes get it unless they implement
        /// IApplyTextureWhenSetAsViewedGeometry and their flag is false; other entity kinds get
        /// none.
        /// </summary>
        protected virtual void apply_texture(devDept.Eyeshot.Entities.Entity ent)
        {
            if (ent is Solid)
            {
                (ent as Solid).ApplyTextureMapping(textureMappingType.OrigamiMapping, 1.0, 1.0);
            }
            else if (ent is Mesh)
            {
                if (ent is IApplyTextureWhenSetAsViewedGeometry)
                {
                    if ((ent as IApplyTextureWhenSetAsViewedGeometry).ApplyTextureWhenSetAsViewedGeometry == true)
                    {
                        ApplyTextureMapOnMesh(ent as Mesh);
                    }
                }
                else
                {
                    ApplyTextureMapOnMesh(ent as Mesh);
                }
            }
        }

        private void ApplyTextureMapOnMesh(Mesh m)
        {
            m.ApplyTextureMapping(textureMappingType.OrigamiMapping, 1.0, 1.0);
        }

        #region Cutting

        /// <summary>
        /// Returns the entities themselves, not copies, one per slot, including nulls for empty
        /// slots.
        /// </summary>
        public virtual IList<devDept.Eyeshot.Entities.Entity> GetCutableEntities()
        {
            return ViewedGeometryList.Select(c => c?.Entity).ToList();
        }

        /// <summary>
        /// Returns clones of mesh and solid entities only, so cutting them leaves the shown
        /// geometry alone; null slots and other entity kinds are skipped.
        /// </summary>
        public virtual IList<devDept.Eyeshot.Entities.Entity> Get3DCutableEntities()
        {
            var list = new List<devDept.Eyeshot.Entities.Entity>();

            if (ViewedGeometryList != null)
            {
                foreach (var component in ViewedGeometryList)
                {
                    if (!((component?.Entity is Mesh) || (component?.Entity is Solid)))
                    {
                        continue;
                    }

                    var ent = component.Entity.Clone() as Entity;
                    list.Add(ent);
                }
            }

            return list;
        }

        #endregion

        #region Eyeshot control methods

        /// <summary>
        /// A selected or highlighted node counts as visible without being made explicitly visible.
        /// </summary>
        public override bool IsImplicitlyVisible => SelectionModel.IsSelected || SelectionModel.IsHighlighted;

        public virtual bool IsVisibleInCurrentTab => true;

        /// <summary>
        /// Shows or hides each label through the label factory; with no label models nothing
        /// happens.
        /// </summary>
        protected virtual void updateViewedLabelVisibility(bool b)
        {
            if (LabelModels == null)
            {
                return;
            }

            foreach (LabelModel labelModel in LabelModels)
            {
                LabelFactory.setLabelVisibility(b, labelModel, CADContext.ViewportLayout);
            }
        }

        /// <summary>
        /// An entity is visible only when both the requested flag and its component's own explicit
        /// flag are true. Unlike the All variant, this one leaves the viewport and the renderer
        /// alone unless asked.
        /// </summary>
        protected virtual void updateViewedEntityVisibilityAt(int index, bool b, bool invalidateViewportLayout = false)
        {
            var viewedGeometry = ViewedGeometryList?.ElementAtOrDefault(index);
            if (viewedGeometry?.Entity != null)
            {
                viewedGeometry.Entity.Visible = b && viewedGeometry.IsExplicitlyVisible;
            }

            if (invalidateViewportLayout == true)
            {
                CADContext?.ViewportLayout?.InvalidateViewport();
            }
        }

        /// <summary>
        /// Applies the same rule to every slot, optionally invalidates the viewport, and then lets
        /// the renderer apply the visibility to its own geometry.
        /// </summary>
        protected virtual void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            if (ViewedGeometryList == null)
            {
                return;
            }

            foreach (GeometryComponentViewModel viewedGeometry in ViewedGeometryList)
            {
                if (viewedGeometry?.Entity != null)
                {
                    viewedGeometry.Entity.Visible = b && viewedGeometry.IsExplicitlyVisible;
                }
            }

            if (invalidateViewportLayout == true)
            {
                CADContext?.ViewportLayout?.InvalidateViewport();
            }

            _viewRenderer?.SetViewGeometriesVisibility(CADContext, this, b, invalidateViewportLayout);
        }

        /// <summary>
        /// Entities first, then labels, then the IsVisible notification, so listeners see the
        /// updated entities.
        /// </summary>
        protected void internalUpdateViewedEntityVisibility(bool visible)
        {
            updateViewedEntityVisibilityAll(visible);
            updateViewedLabelVisibility(visible);
            RaisePropertyChanged(nameof(IsVisible));
        }

        protected virtual void updateViewedEntityVisibility()
        {
            internalUpdateViewedEntityVisibility(IsVisible);
        }

        protected void update_is_explicitly_visible(PropertyChangedEventArgs e)
        {
            update_is_explicitly_visible(e?.PropertyName);
        }

        /// <summary>
        /// Only view-mode and layout changes reset explicit visibility, to whatever
        /// IsVisibleInCurrentTab reports; the base class reports true.
        /// </summary>
        protected void update_is_explicitly_visible(string txt)
        {
            if (txt == nameof(CADContext.CurrentViewMode) || txt == nameof(CADContext.ViewportLayout))
            {
                IsExplicitlyVisible = IsVisibleInCurrentTab;
            }
        }


        /// <summary>
        /// Without a renderer the answer comes from the entities' Visible flags; with one, the
        /// renderer decides.
        /// </summary>
        public bool getAreAnyEntitiesVisible()
        {
            if (_viewRenderer == null)
            {
                return ViewedGeometryList?.Any(c => c?.Entity != null && c.Entity.Visible == true) == true;
            }

            return _viewRenderer.AnyEntitiesVisible(this);
        }

        #endregion


        #region Display attributes

        public bool IsSelected => SelectionModel?.IsSelected == true;

        /// <summary>
        /// Only a changed value does anything. While the node is selected the colour is left alone,
        /// because selected entities are drawn with the opaque selection colour; a highlighted but
        /// unselected node is recoloured.
        /// </summary>
        [Scene(true)]
        public virtual double Transparency
        {
            get => _transparency;
            set
            {
                if (_transparency != value)
                {
                    _transparency = value;

                    if (SelectionModel.IsSelected != true)
                    {
                        applyPropertyColour();
                    }

                    RaisePropertyChanged(TRANSPARENCY, _transparency, value);
                }
            }
        }

        /// <summary>
        /// Transparency for specific geometries.
        /// </summary>
        protected virtual double defaultTransparency => CADContext?.CADViewContext.GlobalDefaultTransparency ?? 0.15;

        /// <summary>
        /// String for PropertyChangedExtended event.
        /// </summary>
        public const string TRANSPARENCY = "Transparency";

        /// <summary>
        /// Setting a new value reapplies the weight to curve entities right away.
        /// </summary>
        [System.ComponentModel.Category("View Options")]
        [System.ComponentModel.DisplayName("Line Weight")]
        public virtual double LineWeight
        {
            get
            {
                return _lineWeight;
            }
            set
            {
                if (_lineWeight != value)
                {
                    _lineWeight = value;

                    applyLineWeight();

                    RaisePropertyChanged("LineWeight", _lineWeight);
                }
            }
        }


        /// <summary>
        /// Sets the context's global default transparency, or 0.15 with no context, through the
        /// property setter so the colour update runs when the value changes.
        /// </summary>
        public virtual void ConfigureTransparency()
        {
            Transparency = defaultTransparency;
        }

        /// <summary>
        /// Maps transparency from 0..1 onto an alpha byte by truncation and clamps it to 0..255.
        /// Example: 0.15 × 255 = 38.25 gives 38; -0.2 gives 0; 1.5 gives 255.
        /// </summary>
        protected internal int converted_transparency()
        {
            int alpha = (int)(_transparency * 255.0);
            alpha = alpha < 0 ? 0 : alpha;
            alpha = alpha > 255 ? 255 : alpha;
            return alpha;
        }

        #endregion

        /// <summary>
        /// A theme change can change the default and selection colours, so colours or textures are
        /// reapplied.
        /// </summary>
        public virtual void ThemeChange()
        {
            applyPropertyColour();
        }

        #region Event handlers

        /// <summary>
        /// The override sets explicit visibility, which through OnViewModelPropertyChanged updates
        /// entity visibility; set_texture then runs because it skips explicitly invisible nodes.
        /// </summary>
        private void VisibilityOverrideSource_IsVisibleOverrideEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            IsExplicitlyVisible = args.NewValue;

            set_texture();
        }

        /// <summary>
        /// Highlight changes line weight, colour or texture, and implicit visibility, so all three
        /// are refreshed.
        /// </summary>
        protected virtual void SelectionModel_IsHighlightedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            applyLineWeight();
            applyPropertyColour();

            updateViewedEntityVisibility();
        }

        protected virtual void SelectionModel_IsSelectedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            applyLineWeight();
            applyPropertyColour();

            updateViewedEntityVisibility();
        }

        /// <summary>
        /// Entities are cloned so that translating or recolouring the shown geometry leaves the
        /// geometry model's entities untouched. Materials are recreated for the new slot count.
        /// Transparency is saved before and written back after the recolouring; the setter only
        /// acts if the value differs.
        /// </summary>
        protected virtual void GeometryModel_GeometryListChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Need to reset the viewed geometry to reflect the new geometry model.  
            // At this stage @NodeView.GeometryChanged has not yET BEEN CALLED, 
            // so the view will still use the components that moments ago were still valid.
            // We need to cull the rotted components now.
            setViewedGeometryEntityList(GeometryModel?.Entities?.Select(e => e.Clone() as Entity));

            // Update all aspects of the viewed geometry, and particularly the instantiated components.
            doViewedGeometryListAndGeometryModelEntitiesCountsMatch();
            var transparency = Transparency;
            createMaterialForGeometry();
            applyLineWeight();
            applyPropertyColour();
            Transparency = transparency;
        }

        /// <summary>
        /// True only when both lists exist and have the same count; deriveOffsetFromCleanEntity
        /// relies on this to pair entities by index.
        /// </summary>
        public bool doViewedGeometryListAndGeometryModelEntitiesCountsMatch()
        {
            if (ViewedGeometryList != null)
            {
                if (GeometryModel?.Entities != null)
                {
                    return ViewedGeometryList.Count == GeometryModel.Entities.Count;
                }
            }

            return false;
        }

        /// <summary>
        /// With both old and new offsets known, entities move by old minus new; for example old
        /// (1,0,0) and new (4,0,0) moves them by (-3,0,0). Otherwise the shift is measured from
        /// bounding boxes by deriveOffsetFromCleanEntity.
        /// </summary>
        protected virtual void GeometryModel_OffsetChangedEvent(object sender, ValueChangedEventArgs<Vector3D> args)
        {
            bool recalc = args.NewValue != (Vector3D)null && args.OldValue != (Vector3D)null;
            if (recalc == true)
            {
                offsetViewedGeometry(args.OldValue - args.NewValue);
            }
            else if (deriveOffsetFromCleanEntity(out var offset))
            {
                offsetViewedGeometry(offset);
            }
        }

        /// <summary>
        /// Derive the offset between the current viewed geometry, and the cleanest entity and dirtiest entity from the geometry model entity list of counterparts.
        /// Clean and dirty are defined implicitly by whether not doViewedGeometryListAndGeometryModelEntitiesCountsMatch().
        /// </summary>
        /// <param name="offset"></param>
        /// <returns>True if derived offset is valid (non-zero).</returns>
        protected virtual bool deriveOffsetFromCleanEntity(out Vector3D offset)
        {
            // The offset stays null unless both bounding-box updates succeed.
            offset = null;

            Entity viewedGeoEnt = null;
            Entity geometryModelEnt = null;

            // Pairs are taken by index, so the counts must match; the first index where both the
            // shown and the model entity are non-null is used.
            if (doViewedGeometryListAndGeometryModelEntitiesCountsMatch())
            {
                int goodIndex = -1;

                for (int ii = 0; ii < ViewedGeometryList.Count; ++ii)
                {
                    if (ViewedGeometryList[ii]?.Entity != null)
                    {
                        if (GeometryModel.Entities[ii] != null)
                        {
                            goodIndex = ii;
                            break;
                        }
                    }
                }

                if (0 <= goodIndex)
                {
                    viewedGeoEnt = ViewedGeometryList[goodIndex].Entity;
                    geometryModelEnt = GeometryModel.Entities[goodIndex];
                }
            }

            // Bounding boxes are refreshed first so BoxMax reflects the entities' current
            // positions; the method gives up when Geometer reports failure for either entity.
            if (Geometer.UpdateBoundingBox(viewedGeoEnt) == false
             || Geometer.UpdateBoundingBox(geometryModelEnt) == false)
                return false;

            // Difference of the maximum corners, model minus shown. Example: model BoxMax (5,2,0)
            // and shown BoxMax (3,2,0) give (2,0,0), which moves the shown entity onto the model;
            // a zero result returns false so nothing moves.
            offset = Vector3D.Subtract(geometryModelEnt.BoxMax, viewedGeoEnt.BoxMax);
            return offset.IsZero == false;
        }

        #endregion


        #region Stage

        public ICurrentStageChangedHandleable CurrentStageChangedhandler { get; set; }

        /// <summary>
        /// A stage change is handed to the custom handler when one is set; otherwise colours are
        /// reapplied. The layout is invalidated in both cases so the change is drawn.
        /// </summary>
        protected override void OnStageContextChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnStageContextChanged(sender, args);

            if (args.PropertyName == "CurrentStage")
            {
                if (CurrentStageChangedhandler != null)
                {
                    CurrentStageChangedhandler.OnCurrentStageChanged(sender, args);
                }
                else
                {
                    applyPropertyColour();
                }

                if (CADContext.ViewportLayout != null)
                {
                    CADContext.ViewportLayout.Invalidate();
                }
            }
        }

        #endregion 

        #region colour and texture binding changes

        /// <summary>
        /// A new layout has its own material pool, so the per-entity materials are created in it
        /// and colours reapplied; a layout set to null is ignored.
        /// </summary>
        protected void OnCADContextChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(CADContext.ViewportLayout))
            {
                if (CADContext.ViewportLayout != null)
                {
                    createMaterialForGeometry();
                    applyPropertyColour();
                }
            }
        }

        /// <summary>
        /// Shows all components when they are treated as a unit.
        /// </summary>
        protected virtual void showComponentsAsUnit()
        {
            // Only applies when components are treated as a unit; otherwise each component keeps
            // its own explicit visibility.
            if (SelectComponentsAsUnit == true && ViewedGeometryList != null)
            {
                foreach (var component in ViewedGeometryList)
                {
                    if (component != null)
                        component.IsExplicitlyVisible = true;
                }
            }
        }

        /// <summary>
        /// Deselects all components.
        /// </summary>
        protected virtual void deselectComponents()
        {
            if (ViewedGeometryList != null)
            {
                foreach (var component in ViewedGeometryList)
                {
                    if (component != null)
                        component.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Curves only: the weight is taken from the entity, and a weight of zero or less becomes
        /// 0.01 so the line still has a positive width.
        /// </summary>
        protected virtual void applyLineWeight()
        {
            // Apply line weight
            if (ViewedGeometryList != null)
            {
                foreach (var component in ViewedGeometryList)
                {
                    if (component?.Entity is devDept.Eyeshot.Entities.ICurve)
                    {
                        component.Entity.LineWeightMethod = colorMethodType.byEntity;

                        if (LineWeight <= 0.0)
                        {
                            component.Entity.LineWeight = 0.01f;
                        }
                        else
                        {
                            component.Entity.LineWeight = (float)LineWeight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An opacity outside 0..255 (the default -1) means use the node's transparency. Curves
        /// never go below alpha 127. Example: transparency 0.15 gives alpha 38 for surfaces and 127
        /// for curves; opacity 200 gives 200 for both.
        /// </summary>
        public virtual System.Drawing.Color getTranslucentColor(System.Drawing.Color opaqueColour, int opacity = -1, bool is_icurve = false)
        {
            var alpha = (opacity < 0 || opacity > 255) ? converted_transparency() : opacity;
            alpha = is_icurve && alpha < 127 ? 127 : alpha;
            return System.Drawing.Color.FromArgb(alpha, opaqueColour);
        }

        public System.Drawing.Color GetDefaultPropertyColor()
        {
            return defaultPropertyColor();
        }

        /// <summary>
        /// Each subclass supplies the colour used when the node is neither selected nor
        /// highlighted.
        /// </summary>
        protected abstract System.Drawing.Color defaultPropertyColor();

        /// <summary>
        /// Texture first: if set_texture put the entities on a predefined texture, colours and
        /// materials are left alone. Selection wins over highlight: selected gives the selection
        /// colour, highlighted only gives the highlight colour, both fully opaque. Otherwise each
        /// entity gets the default colour at the node's transparency. Each branch also shades the
        /// materials and recolours the labels.
        /// </summary>
        protected virtual void applyPropertyColour()
        {
            set_texture();

            if (is_texture)
                return;

            if (SelectionModel.IsSelected == true || SelectionModel.IsHighlighted == true)
            {
                var colour = ColourManagement.SELECTED_COLOUR_ENTITY;

                bool should_highlight = SelectionModel.IsSelected;
                if (SelectionModel.IsHighlighted == true && SelectionModel.IsSelected != true)
                {
                    colour = ColourManagement.HIGHLIGHT_COLOUR;
                    should_highlight = true;
                }

                if (should_highlight == true)
                {
                    if (ViewedGeometryList != null)
                    {
                        foreach (var component in ViewedGeometryList)
                        {
                            if (component?.Entity != null)
                            {
                                component.Entity.Color = getTranslucentColor(colour, ColourManagement.OPAQUE);
                            }
                        }
                    }
                    setMaterialForColour(colour, ColourManagement.OPAQUE);

                    // Update labels.
                    foreach (var labelModel in LabelModels ?? Enumerable.Empty<LabelModel>())
                    {
                        LabelFactory.updateLabelColor(labelModel, CADContext.ViewportLayout, colour);
                    }
                }
            }
            else
            {
                var colour = defaultPropertyColor();

                if (ViewedGeometryList != null)
                {
                    foreach (var component in ViewedGeometryList)
                    {
                        if (component?.Entity != null)
                        {
                            component.Entity.Color = getTranslucentColor(colour, -1, (component.Entity is ICurve));
                        }
                    }

                    setMaterialForColour(colour);

                    // Update labels.
                    foreach (var labelModel in LabelModels ?? Enumerable.Empty<LabelModel>())
                    {
                        LabelFactory.updateLabelColor(labelModel, CADContext.ViewportLayout, colour);
                    }
                }
            }
        }

        /// <summary>
        /// Assumes each entity has a material name in the viewport layout material pool.
        /// </summary>
        protected virtual void set_texture()
        {
            // Builds the material name from a selection prefix and an optional subclass suffix,
            // looks it up among the layout's predefined textures, and assigns it to the entities.
            // When no texture applies, each entity falls back to its per-index material. Example:
            // a selected node whose override returns suffix "X" looks up "selected_X".
            string texture_name = "";

            if (CADContext == null)
            {
                return;
            }

            if (CADContext.ViewportLayout == null)
            {
                return;
            }
            // Hidden nodes keep their current material until the visibility override calls this
            // again.
            if (IsExplicitlyVisible == false)
            {
                return;
            }

            if (ViewedGeometryList != null)
            {
                foreach (var component in ViewedGeometryList)
                {
                    // Curves are coloured, not textured, so any curve among the entities leaves
                    // materials as they are.
                    if (component?.Entity is ICurve)
                    {
                        return;
                    }
                }
            }

            if (SelectionModel.IsSelected == true)
            {
                texture_name += "selected_";
            }
            else if (SelectionModel.IsHighlighted == true)
            {
                texture_name += "highlighted_";
            }

            if (getCustomTextureBehaviour(out string subsequent_name, out bool is_texture_result))
            {
                texture_name += subsequent_name;
                is_texture = is_texture_result;
            }
            else
            {
                // Without a custom texture and with no texture in place, nothing needs undoing;
                // with one in place, the name reverts to the UID and the flag clears so the
                // per-index materials come back.
                if (is_texture == false)
                {
                    return;
                }

                texture_name = getUIDFromModel();
                is_texture = false;
            }

            // Set materials according to the predefined textures in CADProjectViewContext
            texture_name = GetSystemDefinedTextureMaterialName(texture_name);
            // An empty result means the name is not a predefined texture; the node then falls back
            // to its own materials.
            if (string.IsNullOrEmpty(texture_name) == true)
            {
                texture_name = getUIDFromModel();
                is_texture = false;
            }

            // If the texture is not changed, don't invalidate.
            if (last_set_material == texture_name)
            {
                return;
            }

            last_set_material = texture_name;

            if (ViewedGeometryList != null)
            {
                for (var ii = 0; ii < ViewedGeometryList.Count; ++ii)
                {
                    var component = ViewedGeometryList[ii];

                    var ent = component?.Entity;
                    if (ent != null)
                    {
                        var material_name = texture_name;
                        // Without a texture each entity gets its own per-index material, so the
                        // name computed above only decides whether a change happened.
                        if (is_texture == false)
                        {
                            material_name = getMaterialName(ii);
                        }

                        ent.MaterialName = material_name;
                    }
                }
            }

            if (CADContext?.ViewportLayout != null)
            {
                CADContext.ViewportLayout.Invalidate();
            }
        }

        /// <summary>
        /// Maps transparency from 0..1 onto the whole steps 0..5 used to pick a translucent
        /// texture. Math.Round rounds halves to even by default. Example: 0.15 × 5 = 0.75 gives 1;
        /// 0.5 × 5 = 2.5 gives 2; out-of-range input is clamped to 0 or 5.
        /// </summary>
        private static int GetTransparencyScale(double transparency)
        {
            // Note - the transparency we get passed will be between 0 and 1.
            // so we need to scale to a scale of 0 to 5
            transparency /= 1.0; // make sure its a double... dodgy i know
            transparency *= 5.0;

            int rounded = (int)Math.Round(transparency);

            return Math.Max(0, Math.Min(rounded, 5));
        }

        /// <summary>
        /// Non-transparent textures are looked up by name; translucent ones by name and the
        /// transparency step. A name in neither set, or a lookup that returns null, gives an empty
        /// or null result.
        /// </summary>
        private string GetSystemDefinedTextureMaterialName(string material_name)
        {
            string name = string.Empty;

            if (CADContext.ViewportLayout.PredefinedTextures.IsNonTransparentTexture(material_name) == true)
            {
                name = CADContext.ViewportLayout.PredefinedTextures.GetNonTransparentTexture(material_name)?.Name;
            }
            else if (CADContext.ViewportLayout.PredefinedTextures.IsTranslucentTexture(material_name) == true)
            {
                name = CADContext.ViewportLayout.PredefinedTextures.GetTranslucentTextureByTransparencyValue(material_name, GetTransparencyScale(Transparency))?.Name;
            }

            return name;
        }

        /// <summary>
        /// Base behaviour is no custom texture; overrides return true with a name suffix and
        /// whether that name is a texture.
        /// </summary>
        protected virtual bool getCustomTextureBehaviour(out string appendToMaterialName, out bool isTexture)
        {
            appendToMaterialName = "";
            isTexture = false;
            return false;
        }

        /// <summary>
        /// Skipped while textured. The alpha follows the same rule as getTranslucentColor, without
        /// the curve minimum. Each entity's material is looked up by its current MaterialName, so
        /// entities whose material is missing from the pool are not shaded.
        /// </summary>
        protected virtual void setMaterialForColour(System.Drawing.Color colour, int value = -1)
        {
            if (CADContext != null)
            {
                if (CADContext.ViewportLayout != null)
                {
                    var theTransparency = (value < 0 || value > 255) ? converted_transparency() : value;

                    if (is_texture == false)
                    {
                        if (ViewedGeometryList != null)
                        {
                            doCustomColourBehaviour(ref colour);

                            foreach (var component in ViewedGeometryList)
                            {
                                if (component?.Entity != null)
                                {
                                    var matName = component.Entity.MaterialName;

                                    var mat = getMaterialForShading(matName);
                                    if (mat != null)
                                    {
                                        setMaterialForShading(mat, colour, theTransparency);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Transparent is replaced: by the selection colour when selected, with or without
        /// highlight, or by the highlight colour when only highlighted. Any other colour, or a node
        /// neither selected nor highlighted, is left unchanged.
        /// </summary>
        protected virtual void doCustomColourBehaviour(ref System.Drawing.Color colour)
        {
            if (colour == System.Drawing.Color.Transparent)
            {
                if (SelectionModel.IsSelected == true || SelectionModel.IsHighlighted == true)
                {
                    if (SelectionModel.IsSelected == true && SelectionModel.IsHighlighted == true)
                    {
                        colour = ColourManagement.SELECTED_COLOUR_ENTITY;
                    }
                    else if (SelectionModel.IsSelected == true)
                    {
                        colour = ColourManagement.SELECTED_COLOUR_ENTITY;
                    }
                    else
                    {
                        colour = ColourManagement.HIGHLIGHT_COLOUR;
                    }
                }
            }
        }
   
        /// <summary>
        /// Null for a null name, no layout, or a name absent from the layout's material pool.
        /// </summary>
        protected devDept.Graphics.Material getMaterialForShading(string matName)
        {
            if (matName == null)
            {
                return null;
            }

            devDept.Graphics.Material mat = null;
            if (CADContext.ViewportLayout != null)
            {
                if (CADContext.ViewportLayout.Materials.Contains(matName))
                {
                    mat = CADContext.ViewportLayout.Materials[matName];
                }
            }

            return mat;
        }

        /// <summary>
        /// The shading itself, including any display settings, is done by RenderingUtility with the
        /// context.
        /// </summary>
        protected virtual void setMaterialForShading(devDept.Graphics.Material mat, System.Drawing.Color colour, int transparency = -1)
        {
            // Without display settings the default shading is given; the -1 default alpha gives
            // full opacity.
            RenderingUtility.SetMaterialForShading(CADContext, mat, colour, transparency);
        }

        /// <summary>
        /// Same lookup rules as getMaterialForShading, but can be overridden.
        /// </summary>
        protected virtual devDept.Graphics.Material GetMaterialFromViewport(string matName)
        {
            devDept.Graphics.Material mat = null;

            if (matName == null)
            {
                return null;
            }

            if (CADContext.ViewportLayout != null)
            {
                if (CADContext.ViewportLayout.Materials.Contains(matName))
                {
                    mat = CADContext.ViewportLayout.Materials[matName];
                }
            }

            return mat;
        }

        /// <summary>
        /// Ensures every slot with an entity has its per-index material in the layout's pool and
        /// points the entity at it. Existing materials are kept as they are, new ones carry the
        /// node name as description, and null slots get no material.
        /// </summary>
        protected virtual void createMaterialForGeometry()
        {
            var materials = CADContext?.ViewportLayout?.Materials;
            if (materials == null)
            {
                return;
            }

            string modelName = getNameFromModel();

            if (ViewedGeometryList != null)
            {
                for (var ii = 0; ii < ViewedGeometryList.Count; ++ii)
                {
                    GeometryComponentViewModel component = ViewedGeometryList[ii];
                    if (component?.Entity != null)
                    {
                        string materialName = getMaterialName(ii);
                        if (!materials.TryGetValue(materialName, out Material mat))
                        {
                            mat = new Material(materialName);
                            mat.Description = modelName;

                            materials.AddOrReplace(mat);
                        }

                        component.Entity.MaterialName = materialName;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Base hook that leaves _viewRenderer unset; subclasses override it to install a renderer.
        /// </summary>
        protected virtual void InitViewRenderer()
        {

        }

        /// <summary>
        /// Public entry point for callers outside the class hierarchy to rebuild the per-entity
        /// materials.
        /// </summary>
        public void CreateMaterialForGeometry() { createMaterialForGeometry(); }
    }
}
