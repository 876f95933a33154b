/*
 * Connects a project's geometry graph to a 3D viewport layout hosted in a container and keeps the
 * two in step. Nothing touches the viewport until the container reports IsEyeshotHostLoaded.
 * OnEyeshotHostLoaded then gives the layout to the view context, subscribes input, focus and timer
 * events, builds the dragging controls and adds the entities of every geometry view the context
 * already knows. After that, OnGeometryViewsCollectionChanged and
 * OnGeometryNodeViewPropertyChanged add and remove entities, sub-selectables and labels, and a
 * shared set records which views are in the layout. Mouse handlers update the piece under the
 * cursor, let overridable active-operation hooks act first and re-raise most events through
 * CADViewInteractionEvents. Labels are kept per layout under their model ID so later text, colour,
 * image, offset and visibility updates can find them.
 */
using System;
using Eyeshot3DView;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using LORRAVIA;
using Render;
using LORRAVIA.UserInterface;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using Point = System.Drawing.Point;

namespace LORRAVIA
{
    /// <summary>
    /// Subclasses supply Units and can override the active-operation hooks, createLabel, the
    /// selection handler and the mouse-timer settings to change how the shared viewport wiring
    /// behaves.
    /// </summary>
    public abstract class CADDocumentViewModel : DocumentViewModel, IQueryableLabelFactory, Scenes.ISceneMapID
    {
        /// <summary>
        /// Raised at the end of OnGeometryViewsCollectionFinalized, after the layout has
        /// post-processed its entities and labels and possibly zoom-fitted, so listeners see the
        /// finished layout.
        /// </summary>
        public NotifyCollectionFinalized GeometryViewsCollectionFinalized;

        /// <summary>
        /// Re-raised at the end of OnGeometryViewsCollectionChanged with the original sender and
        /// args, but only when the host was loaded and the layout was already updated.
        /// </summary>
        public NotifyCollectionChangedEventHandler GeometryViewsCollectionChanged;

        /// <summary>
        /// Position in ViewportLayoutSettingPresets; the setter treats -1 as no selection.
        /// </summary>
        private int _viewport_layout_preset_index_selected = 0;

        #region Viewport Layout Settings Preset

        /// <summary>
        /// One entry in the layout preset combo: the preset's display name plus the layout type
        /// that serves as its icon.
        /// </summary>
        public class ViewportLayoutPresetViewModel
        {
            public String display_name { get; set; }
            public CADDisplaySettings.ViewportLayoutType icon { get; set; }
        }
        public int ViewportLayoutPresetIndexSelected
        {
            get => _viewport_layout_preset_index_selected;
            set
            {
                // An unchanged value returns here, so no PropertyChanged is raised and the handler
                // added in OnEyeshotHostLoaded does not push the same preset to the display
                // settings again.
                if (_viewport_layout_preset_index_selected == value) return;

                var old_index = _viewport_layout_preset_index_selected;
                _viewport_layout_preset_index_selected = value;
                RaisePropertyChanged(nameof(ViewportLayoutPresetIndexSelected));

                // -1 means no selection, so a change to or from it only updates the property. Only
                // a move from one real preset to another zoom-fits the viewports and clamps the
                // splitters.
                if (value == -1 || old_index == -1) return;

                //recalibrate the viewports and clamp the splitter positions
                CADProjectViewContext.ViewportLayout?.ZoomFitOnAllViewports();
                CADProjectViewContext.CheckSplitters();
            }
        }

        /// <summary>
        /// Filled by _update_viewport_combo from the display settings' viewport_settings in the
        /// same order, so an index here is the index handed to set_viewport_layout_setting.
        /// </summary>
        private ObservableCollection<ViewportLayoutPresetViewModel> _viewport_layout_setting_presets = new ObservableCollection<ViewportLayoutPresetViewModel>();
        public ObservableCollection<ViewportLayoutPresetViewModel> ViewportLayoutSettingPresets
        {
            get => _viewport_layout_setting_presets;
            set
            {
                if (_viewport_layout_setting_presets == value) return;

                _viewport_layout_setting_presets = value;
                RaisePropertyChanged(nameof(ViewportLayoutSettingPresets));
            }
        }
        #endregion

        /// <summary>
        /// A fresh GUID string for each instance, so every document view model has its own id for
        /// the scene map.
        /// </summary>
        public string ID { get; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Created with the instance because the constructor subscribes to its PropertyChanged
        /// before any host exists.
        /// </summary>
        private EyeshotContainerViewModel _eyeshotContainer = new EyeshotContainerViewModel();

        public abstract Units Units { get; }

        /// <summary>
        /// The project must implement ICAD3DProject. Otherwise the cast gives null and the first
        /// subscription throws. Viewport wiring waits for the container's host-loaded notification.
        /// </summary>
        public CADDocumentViewModel(Workspace workspace, Project project, ReadOnlyObservableCollection<ViewModeVisibility> viewModeVisibilities) 
            : base(workspace, project, "CAD View")
        {
            (project as ICAD3DProject).GeomGraph.PropertyChangedExtended += OnGraphSuggestZoomFit;
            EyeshotContainer.PropertyChanged += OnEyeshotHostLoaded;
        }

        /// <summary>
        /// Null when the base context is not a CADProjectViewContext; many members below use it
        /// without a null check.
        /// </summary>
        public CADProjectViewContext CADProjectViewContext => ProjectViewContext as CADProjectViewContext;

        public ICAD3DProject CADProj => Proj as ICAD3DProject;

        public EyeshotContainerViewModel EyeshotContainer => _eyeshotContainer;

        /// <summary>
        /// Acts only when the graph event names the "SuggestZoomFit" key and the host is loaded,
        /// and even then only zoom-fits while ZoomFitOnGraphUpdate is on.
        /// </summary>
        public void OnGraphSuggestZoomFit(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("SuggestZoomFit") && (EyeshotContainer.IsEyeshotHostLoaded == true))
            {
                var eyeshot_host = EyeshotContainer.EyeshotHost;
                var eyeshot_user_control = eyeshot_host.Child as EyeshotUserControl;
                var vl = eyeshot_user_control.ViewportLayout;

                if(ZoomFitOnGraphUpdate)
                    vl.ZoomFitOnAllViewports();
            }
        }

        /// <summary>
        /// The base listeners are detached first; the null-conditional call lets this run when
        /// there is no CAD context.
        /// </summary>
        public override void DetachListeners()
        {
            base.DetachListeners();

            CADProjectViewContext?.detach();
        }

