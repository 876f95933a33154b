/*
 * Draws a load applied to faces, edges or vertices as arrow cones, shaft lines, outline strips and
 * magnitude labels, all packed into one named Eyeshot block that a single BlockReference shows.
 * The view subscribes to change events from the project view context, its geometry node, the
 * parent operation's applied property, its view options and the geometry graph. Most events reach
 * updateLoadView, which rebuilds the block through updateViewedEntityVisibility. A build runs
 * through constructLoadBlockAndLabels, which tries an imprint shortcut first and otherwise calls
 * createLoadViewAndLabels, which picks the face, edge or vertex builder. Every arrow's length is
 * the stage-factored load magnitude times a scale magnitude, plus a fixed arrow-head length.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public class LoadNodeView : BoundaryApplicationGeometryNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// Block that holds every generated entity; stays null until initializeLoadViewEntity runs
        /// with a viewport layout, and that null is how the method knows it has not built yet.
        /// </summary>
        protected devDept.Eyeshot.Block _load;
        /// <summary>
        /// Reference placed in the viewport to show the block named _load_name, drawn with an
        /// identity transformation.
        /// </summary>
        protected devDept.Eyeshot.Entities.BlockReference _load_ref;
        /// <summary>
        /// Unique block name, made once and reused by each rebuild so that later blocks replace the
        /// earlier one under the same key.
        /// </summary>
        protected string _load_name = "";
        /// <summary>
        /// Labels from the latest build; they must be taken off the viewport before this list is
        /// replaced, or the old labels stay on screen.
        /// </summary>
        protected List<LoadLabelModel> _labels = new List<LoadLabelModel>();

        /// <summary>
        /// The order of steps matters: Parent must be set before CurrentProperty is read, because
        /// that property reads Parent.AppliedProperty. initLabels must run before the first build,
        /// which passes LabelCount along. ViewOptions must exist before initializeLoadViewEntity,
        /// because the visibility update reads ViewOptions.ShowLabels.
        /// </summary>
        public LoadNodeView(CADProjectViewContext context, GeometryNode selected_geometry) : base(selected_geometry, context, context, context.LabelFactory)
        {
            ProjectViewContext = context;
            ProjectViewContext.PropertyChangedExtended += ListenProjectViewContextChanged;
            Node = selected_geometry;
            Node.PropertyChangedExtended += ListenNodePropertyChanged;
            // Cast with as; every later access to Parent, CurrentProperty and the graph assumes
            // the parent operation is a LoadOperationNode.
            Parent = (LoadNode.ParentOperation) as LoadOperationNode;
            // Listens on the applied property object as it is now; the AppliedProperty and Draw
            // branches of ListenNodePropertyChanged subscribe again when that object changes.
            CurrentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;
            initLabels();
            ViewOptions = new LoadViewOptions(context, LoadNode, this);
            // View options changes go to the same handler as node changes, so ShowLabels and
            // LabelCount toggles reach ListenNodePropertyChanged.
            ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;
            Parent.GeomGraph.PropertyChangedExtended += ListenGraphChanged;
            // Builds the block only when the context already has a viewport layout; otherwise the
            // build waits for a later "ViewportLayout" change in updateLoadView.
            initializeLoadViewEntity();
        }

        /// <summary>
        /// Undoes the constructor: removes every label from the viewport layout and unsubscribes
        /// the five handlers the constructor attached.
        /// </summary>
        public override void detach()
        {
            base.detach();
            if (_labels != null)
            {
                _labels.ForEach(s => LabelFactory.removeLabelFromViewportLayout(s, CADContext.ViewportLayout));
                _labels.Clear();
            }
            ProjectViewContext.PropertyChangedExtended -= ListenProjectViewContextChanged;
            Node.PropertyChangedExtended -= ListenNodePropertyChanged;
            CurrentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
            ViewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
            // Reaches the graph through LoadNode.ParentOperation, the same object that the
            // constructor cast into Parent.
            LoadNode.ParentOperation.GeomGraph.PropertyChangedExtended -= ListenGraphChanged;
        }

        /// <summary>
        /// Static entry point that builds load entities without a view instance, using the project
        /// graph's RelativeScaleFactor; the labels it makes are thrown away.
        /// </summary>
        public static List<Entity> createLoadView(LoadConditions load_property, IReadOnlyList<EntityPiece> entity_pieces, Stage stage, ICAD3DProject proj, int labelCount, bool is_ponded_derived = false, double ponded_water_totalhead = 0, double spring_mag = 0)
        {
            List<LoadLabelModel> labels;
            return createLoadViewAndLabels(load_property, entity_pieces, stage, proj, proj.GeomGraph.RelativeScaleFactor, out labels, labelCount, is_ponded_derived, ponded_water_totalhead, spring_mag);
        }

        //visibility
        public override bool IsVisibleInCurrentTab
        {
            get
            {
                // The load is shown only while CAD interaction is in the load, load-support,
                // compute or query role.
                string role = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
                return role == CAD3DGraph.LOAD_ROLE || role == CAD3DGraph.LOAD_SUPPORT_ROLE || role == CAD3DGraph.COMPUTE_TAB || role == CAD3DGraph.QUERY_ROLE;
            }
        }

        /// <summary>
        /// Rebuilds the block and labels from the current property, stage and selection state, then
        /// applies visibility. The old labels are always removed first, because the rebuild
        /// replaces _labels.
        /// </summary>
        protected override void updateViewedEntityVisibility()
        {
            // With stage factors active, the block is rebuilt even while the view is hidden, so it
            // already shows the magnitudes of the current stage.
            bool is_stage_factor_applied = (Parent.AppliedProperty as LoadConditions).StageFactors.Count > 0 && (Parent.AppliedProperty as LoadConditions).ApplyStageFactors;
            _labels.ForEach(s => LabelFactory.removeLabelFromViewportLayout(s, CADContext.ViewportLayout));
            if (is_stage_factor_applied || IsVisible)
            {
                _labels.Clear();
                devDept.Eyeshot.Block load_block;
                // Reuses _load_name, so the new block keeps the key that _load_ref points at.
                constructLoadBlockAndLabels(_load_name, out load_block, out _labels);
                if (!CADContext.ViewportLayout.Blocks.Contains(_load_name))
                {
                    // A name that is not registered yet (for example after the layout dropped it)
                    // is only added; the existing _load_ref already refers to that name.
                    CADContext.ViewportLayout.Blocks.Add(load_block);
                }
                else
                {
                    // Replacing the block under the same name is not enough by itself, so a fresh
                    // reference is forced in to make the viewport pick up the new contents.
                    CADContext.ViewportLayout.Blocks.AddOrReplace(load_block);
                    _load_ref = new devDept.Eyeshot.Entities.BlockReference(new Transformation(1), _load_name);
                    ForceNewViewedGeometry(_load_ref);
                }
            }
            if (ViewedGeometry?.Entity != null)
            {
                // The entity is drawn only if the view is visible and the user has not hidden it
                // explicitly.
                ViewedGeometry.Entity.Visible = IsVisible && ViewedGeometry.IsExplicitlyVisible;
            }
            // Labels go back on screen only when they are enabled and at least one entity is
            // visible, so a hidden load leaves no floating text.
            if (ViewOptions.ShowLabels && getAreAnyEntitiesVisible())
            {
                _labels.ForEach(s => LabelFactory.addLabelToViewportLayout(s, CADContext, StageContext));
            }
            RaisePropertyChanged("IsVisible");
        }

        /// <summary>
        /// Runs its body only once per view: only while _load is null and a viewport layout exists.
        /// Later changes go through updateViewedEntityVisibility instead.
        /// </summary>
        protected virtual void initializeLoadViewEntity()
        {
            if (CADContext.ViewportLayout != null && _load == null)
            {
                // The name is the level prefix plus a new GUID, so two loads on the same kind of
                // entity never share a block.
                _load_name = constructLoadBlockName();
                constructLoadBlockAndLabels(_load_name, out _load, out _labels);
                _load_ref = new devDept.Eyeshot.Entities.BlockReference(new Transformation(1), _load_name);
                if (!CADContext.ViewportLayout.Blocks.Contains(_load_name))
                {
                    CADContext.ViewportLayout.Blocks.Add(_load);
                }
                ForceNewViewedGeometry(_load_ref);
                // Applies visibility and label display right away; this rebuilds the block a
                // second time from the same state.
                updateViewedEntityVisibility();
                // Expects GeometryNode to have at least one parent. It hides the viewed geometry
                // of that parent's own parents that are flagged hide_from_visibility_tree, so only
                // the load stays in the visibility tree.
                for (int i = 0; i < GeometryNode.Parents[0].Parents.Count; i++)
                {

                    if (GeometryNode.Parents[0].Parents[i] is GeometryNode pgn && pgn.hide_from_visibility_tree)
                    {
                        // Indexes GeometryToViewedGeometry directly, so each flagged parent node
                        // is expected to have a viewed geometry entry already.
                        ProjectViewContext.GeometryToViewedGeometry[pgn].IsExplicitlyVisible = false;
                    }
                }
            }
        }

        protected void initLabels()
        {
            // Labels start at the maximum, one possible label per distinct face mesh vertex, and
            // zero for non-face loads.
            MaxLabelCount = calculateMaxLabelCount(LoadNode);
            LabelCount = MaxLabelCount;
        }

        /// <summary>
        /// Gives a level-specific prefix plus a GUID, for example "EdgeLoad_" followed by the GUID;
        /// any level other than face, edge or vertex gives an empty string.
        /// </summary>
        protected string constructLoadBlockName()
        {
            string name = "";
            if (LoadNode.AppliedOn == EntityLevel.FACE)
            {
                name = "FaceLoad";
            }
            else if (LoadNode.AppliedOn == EntityLevel.EDGE)
            {
                name = "EdgeLoad";
            }
            else if (LoadNode.AppliedOn == EntityLevel.VERTEX)
            {
                name = "VertexLoad";
            }
            else
            {
                return "";
            }
            name += "_" + Guid.NewGuid().ToString();
            return name;
        }

        /// <summary>
        /// Produces the block and labels for the load's level. A scale_factor of zero or less means
        /// the graph's RelativeScaleFactor is used. For faces and edges it first walks up the
        /// imprint chain: the parent's first parent as an EdgeImprintedGeometryNode, then an
        /// ImprintEdgeNode, then a VertexImprintedGeometryNode, then an ImprintVertexNode. If that
        /// vertex node matches the geometry, the load is drawn on a simplified shape built from its
        /// vertices. Each step of the walk uses Parents[0] and stops on a failed cast, leaving
        /// vthis null.
        /// </summary>
        protected void constructLoadBlockAndLabels(string load_name, out devDept.Eyeshot.Block load_block, out List<LoadLabelModel> labels, double scale_factor = -1, bool is_ponded_derived = false, double ponded_water_totalhead = 0, double spring_mag = 0)
        {
            labels = new List<LoadLabelModel>();
            ImprintVertexNode vthis = null;
            EdgeImprintedGeometryNode eig = (Parent.Parents[0]) as EdgeImprintedGeometryNode;
            if (eig != null)
            {
                ImprintEdgeNode ien = eig.Parents[0] as ImprintEdgeNode;
                if (ien != null)
                {
                    VertexImprintedGeometryNode vig = ien.Parents[0] as VertexImprintedGeometryNode;
                    if (vig != null)
                    {
                        vthis = vig.Parents[0] as ImprintVertexNode;
                    }
                }
            }

            List<Entity> entities = null;
            if (LoadNode.AppliedOn == EntityLevel.FACE)
            {
                FaceView fv = new FaceView(LoadNode, -1, false);
                var faces = new List<EntityPiece>(fv.Faces);
                // The shortcut is tried only for a single face whose imprint vertex node was
                // found.
                if (faces.Count == 1 && vthis != null)
                {
                    //check it is really simple face
                    //mesh and check vertices
                    var m1 = Geometer.ConvertToMesh(faces[0].Entity, null, false, true);
                    var a = new List<Point3D>(vthis.Verts);
                    var b = m1.Vertices.ToList();
                    var should_treat_simple = true;
                    foreach (var p1 in a)
                    {
                        bool Found = false;
                        foreach (var p2 in b)
                        {
                            if (p1.Equals(p2))
                            {
                                Found = true;
                                break;
                            }
                        }
                        if (!Found)
                        {
                            should_treat_simple = false;
                            break;
                        }
                    }
                    if (should_treat_simple)
                    {
                        //check also extents are same
                        Point3D a1 = new Point3D(a.Min(v => v.X), a.Min(v => v.Y), a.Min(v => v.Z));
                        Point3D a2 = new Point3D(a.Max(v => v.X), a.Max(v => v.Y), a.Max(v => v.Z));
                        Point3D b1 = new Point3D(b.Min(v => v.X), b.Min(v => v.Y), b.Min(v => v.Z));
                        Point3D b2 = new Point3D(b.Max(v => v.X), b.Max(v => v.Y), b.Max(v => v.Z));
                        if (a1.Equals(b1) && a2.Equals(b2))
                        {
                            //should_treat_simple is true
                        }
                        else
                        {
                            should_treat_simple = false;
                        }
                    }
                    if (should_treat_simple)
                    {
                        // Builds a planar solid from the imprint vertices. createFaceLoad then
                        // places arrows on this simplified face instead of on the original mesh.
                        Solid s1 = EntityOperators.MeshUtility.ConvertFromMesh(Mesh.CreatePlanar(a, Mesh.natureType.Smooth));
                        EntityPiece p = new EntityPiece(eig, s1, EntityLevel.FACE);
                        entities = createLoadViewAndLabelsForImprintFace(CurrentProperty as LoadConditions, faces[0], p, CurrentStage, ProjectViewContext.CADProject, out labels, LabelCount, is_ponded_derived, ponded_water_totalhead, spring_mag);
                    }
                }
                // Falls back to the general builder when the shortcut was not taken or produced no
                // entities.
                if (entities == null || entities.Count == 0)
                {
                    double used_scale_factor = scale_factor <= 0 ? ((ICAD3DProject)ProjectViewContext.CAD3DProject).GeomGraph.RelativeScaleFactor : scale_factor;
                    entities = createLoadViewAndLabels(CurrentProperty as LoadConditions, faces, CurrentStage, ProjectViewContext.CADProject, used_scale_factor, out labels, LabelCount, is_ponded_derived, ponded_water_totalhead, spring_mag);
                }

            }
            else if (LoadNode.AppliedOn == EntityLevel.EDGE) //equivalent to EntityLevel.Contour
            {
                // Edge pieces come from the parent operation's sub-entity pieces, not from a
                // FaceView.
                var edges = (Parent.SubEntityPieces.Where(s => s.EntityLevel == EntityLevel.EDGE).ToList());
                if (vthis != null)
                {
                    //check it is really simple edge

                    var a = new List<Point3D>(vthis.Verts);
                    // Builds an XOR set of each edge's bounding-box corners, used as its end
                    // markers. A point shared by two edges is added and then removed, so a chain
                    // A-B, B-C leaves {A, C}, its two loose ends.
                    HashSet<Point3D> b = new HashSet<Point3D>();
                    foreach (var ep in edges)
                    {
                        var s = ep.Entity;
                        Point3D a1 = s.BoxMin;
                        Point3D a2 = s.BoxMax;
                        if (b.Contains(a1))
                        {
                            b.Remove(a1);
                        }
                        else
                        {
                            b.Add(a1);
                        }

                        if (b.Contains(a2))
                        {
                            b.Remove(a2);
                        }
                        else
                        {
                            b.Add(a2);
                        }
                    }
                    // The shortcut needs exactly two loose ends and exactly two imprint vertices.
                    if (b.Count == 2 && a.Count == 2)
                    {
                        var c = b.ToList();
                        var box = ProjectViewContext.BoundingBoxOfView(false, true);
                        // The tolerance is the diagonal of the view's bounding box. A box from
                        // (0,0,0) to (3,4,0) gives 5.
                        var tol = box.Max.DistanceTo(box.Min);
                        // The ends may match the imprint vertices in either order.
                        if (((Point3D.AreEqual(c[0], a[0], tol)) && (Point3D.AreEqual(c[1], a[1], tol)))
                        || ((Point3D.AreEqual(c[0], a[1], tol)) && (Point3D.AreEqual(c[1], a[0], tol))))
                        {
                            // A straight two-point path between the imprint vertices stands in for
                            // the whole chain, and createEdgeLoad draws on it only once.
                            var l = new LinearPath(a);
                            EntityPiece p = new EntityPiece(eig, l, EntityLevel.EDGE);
                            entities = createLoadViewAndLabelsForImprintEdge(CurrentProperty as LoadConditions, edges, p, CurrentStage, ProjectViewContext.CADProject, out labels, is_ponded_derived, ponded_water_totalhead, spring_mag);
                        }
                    }
                }
                if (entities == null || entities.Count == 0)
                {
                    double used_scale_factor = scale_factor <= 0 ? ((ICAD3DProject)ProjectViewContext.CAD3DProject).GeomGraph.RelativeScaleFactor : scale_factor;
                    entities = createLoadViewAndLabels(CurrentProperty as LoadConditions, edges, CurrentStage, ProjectViewContext.CADProject, used_scale_factor, out labels, LabelCount, is_ponded_derived, ponded_water_totalhead, spring_mag);
                }
            }
            else if (LoadNode.AppliedOn == EntityLevel.VERTEX) //equivalent to EntityLevel.VERTEX
            {
                // Vertex loads take no shortcut; they use every vertex piece of the parent
                // operation.
                var points = (Parent.SubEntityPieces.Where(s => s.EntityLevel == EntityLevel.VERTEX).ToList());
                double used_scale_factor = scale_factor <= 0 ? ((ICAD3DProject)ProjectViewContext.CAD3DProject).GeomGraph.RelativeScaleFactor : scale_factor;
                entities = createLoadViewAndLabels(CurrentProperty as LoadConditions, points, CurrentStage, ProjectViewContext.CADProject, used_scale_factor, out labels, LabelCount, is_ponded_derived, ponded_water_totalhead, spring_mag);
            }
            else
            {
                // An unsupported level yields a null block and the empty label list set at the
                // start.
                load_block = null;
                return;
            }

            load_block = new devDept.Eyeshot.Block(load_name);
            // A null entity list, for example from empty input, gives an empty block.
            foreach (var e in entities ?? new List<Entity>())
            {
                Color c = ColourManagement.ConvertColour(CurrentProperty.Colour);
                // Selection colour wins over highlight colour; the highlight colour is used only
                // when the node is highlighted but not selected.
                if (GeometryNode.IsSelected || GeometryNode.IsHighlighted)
                    c = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY : (GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR);
                e.Color = c;
                // Each entity points back to this view, so picking an entity can find the load
                // view it belongs to.
                e.EntityData = this;
                load_block.Entities.Add(e);

            }
        }

        /// <summary>
        /// Shared builder. It sizes the arrow heads from the graph's ScaleFactor, works out the
        /// scale magnitude and picks the builder for the level.
        /// </summary>
        private static List<Entity> createLoadViewAndLabels(LoadConditions load_property, IReadOnlyList<EntityPiece> entity_pieces, Stage stage, ICAD3DProject proj, double scale_factor, out List<LoadLabelModel> labels, int labelCount, bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            double arr_length, arr_width;
            calcArrowDimension(proj.GeomGraph.ScaleFactor, out arr_length, out arr_width);
            var proj_cs = proj.GeomGraph;
            double scale_magnitude = scale_factor;
            // When the graph has no registered magnitudes, the scale is divided by this load's own
            // greatest magnitude. Scale 10 with a maximum load of 50 gives 0.2, so a 50 load gets
            // a shaft of 10 plus the arrow-head length.
            if (proj_cs.Magnitudes.Count == 0)
            {
                double max_load = load_property.greatestMagnitude(true);
                if (max_load != 0)
                    scale_magnitude = scale_factor / max_load;
            }
            labels = new List<LoadLabelModel>();
            // Empty input returns null, which callers treat the same as no entities.
            if (!entity_pieces.Any()) return null;
            List<Entity> entities = new List<Entity>();
            // Only the first piece picks the builder; each builder then skips pieces of any other
            // level. Any other level returns an empty list.
            switch (entity_pieces.First().EntityLevel)
            {
                case EntityLevel.FACE: entities = createFaceLoad(load_property, entity_pieces, null, stage, arr_length, arr_width, scale_magnitude, out labels, proj, labelCount, is_ponded_derived, ponded_water_totalhead, spring_mag); break;
                case EntityLevel.EDGE: entities = createEdgeLoad(load_property, entity_pieces, null, stage, arr_length, arr_width, scale_magnitude, out labels, proj, is_ponded_derived, ponded_water_totalhead, spring_mag); break;
                case EntityLevel.VERTEX: entities = createVertexLoad(load_property, entity_pieces, stage, arr_length, arr_width, scale_magnitude, out labels, proj, is_ponded_derived, ponded_water_totalhead, spring_mag); break;
            }
            return entities;
        }

        /// <summary>
        /// For each face piece it meshes the face, puts an arrow at each inspected point, merges
        /// the cones into one mesh and adds a strip joining the arrow tails. For ponded water that
        /// is not derived, it instead draws the outline clipped at the water level.
        /// </summary>
        private static List<Entity> createFaceLoad(LoadConditions load_property, IReadOnlyList<EntityPiece> faces, EntityPiece simpleFace, Stage stage, double arrLength, double arrWidth, double scale_magnitude, out List<LoadLabelModel> labels, ICAD3DProject proj, int labelCount,
            bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            List<Entity> entities = new List<Entity>();
            labels = new List<LoadLabelModel>();
            LoadConditions.LoadType loadType = load_property.LoadTypeIndex;
            foreach (var p in faces)
            {
                if (p.EntityLevel == EntityLevel.FACE)
                {
                    Mesh face;
                    // The simplified imprint face replaces the mesh only when there is exactly one
                    // face.
                    if (faces.Count == 1 && simpleFace != null)
                    {
                        face = Geometer.ConvertToMesh(simpleFace.Entity, null, true, true);
                    }
                    else
                    {
                        face = Geometer.ConvertToMesh(p.Entity, null, true, true);
                    }

                    // Edges must be computed because the strip code below walks face.Edges.
                    face.ComputeEdges();

                    Vector3D dir = LoadGeometryNode.getLoadDirection(load_property, p, true);
                    List<Mesh> arrowCones = new List<Mesh>();
                    List<devDept.Eyeshot.Entities.Line> arrowLines = new List<devDept.Eyeshot.Entities.Line>();
                    IList<Point3D> listOfVertexToInspect = new List<Point3D>();
                    if (loadType == LoadConditions.LoadType.NON_UNIFORM)
                    {
                        //the verts in the mesh is not raw vertices, it is adjusted for display. so the point cannot match in nonuniform load
                        listOfVertexToInspect = load_property.NonUniformLoad.Points.Select(lp => lp.Point.Clone() as Point3D).ToList();
                    }
                    else
                    {
                        listOfVertexToInspect = face.Vertices;
                    }
                    foreach (Point3D currPoint in listOfVertexToInspect)
                    {
                        Mesh arrowCone;
                        devDept.Eyeshot.Entities.Line arrowLine;
                        LoadLabelModel label;
                        constructArrow(load_property, dir, currPoint, stage, arrLength, arrWidth, scale_magnitude, is_ponded_derived, ponded_water_totalhead, out arrowCone, out arrowLine, out label, spring_mag);
                        // A zero magnitude gives no cone or line, but any label is still kept.
                        if (arrowCone != null && arrowLine != null)
                        {
                            arrowCones.Add(arrowCone);
                            arrowLines.Add(arrowLine);
                        }
                        if (label != null)
                        {
                            labels.Add(label);
                        }
                    }

                    //Create mesh not line
                    if (arrowCones.Count > 0)
                    {
                        // All cones go into one cloned mesh, then Weld joins shared vertices, so
                        // the block holds a single cone entity per face.
                        Mesh conesAsMesh = (arrowCones[0].Clone()) as Mesh;
                        for (int i = 1; i < arrowCones.Count; i++)
                        {
                            conesAsMesh.MergeWith(arrowCones[i], i == (arrowCones.Count - 1), false);
                        }
                        conesAsMesh.Weld();
                        entities.Add(conesAsMesh);
                    }

                    //ponded strip
                    if (loadType != LoadConditions.LoadType.PONDED_WATER || (loadType == LoadConditions.LoadType.PONDED_WATER && is_ponded_derived))
                    {
                        for (int j = 0; j < face.Edges.Count(); j++)
                        {
                            var e = face.Edges[j];
                            double magw1 = scale_magnitude * getLoadMagnitude(load_property, face.Vertices[e.V1], stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                            double magw2 = scale_magnitude * getLoadMagnitude(load_property, face.Vertices[e.V2], stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                            // The sign is taken before Abs, so negative loads have their tails on
                            // the other side. Zero gives −1, but with a length of 0 the tail stays
                            // on the vertex.
                            double dirw1 = magw1 > 0 ? 1 : -1;
                            double dirw2 = magw2 > 0 ? 1 : -1;
                            magw1 = Math.Abs(magw1);
                            magw2 = Math.Abs(magw2);
                            if (magw1 != 0) { magw1 += arrLength; }
                            if (magw2 != 0) { magw2 += arrLength; }
                            // With dir (0,0,−1), a vertex at z 0, a scaled magnitude of 2 and an
                            // arrow-head length of 1: dirw1 = 1, magw1 = 3, and w1.z = 0 −
                            // 1·(−1)·3 = 3.
                            Point3D w1 = new Point3D(face.Vertices[e.V1].X - dirw1 * dir.X * magw1, face.Vertices[e.V1].Y - dirw1 * dir.Y * magw1, face.Vertices[e.V1].Z - dirw1 * dir.Z * magw1);
                            Point3D w2 = new Point3D(face.Vertices[e.V2].X - dirw2 * dir.X * magw2, face.Vertices[e.V2].Y - dirw2 * dir.Y * magw2, face.Vertices[e.V2].Z - dirw2 * dir.Z * magw2);
                            var outline = new devDept.Eyeshot.Entities.Line(w1, w2);
                            if (load_property != null)
                            {
                                outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                            }
                            outline.ColorMethod = colorMethodType.byEntity;
                            arrowLines.Add(outline);

                        }
                    } //ponded
                    else
                    {
                        // Ponded water that is not derived: each bounding curve is split where it
                        // crosses ponded_water_totalhead. Tail polylines are kept only for
                        // vertices at or below the head, and all crossing points are collected for
                        // the fill lines that follow.
                        List<Point3D> intersections_all = new List<Point3D>();
                        var bounding_curves = Geometer.getBoundingCurves(face);
                        foreach (var ce in bounding_curves)
                        {
                            var ps = ((ce as Entity).Vertices);
                            bool[] isIn = new bool[ps.Count()];
                            List<Point3D> pts = new List<Point3D>();
                            devDept.Eyeshot.Entities.LinearPath outline;
                            //outline
                            for (int i = 0; i < ps.Count(); i++)
                            {
                                // Flags vertices above the total head; those have a negative
                                // ponded magnitude and get no tail.
                                if (ps[i].Z > ponded_water_totalhead)
                                {
                                    isIn[i] = true;
                                }
                            }
                            // Walks the curve segments in order and handles the crossings from
                            // flagged to unflagged and back.
                            for (int i = 1; i < ps.Count(); i++)
                            {
                                if (isIn[i - 1])
                                {
                                    if (!isIn[i])
                                    {
                                        //create intersection; close the current polyline
                                        //add next cone
                                        bool isAdded = false;
                                        // A flagged-to-unflagged crossing adds the waterline point
                                        // only if the submerged vertex has a nonzero load. pts is
                                        // not cleared here, so later submerged tails are added to
                                        // it.
                                        double magw1 = scale_magnitude * getLoadMagnitude(load_property, ps[i], stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                                        if (magw1 != 0)
                                        {
                                            magw1 += arrLength;
                                            Vector3D dirt = new Vector3D(ps[i].X - ps[i - 1].X, ps[i].Y - ps[i - 1].Y, ps[i].Z - ps[i - 1].Z);
                                            // Linear interpolation along the segment. With z0 5,
                                            // z1 1 and head 3, mag = (3−5)/(1−5) = 0.5, the
                                            // segment's midpoint.
                                            double mag = (ponded_water_totalhead - ps[i - 1].Z) / (ps[i].Z - ps[i - 1].Z);
                                            Point3D wt = new Point3D(ps[i - 1].X + mag * dirt.X, ps[i - 1].Y + mag * dirt.Y, ps[i - 1].Z + mag * dirt.Z);
                                            pts.Add(wt);
                                            intersections_all.Add(wt);
                                            isAdded = true;
                                        }
                                        Point3D w1 = new Point3D(ps[i].X - dir.X * magw1, ps[i].Y - dir.Y * magw1, ps[i].Z - dir.Z * magw1);
                                        if (!isAdded)
                                            intersections_all.Add(w1);
                                        pts.Add(w1);
                                        outline = new devDept.Eyeshot.Entities.LinearPath(pts);
                                        if (load_property != null)
                                        {
                                            outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                                        }
                                        outline.ColorMethod = colorMethodType.byEntity;
                                        entities.Add(outline);
                                    }
                                }
                                else
                                {
                                    if (isIn[i])
                                    {
                                        //create intersection; close the current polyline
                                        //start adding to a new polyline
                                        Vector3D dirt = new Vector3D(ps[i].X - ps[i - 1].X, ps[i].Y - ps[i - 1].Y, ps[i].Z - ps[i - 1].Z);
                                        // A rise from unflagged to flagged ends the current tail
                                        // path at the waterline and starts a new list.
                                        double mag = (ponded_water_totalhead - ps[i - 1].Z) / (ps[i].Z - ps[i - 1].Z);
                                        Point3D wt = new Point3D(ps[i - 1].X + mag * dirt.X, ps[i - 1].Y + mag * dirt.Y, ps[i - 1].Z + mag * dirt.Z);
                                        pts.Add(wt);
                                        intersections_all.Add(wt);
                                        outline = new devDept.Eyeshot.Entities.LinearPath(pts);
                                        if (load_property != null)
                                        {
                                            outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                                        }
                                        outline.ColorMethod = colorMethodType.byEntity;
                                        entities.Add(outline);

                                        pts.Clear();
                                    }
                                    else
                                    {
                                        //add to the polyline
                                        double magw1 = scale_magnitude * getLoadMagnitude(load_property, ps[i], stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                                        // Both ends submerged: only the tail of ps[i] is added,
                                        // because the loop starts at index 1.
                                        if (magw1 != 0) { magw1 += arrLength; }
                                        Point3D w1 = new Point3D(ps[i].X - dir.X * magw1, ps[i].Y - dir.Y * magw1, ps[i].Z - dir.Z * magw1);
                                        pts.Add(w1);
                                    }
                                }
                            }
                            // The loop never adds ps[0]'s tail, so when the first two vertices are
                            // both submerged, a line joins their tails here. This expects each
                            // curve to have at least two vertices.
                            if (!isIn[0] && !isIn[1])
                            {
                                //add some segments
                                double magw1 = scale_magnitude * getLoadMagnitude(load_property, ps[0], stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                                double magw2 = scale_magnitude * getLoadMagnitude(load_property, ps[1], stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                                if (magw1 != 0) { magw1 += arrLength; }
                                if (magw2 != 0) { magw2 += arrLength; }
                                Point3D w1 = new Point3D(ps[0].X - dir.X * magw1, ps[0].Y - dir.Y * magw1, ps[0].Z - dir.Z * magw1);
                                Point3D w2 = new Point3D(ps[1].X - dir.X * magw2, ps[1].Y - dir.Y * magw2, ps[1].Z - dir.Z * magw2);
                                var outline1 = new devDept.Eyeshot.Entities.Line(w1, w2);
                                outline1.Color = ColourManagement.ConvertColour(load_property.Colour);
                                outline1.ColorMethod = colorMethodType.byEntity;
                                arrowLines.Add(outline1);
                            }
                            // Emits whatever tail points are still in pts once the curve is done.
                            outline = new devDept.Eyeshot.Entities.LinearPath(pts);
                            if (load_property != null)
                            {
                                outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                            }
                            outline.ColorMethod = colorMethodType.byEntity;
                            entities.Add(outline);
                        }
                        //join in between
                        if (intersections_all.Count > 0)
                        {
                            int cn = 0;
                            List<Point3D> pts = new List<Point3D>();
                            pts.Add(intersections_all[0]);
                            pts.Add(intersections_all[1]);
                            cn = 2;
                            // Takes extra points while the first and last collected points are
                            // equal, then sets the reference direction dirt0 from the last
                            // collected point to the first.
                            while (intersections_all[0] == intersections_all[cn - 1] && cn < intersections_all.Count) { pts.Add(intersections_all[cn]); cn++; }
                            Vector3D dirt0 = new Vector3D(intersections_all[0].X - intersections_all[cn - 1].X,
                                intersections_all[0].Y - intersections_all[cn - 1].Y,
                                intersections_all[0].Z - intersections_all[cn - 1].Z);
                            dirt0.Normalize();
                            for (int k = cn; k < intersections_all.Count; k++)
                            {
                                Vector3D dirt = new Vector3D(pts[0].X - intersections_all[k].X,
                                     pts[0].Y - intersections_all[k].Y,
                                     pts[0].Z - intersections_all[k].Z);
                                dirt.Normalize();
                                // Normalised directions are compared exactly. A crossing in the
                                // reference direction goes in before the first point whose
                                // direction differs, or at the end; any other crossing goes to the
                                // front.
                                if (dirt == dirt0)
                                {
                                    for (int j = 1; j < pts.Count; j++)
                                    {
                                        Vector3D dirtc = new Vector3D(pts[j].X - intersections_all[k].X,
                                            pts[j].Y - intersections_all[k].Y,
                                            pts[j].Z - intersections_all[k].Z);
                                        dirtc.Normalize();
                                        if (dirtc != dirt)
                                        {
                                            pts.Insert(j, intersections_all[k]);
                                            break;
                                        }
                                        else if (j == pts.Count - 1) { pts.Add(intersections_all[k]); break; }
                                    }
                                }
                                else
                                {
                                    pts.Insert(0, intersections_all[k]);
                                }
                            }
                            // Pairs alternate: with sorted crossings A, B, C, D, segments A–B and
                            // C–D are drawn and B–C is skipped.
                            bool isEven = true;
                            for (int i = 0; i < pts.Count - 1; i++)
                            {
                                if (isEven)
                                {
                                    var l1 = new devDept.Eyeshot.Entities.Line(pts[i], pts[i + 1]);
                                    if (load_property != null)
                                    {
                                        l1.Color = ColourManagement.ConvertColour(load_property.Colour);
                                    }
                                    l1.ColorMethod = colorMethodType.byEntity;
                                    arrowLines.Add(l1);
                                }
                                isEven = !isEven;
                            }
                        }
                    }
                    // Tail and fill lines are added after the cones and outlines of the same face.
                    entities.AddRange(arrowLines);
                }
            }
            return entities;

        }

        /// <summary>
        /// For each edge piece it puts an arrow at every path vertex and draws a strip from the
        /// first two vertices to their tails. With simpleEdge it draws on that path once and then
        /// stops the loop. Each entity is expected to be a LinearPath with at least two vertices.
        /// </summary>
        private static List<Entity> createEdgeLoad(LoadConditions load_property, IReadOnlyList<EntityPiece> edges, EntityPiece simpleEdge, Stage stage, double arrLength, double arrWidth, double scale_magnitude, out List<LoadLabelModel> labels, ICAD3DProject proj, bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            List<Entity> entities = new List<Entity>();
            labels = new List<LoadLabelModel>();
            LoadConditions.LoadType loadType = load_property.LoadTypeIndex;
            foreach (var p in edges)
            {
                if (p.EntityLevel == EntityLevel.EDGE) //equivalent to EntityLevel.Contour
                {
                    Vector3D dir = LoadGeometryNode.getLoadDirection(load_property, p, true);
                    List<Mesh> arrowCones = new List<Mesh>();
                    List<devDept.Eyeshot.Entities.Line> arrowLines = new List<devDept.Eyeshot.Entities.Line>();
                    LinearPath linear_path = null;
                    if (simpleEdge != null)
                    {
                        linear_path = simpleEdge.Entity as LinearPath;
                    }
                    else
                    {
                        linear_path = p.Entity as LinearPath;
                    }

                    foreach (var currPoint in linear_path.Vertices)
                    {
                        Mesh arrowCone;
                        devDept.Eyeshot.Entities.Line arrowLine;
                        LoadLabelModel label;
                        constructArrow(load_property, dir, currPoint, stage, arrLength, arrWidth, scale_magnitude, is_ponded_derived, ponded_water_totalhead, out arrowCone, out arrowLine, out label, spring_mag);
                        if (arrowCone != null && arrowLine != null)
                        {
                            arrowCones.Add(arrowCone);
                            arrowLines.Add(arrowLine);
                        }
                        if (label != null)
                        {
                            labels.Add(label);
                        }
                    }

                    // The strip uses only the first two vertices, which is exact for the two-point
                    // simplified edge.
                    var v1 = linear_path.Vertices[0];
                    var v2 = linear_path.Vertices[1];

                    double mag1 = scale_magnitude * getLoadMagnitude(load_property, v1, stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                    double mag2 = scale_magnitude * getLoadMagnitude(load_property, v2, stage, is_ponded_derived, ponded_water_totalhead, spring_mag);
                    // The sign is taken before clamping, so a clamped ponded end keeps the
                    // direction −1 with a length of 0.
                    double dir1 = mag1 > 0 ? 1 : -1;
                    double dir2 = mag2 > 0 ? 1 : -1;
                    // Ponded ends above the head give negative magnitudes, which are set to zero
                    // so no strip rises above the water. With head 10 and v1.z 12, mag1 becomes 0.
                    if (loadType == LoadConditions.LoadType.PONDED_WATER && mag1 < 0)
                        mag1 = 0;
                    if (loadType == LoadConditions.LoadType.PONDED_WATER && mag2 < 0)
                        mag2 = 0;

                    mag1 = Math.Abs(mag1);
                    mag2 = Math.Abs(mag2);
                    if (mag1 != 0) { mag1 += arrLength; }
                    if (mag2 != 0) { mag2 += arrLength; }
                    Point3D w1 = new Point3D(v1.X - dir1 * dir.X * mag1, v1.Y - dir1 * dir.Y * mag1, v1.Z - dir1 * dir.Z * mag1);
                    Point3D w2 = new Point3D(v2.X - dir2 * dir.X * mag2, v2.Y - dir2 * dir.Y * mag2, v2.Z - dir2 * dir.Z * mag2);
                    // v1 is dry: the path runs v2 → its tail → the waterline point on the edge.
                    // With v2.z 4, v1.z 12 and head 10, midmag = 0.75, which lies three quarters
                    // of the way from v2 to v1.
                    if (mag1 == 0 && loadType == LoadConditions.LoadType.PONDED_WATER)
                    {
                        Vector3D dirt = new Vector3D(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
                        double midmag = (ponded_water_totalhead - v2.Z) / (v1.Z - v2.Z);
                        Point3D midpt = new Point3D(v2.X + midmag * dirt.X, v2.Y + midmag * dirt.Y, v2.Z + midmag * dirt.Z);
                        devDept.Eyeshot.Entities.LinearPath outline = new devDept.Eyeshot.Entities.LinearPath(new List<Point3D>() { v2, w2, midpt });
                        if (load_property != null)
                            outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                        outline.ColorMethod = colorMethodType.byEntity;
                        entities.Add(outline);
                    }
                    else if (mag2 == 0 && loadType == LoadConditions.LoadType.PONDED_WATER)
                    {
                        Vector3D dirt = new Vector3D(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
                        double midmag = (ponded_water_totalhead - v2.Z) / (v1.Z - v2.Z);
                        Point3D midpt = new Point3D(v2.X + midmag * dirt.X, v2.Y + midmag * dirt.Y, v2.Z + midmag * dirt.Z);
                        devDept.Eyeshot.Entities.LinearPath outline = new devDept.Eyeshot.Entities.LinearPath(new List<Point3D>() { v1, w1, midpt });
                        if (load_property != null)
                            outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                        outline.ColorMethod = colorMethodType.byEntity;
                        entities.Add(outline);
                    }
                    else if (!(mag1 == 0 && mag2 == 0 && loadType == LoadConditions.LoadType.PONDED_WATER))
                    {
                        //create line
                        devDept.Eyeshot.Entities.LinearPath outline = new devDept.Eyeshot.Entities.LinearPath(new List<Point3D>() { v1, w1, w2, v2 });
                        if (load_property != null)
                            outline.Color = ColourManagement.ConvertColour(load_property.Colour);
                        outline.ColorMethod = colorMethodType.byEntity;
                        entities.Add(outline);
                    }

                    if (arrowCones.Count > 0)
                    {
                        Mesh conesAsMesh = (arrowCones[0].Clone()) as Mesh;

                        for (int i = 1; i < arrowCones.Count; i++)
                        {
                            conesAsMesh.MergeWith(arrowCones[i], i == (arrowCones.Count - 1), false);
                        }
                        conesAsMesh.Weld();
                        entities.Add(conesAsMesh);
                    }
                    entities.AddRange(arrowLines);
                    if (simpleEdge != null)
                        break;
                }
            }
            return entities;
        }

        /// <summary>
        /// Puts one arrow at the Point of each vertex piece. Cones from all vertices merge into a
        /// single mesh, and the lines are added after it.
        /// </summary>
        private static List<Entity> createVertexLoad(LoadConditions load_property, IReadOnlyList<EntityPiece> pts, Stage stage, double arrLength, double arrWidth, double scale_magnitude, out List<LoadLabelModel> labels, ICAD3DProject proj, bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            List<Entity> entities = new List<Entity>();
            labels = new List<LoadLabelModel>();
            LoadConditions.LoadType loadType = load_property.LoadTypeIndex;
            List<Mesh> arrowCones = new List<Mesh>();
            List<Entity> arrowLines = new List<Entity>();
            foreach (var p in pts)
            {
                if (p.EntityLevel == EntityLevel.VERTEX) //equivalent to EntityLevel.VERTEX
                {
                    Vector3D dir = LoadGeometryNode.getLoadDirection(load_property, p, true);

                    // The arrow tip is a clone of the vertex point's position, so the arrow does
                    // not share the entity's point object.
                    Point3D loc = (p.Entity as devDept.Eyeshot.Entities.Point)?.Position.Clone() as Point3D;
                    Mesh arrowCone;
                    devDept.Eyeshot.Entities.Line arrowLine;
                    LoadLabelModel label;
                    constructArrow(load_property, dir, loc, stage, arrLength, arrWidth, scale_magnitude, is_ponded_derived, ponded_water_totalhead, out arrowCone, out arrowLine, out label, spring_mag);
                    if (arrowCone != null && arrowLine != null)
                    {
                        arrowCones.Add(arrowCone);
                        arrowLines.Add(arrowLine);
                    }

                    if (label != null)
                    {
                        labels.Add(label);
                    }
                }
            }
            // Cones and lines are always added in pairs, so nothing is emitted when no vertex has
            // a nonzero magnitude.
            if (arrowCones.Any())
            {
                Mesh conesAsMesh = (arrowCones[0].Clone()) as Mesh;
                for (int i = 1; i < arrowCones.Count; i++)
                {
                    conesAsMesh.MergeWith(arrowCones[i], i == (arrowCones.Count - 1), true);
                }
                conesAsMesh.Weld();
                entities.Add(conesAsMesh);
                entities.AddRange(arrowLines);

            }
            return entities;
        }

        /// <summary>
        /// Draws a face load on the simplified imprint face. Arrow heads are sized from
        /// RelativeScaleFactor, and that same value is passed straight in as the scale magnitude,
        /// with no division by the load's greatest magnitude. Returns null if either piece is
        /// missing.
        /// </summary>
        private static List<Entity> createLoadViewAndLabelsForImprintFace(LoadConditions load_property, EntityPiece originalFace, EntityPiece simpleFace, Stage stage, ICAD3DProject proj, out List<LoadLabelModel> labels, int userLabelCount, bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            double arr_length, arr_width;
            double scale_factor = proj.GeomGraph.RelativeScaleFactor;

            calcArrowDimension(scale_factor, out arr_length, out arr_width);

            labels = new List<LoadLabelModel>();
            if (originalFace == null || simpleFace == null) return null;

            return createFaceLoad(load_property, new List<EntityPiece> { originalFace }, simpleFace, stage, arr_length, arr_width, scale_factor, out labels, proj, userLabelCount, is_ponded_derived, ponded_water_totalhead, spring_mag);
        }

        /// <summary>
        /// Edge version of the imprint path. It has the same scaling as the face version and takes
        /// no label count.
        /// </summary>
        private static List<Entity> createLoadViewAndLabelsForImprintEdge(LoadConditions load_property, IReadOnlyList<EntityPiece> originalEdges, EntityPiece simpleEdge, Stage stage, ICAD3DProject proj, out List<LoadLabelModel> labels, bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            double arr_length, arr_width;
            double scale_factor = proj.GeomGraph.RelativeScaleFactor;

            calcArrowDimension(scale_factor, out arr_length, out arr_width);

            labels = new List<LoadLabelModel>();
            if (originalEdges == null || simpleEdge == null) return null;

            return createEdgeLoad(load_property, originalEdges, simpleEdge, stage, arr_length, arr_width, scale_factor, out labels, proj, is_ponded_derived, ponded_water_totalhead, spring_mag);
        }

        /// <summary>
        /// The arrow-head length follows the scale but is capped at 40, and the width is a third of
        /// it. Scale 12 gives 12 and 4; scale 90 gives 40 and about 13.33.
        /// </summary>
        protected static void calcArrowDimension(double scale_factor, out double arrow_length, out double arrow_width)
        {
            arrow_length = (scale_factor < 40) ? scale_factor : 40;
            arrow_width = arrow_length / 3;
        }

        /// <summary>
        /// Returns the raw magnitude at a point for the load type, multiplied by the current
        /// stage's factor when stage factors exist and are enabled. Types not listed give 0.
        /// </summary>
        private static double getLoadMagnitude(LoadConditions load_property, Point3D point, Stage stage, bool is_ponded_derived, double ponded_water_totalhead, double spring_mag)
        {
            double mag = 0;
            LoadConditions.LoadType loadType = load_property.LoadTypeIndex;

            switch (loadType)
            {
                case LoadConditions.LoadType.UNIFORM: mag = load_property.UniformLoad.Magnitude; break;
                case LoadConditions.LoadType.SPRING: mag = spring_mag; break;
                case LoadConditions.LoadType.NON_UNIFORM:
                case LoadConditions.LoadType.ELEVATION:
                    IDictionary<Point3D, LoadPoint> p2l = (load_property.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM) ? load_property.NonUniformLoad.PointsLookup : load_property.ElevationLoad.PointsLookup;
                    // The lookup uses the exact point as key; a point with no entry gives 0, and
                    // so no arrow.
                    if (p2l.ContainsKey(point))
                    {
                        mag = p2l[point].Magnitude;
                    }
                    break;
                case LoadConditions.LoadType.PONDED_WATER:
                    if (is_ponded_derived)
                        mag = 1; //direction only
                    else
                        mag = ponded_water_totalhead - point.Z;
                    break;
            }
            if (load_property.StageFactors.Count > 0 && load_property.ApplyStageFactors)
            {
                // Indexes the factor table by stage, so every stage shown is expected to have an
                // entry.
                LoadStageFactors s = load_property.StageFactors[stage];
                mag *= s.MagnitudeFactor;
            }
            return mag;
        }

        /// <summary>
        /// Builds one arrow whose tip is at p. The cone runs from lineHead, one arrow-head length
        /// back, to p, and the shaft runs from lineTail to p. With dir (0,0,−1), p.z 0, a scaled
        /// magnitude of 2 and an arrow-head length of 1: tail z 3, head z 1. A scaled magnitude of
        /// −2 flips these to −3 and −1.
        /// </summary>
        private static void constructArrow(LoadConditions load_property, Vector3D direction, Point3D p, Stage stage, double arrLength, double arrWidth,
            double scale_magnitude, bool is_ponded_derived, double ponded_water_totalhead, out Mesh cone, out devDept.Eyeshot.Entities.Line line, out LoadLabelModel label, double spring_mag)
        {
            cone = null;
            line = null;
            label = null;

            double rmag = getLoadMagnitude(load_property, p, stage, is_ponded_derived, ponded_water_totalhead, spring_mag);

            double mag = scale_magnitude * rmag;
            double dir = mag > 0 ? 1 : -1;

            LoadConditions.LoadType loadType = load_property.LoadTypeIndex;
            // Non-derived ponded points above the water get length 0, so they get no cone and no
            // line.
            if (loadType == LoadConditions.LoadType.PONDED_WATER && mag < 0 && !is_ponded_derived)
                mag = 0;
            mag = Math.Abs(mag);

            if (mag != 0) { mag += arrLength; }
            Point3D lineTail = new Point3D(p.X - dir * direction.X * mag, p.Y - dir * direction.Y * mag, p.Z - dir * direction.Z * mag);
            Point3D lineHead = new Point3D(p.X - dir * direction.X * arrLength, p.Y - dir * direction.Y * arrLength, p.Z - dir * direction.Z * arrLength);
            if (mag > 0)
            {
                // Four slices make a square pyramid; the π/4 turn about its own axis changes how
                // it faces.
                cone = Mesh.CreateCone(arrWidth, 0, lineHead, p, 4, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
                cone.Rotate(Math.PI / 4.0, lineHead, p);

                if (load_property != null)
                {
                    cone.Color = LORRAVIA.ColourManagement.ConvertColour(load_property.Colour);
                }
                cone.ColorMethod = colorMethodType.byEntity;
                cone.Regen(0.1); //Decreases quality, but fixes the problem where Translators would sometimes import this Block's Mesh as weird.
                line = new devDept.Eyeshot.Entities.Line(lineTail, p);
                if (load_property != null)
                {
                    line.Color = LORRAVIA.ColourManagement.ConvertColour(load_property.Colour);
                }
                line.ColorMethod = colorMethodType.byEntity;
            }
            // A label is placed at the tail only for a positive stage-factored magnitude on a
            // non-ponded load, so negative loads are drawn without text.
            if (rmag > 0 && loadType != LoadConditions.LoadType.PONDED_WATER)
            {
                devDept.Eyeshot.Labels.TextOnly textOnly = new devDept.Eyeshot.Labels.TextOnly(lineTail, labelFormat(rmag),
                    new System.Drawing.Font("Tahoma", 9), System.Drawing.Color.Black);
                label = new LoadLabelModel(Guid.NewGuid().ToString(), lineTail, textOnly);
            }
        }

        /// <summary>
        /// Values larger than 0.01 in absolute size, and zero, use the default format. Smaller ones
        /// use scientific notation, for example 0.005 becomes "5.00e-3" and 2.5 stays "2.5".
        /// </summary>
        private static string labelFormat(double val)
        {
            if (Math.Abs(val) > 0.01 || val == 0)
                return val.ToString();
            return val.ToString("0.00e0");
        }

        //listener
        protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // Labels are always removed first and re-added only if enabled, so toggling never
            // leaves duplicate labels.
            if (e.PropertyName == "ShowLabels")
            {
                _labels.ForEach(s => LabelFactory.removeLabelFromViewportLayout(s, CADContext.ViewportLayout));
                if (ViewOptions.ShowLabels)
                {
                    _labels.ForEach(s => LabelFactory.addLabelToViewportLayout(s, CADContext, StageContext));
                }
                ProjectViewContext.ViewportLayout.Labels.Regen();
                ProjectViewContext.ViewportLayout.Invalidate();
            }
            else if (e.PropertyName == "Preview")
            {
                var cp = CurrentProperty;
                // The applied-property handler is detached during the preview rebuild, so changes
                // raised by that rebuild do not start another one.
                CurrentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
                updateLoadView(e);
                CurrentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;
            }
            else if (e.PropertyName == "AppliedProperty" || e.PropertyName == "Draw")
            {
                // Removing before adding leaves exactly one subscription on the current applied
                // property object.
                CurrentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
                CurrentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;

                updateLoadView(e);
            }
            else if (e.PropertyName == "Remove")
            {
                // Only the labels are removed here; the block stays.
                _labels.ForEach(s => LabelFactory.removeLabelFromViewportLayout(s, CADContext.ViewportLayout));
                _labels.Clear();
            }
            else if (e.PropertyName == "LabelCount")
            {
                // Takes the new count from the event value, which must be a boxed int, then
                // rebuilds.
                LabelCount = (int)e.NewValue;
                updateViewedEntityVisibility();
            }
            else
            {
                updateLoadView(e);
            }
        }

        protected void ListenAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            updateLoadView(e);
        }

        protected void ListenProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            updateLoadView(e);
            // Also passes the change to update_is_explicitly_visible.
            update_is_explicitly_visible(e);
        }

        protected void ListenGraphChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            updateLoadView(e);
        }

        /// <summary>
        /// Routes a change by property name. Display-related names rebuild the block.
        /// "ViewportLayout" registers this operation's greatest magnitude under its UID, recomputes
        /// the graph's scale factors and then builds the block if it has not been built yet. Every
        /// other name only refreshes the viewport.
        /// </summary>
        protected virtual void updateLoadView(PropertyChangedExtendedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Preview":
                case "Draw":
                case "FlipOrientation":
                case "PoreFluidWeight":
                case "AppliedProperty":
                case "CurrentViewMode":
                case "FLIP_DIRECTION":
                case "ScaleFactor":
                case "ShowLoadsInAllTabViews":
                case "GeometryNodeAppliedProperty":
                case "CurrentStage":
                    updateViewedEntityVisibility();
                    break;
                case "ViewportLayout":
                    LoadOperationNode l = LoadNode.ParentOperation as LoadOperationNode;
                    l.GeomGraph.Magnitudes[l.UID] = (l.AppliedProperty as LoadConditions).greatestMagnitude(true);
                    // Once magnitudes are registered, createLoadViewAndLabels no longer divides by
                    // this load's own maximum.
                    l.GeomGraph.computeScaleFactors(false);
                    initializeLoadViewEntity();
                    break;
            }

            // Every call ends by regenerating entities and labels and redrawing, whenever a layout
            // exists.
            if (ProjectViewContext.ViewportLayout != null)
            {
                ProjectViewContext.ViewportLayout.Entities.Regen();
                ProjectViewContext.ViewportLayout.Labels.Regen();
                ProjectViewContext.ViewportLayout.Invalidate();
            }
        }

        protected override void SelectionModel_IsHighlightedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            base.SelectionModel_IsHighlightedChangedEvent(sender, args);
        }

        /// <summary>
        /// Counts the distinct mesh vertices across all face pieces; two triangles that share an
        /// edge count as 4. Non-face loads, or any face that cannot be meshed, give 0.
        /// </summary>
        private int calculateMaxLabelCount(LoadGeometryNode node)
        {
            if (node.AppliedOn != EntityLevel.FACE)
            {
                return 0;
            }

            // The hash set removes vertices that adjacent faces share, using Point3D equality and
            // hashing.
            HashSet<Point3D> points = new HashSet<Point3D>();
            
            FaceView fv = new FaceView(node, -1, false);

            foreach (var p in fv.Faces)
            {
                if (p.EntityLevel == EntityLevel.FACE)
                {
                    var face = Geometer.ConvertToMesh(p.Entity, null, false, true);
                    if (face == null)
                    {
                        return 0;
                    }
                    foreach (var v in face.Vertices)
                    {
                        points.Add(v);
                    }
                }
            }

            return points.Count;
        }

        //properties
        public int LabelCount { get; private set; }
        public int MaxLabelCount { get; private set; }

        protected LoadGeometryNode LoadNode
        {
            get
            {
                return Node as LoadGeometryNode;
            }
        }

        protected PropertyData CurrentProperty
        {
            get
            {
                // Read from the parent operation on each access, so it follows replacements of the
                // applied property.
                return Parent.AppliedProperty;
            }
        }

        protected Stage CurrentStage
        {
            get
            {
                // Stage used for stage factors; rebuilds follow "CurrentStage" changes.
                return ProjectViewContext.CurrentStage;
            }
        }

        public ViewOptionsBase ViewOptionsAsBase { get { return ViewOptions; } }
        public LoadViewOptions ViewOptions { get; protected set; }
        protected CADProjectViewContext ProjectViewContext;
        protected LoadOperationNode Parent;
    }
}
