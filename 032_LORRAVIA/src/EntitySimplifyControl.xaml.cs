/*
 * Shows imported entities in an Eyeshot viewport hosted in a WPF control, lets the user preview
 * triangle simplification, and reports triangle totals before and after. setEntitiesViewModel
 * turns import view models into SimplifyEntityViewModel wrappers, stored in a dictionary keyed by
 * the entity drawn in the viewport, and LoadViewModel redraws the viewport from that dictionary.
 * The preview button raises PreviewEvent with the current settings, the unsimplified entities and
 * a completion callback. That callback swaps the simplified entities into the dictionary and
 * recomputes the totals. Any change to the simplify settings marks the preview stale, and that
 * flag decides whether getEntitiesToSimplifyOrCopy also hands back the previewed results.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

namespace LORRAVIA
{
    public partial class EntitySimplifyControl : UserControl
    {
        #region View
        /// <summary>
        /// Either created by InitEyeshot or supplied through SetViewportLayout; stays null in
        /// minimal mode until one is supplied.
        /// </summary>
        private Render.GeneralViewportLayout _vl = null;
        /// <summary>
        /// One hover label, created in set_up_label and reused for whichever entity is under the
        /// cursor.
        /// </summary>
        private LeaderAndText _lt = null;
        /// <summary>
        /// Gates LoadViewModel: until SetViewportLayout or ViewportWFH_Loaded sets this, entity
        /// changes only update the dictionary and nothing is drawn.
        /// </summary>
        private bool _isViewportlayoutLoaded = false;
        /// <summary>
        /// Added once to the viewport's materials and assigned to every entity LoadViewModel draws.
        /// </summary>
        private const string ENTITY_MATERIAL_NAME = "simplifyEntMat";

        public EntitySimplifyControl() : this(false, false) { }
        public EntitySimplifyControl(bool showMinimal, bool showNoneSimplificationLevel)
        {
            // Held true while the control builds itself and cleared at the end, so anything bound
            // to IsBusy sees the control as busy during construction.
            IsBusy = true;

            ShowMinimal = showMinimal;
            ShowNoneSimplificationLevel = showNoneSimplificationLevel;

            // No preview has run yet; -1 on both totals means not yet computed.
            NeedToPreview = true;
            TotalTriangleCountBefore = TotalTriangleCountAfter = -1;

            // The XAML binds to this control's own dependency properties.
            this.DataContext = this;

            InitializeComponent();
            // Minimal mode creates no viewport here; one may be supplied later through
            // SetViewportLayout.
            if(false == ShowMinimal)
            {
                InitEyeshot();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Uses a viewport owned by the caller instead of the built-in one and marks it loaded at
        /// once, so the next LoadViewModel draws into it; it is not placed in viewportWFH.
        /// </summary>
        public void SetViewportLayout(Render.GeneralViewportLayout vl)
        {
            _vl = vl;
            _isViewportlayoutLoaded = true;

            configureViewportyLayoutView();

            set_up_label();
            _vl.MouseMove += on_vl_mouse_moved;
        }

        private void InitEyeshot()
        {
            // Keeps the viewport from being created more than once.
            if (null != _vl)
            {
                return;
            }
            _vl = ImportTool.CreateImporterViewportLayout();
            viewportWFH.Child = _vl;

            set_up_label();
            _vl.MouseMove += on_vl_mouse_moved;
        }

        /// <summary>
        /// Unscaled font; the label itself uses a copy scaled for the window's resolution.
        /// </summary>
        public System.Drawing.Font TooltipLabelFont { get; protected set; }
        /// <summary>
        /// Keyed by the entity actually shown: at first the unsimplified copy, then the simplified
        /// entity once a preview result replaces it, so hover lookups and redraws always use the
        /// displayed instance.
        /// </summary>
        private Dictionary<Entity, SimplifyEntityViewModel> _ent_to_wrapper_map = new Dictionary<Entity, SimplifyEntityViewModel>();

        private void set_up_label()
        {
            // The label is built only on the first call.
            if (null == _lt)
            {
                this.TooltipLabelFont = new System.Drawing.Font("Tahoma", 10);
                Font f2 = Render.BaseViewportLayout.getFontForWindowsResolutionScaling(Application.Current.MainWindow, this.TooltipLabelFont);

                _lt = new LeaderAndText(Point3D.Origin, "", f2, ThemeControl.GetViewportColor("NodeTextColor"), new Vector2D(0, 0));
            }

            if (null != _lt)
            {
                // The Contains check stops the same label from being added twice when set_up_label
                // runs from both InitEyeshot and SetViewportLayout.
                if (null != _vl?.Labels && !_vl.Labels.Contains(_lt))
                {
                    _lt.Visible = false;
                    _lt.FillColor = System.Drawing.Color.White;
                    _vl.Labels.Add(_lt);
                }
            }
        }

        private void hide_label()
        {
            if (null != _lt)
            {
                _lt.Visible = false;
            }
        }
        private void show_label(Point3D pt, Entity ent)
        {
            if (null != _lt)
            {
                string text = null;
                SimplifyEntityViewModel wrapper = null;
                // An entity with no wrapper leaves text null, which keeps the label hidden below.
                if ((null != _ent_to_wrapper_map)
                    && _ent_to_wrapper_map.TryGetValue(ent, out wrapper))
                {
                    text = wrapper.Summary;
                }
                if (pt != null)
                {
                    // Copies coordinates into the existing anchor rather than replacing the point
                    // object.
                    _lt.AnchorPoint.X = pt.X;
                    _lt.AnchorPoint.Y = pt.Y;
                    _lt.AnchorPoint.Z = pt.Z;
                    _lt.Text = (null == text) ? "" : text;
                }

                // Shown only when there is both an anchor point and a summary to show.
                _lt.Visible = (pt != null && text != null);
            }
        }

        private void on_vl_mouse_moved(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Hidden first so the label disappears whenever the cursor is over no entity.
            hide_label();

            if (_vl != null)
            {
                // The bounds check below rejects a negative or out-of-range index before it is
                // used to read an entity.
                int i = _vl.GetEntityUnderMouseCursor(e.Location, true);

                if (0 <= i && i < _vl.Entities.Count)
                {
                    Entity ent = _vl.Entities[i];

                    if (null != ent)
                    {
                        Point3D pt = null;
                        // Only faceted entities get an anchor point; for any other entity pt stays
                        // null and the label stays hidden.
                        if (ent is IFace)
                        {
                            int triangle_id = -1;
                            _vl.FindClosestTriangle(ent as IFace, e.Location, out pt, out triangle_id);
                            // A triangle id of -1 means no triangle was found, so the point is
                            // discarded.
                            pt = (triangle_id == -1) ? null : pt;
                        }
                        show_label(pt, ent);
                    }
                }
                // Labels are regenerated so the new text and visibility take effect, then the
                // viewport is redrawn.
                _vl?.Labels?.Regen();
                _vl?.Invalidate();
            }
        }

        #endregion View

        #region InitLoad

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(EntitySimplifyControl));
        public ILongActionHandler LongActionHandler { get; set; }
        /// <summary>
        /// Several methods save this value, set it true and restore the saved value, so a nested
        /// call does not clear it while an outer operation is still running.
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(EntitySimplifyControl.IsBusyProperty); }
            set { SetValue(EntitySimplifyControl.IsBusyProperty, value); }
        }

        private void ViewportWFH_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached so the setup runs once, even if Loaded fires again when the host re-enters
            // the visual tree.
            viewportWFH.Loaded -= ViewportWFH_Loaded;

            //show full eyeshot viewport control
            if (false == ShowMinimal)
            {
                _isViewportlayoutLoaded = true;
                configureViewportyLayoutView();

                // Queued on the dispatcher so the entities are drawn after the current Loaded
                // handling completes.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate () { LoadViewModel(); }), new object[] { });

                this.Focus();
            }
        }

        private void configureViewportyLayoutView()
        {
            // The material and default color are set up only once per viewport; the display
            // settings below are applied on every call.
            if (!_vl.Materials.Contains(ENTITY_MATERIAL_NAME))
            {
                try
                {
                    devDept.Graphics.Material m = new devDept.Graphics.Material(ENTITY_MATERIAL_NAME);
                    System.Drawing.Color baseColor = System.Drawing.Color.FromArgb(255, 167, 147, 195);
                    // Ambient and diffuse use half of each base channel with integer division:
                    // 167/2=83, 147/2=73, 195/2=97.
                    m.Ambient = System.Drawing.Color.FromArgb(255, baseColor.R / 2, baseColor.G / 2, baseColor.B / 2);
                    m.Diffuse = System.Drawing.Color.FromArgb(255, baseColor.R / 2, baseColor.G / 2, baseColor.B / 2);
                    // Zero specular and zero shininess give a flat, non-glossy shading.
                    m.Specular = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                    m.Shininess = 0f;
                    _vl.DefaultColor = baseColor;

                    _vl.Materials.Add(m);
                    _vl.DefaultMaterial = m;
                }
                catch (Exception) { }
            }

            _vl.DisplayMode = displayType.Shaded;
            _vl.Shaded.ShowEdges = true;
            _vl.Shaded.ShowInternalWires = true;
            _vl.AccurateTransparency = false;
        }
        #endregion InitLoad

        #region GeometrySimplification
        /// <summary>
        /// Rebuilds the wrapper dictionary from scratch and sums the starting triangle count; any
        /// previous preview results are discarded.
        /// </summary>
        private void initializeEntitiesAndTriangleCountBefore(List<GeometryImportEntityViewModel> entitiesViewModel)
        {
            var old_is_busy = IsBusy;
            IsBusy = true;
            IsGeometryComplex = false;

            _ent_to_wrapper_map.Clear();
            // For a null list the total stays -1; since 10000 < -1 is false, the geometry is then
            // not marked complex.
            TotalTriangleCountBefore = -1;

            if (null != entitiesViewModel)
            {
                int totalTriangleCountBefore = 0;
                foreach (var ent in entitiesViewModel)
                {
                    Entity unsimplifiedEnt;
                    // An ImporterMesh is copied into a plain Eyeshot Mesh; the copy, not the
                    // imported object, is displayed and sent for simplification.
                    if (ent.ent is ImporterMesh)
                    {
                        ImporterMesh mesh = ent.ent as ImporterMesh;
                        Mesh terrain_entity = new Mesh(Mesh.natureType.Plain);
                        terrain_entity.Vertices = mesh.Vertices.Select(v => new Point3D(v.X, v.Y, v.Z)).ToArray();
                        terrain_entity.Triangles = mesh.Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToArray();
                        terrain_entity.Regen(0);
                        unsimplifiedEnt = terrain_entity;
                    }
                    else if (ent.ent is ZoomInvariantStippleLinearPath)
                    {
                        // A stippled path is replaced by a plain LinearPath over the same
                        // vertices.
                        Entity cloned_ent = new LinearPath(ent.ent.Vertices);
                        cloned_ent.Regen(0);
                        unsimplifiedEnt = cloned_ent;
                    }
                    else
                    {
                        // Any other entity is used as the same instance.
                        unsimplifiedEnt = ent.ent;
                    }

                    SimplifyEntityViewModel wrapper = new SimplifyEntityViewModel(ent.parentItem);
                    wrapper.Id = ent.Id;
                    wrapper.ParentNodeID = ent.ParentNodeID;
                    wrapper.EntityName = ent.EntityName;
                    wrapper.FileName = ent.FileName;
                    wrapper.LayerName = ent.LayerName;
                    wrapper.isPicked = ent.isPicked;
                    wrapper.ent = ent.ent;
                    wrapper.Usage = ent.Usage;
                    wrapper.Summary = ent.Summary;

                    wrapper.UnsimplifiedEntity = unsimplifiedEnt;
                    wrapper.TriangleCountBefore = Geometer.getNumTriangles(unsimplifiedEnt);
                    // CurrentID starts as ParentNodeID; preview completion matches wrappers on
                    // ParentNodeID and then overwrites CurrentID with the simplified entity's ID.
                    wrapper.CurrentID = wrapper.ParentNodeID;
                    wrapper.TriangleCountCurrent = wrapper.TriangleCountBefore;
                    // Dictionary.Add throws if the same entity instance appears twice, which can
                    // only happen through the branch that reuses the original entity.
                    _ent_to_wrapper_map.Add(unsimplifiedEnt, wrapper);

                    totalTriangleCountBefore += wrapper.TriangleCountBefore;
                }
                TotalTriangleCountBefore = totalTriangleCountBefore;
            }

            // Strictly greater: a total of 12000 marks the geometry complex, while exactly 10000
            // does not.
            if (MAXIMUM_TRIANGLE_COUNT_FOR_SIMPLE < TotalTriangleCountBefore)
            {
                IsGeometryComplex = true;
            }
            IsBusy = old_is_busy;
            // A new entity set makes any earlier preview stale.
            NeedToPreview = true;
        }

        public static readonly DependencyProperty ShowMinimalProperty = DependencyProperty.Register("ShowMinimal", typeof(bool), typeof(EntitySimplifyControl));
        public static readonly DependencyProperty ShowNoneSimplificationLevelProperty = DependencyProperty.Register("ShowNoneSimplificationLevel", typeof(bool), typeof(EntitySimplifyControl));
        public static readonly DependencyProperty ShowPreviewButtonProperty = DependencyProperty.Register("ShowPreviewButton", typeof(bool), typeof(EntitySimplifyControl));
        public bool ShowMinimal
        {
            get { return (bool)GetValue(ShowMinimalProperty); }
            set { SetValue(ShowMinimalProperty, value); }
        }
        public bool ShowNoneSimplificationLevel
        {
            get { return (bool)GetValue(ShowNoneSimplificationLevelProperty); }
            set { SetValue(ShowNoneSimplificationLevelProperty, value); }
        }
        public bool ShowPreviewButton
        {
            get { return (bool)GetValue(ShowPreviewButtonProperty); }
            set { SetValue(ShowPreviewButtonProperty, value); }
        }

        public static readonly DependencyProperty GeomSettingsProperty = DependencyProperty.Register("GeomSettings", typeof(GeometrySettings), typeof(EntitySimplifyControl), new PropertyMetadata(OnGeomSettingsChanged));
        public GeometrySettings GeomSettings
        {
            get { return (GeometrySettings)GetValue(GeomSettingsProperty); }
            set { SetValue(GeomSettingsProperty, value); }
        }
        /// <summary>
        /// Moves this control's handler from the old settings' SimplifySettings to the new one, so
        /// only the assigned settings can mark the preview stale.
        /// </summary>
        public static void OnGeomSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is EntitySimplifyControl control)
            {
                if (args.OldValue is GeometrySettings oldSettings && null != oldSettings.SimplifySettings)
                {
                    oldSettings.SimplifySettings.PropertyChangedExtended -= control.OnGeomSettingsPropertyChanged;
                }
                if (args.NewValue is GeometrySettings newSettings && null != newSettings.SimplifySettings)
                {
                    newSettings.SimplifySettings.PropertyChangedExtended += control.OnGeomSettingsPropertyChanged;
                }
            }
        }
        /// <summary>
        /// Any simplify setting change invalidates the preview, and -1 marks the after-total as
        /// unknown.
        /// </summary>
        void OnGeomSettingsPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            NeedToPreview = true;
            TotalTriangleCountAfter = -1;
        }

        public static readonly DependencyProperty TotalTriangleCountBeforeProperty = DependencyProperty.Register("TotalTriangleCountBefore", typeof(int), typeof(EntitySimplifyControl));
        public static readonly DependencyProperty TotalTriangleCountAfterProperty = DependencyProperty.Register("TotalTriangleCountAfter", typeof(int), typeof(EntitySimplifyControl));
        public int TotalTriangleCountBefore
        {
            get { return (int)GetValue(TotalTriangleCountBeforeProperty); }
            set { SetValue(TotalTriangleCountBeforeProperty, value); }
        }
        public int TotalTriangleCountAfter
        {
            get { return (int)GetValue(TotalTriangleCountAfterProperty); }
            set { SetValue(TotalTriangleCountAfterProperty, value); }
        }

        public static readonly int MAXIMUM_TRIANGLE_COUNT_FOR_SIMPLE = 10000;
        public static readonly DependencyProperty IsGeometryComplexProperty = DependencyProperty.Register("IsGeometryComplex", typeof(bool), typeof(EntitySimplifyControl));
        public bool IsGeometryComplex
        {
            get { return (bool)GetValue(IsGeometryComplexProperty); }
            set { SetValue(IsGeometryComplexProperty, value); }
        }

        public static readonly DependencyProperty NeedToPreviewProperty = DependencyProperty.Register("NeedToPreview", typeof(bool), typeof(EntitySimplifyControl));
        public bool NeedToPreview
        {
            get { return (bool)GetValue(NeedToPreviewProperty); }
            set { SetValue(NeedToPreviewProperty, value); }
        }

        public event SimplifyTriangulationEventHandler PreviewEvent;
        private void PreviewButton_Click(object sender, RoutedEventArgs clickArgs)
        {
            #region Setting busy and need to preview
            IsBusy = true;
            // Cleared before the event is raised; a settings change while the preview runs sets it
            // back to true.
            NeedToPreview = false;
            #endregion
            #region Calling Simplify Triangulation
            // false: only the unsimplified entities are sent, with no earlier results attached.
            List<EntityToFix> todoList = getEntitiesToSimplify(false);
            SimplifyTriangulationEventArgs args = new SimplifyTriangulationEventArgs(GeomSettings, todoList, OnPreviewHandlerComplete);
            PreviewEvent?.Invoke(this, args);
            #endregion
        }
        private void OnPreviewHandlerComplete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs completeArgs)
        {
            // If Result is not a SimplifyTriangulationEventArgs, result is null, nothing is
            // updated and the after-total equals the before-total.
            SimplifyTriangulationEventArgs result = completeArgs.Result as SimplifyTriangulationEventArgs;
            // Default for when no entity was simplified.
            TotalTriangleCountAfter = TotalTriangleCountBefore;

            bool anythingUpdated = false;
            if (null != result?.TodoList)
            {
                // Stops at the first entry with a valid fixed ID; if there is none, the dictionary
                // is left alone.
                foreach (EntityToFix todo in result.TodoList)
                {
                    if (todo.hasValidFixedID())
                    {
                        anythingUpdated = true;
                        break;
                    }
                }
                if (anythingUpdated)
                {
                    #region Update _ent_to_wrapper_map record
                    Dictionary<string, EntityToFix> fixed_id_to_entitytofix_map = new Dictionary<string, EntityToFix>();
                    foreach (EntityToFix todo in result.TodoList)
                    {
                        if (todo.hasValidFixedID())
                        {
                            fixed_id_to_entitytofix_map.Add(todo.ID, todo);
                        }
                    }
                    int totalTriangleCountAfter = 0;
                    {
                        // Replacements are collected here and applied after the loop, because a
                        // Dictionary cannot be modified while it is being enumerated.
                        LinkedList<Tuple<Entity, Entity, SimplifyEntityViewModel>> to_replace_map_params_list = new LinkedList<Tuple<Entity, Entity, SimplifyEntityViewModel>>();
                        foreach (var pair in _ent_to_wrapper_map)
                        {
                            if (fixed_id_to_entitytofix_map.TryGetValue(pair.Value.ParentNodeID, out EntityToFix todo))
                            {
                                to_replace_map_params_list.AddLast(Tuple.Create(pair.Key, todo.FixedEntity, pair.Value));

                                pair.Value.ent = todo.FixedEntity;
                                pair.Value.EntityName = todo.FixedName;
                                pair.Value.CurrentEntity = todo.FixedEntity;
                                pair.Value.CurrentID = todo.FixedID;

                                int newEntityTriangleCount = Geometer.getNumTriangles(todo.FixedEntity);
                                pair.Value.TriangleCountCurrent = newEntityTriangleCount;
                            }

                            // Unmatched wrappers add their previous count. Example: A has 8000
                            // triangles and B has 4000; A comes back with 2000, so the total after
                            // is 2000 + 4000 = 6000.
                            totalTriangleCountAfter += pair.Value.TriangleCountCurrent;
                        }
                        TotalTriangleCountAfter = totalTriangleCountAfter;
                        foreach (var map_params in to_replace_map_params_list)
                        {
                            // Re-keys the wrapper under the simplified entity so the redraw and
                            // hover lookups use it.
                            _ent_to_wrapper_map.Remove(map_params.Item1);
                            _ent_to_wrapper_map.Add(map_params.Item2, map_params.Item3);
                        }
                    }
                    #endregion
                }
            }
            // Redraws using the new keys, and only then clears the busy flag set by
            // PreviewButton_Click.
            LoadViewModel();
            IsBusy = false;
        }

        private List<EntityToFix> getEntitiesToSimplify(bool addSimplifiedEntity)
        {
            List<EntityToFix> simplifiedEntityList = new List<EntityToFix>();
            foreach (var pair in _ent_to_wrapper_map)
            {
                // Every request starts from the unsimplified entity, so repeated previews do not
                // simplify an already simplified result.
                EntityToFix entityToFix = new EntityToFix(pair.Value.UnsimplifiedEntity, pair.Value.role);
                entityToFix.ID = pair.Value.ParentNodeID;
                entityToFix.Name = pair.Value.DisplayName;
                // When requested, a previewed result differing from the original is attached so
                // the consumer can reuse it.
                if (addSimplifiedEntity && (pair.Value.UnsimplifiedEntity != pair.Value.CurrentEntity))
                {
                    entityToFix.FixedEntity = pair.Value.CurrentEntity;
                    entityToFix.FixedID = pair.Value.CurrentID;
                    entityToFix.FixedName = pair.Value.EntityName;
                }
                simplifiedEntityList.Add(entityToFix);
            }
            return simplifiedEntityList;
        }

        #endregion GeometrySimplification

        #region InterfaceMethods
        /// <summary>
        /// Public entry point: rebuild the wrappers, then draw them if the viewport is loaded.
        /// </summary>
        public void setEntitiesViewModel(List<GeometryImportEntityViewModel> entitiesViewModel)
        {
            initializeEntitiesAndTriangleCountBefore(entitiesViewModel);
            LoadViewModel();
        }
        private void LoadViewModel()
        {
            var old_is_busy = IsBusy;
            IsBusy = true;
            if (_isViewportlayoutLoaded)
            {
                _vl.Entities.Clear();
                foreach (var pair in _ent_to_wrapper_map)
                {
                    // Example: file "a.dxf" and entity "Roof" give "a.dxf : Roof"; a faceted
                    // entity with 1200 current triangles adds a second line, "1200 triangles".
                    string entity_name_and_file_name = (string.IsNullOrEmpty(pair.Value.FileName)) ? pair.Value.EntityName : pair.Value.FileName + " : " + pair.Value.EntityName;
                    if (pair.Key is IFace)
                    {
                        int tricount = pair.Value.TriangleCountCurrent;
                        pair.Value.Summary = entity_name_and_file_name + System.Environment.NewLine + tricount.ToString() + " triangles";
                    }
                    else
                    {
                        pair.Value.Summary = entity_name_and_file_name;
                    }
                    // Every entity gets the shared material and the viewport's default color,
                    // whatever color it had before.
                    pair.Key.MaterialName = ENTITY_MATERIAL_NAME;
                    pair.Key.ColorMethod = colorMethodType.byEntity;
                    pair.Key.Color = _vl.DefaultColor;
                    _vl.Entities.Add(pair.Key);
                }

                _vl.Entities.Regen();
                _vl.Invalidate();

                // Zoom to fit runs only once the viewport's window handle exists; before that, the
                // entity list is still filled.
                if (_vl.IsHandleCreated)
                {
                    _vl.ZoomFit(50);
                }
            }
            IsBusy = old_is_busy;
        }
        #endregion InterfaceMethods
        #region MethodsCalled_from_other_classes
        /// <summary>
        /// NeedToPreview is a dependency property, so it is read through the application
        /// dispatcher; this lets callers on other threads use the method. While the preview is
        /// current, the previewed entities are included.
        /// </summary>
        public List<EntityToFix> getEntitiesToSimplifyOrCopy()
        {
            bool addSimplifiedEntity = false;
            System.Windows.Application.Current.Dispatcher.Invoke(() => addSimplifiedEntity = !NeedToPreview);
            return getEntitiesToSimplify(addSimplifiedEntity);
        }
        #endregion
    }


}