        /// <summary>
        /// A specialized auto-zoom that is allowed to be turned off (such as when reaching into more advanced modelling)
        /// </summary>
        public bool ZoomFitOnGraphUpdate
        {
            // Defaults to true; read by OnGraphSuggestZoomFit and
            // OnGeometryViewsCollectionFinalized before they zoom-fit.
            get => _zoom_fit_on_graph_update;
            set => _zoom_fit_on_graph_update = value;
        }
        private bool _zoom_fit_on_graph_update = true;

        /// <summary>
        /// Subclasses override this to report background work; the base type never reports any.
        /// </summary>
        public virtual bool AnyActiveBackGroundTaskToShow => false;
        /// <summary>
        /// Runs when the geometry view collection has finished a batch. Entities and labels are
        /// post-processed before the optional zoom fit, so the fit works on the processed scene.
        /// The event is raised whether or not a host exists.
        /// </summary>
        public void OnGeometryViewsCollectionFinalized(object sender)
        {
            // This tests for a host object rather than IsEyeshotHostLoaded, unlike the
            // collection-changed handler.
            if (EyeshotContainer.EyeshotHost != null)
            {
                var eyeshot_host = EyeshotContainer.EyeshotHost;
                var eyeshot_user_control = eyeshot_host.Child as EyeshotUserControl;
                var vl = eyeshot_user_control.ViewportLayout;

                vl.PostProcessEntitiesAndLabels();

                if (ZoomFitOnGraphUpdate)
                    vl.ZoomFitOnAllViewports();
            }

            GeometryViewsCollectionFinalized?.Invoke(sender);
        }

