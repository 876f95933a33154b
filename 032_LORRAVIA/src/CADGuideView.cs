/*
 * Tracks where the cursor falls relative to a CAD guide and shows the result in the viewport. It
 * highlights the guide's source piece, snaps the guide point to guide axes, user points, edges and
 * vertices, draws up to two extension lines and builds the cursor label text. GetNewEntityPiece
 * drives one hover pass: GetPiece resets the label text and runs the edge and vertex snapping in
 * order, a face, edge or vertex piece is then picked by priority, and tool tip and coordinate text
 * are added last. The label text builds up in _descriptor across GetPiece, UpdateToolTip and
 * UpdateLabel, so within a pass they must run in that order. Event handlers keep highlights,
 * extension graphics and the camera in step with the guide and the viewport layout.
 */
using System;
using Eyeshot3DView;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dallatix;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;
using System.Collections;

namespace LORRAVIA
{
    public class CADGuideView : PropertyChangedRaiser
    {
        private static Font _font = new Font("Arial", 8);
        private static Color _text_color = Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// Cursor label text for the current hover pass. GetPiece resets it, PointOnClosestEdge and
        /// PointOnClosestVertex overwrite it, and UpdateToolTip and UpdateLabel append to it before
        /// UpdateLabel shows it.
        /// </summary>
        private string _descriptor = "";

        public CADProjectViewContext Context { get; private set; }
        public CADGuide Guide { get; private set; }
        /// <summary>
        /// Bounds that change_view clamps the camera-to-plane distance into when it turns the
        /// camera to face the guide plane.
        /// </summary>
        public const double MinCameraToPlaneDistanceOnViewChange = 10;
        public const double MaxCameraToPlaneDistanceOnViewChange = 20;

        public const string CAD_GUIDE_LABEL_CHANGED = "CAD Guide Label Changed";

        public string Descriptor
        {
            get
            {
                return _descriptor.Clone() as string;
            }
        }

        /// <summary>
        /// Extension graphics for the primary and secondary guide axes the cursor snapped to.
        /// OnViewportLayoutChanged moves them between models and hide_extensions hides them.
        /// </summary>
        private GuideExtension _primary = new GuideExtension();
        private GuideExtension _secondary = new GuideExtension();

        public CADGuideView(CADProjectViewContext context, CADGuide guide)
        {
            Context = context;
            Guide = guide;
            AttachListeners();
        }

        /// <summary>
        /// Removing a new delegate instance still unsubscribes the earlier one, because delegate
        /// equality compares target and method. This is what lets AttachListeners call this first.
        /// </summary>
        public void DetachListeners()
        {
            if (Context != null)
            {
                Context.ViewportLayoutChanged -= new PropertyChangedExtendedEventHandler(OnViewportLayoutChanged);
            }

            if (Guide != null)
            {
                Guide.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(on_guide_property_changed);
                Guide.UpdateCameraToViewPlane -= new PropertyChangedExtendedEventHandler(on_update_camera_view);
                Guide.ExtensionChanged -= new PropertyChangedExtendedEventHandler(on_extension_changed);
            }
        }

        public void AttachListeners()
        {
            // Detaching first means that calling AttachListeners more than once leaves each
            // handler subscribed a single time, not once per call.
            DetachListeners();

            if (Context != null)
            {
                Context.ViewportLayoutChanged += new PropertyChangedExtendedEventHandler(OnViewportLayoutChanged);
            }

            if (Guide != null)
            {
                Guide.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(on_guide_property_changed);
                Guide.UpdateCameraToViewPlane += new PropertyChangedExtendedEventHandler(on_update_camera_view);
                Guide.ExtensionChanged += new PropertyChangedExtendedEventHandler(on_extension_changed);
            }
        }

        /// <summary>
        /// We can only guide from point, edge or surface.
        /// Unhighlight the currently tracked source of the guide
        /// Notice we resolve based on the <see cref="CADGuide.GuidePiece"/>.
        /// </summary>
        public void Unhighlight()
        {
            Unhighlight(Guide?.GuidePiece);
        }

