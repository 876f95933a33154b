/*
 * Draws a liner as stacked, extruded meshes alongside the node's own surface entity, with one list
 * of meshes for each entry in the applied lining composition. The constructor subscribes one
 * handler to the project view context, the graph, the view options, the liner node, its
 * application property and the lining data, and detach removes those subscriptions. The handler
 * routes each property name through updateView, which either rebuilds the meshes (remove_symbols,
 * construct_liner, add_symbols, then visibility) or only refreshes visibility. construct_liner
 * fills _liner_glyphs and glyph_visible later reads it by composition index, so the two must stay
 * in step.
 */
namespace LORRAVIA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.ComponentModel;
    using devDept.Geometry;
    using LORRAVIA.StageFactors;

    public class LinerNodeView : BoundaryApplicationGeometryNodeView
    {
        #region Properties

        /// <summary>
        /// Controls symbol, surface, expansion and scaling; either supplied by the caller or
        /// created in the constructor.
        /// </summary>
        public LinerViewOptions ViewOptions { get; protected set; }

        #endregion

        #region Protected attributes

        protected CADProjectViewContext _projectViewContext { get; set; }
        protected CAD3DGraph _cad3DGraph { get; private set; }

        #endregion

        #region Private attributes

        /// <summary>
        /// One mesh list per composition entry, in composition order; glyph_visible relies on index
        /// i here matching Composition[i].
        /// </summary>
        private List<List<devDept.Eyeshot.Entities.Mesh>> _liner_glyphs = new List<List<devDept.Eyeshot.Entities.Mesh>>();
        /// <summary>
        /// The lining data the handler is currently subscribed to; it is swapped when the applied
        /// property changes so that the subscription follows the current object.
        /// </summary>
        private LiningData _liner_property { get; set; }
        #endregion
        #region Constructors
        public LinerNodeView(GeometryNode selected_geometry, CADProjectViewContext context, CAD3DGraph graph, ILabelFactory labelFactory, LinerViewOptions viewOptions = null) :
            base(selected_geometry, context, context, labelFactory, null)
        {
            // Uses the geometry node's CleanEntity as the viewed surface entity, which
            // surface_visible later shows or hides.
            ForceNewViewedGeometry(SubSelectableEntity.Create(CADContext?.ViewportLayout, this, selected_geometry.CleanEntity));

            _projectViewContext = context;
            _projectViewContext.PropertyChangedExtended += this.update_view_on_property_changed;

            _cad3DGraph = graph;
            _cad3DGraph.PropertyChangedExtended += this.update_view_on_property_changed;

            if (viewOptions == null)
                ViewOptions = new LinerViewOptions(context, selected_geometry);
            else
                ViewOptions = viewOptions;

            ViewOptions.PropertyChangedExtended += this.update_view_on_property_changed;

            // Precondition: the selected geometry is a LinerGeometryNode whose parent operation is
            // a PropertyApplicatorNode holding LiningData; the results of these casts are
            // dereferenced without checks.
            var liner_node = selected_geometry as LinerGeometryNode;
            liner_node.PropertyChangedExtended += this.update_view_on_property_changed;
            liner_node.LinerAppProp.PropertyChangedExtended += this.update_view_on_property_changed;
            _liner_property = (selected_geometry.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData;
            _liner_property.PropertyChangedExtended += this.update_view_on_property_changed;

            // Material and colour are set up before construct_liner, and add_symbols runs last so
            // that the freshly built meshes are the ones placed in the viewport.
            createMaterialForGeometry();
            applyPropertyColour();
            ConfigureTransparencyByRole();

            construct_liner();
            add_symbols();
        }
        #endregion

        /// <summary>
        /// Takes the glyph meshes out of the viewport and undoes the constructor's subscriptions
        /// before the base class detaches; the liner node unsubscription is skipped if the geometry
        /// is no longer a LinerGeometryNode.
        /// </summary>
        public override void detach()
        {
            remove_symbols();

            _projectViewContext.PropertyChangedExtended -= this.update_view_on_property_changed;

            _cad3DGraph.PropertyChangedExtended -= this.update_view_on_property_changed;

            ViewOptions.PropertyChangedExtended -= this.update_view_on_property_changed;

            var s = this.GeometryNode as LinerGeometryNode;
            if (s != null)
            {
                s.PropertyChangedExtended -= this.update_view_on_property_changed;
                s.LinerAppProp.PropertyChangedExtended -= this.update_view_on_property_changed;
            }
            _liner_property.PropertyChangedExtended -= this.update_view_on_property_changed;

            base.detach();
        }

        #region Protected Methods

        /// <summary>
        /// Shared handler for every subscribed source; it looks only at the property name, not at
        /// the sender.
        /// </summary>
        protected void update_view_on_property_changed(object sender, PropertyChangedExtendedEventArgs e)
        {
            // When a different property is applied, the subscription moves from the old lining
            // data to the new one before updateView rebuilds, so later edits to the new data still
            // reach this view.
            if (e.PropertyName == "GeometryNodeAppliedProperty")
            {
                _liner_property.PropertyChangedExtended -= this.update_view_on_property_changed;
                _liner_property = (this.GeometryNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData;
                _liner_property.PropertyChangedExtended += this.update_view_on_property_changed;
            }

            updateView(e);
            update_is_explicitly_visible(e);
        }

        protected void updateView(PropertyChangedEventArgs e)
        {
            // Names that affect geometry trigger a full rebuild, display-only names just
            // re-evaluate visibility, and any other name does nothing here.
            switch (e.PropertyName)
            {

                case "ViewportLayout":
                case "FlipOrientation":
                case "ExpandedView":
                case "CurrentStage":
                case "ScaleLinerThickness":
                case "ScaleLinerGap":
                case "AppliedProperties":
                case "GeometryNodeAppliedProperty":
                case "LinerCompositionChanged":
                    // Old meshes must leave the viewport before construct_liner clears the list,
                    // or they would stay drawn with no reference left to remove them.
                    remove_symbols();
                    construct_liner();
                    add_symbols();
                    updateViewedEntityVisibility();
                    break;
                case "CurrentViewMode":
                case "IsHighlighted":
                case "ShowSymbol":
                case "IsSelected":
                case "ShowSurface":
                case "ShowSupportInAllTabViews":
                    updateViewedEntityVisibility();
                    break;
            }
        }

        public override bool IsVisibleInCurrentTab
        {
            get
            {
                // A liner shows in the tab whose role matches its own, and also in the compute
                // tab.
                var view_mode = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;

                return CAD3DGraph.RoleTypesAreTheSame(this.GeometryNode.Role, view_mode) || view_mode == CAD3DGraph.COMPUTE_TAB;
            }
        }

        /// <summary>
        /// Glyphs need ShowSymbol and the surface needs ShowSurface, both gated by the node's
        /// overall visibility; returns early while the options are not yet set.
        /// </summary>
        protected override void updateViewedEntityVisibility()
        {
            if (ViewOptions == null)
                return;

            glyph_visible(ViewOptions.ShowSymbol && this.IsVisible);
            surface_visible(ViewOptions.ShowSurface && this.IsVisible);
            RaisePropertyChanged("IsVisible");
        }

        /// <summary>
        /// Builds each composition entry's meshes by extruding every sub-entity piece along its
        /// orientation by the layer thickness and shifting it by the running offset. Example: two
        /// layers 0.5 and 0.3 thick, with ExpandedView on and a gap scale of 1, give offsets 0 and
        /// 1.5; with ExpandedView off they give 0 and 0.5.
        /// </summary>
        private void construct_liner()
        {
            if (ViewOptions == null)
                return;

            var operation_node = this.GeometryNode.ParentOperation as PropertyApplicatorNode as LinerOperationNode;
            var liner_data = operation_node.AppliedProperty as LiningData;
            if (liner_data == null)
                return;

            double gap = 0;
            // The gap scale applies only in expanded view; otherwise the layers sit directly on
            // one another.
            double liner_gap = ViewOptions.ExpandedView ? this.ViewOptions.LinerGapScale : 0.0f;
            _liner_glyphs.Clear();
            var liner_node = this.GeometryNode as LinerGeometryNode;
            foreach (var component in liner_data.Composition)
            {
                // Entries that are not LinerLayerData get zero thickness, yet they still get
                // meshes and still advance the offset by liner_gap.
                bool isLayer = component.Item is LinerLayerData;

                System.Drawing.Color color = System.Drawing.Color.FromArgb(component.Item.Colour.A, component.Item.Colour.R, component.Item.Colour.G, component.Item.Colour.B);
                System.Drawing.Color colour = getTranslucentColor(color);
                // Selection takes priority over highlight: a selected node, highlighted or not,
                // uses the selected colour, and highlight alone uses the highlight colour.
                if (GeometryNode.IsSelected || GeometryNode.IsHighlighted)
                    colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY : GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR;

                float liner_thickness = 0.0f;
                if (isLayer)
                {
                    var layer = component.Item as LinerLayerData;
                    if (layer == null)
                        liner_thickness = 1.0f;
                    else
                        liner_thickness = (float)layer.LayerTypeProps.getThickness(_projectViewContext.CurrentStage, layer.StageFactors, layer.IsStagePropOn);
                }

                // A scale of 1 leaves the thickness unchanged; a scale of 2 turns 0.5 into 1.0.
                if (this.ViewOptions.LinerThicknessScale != 1)
                    liner_thickness *= this.ViewOptions.LinerThicknessScale;

                var meshes = new List<devDept.Eyeshot.Entities.Mesh>();
                foreach (var idx in liner_node.SubEntityPieceIdx)
                {
                    var piece = operation_node.SubEntityPieces[idx];
                    var sm = Geometer.ConvertToMesh(piece.Entity);
                    if (sm != null)
                    {
                        // Vertices that carry normal and UV data are replaced by plain Point3D
                        // copies of their coordinates before extrusion.
                        if (sm.Vertices.Length > 0 && sm.Vertices.First() is PointNormalUv)
                        {
                            var sm2 = new System.Collections.Generic.List<Point3D>(sm.Vertices.Length);
                            foreach (var p in sm.Vertices)
                            {
                                sm2.Add(new Point3D(p.X, p.Y, p.Z));
                            }

                            sm.Vertices = sm2.ToArray();
                        }

                        // Pieces whose mesh has no triangles are skipped, so an entry's mesh list
                        // may be empty.
                        if (sm.Triangles.Any())
                        {
                            // n is the piece's orientation vector, and both thickness and offset
                            // are measured along it.
                            var n = liner_node.getOrientation(piece);
                            sm.ExtrudePlanar(liner_thickness * n);
                            sm.Translate(gap * n);
                            sm.Color = colour;
                            sm.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;

                            // Ties each mesh back to this view through EntityData.
                            sm.EntityData = this;
                            meshes.Add(sm);
                        }
                    }
                }
                _liner_glyphs.Add(meshes);
                // The next entry starts past this entry's thickness plus the expansion gap.
                gap += liner_thickness;
                gap += liner_gap;
            }
        }

        

        /// <summary>
        /// Shows or hides each composition entry's meshes according to stage, and recolours the
        /// visible ones. Nothing changes when the composition count no longer matches the number of
        /// built glyph lists.
        /// </summary>
        protected void glyph_visible(bool value)
        {
            var liner_data = (this.GeometryNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData;
            if (value && liner_data != null)
            {
                if (liner_data.Composition.Count == _liner_glyphs.Count)
                {
                    for (int i = 0; i < liner_data.Composition.Count; i++)
                    {
                        var composite = liner_data.Composition[i];
                        var install_stage = (this.GeometryNode.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                        var removal_stage = (this.GeometryNode.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                        // An entry is visible from its installation stage up to, but not
                        // including, its removal stage; both stages come from the entry, given the
                        // operation's own install and removal stages.
                        if (_projectViewContext.StagedProject.lessThan(_projectViewContext.CurrentStage, composite.InstallationStage(install_stage, removal_stage)) ||
                            _projectViewContext.StagedProject.lessThanOrEqual(composite.RemovalStage(install_stage, removal_stage), _projectViewContext.CurrentStage))
                        {
                            _liner_glyphs[i].ForEach(s => s.Visible = false);
                        }
                        else
                        {
                            System.Drawing.Color color = System.Drawing.Color.FromArgb(composite.Item.Colour.A, composite.Item.Colour.R, composite.Item.Colour.G, composite.Item.Colour.B);
                            System.Drawing.Color colour = getTranslucentColor(color);
                            if (GeometryNode.IsSelected || GeometryNode.IsHighlighted)
                                colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY : GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR;
                            _liner_glyphs[i].ForEach(s => s.Visible = value);
                            _liner_glyphs[i].ForEach(s => s.Color = colour);
                        }
                    }
                }
            }
            else
            {
                // Hiding, or missing lining data, hides every glyph.
                _liner_glyphs.ForEach(c => c.ForEach(s => s.Visible = false));
            }
        }

        protected void surface_visible(bool value)
        {
            // The surface also stays hidden unless the viewed geometry is explicitly visible.
            ViewedGeometry.Entity.Visible = value && ViewedGeometry.IsExplicitlyVisible;
        }

        #region Liner Symbols

        private void add_symbols()
        {
            if (this._liner_glyphs != null)
            {
                foreach (var c in this._liner_glyphs)
                {
                    foreach (var s in c)
                    {
                        // Skips meshes already in the viewport so repeated calls add no
                        // duplicates; nothing is added without a viewport layout.
                        if (_projectViewContext.ViewportLayout != null && !_projectViewContext.ViewportLayout.Entities.Contains(s))
                            _projectViewContext.ViewportLayout.Entities.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Takes every mesh out of the viewport but keeps _liner_glyphs; only construct_liner
        /// clears that list.
        /// </summary>
        private void remove_symbols()
        {
            if (this._liner_glyphs != null && _projectViewContext.ViewportLayout != null)
            {
                this._liner_glyphs.ForEach(c => c.ForEach(s => _projectViewContext.ViewportLayout.Entities.Remove(s)));
            }
        }

        #endregion
        #endregion

    }
}