        /// <summary>
        /// True only when the selection is non-empty, a CAD context exists and every selected
        /// node's view-independent node maps to a GroupableNodeView. Example: two selected nodes,
        /// one groupable and one with a plain view, give false; a node missing from
        /// GeometryToViewedGeometry also gives false; an empty selection gives false.
        /// </summary>
        public virtual bool IsGroupingEnabledForCurrentSelection()
        {
            var new_selection = CADProj.GeomGraph.GeometryDisplayControl.SelectedNodes;
            if(new_selection.Any() && CADProjectViewContext != null)
            {
                foreach(var selected_obj in new_selection)
                {
                    if (CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(selected_obj.ViewIndependentNode, out GeometryNodeView view_geom))
                    {
                        if (view_geom is GroupableNodeView)
                            continue;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Views whose entities are in the layout and whose PropertyChangedExtended this class has
        /// subscribed. OnEyeshotHostLoaded and additions fill it and removals empty it. On Reset it
        /// is the only record of what the layout held before.
        /// </summary>
        private readonly HashSet<GeometryNodeView> _geometry_views_in_layout = new HashSet<GeometryNodeView>();

        /// <summary>
        /// The whole body is skipped until the host is loaded: no entities change, the set is not
        /// touched and the event is not re-raised. Views added before loading are picked up later
        /// from ViewedGeometryToGeometry in OnEyeshotHostLoaded.
        /// </summary>
        public void OnGeometryViewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (EyeshotContainer.IsEyeshotHostLoaded)
            {                
                var eyeshot_host = EyeshotContainer.EyeshotHost;
                var eyeshot_user_control = eyeshot_host.Child as EyeshotUserControl;
                var vl = eyeshot_user_control.ViewportLayout;
                // This is the layout's live entity list, so the AddRange and Remove calls below
                // change the viewport directly.
                var orig_entity_list = vl.Entities;

                // Elements have been added to the collection
                List<GeometryNodeView> new_geom = null;
                // On Reset the event carries no item lists, so the whole sender collection is
                // walked and views not yet in the layout are treated as newly added.
                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Example: the sender holds A, B and C and the set holds A and D, so B and C
                    // are treated as added here; D is found as removed further down.
                    new_geom = (sender as System.Collections.IEnumerable).Cast<GeometryNodeView>().Where(g => !_geometry_views_in_layout.Contains(g)).ToList();
                }
                else if (args.NewItems != null)
                {
                    new_geom = args.NewItems.Cast<GeometryNodeView>().ToList();
                }
                if (new_geom != null)
                {
                    // Entities already in the viewport layout are held in a set so that a view
                    // sharing an entity with another view never adds the same entity twice.
                    HashSet<Entity> e2 = new HashSet<Entity>(orig_entity_list);
                    // A set, so an entity shared by two of the new views is still queued only
                    // once.
                    HashSet<Entity> e1 = new HashSet<Entity>(new_geom.Count);

                    foreach (var geom in new_geom)
                    {
                        if (geom.ViewedGeometryList != null)
                        {
                            foreach (var entity in geom.ViewedGeometryList)
                            {
                                if (entity?.Entity != null)
                                {
                                    // Zoom-invariant meshes are given this layout before they are
                                    // added, so they have a viewport to measure against.
                                    var zoom_invariant = entity.Entity as ZoomInvariantMesh;
                                    if(zoom_invariant != null)
                                        zoom_invariant.vp = vl;

                                    // e2 is a snapshot of the list before this batch; repeats
                                    // within the batch are caught by e1 being a set.
                                    if(!e2.Contains(entity.Entity))
                                        e1.Add(entity.Entity);

                                    if (entity.Entity is ISubSelectable subselectable) // check for sub selectable, add to selection action
                                        vl.Selection.AddSelectableSub(subselectable); 
                                }
                            }
                        }

                        // Labels go to the context's ViewportLayout, which OnEyeshotHostLoaded set
                        // to this same layout, and the same context serves as both the CAD and the
                        // staged argument.
                        foreach (var labelModel in geom.LabelModels)
                        {
                            addLabelToViewportLayout(labelModel, CADProjectViewContext, CADProjectViewContext);
                        }

                        // This subscription pairs with the unsubscribe in the removal pass, and
                        // the set entry lets a later Reset tell this view is already present.
                        geom.PropertyChangedExtended += OnGeometryNodeViewPropertyChanged;
                        _geometry_views_in_layout.Add(geom);
                    }

                    // All new entities go in with one AddRange on the layout's default layer,
                    // after every added view has been processed.
                    orig_entity_list.AddRange(e1, vl.DefaultLayerName);
                }

                // Elements have been removed from the collection
                List<GeometryNodeView> removed_geom = null;
                // On Reset, views in the layout that are no longer in the sender have their
                // handlers, sub-selectables, entities and labels torn down here.
                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    removed_geom = _geometry_views_in_layout.Except((sender as System.Collections.IEnumerable).Cast<GeometryNodeView>()).ToList();
                }
                else if (args.OldItems != null)
                {
                    removed_geom = args.OldItems.Cast<GeometryNodeView>().ToList();
                }
                if (removed_geom != null)
                {
                    var remove_entity = new List<Entity>(removed_geom.Count);
                    // Keyed by the removed views' geometry nodes, so the second pass can find
                    // entities that only point back to those nodes.
                    var removed_geom_nodes = new IDNodeMap();

                    // Key a lookup structure on the geometry nodes corresponding to the removed geometry views.
                    foreach (var geom in removed_geom)
                    {
                        removed_geom_nodes.Add(geom.GeometryNode);

                        //unsubscribe property changed handler
                        geom.PropertyChangedExtended -= OnGeometryNodeViewPropertyChanged;
                        _geometry_views_in_layout.Remove(geom);

                        if (geom.ViewedGeometryList != null)
                        {
                            foreach (var entity in geom.ViewedGeometryList)
                            {
                                if (entity?.Entity != null)
                                {
                                    remove_entity.Add(entity.Entity);

                                    if(entity.Entity is ISubSelectable subselectable) // check for sub selectable, remove from selection action
                                        vl.Selection.RemoveSelectableSub(subselectable);
                                }
                            }
                        }
                    }

                    // First pass: the entities the removed views still list in ViewedGeometryList.
                    foreach (var entity in remove_entity)
                        orig_entity_list.Remove(entity);

                    // Remove entities that correspond to the removed geometry views from the viewport layout.
                    {
                        var remove_vl_entities = new List<Entity>();

                        // Second pass: entities whose EntityData wraps a removed geometry node,
                        // even if no view list held them. They are collected first and removed
                        // afterwards because the list cannot change while it is being enumerated.
                        foreach(var entity in orig_entity_list)
                        {
                            var gn = (entity.EntityData as IGeometryNodeWrapper)?.GeometryNode;
                            if (gn != null && removed_geom_nodes.Contains(gn))
                                remove_vl_entities.Add(entity);
                        }

                        foreach (var entity in remove_vl_entities)
                            orig_entity_list.Remove(entity);


                        // Each label is removed by its model ID; remove_label ignores IDs that
                        // were never registered for this layout.
                        foreach(var geo_node in removed_geom)
                        {
                            foreach (var labelModel in geo_node.LabelModels)
                            {
                                removeLabelFromViewportLayout(labelModel, vl);
                            }
                        }
                    }
                }
                // Raised once, after both the addition and the removal passes, so listeners see
                // the updated layout.
                GeometryViewsCollectionChanged?.Invoke(sender, args);
            }
        }

        /// <summary>
        /// Handles one view replacing its entities. The old value, a single Entity or a sequence,
        /// is removed first, then new entities not already in the layout are added. Other property
        /// names and senders that are not views are ignored, and nothing happens when there is no
        /// host.
        /// </summary>
        public void OnGeometryNodeViewPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if(EyeshotContainer == null || EyeshotContainer.EyeshotHost == null)
            {
                return;
            }

            var eyeshot_host = EyeshotContainer.EyeshotHost;
            var eyeshot_user_control = eyeshot_host.Child as EyeshotUserControl;
            var vl = eyeshot_user_control.ViewportLayout;

            if (args.PropertyName == "ViewedGeometry" && sender is GeometryNodeView)
            {
                //This won't AddRange the same geometry twice (which can happen because a geometry view can own multiple entities)

                if (args.OldValue != null)
                {
                    if (args.OldValue is Entity oldEntity)
                    {
                        vl.Entities.Remove(oldEntity);
                    }
                    else if(args.OldValue is IEnumerable<Entity> old_entities)
                    {
                        foreach (var e in old_entities)
                            if (e != null) 
                                vl.Entities.Remove(e);
                    }
                }

                var entitiesToAdd = new HashSet<Entity>();
                // The snapshot is taken after the removals, so an entity in both old and new
                // values is added back. Example: old {A, B} and new {B, C} remove A and B, then
                // add B and C.
                var existingEntities = new HashSet<Entity>(vl.Entities);

                if (args.NewValue != null)
                {
                    if (args.NewValue is Entity newEntity)
                    {
                        if (!existingEntities.Contains(newEntity))
                            entitiesToAdd.Add(newEntity);
                    }
                    else if(args.NewValue is IEnumerable<Entity> new_entities)
                    {
                        foreach (var e in new_entities)
                        {
                            if(e != null && !existingEntities.Contains(e))
                                    entitiesToAdd.Add(e);
                        }
                    }
                }

                try
                {
                    vl.Entities.AddRange(entitiesToAdd);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Hover hit-testing is skipped while labels are in the selection filter and while the
        /// layout is moving. The guide-plane point, which also sets the tooltip, is found before
        /// the hit test. Any exception thrown here is discarded.
        /// </summary>
        private void update_piece_under_cursor(LORRAVIAViewportLayout vl, Point location)
        {
            if (!CADProj.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.Label) && !vl.Moving)//don't update when moving as this causes lag/dropped frames
            {
                // Exception will be thrown when we are running stage simulation from the results window... looks like maybe it's enough to catch the exception
                try
                {
                    var guide_view = CADProjectViewContext.GuideView;

                    guide_view.PointOnGuidePlane(vl.CurrentMouseMoveLocation); //the cursor tooltip is also calculated in this function

                    GetGeometryNodeAndHitEntity(vl, location);
                }
                catch (Exception) { }
            }
            
        }

        protected virtual void GetGeometryNodeAndHitEntity(LORRAVIAViewportLayout vl, Point mouseLocation)
        {
            // The piece under the mouse, narrowed to the face, edge or vertex the selection filter
            // allows, becomes the guide's piece (and so the hit node and piece).
            var ap = CADProj.GeomGraph.GeometryDisplayControl;
            // UpdateCurrent returns the nearest piece and all candidates; GetNewEntityPiece may
            // then replace piece through ref to suit the selection filter.
            var piece = CADProjectViewContext.UpdateCurrent(vl, mouseLocation, ap, out var pieces);
            CADProjectViewContext.GuideView.GetNewEntityPiece(CADProjectViewContext.GeometryToViewedGeometry, pieces, ap.EntityLevelSelectionFilter, mouseLocation, ref piece);
            ap.Guide.GuidePiece = piece;
        }

        /// <summary>
        /// Empty in the base type; subclasses override it to react to viewport selection changes.
        /// </summary>
        protected virtual void OnEyeshotViewportSelectionChanged(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// Copies the settings' current preset index into the combo. The PropertyChanged handler
        /// added in OnEyeshotHostLoaded then writes that index back to the settings.
        /// </summary>
        private void _update_viewport_combo_selected(object sender, EventArgs e)
        {
            ViewportLayoutPresetIndexSelected = CADProjectViewContext.DefaultDisplaySettings.get_current_viewport_layout_settings_index();
        }

        /// <summary>
        /// The event args are ignored; each change rebuilds the whole list from the settings'
        /// tuples, with Item1's display_name as the text and Item2 as the icon, and then reselects
        /// the current preset.
        /// </summary>
        private void _update_viewport_combo(object sender, NotifyCollectionChangedEventArgs e)
        {
            ViewportLayoutSettingPresets.Clear();
            ViewportLayoutSettingPresets.AddRange(CADProjectViewContext.DefaultDisplaySettings.viewport_settings.Select(v => new ViewportLayoutPresetViewModel() { display_name = v.Item1.display_name, icon = v.Item2 }));

            ViewportLayoutPresetIndexSelected = CADProjectViewContext.DefaultDisplaySettings.get_current_viewport_layout_settings_index();
        }

        /// <summary>
        /// Acts on any change notification for IsEyeshotHostLoaded and ignores every other
        /// property. All viewport wiring happens here, so none of it exists before the host loads.
        /// </summary>
        protected virtual void OnEyeshotHostLoaded(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(EyeshotContainer.IsEyeshotHostLoaded))
                return;

            var vl = (EyeshotContainer.EyeshotHost.Child as EyeshotUserControl).ViewportLayout;
            // The context gets the layout first because later steps, such as the zoom fit in the
            // preset setter, the focus on mouse enter and addLabelToViewportLayout, reach the
            // layout through the context.
            CADProjectViewContext.ViewportLayout = vl;

            CADProjectViewContext.DefaultDisplaySettings.viewport_settings.CollectionChanged += _update_viewport_combo;
            // Called directly with a Reset so the combo is filled now instead of waiting for the
            // first change to viewport_settings.
            _update_viewport_combo(CADProjectViewContext.DefaultDisplaySettings.viewport_settings, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            CADProjectViewContext.DefaultDisplaySettings.current_viewport_layout_settings_changed += _update_viewport_combo_selected;
            _update_viewport_combo_selected(CADProjectViewContext.DefaultDisplaySettings, EventArgs.Empty);

            // Pushes a preset picked in the combo to the display settings. Unchanged values never
            // get here because the setter returns first.
            PropertyChanged += (o, event_args) =>
            {
                if (event_args.PropertyName != nameof(ViewportLayoutPresetIndexSelected))
                    return;

                CADProjectViewContext.DefaultDisplaySettings.set_viewport_layout_setting(ViewportLayoutPresetIndexSelected);
            };

            // Each select action gets the geometry display control as its active pieces; actions
            // missing from the list are skipped by the null-conditional call.
            vl.ActionList.get<BoxSelect>()?.active_pieces_set(CADProj.GeomGraph.GeometryDisplayControl);
            vl.ActionList.get<LassoSelect>()?.active_pieces_set(CADProj.GeomGraph.GeometryDisplayControl);
            vl.ActionList.get<PointClickSelect>()?.active_pieces_set(CADProj.GeomGraph.GeometryDisplayControl);

            // The condition is evaluated at each use, so box and point-click selection follow
            // later changes to AllowSelect and the selection mode.
            Func<bool> conditions = () => CADProjectViewContext.AllowSelect && !CADProjectViewContext.SelectionModeIsNone;
            var box_select = vl.ActionList.get<BoxSelect>();
            if (box_select != null)
                box_select.add_extra_conditions(conditions);
            var point_click_select = vl.ActionList.get<PointClickSelect>();
            if (point_click_select != null)
                point_click_select.add_extra_conditions(conditions);

            // Add eyeshot event handlers.
            vl.SelectionColor = ColourManagement.SELECTED_COLOUR_ENTITY;
            vl.SelectionChanged += OnEyeshotViewportSelectionChanged;

            vl.MouseMove += OnEyeshotViewportMouseMoved;
            vl.MouseDown += OnEyeshotViewportMouseDown;
            vl.MouseUp += OnEyeshotViewportMouseUp;
            vl.MouseWheel += OnEyeshotViewportMouseWheel;
            vl.MouseClick += OnEyeshotViewportMouseClick;
            vl.MouseDoubleClick += OnEyeshotViewportMouseDoubleClick;
            vl.MouseEnter += OnEyeshotViewportMouseEnter;
            vl.MouseHover += OnEyeshotViewportMouseHover;
            vl.MouseLeave += OnEyeshotViewportMouseLeave;
            vl.KeyDown += OnEyeshotViewportKeyDown;
            vl.KeyUp += OnEyeshotViewportKeyUp;
            vl.KeyPress += OnEyeshotViewportKeyPress;
            // KeyUp has two handlers: the forwarding one above and the developer-menu toggle.
            vl.KeyUp += OnCustomKeyUp;
            vl.GotFocus += OnEyeshotViewportGotFocus;
            vl.LostFocus += OnEyeshotViewportLostFocus;

            vl.ElapsedMouseTimer += OnElapsedMouseTimer;
            vl.RestartedMouseTimer += OnRestartedMouseTimer;

            // The layout starts with no built-in action mode, and the handlers above drive the
            // interaction.
            vl.ActionMode = actionType.None;

            vl.ShowFps = false;

            // The dragging controls are created only here, so their public properties return null
            // until the host has loaded.
            _ibc = new BoxDraggingControl(vl);
            _ipc = new PlaneDraggingControl(vl);
            _isc = new SphereDraggingControl(vl);
            _iec = new EllipsoidDraggingControl(vl);
            _iac = new InteractiveAnnotationControl();

            var vl_entityList = vl.Entities;
            // Views the context already knew before the host loaded are added here; later changes
            // come through OnGeometryViewsCollectionChanged.
            var entitiesToAdd = new List<Entity>(CADProjectViewContext.ViewedGeometryToGeometry.Keys.Count());

            foreach (var geom in CADProjectViewContext.ViewedGeometryToGeometry.Keys)
            {
                if (geom.ViewedGeometryList != null)
                {
                    foreach (var entity in geom.ViewedGeometryList)
                    {
                        if (entity?.Entity != null)
                        {
                            var blr = entity.Entity as BlockReference;
                            // A block reference is added only when its block is defined in the
                            // layout's Blocks; other entities are always added.
                            if (blr == null || vl.Blocks.Contains(blr.BlockName))
                                entitiesToAdd.Add(entity.Entity);
                        }
                    }
                }

                // Subscribing and recording the view here lets a later Reset or removal treat it
                // like a view added through the collection handler.
                geom.PropertyChangedExtended += OnGeometryNodeViewPropertyChanged;
                _geometry_views_in_layout.Add(geom);
            }
           
            vl_entityList.AddRange(entitiesToAdd, vl.DefaultLayerName);

            // Set other viewport properties.
            vl.ShowVertexIndices = false;
            // Vertex indices are turned off on the layout and again on each of its viewports.
            foreach (Viewport p in vl.Viewports)
                p.ShowVertexIndices = false;
            vl.Rendered.SilhouettesDrawingMode = silhouettesDrawingType.None;
            vl.Rendered.ShowInternalWires = false;
            vl.HiddenLines.ShowEdges = false;
            vl.HiddenLines.SilhouettesDrawingMode = silhouettesDrawingType.None;

            // Add selected element material.
            var image = System.Drawing.Image.FromStream(Application.GetResourceStream(new Uri("pack://application:,,,/ScientificComputing;component/Icons/face_select_texture.png")).Stream);
            // The selected-face material is textured from an application resource and uses
            // AddOrReplace, so loading the host again replaces the material instead of adding a
            // second one.
            var selectedFaceMaterial = new Material("selected_face", image);
            selectedFaceMaterial.Diffuse = Color.FromArgb(254, 255, 62, 0);
            selectedFaceMaterial.Ambient = Color.FromArgb(0, Color.White);
            selectedFaceMaterial.Specular = Color.FromArgb(0, 255, 62, 0);
            vl.Materials.AddOrReplace(selectedFaceMaterial);

            // The redraw is queued on the dispatcher, so it runs after this handler and the rest
            // of the set-up have finished.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                vl.Invalidate();
            }));

            // Add material representing the contour range.
            if (CADProjectViewContext.CurrentContourRange != null)
            {
                // The contour material is needed only when a contour range is active. If adding it
                // throws, a console message is written and the renderer type is switched to
                // GraphicsDataEntity.
                try
                {
                    vl.Materials.TryAdd(Contour.Texture.MakeContourRangeMaterial());
                }
                catch (Exception)
                {
                    Console.WriteLine("The renderer type is set to Graphics Data Entity because the Contour Material is not in the viewport layout's materials.");
                    CADProjectViewContext.SetRendererType(RendererType.GraphicsDataEntity); // our most stable and reliable renderer as of 20.2!
                }
            }
        }

