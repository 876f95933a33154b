/*
 * Draws a load applied to a face, edge or vertex as labelled arrows at sample points, plus an
 * optional colour-graded mesh for interpolated non-uniform face loads. The constructor resolves
 * the parent load operation and its LoadConditions, builds the viewed entity and view options,
 * subscribes to project, node, property and view-option changes, then calls RebuildView.
 * RebuildView asks the viewed entity for draw points, normals and magnitude strings, then rebuilds
 * text labels and arrows from that data and hides flagged grandparent geometry. Most change
 * handlers tear down the view geometry with RemoveViewGeometry before rebuilding, and detach
 * removes face meshes, unsubscribes every handler and clears everything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eyeshot3DView;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Visibility = System.Windows.Visibility;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class ZoomInvariantLoadNodeView : BoundaryApplicationGeometryNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// Blends linearly between an orange and a dark red, both at alpha 100. For example, min 0,
        /// max 10 and value 5 give ratio 0.5 and the colour (100, 190, 68, 21). Values outside the
        /// range are clamped to the end colours.
        /// </summary>
        private System.Drawing.Color InterpolateColor(double value, double min_val, double max_val)
        {
            Color from = Color.FromArgb(100, 217, 131, 036);
            Color to = Color.FromArgb(100, 164, 6, 6);
            // A range narrower than 0.1 is treated as constant and always gets the end colour,
            // which also avoids dividing by a near-zero span.
            if (Math.Abs(max_val - min_val) < 0.1)
                return to;
            else
            {
                if (value <= min_val)
                    return from;
                else if (value >= max_val)
                    return to;
                else
                {
                    double full = max_val - min_val;
                    double diff = (value - min_val);
                    double ratio = diff / full;

                    return Color.FromArgb(100, (int)(from.R + ratio * (to.R - from.R)), (int)(from.G + ratio * (to.G - from.G)), (int)(from.B + ratio * (to.B - from.B)));
                }
            }
        }

        /// <summary>
        /// Points, normals and magnitude strings produced by the viewed entity in RebuildView;
        /// labels and arrows are indexed in step over draw_pts.
        /// </summary>
        protected BoundaryBCDrawData draw_data;
        protected LoadConditions property;
        protected LoadOperationNode Parent;
        protected List<EntityPiece> selected_pieces;
        protected CADProjectViewContext ProjectViewContext;
        public ViewOptionsBase ViewOptionsAsBase
        {
            get => ViewOptions;
        }

        public NewLoadViewOptions ViewOptions { get; protected set; }
        protected LoadGeometryNode LoadNode { get => Node as LoadGeometryNode; }
        /// <summary>
        /// text_labels and image_labels are subsets of labels, which is the list actually added to
        /// and removed from the viewport layout.
        /// </summary>
        protected List<LabelModel> text_labels = new List<LabelModel>();
        protected List<LabelModel> image_labels = new List<LabelModel>();
        protected List<LabelModel> labels = new List<LabelModel>();
        protected List<Entity> arrows = new List<Entity>();
        /// <summary>
        /// Colour-graded meshes for interpolated non-uniform loads, one per face piece; they are
        /// put into the viewport by UpdateArrows and removed only in detach.
        /// </summary>
        protected List<Entity> face_views = new List<Entity>();
        public override bool IsVisibleInCurrentTab
        {
            get
            {
                // The load is shown only while the CAD interaction role is the load, load support,
                // compute or query role.
                string curr_tab = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
                return curr_tab == CAD3DGraph.LOAD_ROLE
                    || curr_tab == CAD3DGraph.LOAD_SUPPORT_ROLE
                    || curr_tab == CAD3DGraph.COMPUTE_TAB
                    || curr_tab == CAD3DGraph.QUERY_ROLE;
            }
        }
        protected override void updateViewedEntityVisibility()
        {
            bool value = ViewOptions.ShowSymbol && IsVisible;
            value = false;
            bool value2 = ViewOptions.ShowSymbol && IsVisible;
            if (ViewedGeometry?.Entity != null)
                ViewedGeometry.Entity.Visible = ViewOptions.ShowSurface && IsVisible && ViewedGeometry.IsExplicitlyVisible;
            foreach (var label_model in text_labels)
                LabelFactory.setLabelVisibility(value2, label_model, this.CADContext.ViewportLayout);
            foreach (var label_model in image_labels)
                LabelFactory.setLabelVisibility(value, label_model, this.CADContext.ViewportLayout);
            foreach (var arrow in arrows)
                arrow.Visible = ViewOptions.ShowSymbol && IsVisible;
            foreach (var face in face_views)
                face.Visible = ViewOptions.ShowSurface && IsVisible && ViewOptions.InterpolatedView;
            RaisePropertyChanged(nameof(IsVisible));
        }

        public override void detach()
        {
            // Face meshes are removed here rather than in RemoveViewGeometry, so ordinary rebuilds
            // keep the same interpolation meshes.
            foreach (var face in face_views)
                CADContext.ViewportLayout.Entities.Remove(face);
            face_views.Clear();
            // Every handler subscribed in the constructor is released before the base class
            // detaches.
            ProjectViewContext.PropertyChangedExtended -= ListenProjectViewContextChanged;
            ProjectViewContext.ViewportLayoutChanged -= ListenProjectViewContextChanged;
            Parent.AppliedProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
            Node.PropertyChangedExtended -= ListenNodePropertyChanged;
            ViewOptions.PropertyChanged -= ViewOptions_PropertyChanged;
            RemoveViewGeometry();
            base.detach();
        }
        public virtual void RemoveViewGeometry()
        {
            foreach (var label_model in labels)
                LabelFactory.removeLabelFromViewportLayout(label_model, CADContext.ViewportLayout);
            // GeometryNode.Labels is cleared along with the local lists, so no label references
            // remain after removal.
            GeometryNode.Labels.Clear();
            labels.Clear();
            text_labels.Clear();
            image_labels.Clear();

            RemoveArrowsFromViewport();

            // Clearing draw_pts leaves the draw data empty until the next RebuildView refills it.
            if (draw_data?.draw_pts != null)
                draw_data.draw_pts.Clear();
        }
        public ZoomInvariantLoadNodeView(CADProjectViewContext context, GeometryNode selected_geometry) : base(selected_geometry, context, context, context.LabelFactory, null)
        {
            this.ProjectViewContext = context;
            this.Node = selected_geometry;
            // Parent must be a LoadOperationNode; its AppliedProperty and SubEntityPieces are used
            // straight away below.
            this.Parent = this.LoadNode.ParentOperation as LoadOperationNode;
            this.ProjectViewContext.PropertyChangedExtended += this.ListenProjectViewContextChanged;
            this.ProjectViewContext.ViewportLayoutChanged += this.ListenProjectViewContextChanged;
            var prop = Parent.AppliedProperty as LoadConditions;

            var viewed_data = getViewedGeometry(context, selected_geometry, prop);
            this.selected_pieces = Parent.SubEntityPieces.ToList();

            // The viewed entity has to be in place before RebuildView, which casts it to
            // IBoundaryBC to get the draw data.
            ForceNewViewedGeometry(viewed_data.Item1);
            this.ViewOptions = viewed_data.Item2 as NewLoadViewOptions;
            // property is set before RebuildView because both the draw data and the arrow colour
            // are read from it.
            property = Parent.AppliedProperty as LoadConditions;
            //we need to listen in to changes from things
            //that the operation applied its self to (e.g. the load conditions)
            this.ViewOptions.PropertyChanged += ViewOptions_PropertyChanged;
            Node.PropertyChangedExtended += ListenNodePropertyChanged;
            Parent.AppliedProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;

            createMaterialForGeometry();
            RebuildView();

        }

        private void ViewOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewOptions.InterpolatedView))
            {
                // The interpolated face meshes and the plain surface entity are shown exclusively:
                // turning the option on hides the surface and the other way round.
                bool value = ViewOptions.InterpolatedView;
                bool value2 = !ViewOptions.InterpolatedView;
                foreach (var vi in face_views)
                    vi.Visible = value;
                ViewedGeometry.Entity.Visible = value2;
            }
        }
        protected virtual void ListenAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {

            // Only a change to FlipOrientation triggers a full rebuild, because the arrow
            // directions depend on it.
            if (e.PropertyName == nameof(LoadConditions.FlipOrientation))
            {
                RemoveViewGeometry();
                RebuildView();
            }
        }
        protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "ViewportLayout")
            {
                RemoveViewGeometry();
                RebuildView();
            }

            //if the node's AppliedProperties have changed, then we've got a new load, so need to re-add our listener 
            //and rebuild the view
            if (e.PropertyName == nameof(GeometryNode.AppliedProperties) && e.Properties.TryGetValue(nameof(GeometryNode.AppliedProperties), out var p))
            {
                // When the new value in the event is a LoadConditions, the change subscription
                // moves from the old property to the new one before rebuilding.
                if (p.Item2 is LoadConditions prop)
                {
                    this.property.PropertyChangedExtended -= ListenAppliedPropertyChanged;
                    this.property = prop;
                    prop.PropertyChangedExtended += ListenAppliedPropertyChanged;
                }
                RemoveViewGeometry();
                RebuildView();
                updateViewedEntityVisibility();
            }
        }

        public override void ThemeChange()
        {
            base.ThemeChange();
            RemoveViewGeometry();
            RebuildView();
        }
        protected void UpdateVisibilities()
        {
            // Walks the parents of the first parent, so GeometryNode must have at least one
            // parent. Grandparents flagged hide_from_visibility_tree that have a viewed geometry
            // are marked not explicitly visible.
            for (int j = 0; j < GeometryNode.Parents[0].Parents.Count; j++)
            {
                if (GeometryNode.Parents[0].Parents[j] is GeometryNode geom_parent && geom_parent.hide_from_visibility_tree)
                {
                    //if this surface load known about the visibility tree subview visibility
                    if (ProjectViewContext.GeometryToViewedGeometry.ContainsKey(geom_parent))
                        ProjectViewContext.GeometryToViewedGeometry[geom_parent].IsExplicitlyVisible = false;
                }
            }
        }
        protected void ListenProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // A viewport layout change rebuilds the view without calling RemoveViewGeometry first;
            // arrows are still cleared inside UpdateArrows.
            if (e.PropertyName == nameof(ProjectViewContext.ViewportLayout))
                RebuildView();

            update_is_explicitly_visible(e);
        }

        public virtual void RebuildView()
        {


            // Without a viewport layout nothing is drawn, and draw_data keeps its previous value.
            if (CADContext.ViewportLayout == null)
                return;

            // Spacing handed to UpdateDrawData along with the load and the selected pieces.
            double discretization = getDiscretization();

            draw_data = (ViewedGeometry.Entity as IBoundaryBC).UpdateDrawData(property, selected_pieces, discretization);
            // Order matters: labels and arrows both read the draw_data just produced, and
            // UpdateVisibilities runs last over the finished view.
            BuildLabelModels();
            BuildLabelsFromLabelModels();
            UpdateArrows();
            UpdateVisibilities();
        }

        public virtual void AddOneArrow(Eyeshot3DView.LORRAVIAViewportLayout viewport_layout, Point3D one, Vector3D normal)
        {
            if (viewport_layout == null)
                return;
            var prop = property;

            double head_width_len = 0.015;
            double head_height = 0.4;
            double head_length = 0.1;
            double otherlen = 0.30;

            Vector3D arrow_direction_1 = new Vector3D(0, 0, 1);
            arrow_direction_1 = normal;
            // The mesh is first created pointing against the normal, starting at the sample point.
            Vector3D arrow_dir_1 = new Vector3D(-arrow_direction_1.X, -arrow_direction_1.Y, -arrow_direction_1.Z);


            var arrow_mesh = Mesh.CreateArrow(one, arrow_dir_1, head_width_len, head_height, head_length, otherlen, 4, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);

            arrow_mesh.Rotate(Math.PI, one, one);

            Transformation transform = new Transformation();
            // The pivot lies half the arrow's length along the normal from the point, here (0.4 +
            // 0.3) / 2 = 0.35 units. The mirror below reflects the mesh across the plane through
            // that pivot perpendicular to the normal.
            Point3D pivot = one + arrow_direction_1 * (head_height + otherlen) / 2;

            transform.Mirror(pivot, arrow_dir_1);
            arrow_mesh.TransformBy(transform);

            // Arrows take the load property's colour, including its alpha.
            arrow_mesh.Color = Color.FromArgb(prop.Colour.A, prop.Colour.R, prop.Colour.G, prop.Colour.B);
            arrow_mesh.ColorMethod = colorMethodType.byEntity;
            // The arrow is wrapped in a ZoomInvariantMesh anchored at the sample point before
            // being tracked in arrows and added to the layout.
            ZoomInvariantMesh ent = new ZoomInvariantMesh(arrow_mesh, one, viewport_layout);
            ent.draw_silhouette = false;

            Geometer.UpdateBoundingBox(ent, null);
            ent.UpdateNormals();
            arrows.Add(ent);
            viewport_layout.Entities.Add(ent);
        }

        public virtual void RemoveArrowsFromViewport()
        {
            if (this.CADContext == null || this.CADContext.ViewportLayout == null)
                return;
            var layout = this.CADContext.ViewportLayout;
            foreach (var arrow in arrows)
                layout.Entities.Remove(arrow);
            arrows.Clear();
        }
        protected static void calcArrowDimension(double scale_factor, out double arrow_length, out double arrow_width)
        {

            // The arrow length is the scale factor capped at 40, and the width is a third of the
            // length. For example, a scale factor of 60 gives a length of 40 and a width of about
            // 13.33.
            arrow_length = (scale_factor < 40) ? scale_factor : 40;
            arrow_width = arrow_length / 3f;
        }
        public virtual void UpdateArrows()
        {
            RemoveArrowsFromViewport();
            calcArrowDimension(this.ProjectViewContext.CADProject.GeomGraph.ScaleFactor, out var arrow_length, out var arrow_width);

            // A null load property leaves the view with no arrows, since they were just removed
            // above.
            if (property == null)
                return;

            var viewport_layout = this.CADContext.ViewportLayout;

            // draw_normals is indexed with the same i as draw_pts, so the two lists must be the
            // same length.
            for (int i = 0; i < draw_data.draw_pts.Count; i++)
            {
                Point3D one = draw_data.draw_pts[i];
                var normal = draw_data.draw_normals[i];
                AddOneArrow(viewport_layout, one, normal);
            }
            foreach (var face in face_views)
            {
                // Each face mesh is made unselectable and regenerated, then removed and re-added
                // to the layout.
                face.Selectable = false;
                face.Regen(0);
                viewport_layout.Entities.Remove(face);
                viewport_layout.Entities.Add(face);
            }
        }

        protected void removeLabelsFromViewportLayout()
        {
            foreach (var label_model in labels)
                LabelFactory.removeLabelFromViewportLayout(label_model, CADContext.ViewportLayout);
            GeometryNode.Labels.Clear();
        }

        protected void BuildLabelModels()
        {
            labels.Clear();
            text_labels.Clear();
            image_labels.Clear();
            if (draw_data.draw_pts != null && draw_data.draw_pts.Count > 0)
            {
                // The label starts with the uniform magnitude string, but Text is replaced below
                // by the per-point magnitude from draw_magnitudes.
                var value = property.UniformLoad.Magnitude.ToString();
                Font myFont2 = new Font("Arial", 8, FontStyle.Bold);
                Color back = ThemeControl.GetViewportColor("NodeTextColor");
                Color fontColour = ThemeControl.GetViewportColor("ViewCubeText");
                for (int i = 0; i < draw_data.draw_pts.Count; i++)
                {

                    var textlabel = new TextLabelWithOffset(draw_data.draw_pts[i], value, myFont2, back, fontColour, new Point2D(0, 30));
                    textlabel.is_nodal = false;
                    textlabel.is_custom = true;
                    textlabel.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
                    textlabel.Text = draw_data.draw_magnitudes[i];
                    // The label key joins the node UID, the point's string form and "text", so two
                    // draw points with equal text forms give the same key.
                    var text_label_model = new BCTextLabelModel(GeometryNode.UID + draw_data.draw_pts[i] + "text", draw_data.draw_pts[i], textlabel);
                    labels.Add(text_label_model);
                    text_labels.Add(text_label_model);
                }
            }
        }

        protected void BuildLabelsFromLabelModels()
        {

            if (CADContext.ViewportLayout == null)
                return;
            labels.ForEach(s =>
            {
                LabelFactory.addLabelToViewportLayout(s, this.CADContext, this.StageContext);
            });
            // Visibility is reapplied after the labels are added, so new labels follow the current
            // view options.
            updateViewedEntityVisibility();
        }

        protected virtual Tuple<Entity, BoundaryApplicationViewOptions> getViewedGeometry(CADProjectViewContext context, GeometryNode selected_geometry, LoadConditions prop)
        {
            Entity ret = null;
            var ret2 = new NewLoadViewOptions(context, selected_geometry);


            var level = (selected_geometry as BoundaryApplicationGeometryNode).AppliedOn;

            //intentamente split these out
            if (level == EntityLevel.FACE)
            {
                var test = selected_geometry.CleanEntity;
                // Face geometry that is a Solid but not a Mesh is converted to a mesh before
                // LoadFaceView wraps it.
                if (test is Mesh == false && test is Solid)
                    test = (test as Solid).ConvertToMesh(true);

                ret = new LoadFaceView(test as Mesh, ret2);
                // The interpolation meshes and the InterpolatedView toggle exist only for
                // non-uniform loads that have interpolated values, which also guarantees Max and
                // Min below get a non-empty set.
                if (prop.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM && prop.NonUniformLoad.interpolated.Count > 0)
                {
                    BuildInterpolationMeshView(prop);
                    ret2.HasInterpolatedView = Visibility.Visible;
                }
            }
            else if (level == EntityLevel.EDGE)
                ret = new LoadEdgeView(selected_geometry.CleanEntity as MultiLinearPath, ret2);
            else if (level == EntityLevel.VERTEX)
                ret = new LoadVertexView(selected_geometry.CleanEntity as FastPointCloud, ret2);


            return new Tuple<Entity, BoundaryApplicationViewOptions>(ret, ret2);
        }

        private void BuildInterpolationMeshView(LoadConditions prop)
        {

            // Vertex lookups use a comparer with a 0.0001 tolerance, so mesh vertices match
            // interpolated points that differ by rounding.
            var interpolated = new Dictionary<Point3D, double>(prop.NonUniformLoad.interpolated, new PointEqualityComparer(0.0001));
            // Only face-level pieces of the parent applicator get a colour-graded mesh; each piece
            // entity is used as a Mesh.
            var surface_face_piece = (GeometryNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces.Where(s => s.EntityLevel == EntityLevel.FACE).ToList();

            face_views.Clear();
            var max_val = prop.NonUniformLoad.interpolated.Values.Max();
            var min_val = prop.NonUniformLoad.interpolated.Values.Min();

            foreach (var face_piece in surface_face_piece)
            {

                var mesh = face_piece.Entity as Mesh;
                var key_color_tris = new List<ColorTriangle>();
                var subdiv_points = new List<Point3D>();
                foreach (var p in mesh.Vertices)
                {
                    subdiv_points.Add(new Point3D(p.X, p.Y, p.Z));

                }
                foreach (var t in mesh.Triangles)
                {
                    double v1;
                    // A vertex with no interpolated value gets 0 from TryGetValue, which is then
                    // coloured against the min and max.
                    interpolated.TryGetValue(subdiv_points[t.V1], out v1);

                    double v2;
                    interpolated.TryGetValue(subdiv_points[t.V2], out v2);

                    double v3;
                    interpolated.TryGetValue(subdiv_points[t.V3], out v3);

                    var col1 = InterpolateColor(v1, min_val, max_val);
                    var col2 = InterpolateColor(v2, min_val, max_val);
                    var col3 = InterpolateColor(v3, min_val, max_val);

                    // Each triangle takes the integer average of its three vertex colours. For
                    // example, red values 217, 190 and 164 give 571 / 3 = 190.
                    var red_total = (col1.R + col2.R + col3.R) / 3;
                    var green_total = (col1.G + col2.G + col3.G) / 3;
                    var blue_total = (col1.B + col2.B + col3.B) / 3;
                    Utility.LimitRange(0, ref red_total, 255);
                    Utility.LimitRange(0, ref green_total, 255);
                    Utility.LimitRange(0, ref blue_total, 255);

                    key_color_tris.Add(new ColorTriangle(t.V1, t.V2, t.V3, (byte)red_total, (byte)green_total, (byte)blue_total));

                }

                // The new mesh reuses the piece's vertex order, so the triangle indices copied
                // from the source mesh stay valid.
                var blah = new Mesh(Mesh.natureType.ColorPlain);
                blah.Vertices = subdiv_points.ToArray();

                blah.Triangles = key_color_tris.ToArray();
                blah.EdgeStyle = Mesh.edgeStyleType.None;
                blah.LineWeight = 0.001f;
                blah.ColorMethod = colorMethodType.byEntity;
                blah.Color = Color.FromArgb(50, 255, 0, 0);
                face_views.Add(blah);
            }
        }

        protected double getDiscretization()
        {
            Point3D p1, p2;
            // When no bounding box of the external shell is available, a fixed spacing of 100 is
            // used.
            if (!ProjectViewContext.CADProject.GeomGraph.BoundingBoxOfExternalShell(out p1, out p2))
                return 100;

            // The spacing is a tenth of the bounding box diagonal. For example, corners (0,0,0)
            // and (30,40,0) give 50 / 10 = 5.
            return Math.Abs(p1.DistanceTo(p2)) / 10;
        }

    }
}