        /// <summary>
        /// Whole entities clear their own highlight flag. For sub-entity pieces, every viewed copy
        /// of the node that supports sub-highlighting has all its sub-highlights cleared, but only
        /// when the piece level is FACE, EDGE or VERTEX. Returns quietly if the node has no view
        /// entry.
        /// </summary>
        public void Unhighlight(ISelectableEntityModel selectable)
        {
            if (selectable == null) return;

            if (selectable.EntityLevel == EntityLevel.ENTITY)
            {
                selectable.IsHighlighted = false;
            }
            else
            {
                var ggnv = Context?.GeometryToViewedGeometry;
                if (ggnv == null) return;

                if (!ggnv.TryGetValue(selectable.ViewIndependentNode, out GeometryNodeView node_geom)) return;

                if (node_geom.ViewedGeometryList != null)
                {
                    foreach (var cvm in node_geom.ViewedGeometryList)
                    {
                        if (cvm?.Entity is ISubHighlightable highlightable)
                        {
                            switch (selectable.EntityLevel)
                            {
                                case EntityLevel.FACE:
                                    break;
                                case EntityLevel.EDGE:
                                    break;
                                case EntityLevel.VERTEX:
                                    break;

                                // Any other level skips this entity, so ClearHL is not called for
                                // it.
                                default:
                                    continue;
                            }

                            highlightable.ClearHL();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlight the Current Object from which we derive our Guide
        /// </summary>
        /// <param name="selectable"></param>
        public void Highlight(ISelectableEntityModel selectable)
        {
            // With no Context the null-conditional comparison is null == false, which is false, so
            // the method does not return here. It returns early only when mouse-over highlighting
            // is explicitly turned off.
            if (selectable == null ||  Context?.DefaultDisplaySettings.highlight_on_mouseover == false) return;

            if (selectable.EntityLevel == EntityLevel.ENTITY)
            {
                selectable.IsHighlighted = true;
            }
            else
            {
                // Sub-entity highlighting needs the piece's RefID, so selectables that are not an
                // EntityPiece are ignored.
                var piece = selectable as EntityPiece;
                if (piece == null) return;

                var ggnv = Context?.GeometryToViewedGeometry;
                if (ggnv == null) return;

                if (!ggnv.TryGetValue(selectable.ViewIndependentNode, out GeometryNodeView node_geom)) return;

                if (node_geom.ViewedGeometryList != null)
                {
                    foreach (var cvm in node_geom.ViewedGeometryList)
                    {
                        if (cvm?.Entity is ISubHighlightable highlightable)
                        {
                            // Each level is highlighted only on entities that implement the
                            // matching interface. For example, an EDGE piece with RefID 3 calls
                            // HLEdge(3) on every viewed copy that supports edge highlights.
                            switch (selectable.EntityLevel)
                            {
                                case EntityLevel.FACE:
                                    if (highlightable is IHighlightableFaces iface)
                                    {
                                        iface.HLFace(piece.RefID);
                                    }
                                    break;
                                case EntityLevel.EDGE:
                                    if (highlightable is IHighlightableEdges iedge)
                                    {
                                        iedge.HLEdge(piece.RefID);
                                    }
                                    break;
                                case EntityLevel.VERTEX:
                                    if (highlightable is IHighlightableVerts ivert)
                                    {
                                        ivert.HLVert(piece.RefID);
                                    }
                                    break;

                                default:
                                    continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the extension graphics and the mouse-leave hook from the old model to the new one,
        /// so neither stays attached to a model that is no longer shown. Nothing happens when old
        /// and new are the same.
        /// </summary>
        public void OnViewportLayoutChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            var old_value = args.OldValue as devDept.Eyeshot.Model;
            var new_value = args.NewValue as devDept.Eyeshot.Model;

            if (old_value != new_value)
            {
                if (old_value != null)
                {
                    if (_primary != null) _primary.RemoveFromViewportLayout(old_value);
                    if (_secondary != null) _secondary.RemoveFromViewportLayout(old_value);

                    old_value.MouseLeave -= on_vl_mouse_leave;
                }

                if (new_value != null)
                {
                    if (_primary != null) _primary.AddToViewportLayout(new_value);
                    if (_secondary != null) _secondary.AddToViewportLayout(new_value);

                    new_value.MouseLeave += on_vl_mouse_leave;
                }
            }
        }

        /// <summary>
        /// Leaving the viewport drops the highlight on the guide's source piece, so it does not
        /// stay lit after the cursor has gone.
        /// </summary>
        private void on_vl_mouse_leave(object sender, EventArgs e)
        {
            Unhighlight();
        }

        /// <summary>
        /// When the guide's source piece changes, the highlight moves from the old piece to the new
        /// one before listeners are told the sub-entity view changed.
        /// </summary>
        private void on_guide_property_changed(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "GuidePiece")
            {
                var old_value = args.OldValue as ISelectableEntityModel;
                var new_value = args.NewValue as ISelectableEntityModel;

                Unhighlight(old_value);
                Highlight(new_value);

                RaisePropertyChanged("Sub Entity View Changed");
            }
        }

        private void on_extension_changed(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args != null && args.PropertyName != null && args.PropertyName.Equals("GuideExtension")) hide_extensions();
        }

        private void hide_extensions()
        {
            _primary?.Hide();
            _secondary?.Hide();
        }

        #region Points Only - e.g. Project, Local
        /// <summary>
        /// Casts the screen point through the active viewport onto the guide plane and stores the
        /// hit as the guide point. Does nothing when there is no plane or no viewport layout.
        /// </summary>
        public void PointOnGuidePlane(System.Drawing.Point pt)
        {
            var plane = Guide?.GuidePlane?.Plane;
            var vl = Context?.ViewportLayout;

            if (plane == null || vl == null) return;

            vl.Viewports[vl.ActiveViewportIndex].ScreenToPlane(pt, plane, out Point3D output);
            Guide.GuidePoint = output;
        }
        #endregion

        #region Points and/or Edges - e.g. Axis, Align, Point
        /// <summary>
        /// Snaps the guide point to the nearest guide segment in es and then refines it to a
        /// crossing with the source face or with a second segment. On return, primary and secondary
        /// hold indexes into es (-1 for none), end_pt holds the snapped end, and the flags tell
        /// which axes actually snapped. Returns the candidate point even when nothing snapped,
        /// which is a copy of the previous guide point and may be null.
        /// </summary>
        public Point3D PointOnEdgeGuides(IList<Segment3D> es, System.Drawing.Point pt2d, ref int primary, ref int secondary, ref Point3D end_pt, out bool primary_snap, out bool secondary_snap)
        {
            primary_snap = false;
            secondary_snap = false;

            if (Guide == null || !Guide.GuideEnabled || es == null) return null;

            // The point as it was before snapping is kept so each crossing test below can start
            // from it.
            var old_guide_pt = Guide.GuidePoint?.Clone() as Point3D;
            var new_guide_pt = old_guide_pt?.Clone() as Point3D;

            // The first snap uses twice the guide's snap threshold. A hit updates the guide point
            // and sets primary to the segment index.
            if (EntityOperators.Guide.NearestGuide(Context.ViewportLayout, es, pt2d, Guide.SNAP_THRESHOLD * 2, ref new_guide_pt, ref primary, ref end_pt))
            {
                Guide.GuidePoint = new_guide_pt;
                primary_snap = true;
            }

            //Snap to Parallel with Plane 
            if (primary != -1)
            {
                // The crossing tests use a wider window, 2.5 times the snap threshold, than the
                // first snap's factor of 2.
                var threshold = Guide.SNAP_THRESHOLD * 2.5;

                var pln_lock = false;
                if (Guide.GuidePlane != null && Guide.GuidePlane.Plane != null && Guide.GuidePlane.PlaneLocked)
                {
                    pln_lock = true;
                }

                // When the guide comes from a face, the point can be snapped to where the primary
                // axis crosses that face's plane.
                if (Guide?.GuidePiece is IViewIndependentEntityWrapper iview &&
                    iview.EntityLevel == EntityLevel.FACE)
                {
                    EntityOperators.Custom.UpdateCoordinates(new_guide_pt, old_guide_pt);

                    if (EntityOperators.Guide.SurfaceCrossing(Context.ViewportLayout, es[primary], ref new_guide_pt, new Point2D(pt2d.X, pt2d.Y), EntityOperators.Custom.GetPlane(Guide.GuidePiece.Entity), ref threshold))
                    {
                        Guide.GuidePoint = new_guide_pt;
                        end_pt = new_guide_pt.Clone() as Point3D;
                    }
                }

                // Cleared so a secondary index from an earlier pass cannot survive when no line
                // crossing is found now.
                secondary = -1;

                if (es != null)
                {
                    EntityOperators.Custom.UpdateCoordinates(new_guide_pt, old_guide_pt);

                    // LineCrossing may change primary and set secondary. On success both axes
                    // count as snapped, and end_pt takes the crossing point.
                    if (EntityOperators.Guide.LineCrossing(Context.ViewportLayout, ref primary, ref secondary, es, ref new_guide_pt, new Point2D(pt2d.X, pt2d.Y), ref threshold))
                    {
                        Guide.GuidePoint = new_guide_pt;
                        end_pt = new_guide_pt.Clone() as Point3D;

                        primary_snap = secondary_snap = true;
                    }
                }
            }

            return new_guide_pt;
        }

        /// <summary>
        /// Finds, among the edge pieces of node gn that have an edge segment, the one nearest the
        /// cursor within twice the snap threshold. On a hit it moves the guide point onto that
        /// edge, sets the label to "On Edge" and returns the piece; otherwise it returns null and
        /// changes nothing.
        /// </summary>
        public IViewIndependentEntityWrapper PointOnClosestEdge(GeometryNode gn, IList<IViewIndependentEntityWrapper> iviews, System.Drawing.Point pt)
        {
            if (gn == null || iviews == null) return null;

            var ipcs = iviews.Where(
                                        iview => iview is EntityPiece && 
                                        iview.EntityLevel == EntityLevel.EDGE && 
                                        iview.ViewIndependentNode == gn && 
                                        iview.ViewIndependentNode?.Sub != null)
                                        .Select(ivew => ivew as EntityPiece)
                                        .Where(pc => pc.ViewIndependentNode.Sub.GetEdgeSegment(pc.RefID) != null)
                                        .ToList();

            // Edges with no segment are left out of ipcs, so idx lines up with
            // ipcs.ElementAt.
            var idx = EntityOperators.Guide.NearestEdge(Context.ViewportLayout,
                                                        ipcs.Select(pc => pc.ViewIndependentNode.Sub.GetEdgeSegment(pc.RefID)).ToArray(), 
                                                        pt,
                                                        true, 
                                                        Guide.SNAP_THRESHOLD*2, out Point3D wpt);

            if (idx == -1) return null;

            Guide.GuidePoint = wpt;
            _descriptor = "On Edge";
            return ipcs.ElementAt(idx);
        }

        /// <summary>
        /// Snaps the guide point to the nearest user point in vs within 2.5 times the snap
        /// threshold. The index and end point from that search are kept in locals, so the caller's
        /// end_pt is left unchanged.
        /// </summary>
        public Point3D PointOnVertexGuides(IList<Point3D> vs, System.Drawing.Point pt2d, ref int primary, ref int secondary, ref Point3D end_pt)
        {
            if (Guide == null || !Guide.GuideEnabled || vs == null) return null;

            var new_guide_pt = Guide.GuidePoint?.Clone() as Point3D;

            int s_primary = -1;
            Point3D __end_pt = null;

            if (EntityOperators.Guide.NearestGuide(Context.ViewportLayout, vs, pt2d, Guide.SNAP_THRESHOLD * 2.5, ref new_guide_pt, ref s_primary, ref __end_pt))
            {
                // A point snap overrides any axis snap, so clearing both indexes stops GetPiece
                // from drawing extensions or writing axis annotations for this pass.
                primary = -1; secondary = -1;
                Guide.GuidePoint = new_guide_pt;
            }

            return new_guide_pt;
        }

        /// <summary>
        /// Vertex counterpart of PointOnClosestEdge: it picks the nearest vertex piece of gn that
        /// has a position, moves the guide point there and sets the label to "On Vertex".
        /// </summary>
        public IViewIndependentEntityWrapper PointOnClosestVertex(GeometryNode gn, IList<IViewIndependentEntityWrapper> iviews, System.Drawing.Point pt)
        {
            if (gn == null || iviews == null) return null;

            var ipcs = iviews.Where(iview => (iview is EntityPiece) && (iview.EntityLevel == EntityLevel.VERTEX) && (iview.ViewIndependentNode == gn)).Select(iview => iview as EntityPiece)
                             .Where(pc => pc.ViewIndependentNode.Sub.GetVert(pc.RefID) != null)
                             .ToList();

            // Vertices with no position are left out of ipcs, so idx lines up with ipcs in the
            // same way.
            var idx = EntityOperators.Guide.NearestVertex(Context.ViewportLayout, 
                                                            ipcs.Select(pc => pc.ViewIndependentNode.Sub.GetVert(pc.RefID)).ToArray(), 
                                                            pt, 
                                                            Guide.SNAP_THRESHOLD * 2.5, out Point3D wpt);

            if (idx == -1) return null;

            Guide.GuidePoint = wpt;
            _descriptor = "On Vertex";
            return ipcs.ElementAt(idx);
        }
        #endregion

        /// <summary>
        /// Resolves which piece under the cursor becomes the selection for level lvl and writes it
        /// back through pc. When nothing fits, the guide point falls back onto the active
        /// viewport's standard plane. The tool tip and label are then refreshed, and the caller's
        /// hit list is emptied.
        /// </summary>
        public void GetNewEntityPiece(IReadOnlyDictionary<GeometryNode, GeometryNodeView> gn2gnv, List<IViewIndependentEntityWrapper> iviews, EntityLevel lvl, System.Drawing.Point pt2d, ref ISelectableEntityModel pc)
        {
            // Extensions from the previous pass are hidden first. GetPiece shows them again only
            // if this pass snaps to an axis.
            hide_extensions();

            // The node comes from the incoming pc, so edges and vertices are only looked for on
            // the node already under the cursor.
            GeometryNode gn = pc?.ViewIndependentNode;

            GetPiece(pt2d, gn, iviews, out IViewIndependentEntityWrapper fpc, out IViewIndependentEntityWrapper epc, out IViewIndependentEntityWrapper vpc);

            //priority
            if (lvl.HasFlag(EntityLevel.FACE) || lvl.HasFlag(EntityLevel.ANY))
            {
                if (fpc != null) pc = fpc;
            }

            if (lvl.HasFlag(EntityLevel.EDGE) || lvl.HasFlag(EntityLevel.ANY))
            {
                if (epc != null) pc = epc;
            }

            if (lvl.HasFlag(EntityLevel.VERTEX) || lvl.HasFlag(EntityLevel.ANY))
            {
                if (vpc != null) pc = vpc;
            }

            if (pc != null)
            {
                // With ANY, a whole geometry node that has sub-geometry is dropped at entity
                // level, so only its faces, edges or vertices can be picked.
                if (lvl == EntityLevel.ANY)
                {
                    if (pc is GeometryNode && pc.ViewIndependentNode.Sub != null)
                    {
                        pc = pc.EntityLevel == EntityLevel.ENTITY ? null : pc;//Return null if it matches Geometry Node while also having a subnode, that way we wont be able to select it
                    }
                }
                else
                {
                    gn2gnv.TryGetValue(pc.ViewIndependentNode, out GeometryNodeView node_geom);
                    var unmatch_allow = node_geom != null && node_geom.AllowEntityLevelUnmatchInSelection;

                    // For a specific level, the piece is kept only if its level equals lvl exactly
                    // or the node's view allows a level mismatch in selection.
                    pc = lvl == pc.EntityLevel ? pc : unmatch_allow ? pc : null;
                }
            }

            if (pc == null)
            {
                // With no piece and no active operation (empty or "Idle"), the guide point is put
                // where the cursor meets the plane matching the active viewport's initial view,
                // such as XY for a top view. Views with no entry in the table get no plane and are
                // skipped.
                if (string.IsNullOrEmpty(Context.CADProject.ActiveOperation) || Context.CADProject.ActiveOperation == "Idle")
                {
                    if (Context.ViewportLayout != null && Context.ViewportLayout.ActiveViewportIndex >= 0 && Context.ViewportLayout.ActiveViewportIndex < 4)
                    {
                        var plane = GetPlaneFromViewport(Context.ViewportLayout.Viewports[Context.ViewportLayout.ActiveViewportIndex]);
                        if (plane != null)
                        {
                            Context.ViewportLayout.ScreenToPlane(pt2d, plane, out Point3D output);
                            Guide.GuidePoint = output;
                        }
                    }
                }
            }

            // The tool tip is looked up from the node taken at the start, not from the final pc.
            var gnv = gn != null ? gn2gnv[gn] : null;

            UpdateToolTip(gnv, pc);
            UpdateLabel();

            if (iviews != null)
            {
                // The hit list is cleared here, so callers must not count on it after this call.
                iviews.Clear();
            }
        }

        /// <summary>
        /// Runs one snapping pass for the cursor. It takes the first face hit, adds the hovered
        /// straight edge to the guide axes, snaps to axes and then to user points, takes the
        /// nearest vertex, updates the extensions and writes the axis annotation into _descriptor.
        /// The face, edge and vertex results come back through the out parameters.
        /// </summary>
        public void GetPiece(System.Drawing.Point pt2d, GeometryNode gn, IList<IViewIndependentEntityWrapper> iviews, out IViewIndependentEntityWrapper fpc, out IViewIndependentEntityWrapper epc, out IViewIndependentEntityWrapper vpc)
        {
            fpc = null; epc = null; vpc = null;

            _descriptor = "";

            var iviews_face = iviews == null ? null : iviews.Where(iview=>iview.EntityLevel == EntityLevel.FACE);
            fpc = iviews_face != null && iviews_face.Any() ? iviews_face.First() : null;
            _descriptor = fpc != null ? "On Face" : "";

            var primary = -1; var secondary = -1;

            // With no guides an empty map is used, so the snapping below only sees the hovered
            // edge, if there is one.
            var no_guides = Guide.Guides == null || Guide.Guides.Count() <= 0;

            var lns = no_guides ? new Dictionary<Line, GuideUnit>() : Guide.GetAxesFromGuides(GuideType.ALL);

            epc = PointOnClosestEdge(gn, iviews, pt2d);
            // A hovered edge that is a LinearPath becomes a temporary axis through its midpoint
            // along its direction, tagged AUTO and EDGE and linked to the edge piece.
            if (epc?.Entity is LinearPath lp)
            {
                var ln = new Line(lp.StartPoint, lp.EndPoint);
                var gu = new GuideUnit(ln.MidPoint, ln.Tangent, GuideType.AUTO | GuideType.EDGE, "", epc as EntityPiece);
                lns.Add(ln, gu);
            }
            // alns fixes an order for the axis lines. The primary and secondary indexes from
            // PointOnEdgeGuides point into segs, which is built in the same order, so they index
            // alns as well.
            var alns = lns.Keys.ToArray();

            var segs = alns.Select(e => new Segment3D(e.StartPoint, e.EndPoint)).ToArray();

            Point3D endpt = null;
            PointOnEdgeGuides(segs, pt2d, ref primary, ref secondary, ref endpt, out bool ps, out bool ss);


            //include/consolidate user points
            var dpnts = no_guides ? new Dictionary<devDept.Eyeshot.Entities.Point, GuideUnit>() : Guide.GetPointsFromGuides(GuideType.ALL);
            // Each user point's position is turned into a Point3D so it can be matched against the
            // cursor.
            var vs = dpnts.Keys.ToArray().Select(v => (v.Position as Point2D).Clone() as Point3D).ToArray();
            //include/consolidate user points

            PointOnVertexGuides(vs, pt2d, ref primary, ref secondary, ref endpt);

            vpc = PointOnClosestVertex(gn, iviews, pt2d);

            // Annotations are measured against the guide plane only when it is locked; otherwise
            // the XY plane is used.
            var guide_plane = Guide?.GuidePlane?.Plane != null && Guide.GuidePlane.PlaneLocked ? Guide.GuidePlane.Plane : Plane.XY;

            // Each extension is drawn from the midpoint of its axis to the snapped end point in
            // that axis's colour, with a flag that tells whether that axis snapped.
            if (secondary != -1)
            {
                _secondary?.UpdateExtension(alns[secondary].MidPoint, endpt, alns[secondary].Color, ss);
            }

            if (primary != -1)
            {
                _primary?.UpdateExtension(alns[primary].MidPoint, endpt, alns[primary].Color, ps);
            }

            // This replaces the On Face, On Edge or On Vertex text set earlier in the pass,
            // leaving only the axis annotation, or nothing when there is no primary axis. With two
            // axes the text reads "A and B".
            _descriptor = primary != -1 ? guide_annotation(lns, alns[primary], endpt, guide_plane) : "";
            if (secondary != -1) { _descriptor += " and " + guide_annotation(lns, alns[secondary], endpt, guide_plane); }
        }

        /// <summary>
        /// Builds the view-to-plane table before any call to GetPlaneFromViewport.
        /// </summary>
        static CADGuideView()
        {
            InitViewportGuidePlanesDictionary();
        }

        static Dictionary<viewType, Plane> s_ViewportGuidePlanesDictionary = null;
        /// <summary>
        /// Opposite views share one plane through the origin: Top and Bottom use normal Z, Right
        /// and Left use normal X, and Front and Back use normal Y.
        /// </summary>
        private static void InitViewportGuidePlanesDictionary()
        {
            var bottom_top = new Plane(new Point3D(0, 0, 0), new Vector3D(0, 0, 1));
            var left_right = new Plane(new Point3D(0, 0, 0), new Vector3D(1, 0, 0));
            var front_back = new Plane(new Point3D(0, 0, 0), new Vector3D(0, 1, 0));

            s_ViewportGuidePlanesDictionary = new Dictionary<viewType, Plane>
            {
                { viewType.Top, bottom_top },{ viewType.Bottom, bottom_top },
                { viewType.Right, left_right }, { viewType.Left, left_right },
                { viewType.Front, front_back }, { viewType.Back, front_back }
            };
        }

        /// <summary>
        /// Returns the standard plane for the viewport's initial view, or null when the view has no
        /// entry in the table.
        /// </summary>
        public static Plane GetPlaneFromViewport(Viewport v)
        {
            s_ViewportGuidePlanesDictionary.TryGetValue(v.InitialView, out Plane output);
            return output;
        }

        /// <summary>
        /// Turns one viewport to face plane square-on in perspective with rotation turned off. It
        /// uses the maximized viewport if there is one, otherwise the first perspective viewport
        /// with rotation off, and viewport 0 if neither exists.
        /// </summary>
        private void change_view(Render.BaseViewportLayout viewport_layout, Plane plane)
        {
            if (viewport_layout == null) return;

            if (plane == null) return;

            var idx = 0;
            var max = viewport_layout.ActionList.get<Render.MaximizeViewport>();
            if (max != null && max.viewport_is_currently_maximized)
            {
                idx = max.current_maximized_viewport_index;
            }
            else
            {
                var pers_offaxis = viewport_layout.Viewports.OfType<Render.BaseViewport>().Where(v => (v.Rotate.Enabled == false) && (v.Camera.ProjectionMode == devDept.Graphics.projectionType.Perspective)).ToArray();
                if (pers_offaxis.Any())
                {
                    idx = viewport_layout.Viewports.IndexOf(pers_offaxis.First());
                }
            }

            var viewport = viewport_layout.Viewports[idx];

            var camera = viewport.Camera;
            viewport.Camera.ProjectionMode = devDept.Graphics.projectionType.Perspective; viewport.Rotate.Enabled = false;

            // The camera keeps its current distance from the plane, clamped into the allowed
            // range. A camera 35 units away ends up 20 units above the plane origin, and one 4
            // units away ends up 10 units above it.
            var output = camera.Location.DistanceTo(plane);

            if (output < MinCameraToPlaneDistanceOnViewChange) output = MinCameraToPlaneDistanceOnViewChange;
            if (output > MaxCameraToPlaneDistanceOnViewChange) output = MaxCameraToPlaneDistanceOnViewChange;

            // The camera sits on the plane normal above the origin, looks at the origin and is
            // tilted toward the plane's Y axis, so the plane shows its own X and Y axes on screen.
            viewport_layout.Viewports[idx].OrientCamera(plane.Origin + output * plane.AxisZ, plane.Origin);
            viewport_layout.Viewports[idx].Camera.Tilt(plane.AxisY);
            viewport_layout.AdjustNearAndFarPlanes(); viewport_layout.Invalidate();
        }

        /// <summary>
        /// Raised by the guide when the camera should face the guide plane.
        /// </summary>
        private void on_update_camera_view(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (Guide == null) return;

            change_view(Context.ViewportLayout, Guide.GuidePlane.Plane);
        }

        /// <summary>
        /// If the guide is between two lines, the caller joins two annotations as "A and B"
        /// </summary>
        /// <param name="line_to_unit_map"></param>
        /// <param name="line"></param>
        /// <param name="end_pt"></param>
        /// <param name="reference_plane"></param>
        /// <returns></returns>
        private string guide_annotation(Dictionary<Line, GuideUnit> line_to_unit_map, Line line, Point3D end_pt, Plane reference_plane)
        {
            string output = "";

            GuideUnit gui = null;
            if (line_to_unit_map.ContainsKey(line)) gui = line_to_unit_map[line];

            if (gui != null && end_pt != null)
            {
                var atp = gui.AttachedPiece;

                var disposition = "";
                var targeting = "";

                //Target = Normal
                if (gui.GuideType.HasFlag(GuideType.NORMAL)) targeting = "Normal";
                else if (line != null && reference_plane != null) { targeting = EntityOperators.Guide.OutputLabel(line.Tangent, reference_plane); }

                // "On" when the guide point is exactly at the snapped end and "Near" otherwise. It
                // stays empty when there is no targeting label.
                if (targeting != "" && Guide?.GuidePoint != null)
                {
                    disposition = EntityOperators.CustomVector.AreTheSame(Guide?.GuidePoint, end_pt) ? "On" : "Near";
                }

                // Guides attached to a face or edge start from its midpoint. Vertices and bare
                // points get no prefix, and a guide with no attached piece is named "Point".
                var fs = atp != null && atp.EntityLevel != EntityLevel.VERTEX ? "Mid-Point of" : "";

                var res = atp != null ? atp.EntityLevel.ToString() : "Point";

                output = disposition + " " + targeting + "  From " + fs + " " + res;
            }

            return output;
        }

        /// <summary>
        /// Formats a point in project coordinates by adding the geometry graph's global offset and
        /// using the project's coordinate format string. With planar set, only X and Y are shown,
        /// labelled U and V.
        /// </summary>
        private string format_coordinate(Point3D pt, bool planar = false)
        {
            var output = "";

            if (pt != null)
            {
                var tpt = pt + Context.CADProject.GeomGraph.GlobalOffset;

                var format_str = (Context.CADProject as Project).GetFormatString(Context.GET_FORMAT_STRING_COORDINATES);

                if (!planar)
                {
                    var x_str = string.Format(format_str, tpt.X);
                    var y_str = string.Format(format_str, tpt.Y);
                    var z_str = string.Format(format_str, tpt.Z);

                    output = "X: " + x_str + ", Y:" + y_str + ", Z:" + z_str;
                }
                else
                {
                    var x_str = string.Format(format_str, tpt.X);
                    var y_str = string.Format(format_str, tpt.Y);

                    output = "U: " + x_str + ", V:" + y_str;
                }
            }

            return output;
        }

        /// <summary>
        /// Clearing both colours takes the tool tip look off the cursor label. The label text
        /// itself is left alone.
        /// </summary>
        public void ClearToolTip()
        {
            var vl = Context?.ViewportLayout;

            if (vl?.CursorLabel != null)
            {
                vl.CursorLabel.ForegroundTextColor = null;
                vl.CursorLabel.BackgroundTextColor = null;
            }
        }

        public void ClearLabel()
        {
           var vl = Context?.ViewportLayout;

            if (vl != null) vl.CursorLabel.MainText = "";
        }

        /// <summary>
        /// Adds the node view's tool tip for the picked piece to the label on a new line and gives
        /// the label white-on-black colours. The colours are reset when data tips are hidden, there
        /// is no node view or the tool tip is empty.
        /// </summary>
        private void UpdateToolTip(GeometryNodeView nodeView, ISelectableEntityModel selectableEntityModel)
        {
            var vl = Context?.ViewportLayout;

            var show_data_tips = true;

            if (Context is IDataTipsVisibility idtv) show_data_tips = idtv.AreDataTipsVisible();

            var str_tool_tip = nodeView?.GetToolTip(selectableEntityModel);

            if (show_data_tips && nodeView != null && str_tool_tip?.Length > 0)
            {
                _descriptor += _descriptor.Length == 0 ? "" : "\n";
                _descriptor += str_tool_tip + "\n";

                if (vl?.CursorLabel != null)
                {
                    vl.CursorLabel.ForegroundTextColor = Color.White;
                    vl.CursorLabel.BackgroundTextColor = Color.Black;
                }
            }
            else
            {
                ClearToolTip();
            }
        }

        /// <summary>
        /// Replaces the whole label text with the message. Blank or whitespace-only messages leave
        /// the current text as it is.
        /// </summary>
        public void UpdateToolTip(string message)
        {
            if (string.IsNullOrEmpty(message) || string.IsNullOrWhiteSpace(message)) return;

            _descriptor = message + "\n";
        }

        /// <summary>
        /// Adds the guide point's coordinates to the label and shows it. When the coordinate label
        /// is turned off, the label is blanked and the text gathered in this pass is not shown.
        /// </summary>
        public void UpdateLabel()
        {
            var vl = Context?.ViewportLayout;

            if (vl == null)
                return;

            //Information Setting
            if (Context.ShowCoordinateLabel == false) { vl.CursorLabel.MainText = ""; return; }

            if (Guide?.GuidePoint != null)
            {
                var model = Guide.GuidePoint;

                // While the guide plane is visible, the point is shown in plane coordinates: it is
                // projected onto the plane, and only the two projected values are kept, with Z set
                // to 0.
                if (Guide.GuidePlane.IsVisible)
                {
                    var v0 = Guide.GuidePlane.Plane.Project(Guide.GuidePoint);
                    model = new Point3D(v0.X, v0.Y);
                }

                // A locked plane shows U and V; otherwise X, Y and Z are shown.
                var str1 = format_coordinate(model, Guide.GuidePlane.PlaneLocked);

                if (!string.IsNullOrEmpty(str1)) _descriptor += " At " + str1;
            }

            vl.CursorLabel.ShowMainText = true;
            vl.CursorLabel.MainText = Descriptor;
        }
    }
}