        /// <summary>
        /// A left release lets the active-operation hook act unless "Select Objects In Box" is
        /// running; if the hook leaves it unhandled and selection is allowed in the none mode, the
        /// selection is cleared. A right release opens the operation menu. The event is re-raised
        /// for every button.
        /// </summary>
        private void OnEyeshotViewportMouseUp(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            var eyeshot_viewport_control = (sender as LORRAVIAViewportLayout);

            if (args.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (Proj.ActiveOperation != "Select Objects In Box") // to prevent sequential operations from clearing the selection
                { // ie start a "Select Objects In Box" selection then choose "shadow 3D model" and click on the model which would clear the "Select Objects In Box"
                    var handled = handleActiveOperationCADViewMouseUp(args);

                    if(!handled && CADProjectViewContext.SelectionModeIsNone && CADProjectViewContext.AllowSelect) // clear selection in strict node mode
                    {
                        CADProj.GeomGraph.GeometryDisplayControl.ClearSelection(eyeshot_viewport_control);
                    }
                }
            }
            else if (args.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The running operation's menu (Done, Cancel...); none while idle.
                WorkspaceContext.show_context_menu(EyeshotContainer.EyeshotHost, CADContextMenuClass.get_operation_right_click_menu(this));
            }
            CADViewInteractionEvents.RaiseMouseUp(CADProjectViewContext, args);
        }

        /// <summary>
        /// With the mouse timer on, a wheel turn restarts it with the longer wheel interval, so
        /// hit-testing waits until scrolling pauses. This handler does not re-raise the event.
        /// </summary>
        protected virtual void OnEyeshotViewportMouseWheel(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            var vl = sender as LORRAVIAViewportLayout;
            if (useMouseTimer)
                vl.restartMouseTimer(MOUSE_WHEEL_TIMER_INTERVAL);
        }

        /// <summary>
        /// The active-operation hook sees the move first. If it handles it, or the workspace
        /// context is null or a popup menu is open, the hover piece is not updated; the event is
        /// re-raised either way and the layout is redrawn only if the hook asked for it.
        /// </summary>
        protected virtual void OnEyeshotViewportMouseMoved(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            var vl = sender as LORRAVIAViewportLayout;
            var vp = (sender as LORRAVIAViewportLayout).Viewports[(sender as LORRAVIAViewportLayout).ActiveViewportIndex];

            // point objects in here are screen coordinates
            Point previousMouseOnScreen = new Point(vl.PreviousMouseMoveLocation.X, vl.PreviousMouseMoveLocation.Y);
            Point currentMouseOnScreen = new Point(vl.CurrentMouseMoveLocation.X, vl.CurrentMouseMoveLocation.Y);
            var gdc = CADProj.GeomGraph.GeometryDisplayControl;
            bool doInvalidate = false;      

            // delegate mouse move to a guide operation if it is active
            if(!handleActiveOperationCADViewMouseMoved(args, previousMouseOnScreen, currentMouseOnScreen, ref doInvalidate) && WorkspaceContext != null && !WorkspaceContext.IsPopupMenuOpen) 
            {
                // With the timer on, hit-testing waits for OnElapsedMouseTimer; otherwise it runs
                // on every move.
                if (useMouseTimer)
                    vl.restartMouseTimer(MOUSE_MOVE_TIMER_INTERVAL);
                else
                    update_piece_under_cursor(vl, vl.CurrentMouseMoveLocation);
            }

            CADViewInteractionEvents.RaiseMouseMove(CADProjectViewContext, args);

            if(doInvalidate)
                vl.Invalidate();
        }

        /// <summary>
        /// The timer is off by default; subclasses turn it on and can change the two intervals,
        /// which the trailing notes mark as milliseconds.
        /// </summary>
        protected virtual bool useMouseTimer => false;
        protected virtual double MOUSE_MOVE_TIMER_INTERVAL => 50;//50ms
        protected virtual double MOUSE_WHEEL_TIMER_INTERVAL => 400;//400ms

        /// <summary>
        /// Restarting the timer clears the guide's tooltip and label, so old hover information is
        /// not shown while the cursor moves.
        /// </summary>
        private void OnRestartedMouseTimer()
        {
            CADProjectViewContext.GuideView.ClearToolTip();
            CADProjectViewContext.GuideView.ClearLabel();
        }

        /// <summary>
        /// The layout is taken from the container because this callback has no sender, and the
        /// hover update is posted to the dispatcher.
        /// </summary>
        private void OnElapsedMouseTimer()
        {
            var vl = (EyeshotContainer.EyeshotHost.Child as EyeshotUserControl).ViewportLayout;

            //we want to invoke the mouse move operation asynchronously on the ui thread, since animating the mouse drag is more important
            Application.Current.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                update_piece_under_cursor(vl, vl.CurrentMouseMoveLocation);
            }));
        }

        protected virtual void OnEyeshotViewportMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var eyeshot_viewport_control = (EyeshotContainer.EyeshotHost.Child as EyeshotUserControl).ViewportLayout;
            // The hit test runs before the hook, so the hook sees the current HitNode and guide
            // piece at the press location.
            update_piece_under_cursor(eyeshot_viewport_control, e.Location);

            handleActiveOperationCADViewMouseDown(e);

            if (CADProj.GeomGraph.GeometryDisplayControl.HitNode != null)
            {
                // A hit node is expected to have a view in the context; that view is told when a
                // non-selectable sub-entity was pressed.
                var geom_view = CADProjectViewContext.GetViewForGeometryFromUID(CADProj.GeomGraph.GeometryDisplayControl.HitNode.UID);
                geom_view.SubEntityNonSelectableNotification?.OnNotifyNonSelectable(geom_view);
            }

            CADViewInteractionEvents.RaiseMouseDown(CADProjectViewContext, e);
        }
        /// <summary>
        /// These hooks return true when an active operation has consumed the event; the base type
        /// never does, so the default handling always runs.
        /// </summary>
        protected virtual bool handleActiveOperationCADViewMouseDown(System.Windows.Forms.MouseEventArgs args)
        {
            return false;
        }
        protected virtual bool handleActiveOperationCADViewMouseMoved(System.Windows.Forms.MouseEventArgs args, Point previousMouseOnScreen, Point currentMouseOnScreen, ref bool doInvalidate)
        {
            return false;
        }
        protected virtual bool handleActiveOperationCADViewMouseUp(System.Windows.Forms.MouseEventArgs args)
        {
            return false;
        }

        /// <summary>
        /// A click in the viewport first closes any open popup menus.
        /// </summary>
        protected virtual void OnEyeshotViewportMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DevExpress.Xpf.Bars.PopupMenuManager.CloseAllPopups();
            CADViewInteractionEvents.RaiseMouseClick(CADProjectViewContext, e);
        }
        private void OnEyeshotViewportMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            CADViewInteractionEvents.RaiseMouseDoubleClick(CADProjectViewContext, e);
        }
        protected void OnEyeshotViewportMouseEnter(object sender, EventArgs e)
        {
            // Focus goes to the viewport only when the main window is active, no text box or bar
            // control holds focus, no mouse button is down, this document is active and no
            // modeless window is open. The cursor label is restored either way.
            var focused = Keyboard.FocusedElement;
            // Avoid stealing focus from text boxes whenever the user moves the mouse away and then back into the viewport.
            // Avoid stealing focus if the user has no mouse buttons held down.
            //http://stackoverflow.com/a/34162013
            if (Application.Current.MainWindow.IsActive
                && !(focused is System.Windows.Controls.Primitives.TextBoxBase)
                && !(focused is BarButtonItemLinkControl)
                && !(focused is PopupMenuBarControl)
                && System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.None
                && this.WorkspaceContext.ActiveDocumentView == this
                && !this.WorkspaceContext.AnyModelessWindowsOpen())
            {
                CADProjectViewContext.ViewportLayout.Focus();
            }

            CADProjectViewContext.ViewportLayout.CursorLabel.Restore();

            CADViewInteractionEvents.RaiseMouseEnter(CADProjectViewContext, e);
        }
        private void OnEyeshotViewportMouseHover(object sender, EventArgs e)
        {
            CADViewInteractionEvents.RaiseMouseHover(CADProjectViewContext, e);
        }
        private void OnEyeshotViewportMouseLeave(object sender, EventArgs e)
        {
            // Hiding the cursor label on leave pairs with the restore in the mouse-enter handler.
            CADProjectViewContext.ViewportLayout.CursorLabel.Hide();
            CADViewInteractionEvents.RaiseMouseLeave(CADProjectViewContext, e);
        }

        private void OnCustomKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Releasing D while both Shift keys are held toggles ShowDeveloperMenu on the
            // application, which must be an RFCApp. The message says the change applies at the
            // next start.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift) &&
                e.KeyCode == System.Windows.Forms.Keys.D)
            {
                (Application.Current as RFCApp).ShowDeveloperMenu = !(Application.Current as RFCApp).ShowDeveloperMenu;
                var showHide = (Application.Current as RFCApp).ShowDeveloperMenu ? "shown" : "hidden";
                MessageBox.Show("The developer menu will be " + showHide + " the next time the program starts.");
            }
        }

        private void OnEyeshotViewportKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            CADViewInteractionEvents.RaiseKeyDown(CADProjectViewContext, e);
        }
        private void OnEyeshotViewportKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            CADViewInteractionEvents.RaiseKeyUp(CADProjectViewContext, e);
        }
        private void OnEyeshotViewportKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            CADViewInteractionEvents.RaiseKeyPress(CADProjectViewContext, e);
        }
        /// <summary>
        /// Raised with this view model as sender, before the focus event is forwarded to the
        /// interaction events.
        /// </summary>
        public event EventHandler SubComponentGotFocus;
        private void OnEyeshotViewportGotFocus(object sender, EventArgs args)
        {
            SubComponentGotFocus?.Invoke(this, args);
            CADViewInteractionEvents.RaiseGotFocus(CADProjectViewContext, args);
        }

        private void OnEyeshotViewportLostFocus(object sender, EventArgs args)
        {
            CADViewInteractionEvents.RaiseLostFocus(CADProjectViewContext, args);
        }

        #region Labels
        /// <summary>
        /// Outer key is the layout and inner key is the label model ID. Each label is added to
        /// every viewport of its layout.
        /// </summary>
        private Dictionary<LORRAVIAViewportLayout, Dictionary<string, Label>> _viewport_to_label_dictionary = new Dictionary<LORRAVIAViewportLayout, Dictionary<string, Label>>();
        /// <summary>
        /// A null layout, id or label is ignored. A second label for an ID that is already
        /// registered is not stored or shown, so the first label stays.
        /// </summary>
        private void add_label(LORRAVIAViewportLayout vl, string id, Label label)
        {
            if ((vl != null) && (id != null) && (label != null) && (_viewport_to_label_dictionary != null))
            {
                Dictionary<string, Label> id_label_list = null;

                // if no collection exists for the input element, build it
                if (!_viewport_to_label_dictionary.TryGetValue(vl, out id_label_list))
                {
                    id_label_list = new Dictionary<string, Label>();
                    _viewport_to_label_dictionary.Add(vl, id_label_list);
                }

                // add the label to the collection if the collection exists and the key is new
                if ((id_label_list != null) && (!id_label_list.ContainsKey(id)))
                {
                    id_label_list.Add(id, label);
                    // add the label to the viewport layout: this must be done for every viewport
                    foreach (Viewport vp in vl.Viewports)
                        vp.Labels.Add(label);
                }
            }
        }

        /// <summary>
        /// Returns null when the layout has no labels or the ID is not registered.
        /// </summary>
        private Label get_label(LORRAVIAViewportLayout vl, string id)
        {
            Label label = null;

            if ((vl != null) && (_viewport_to_label_dictionary != null))
            {
                Dictionary<string, Label> id_label_list = null;

                if (_viewport_to_label_dictionary.TryGetValue(vl, out id_label_list))
                {
                    id_label_list.TryGetValue(id, out label);
                }
            }

            return label;
        }

        /// <summary>
        /// The label is taken off every viewport before its ID is dropped; the layout's inner
        /// dictionary stays even when it becomes empty.
        /// </summary>
        private void remove_label(LORRAVIAViewportLayout vl, string id)
        {
            if ((vl != null) && (_viewport_to_label_dictionary != null))
            {
                Dictionary<string, Label> id_label_list = null;

                if (_viewport_to_label_dictionary.TryGetValue(vl, out id_label_list))
                {
                    Label label = null;

                    if (id_label_list.TryGetValue(id, out label))
                    {
                        foreach (Viewport vp in vl.Viewports)
                            vp.Labels.Remove(label);

                        id_label_list.Remove(id);
                    }
                }
            }
        }

        public virtual Label createLabel(CADProjectViewContext cadContext, StagedProjectViewContext stageContext, LabelModel model)
        {
            Label label = null;

            // Matches on the runtime type's full name, so a subclass of one of these models does
            // not match. Any other model gives null, and add_label ignores it, so that model gets
            // no label.
            switch (model.GetType().ToString())
            {
                case "RFC.AnnotationLabelModel":
                    label = new AnnotationTextOnly(model as AnnotationLabelModel);
                    break;
                case "RFC.BCTextLabelModel":
                    label = new BCTextOnly(model as BCTextLabelModel);
                    break;
                case "RFC.BCTextLabelWithLeaderModel":
                    label = new BCTextAndLeader(model as BCTextLabelWithLeaderModel);
                    break;
                case "RFC.TextOnlyPointLabelModel":
                    label = new LabeledPointTextOnly(model as TextOnlyPointLabelModel);
                    break;
            }

            return label;
        }

        /// <summary>
        /// Only an ImageOnly label takes the image; other label types and unknown IDs are ignored.
        /// </summary>
        public void updateLabelImage(LabelModel model, LORRAVIAViewportLayout vl, Bitmap image)
        {
            if (model != null)
            {
                Label label = get_label(vl, model.ID);

                if ((label != null) && (label is ImageOnly))
                {
                    (label as ImageOnly).Image = image;
                }
            }
        }

        /// <summary>
        /// Only labels derived from TextLabelWithOffset take the text and the is_nodal flag.
        /// </summary>
        public void updateLabelText(LabelModel model, LORRAVIAViewportLayout vl, string text, bool is_nodal)
        {
            if (model != null)
            {
                Label label = get_label(vl, model.ID);

                if ((label != null) && (label is TextLabelWithOffset))
                {
                    (label as TextLabelWithOffset).Text = text;
                    (label as TextLabelWithOffset).is_nodal = is_nodal;
                }
            }
        }

        /// <summary>
        /// The colour is applied only when the model sets NeedColorUpdate.
        /// </summary>
        public void updateLabelColor(LabelModel model, LORRAVIAViewportLayout vl, Color color)
        {
            if ((model != null) && (model.NeedColorUpdate))
            {
                Label label = get_label(vl, model.ID);

                if (label != null)
                {
                    label.Color = color;
                }
            }
        }

        /// <summary>
        /// Only labels implementing IOffsettableLabel take the offset; others are ignored.
        /// </summary>
        public void updateLabelOffset(LabelModel model, LORRAVIAViewportLayout vl, devDept.Geometry.Vector3D offset)
        {
            if (model != null)
            {
                var offsetable_label = get_label(vl, model.ID) as IOffsettableLabel;

                if (offsetable_label != null)
                {
                    offsetable_label.applyOffset(offset);
                }
            }
        }

        public void setLabelVisibility(bool visible, LabelModel model, LORRAVIAViewportLayout vl)
        {
            if (model != null)
            {
                Label label = get_label(vl, model.ID);

                if (label != null)
                {
                    label.Visible = visible;
                }
            }
        }

        /// <summary>
        /// This goes through add_label, which keeps an existing label for the same ID, so an
        /// already shown label is not replaced.
        /// </summary>
        public void UpdateLabels(LabelModel model, CADProjectViewContext cadContext, StagedProjectViewContext stageContext)
        {
            addLabelToViewportLayout(model, cadContext, stageContext);
        }

        /// <summary>
        /// Only labels implementing ILabelViewWithModel are tested, and their models are returned.
        /// An unknown or null layout gives an empty list.
        /// </summary>
        public List<LabelModel> getMatchingLabels(LORRAVIAViewportLayout vl, Func<LabelModel, bool> doesLabelMatch)
        {
            var result = new List<LabelModel>();

            Dictionary<string, Label> id_label_list = null;

            if ((vl != null) && (_viewport_to_label_dictionary != null) && (_viewport_to_label_dictionary.TryGetValue(vl, out id_label_list)))
            {
                var labels = id_label_list?.Values;
                if (labels != null)
                {
                    foreach (var lbl in labels)
                    {
                        if (lbl is ILabelViewWithModel v)
                        {
                            if (doesLabelMatch(v.LabelModel))
                            {
                                result.Add(v.LabelModel);
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Interactive Annotations and Viewport Controls
        private BoxDraggingControl _ibc;
        private PlaneDraggingControl _ipc;
        private SphereDraggingControl _isc;
        private EllipsoidDraggingControl _iec;
        private InteractiveAnnotationControl _iac;

        /// <summary>
        /// The label goes to cadContext.ViewportLayout and nothing is done while that is null;
        /// stageContext is only passed on to createLabel.
        /// </summary>
        public void addLabelToViewportLayout(LabelModel model, CADProjectViewContext cadContext, StagedProjectViewContext stageContext)
        {
            if (cadContext.ViewportLayout != null && model != null)
            {
                Label label = createLabel(cadContext, stageContext, model);

                add_label(cadContext.ViewportLayout, model.ID, label);
            }
        }

        /// <summary>
        /// Null arguments return at once; otherwise removal is by the model's ID.
        /// </summary>
        public void removeLabelFromViewportLayout(LabelModel model, LORRAVIAViewportLayout vl)
        {
            if ((model == null) || (vl == null))
            {
                return;
            }

            remove_label(vl, model.ID);
        }

        public override string OnConsoleEntry(object sender, ConsoleEntryEventArgs args)
        {
            // The console entry gets an empty string as feedback.
            string feedback = "";
            //system commands? i.e, commands that aren't part of a drag operation? None at the moment
            int systemCommandResult = 0;

            // Force the eyeshot window to refresh if a console command changed what it shows.
            if (systemCommandResult != 0)
            {
                var eyeshot_host = EyeshotContainer.EyeshotHost;
                var eyeshot_user_control = eyeshot_host.Child as EyeshotUserControl;
                var vl = eyeshot_user_control.ViewportLayout;

                vl.Invalidate();
            }

            return feedback;
        }

        /// <summary>
        /// Dragging controls for the interactive annotations
        /// </summary>
        public BoxDraggingControl BoxDraggingCtrl => _ibc;
        public PlaneDraggingControl PlaneDraggingCtrl => _ipc;
        public SphereDraggingControl SphereDraggingCtrl => _isc;
        public EllipsoidDraggingControl EllipsoidDraggingCtrl => _iec;
        public InteractiveAnnotationControl InteractAnnotationCtrl => _iac;

        #endregion

        #region Groups

        /// <summary>
        /// An existing group is edited only when the selected nodes share one group for the current
        /// stage, compared by GUID. Examples: nodes in G and G edit G; G then H, or G then no
        /// group, give null, which creates a new group.
        /// </summary>
        public void DefineGroups()
        {
            GroupModel groupToEdit = null; // null is creating a new group.
            var selections = CADProj.GeomGraph.GeometryDisplayControl;
            var currentStage = CADProjectViewContext.CurrentStage;

            if (selections?.SelectedNodes != null)
            {
                foreach (var node in selections.SelectedNodes)
                {
                    // The node's group is looked up for the current stage.
                    var group = node.ViewIndependentNode.NodeGrouping[currentStage];

                    if (groupToEdit == null)
                    {
                        if (group != null)
                        {
                            groupToEdit = group; // we opening an existing group.
                        }
                    }
                    else if (group == null || group.GUID != groupToEdit.GUID)
                    {
                        // if all the nodes selecte are part of the same group then popup the
                        // define group dialog to update the selection. If the node is not part of any
                        // group, or it has a different group then set the group to edit to null again
                        // not matter what we do not want to edit any existing group.
                        groupToEdit = null;
                        break;
                    }
                }
            }

            ViewCommands.DefineGroups(this, groupToEdit);
        }

        #endregion
        #region Message Boxes for events
        /// <summary>
        /// Command bound to the "MessageNotificationHyperLink" button.
        /// </summary>
        RelayCommand _Hyperlink_MessageNotificationCommand;

        /// <summary>
        /// The command is created on first use and cached; running it calls the overridable
        /// Hyperlink_MessageNotification.
        /// </summary>
        public ICommand Hyperlink_MessageNotificationCommand
        {
            get
            {
                if (_Hyperlink_MessageNotificationCommand == null)
                    _Hyperlink_MessageNotificationCommand = new RelayCommand((p) => { Hyperlink_MessageNotification(); });

                return _Hyperlink_MessageNotificationCommand;
            }
        }
        /// <summary>
        /// Passes the click to the context's flowbar notifications; does nothing without a CAD
        /// context.
        /// </summary>
        public virtual void Hyperlink_MessageNotification()
        {
            CADProjectViewContext?.flowbarNotifications.HyperlinkClicked();
        }

        /// <summary>
        /// Command bound to the "HyperlinkResultsNotification" button.
        /// </summary>
        RelayCommand _Hyperlink_ResultsNotificationCommand;

        public ICommand Hyperlink_ResultsNotificationCommand
        {
            get
            {
                if (_Hyperlink_ResultsNotificationCommand == null)
                    _Hyperlink_ResultsNotificationCommand = new RelayCommand((p) => { Hyperlink_ResultsNotification(); });

                return _Hyperlink_ResultsNotificationCommand;
            }
        }
        /// <summary>
        /// The results flag is cleared only when the project is a CAD3DProject.
        /// </summary>
        public virtual void Hyperlink_ResultsNotification()
        {
            var cadProj = Proj as CAD3DProject;

            if (cadProj != null)
            {
                cadProj.ResultsNotificationFlag = false;
            }
        }
        #endregion

        #region ResetVeiwports Code

        RelayCommand _ResetViewportsButtonCommand;

        /// <summary>
        /// The command is created on first use and cached; it resets the viewports through the
        /// context, if there is one.
        /// </summary>
        public ICommand ResetViewportsButtonCommand
        {
            get
            {
                if (_ResetViewportsButtonCommand == null)
                    _ResetViewportsButtonCommand = new RelayCommand((p) => { OnResetViewportsButton(); });

                return _ResetViewportsButtonCommand;
            }
        }
        private void OnResetViewportsButton()
        {
            CADProjectViewContext?.ResetViewports();
        }
        #endregion
    }
}
