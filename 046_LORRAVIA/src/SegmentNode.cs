/*
 * Splits a volume node of the geometry graph into pieces by cutting it with planar rectangles
 * placed along a rail curve, then puts the resulting derived nodes in its place in the graph.
 * perform chooses one of two routes. An ordinary volume is split directly with a mesh boolean. An
 * external leaf piece is cut together with all the other external leaves by a geometry divider.
 * Both routes get their cutters from Cutters and BoundingRectMeshOfSection, then, on the GUI
 * thread where possible, clear this node's children, build new nodes and link the old and new
 * nodes to this operation through ConnectNodesToOperation.
 */
using CM2Util;
using static CM2Util.Boundary;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ICurve = devDept.Eyeshot.Entities.ICurve;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    public class SegmentNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        public GeometryNode ParentVolume { get; private set; }
        public GeometryNode PathNode { get { return Path?.PathNode; } }
        /// <summary>
        /// The rail curve and the optional path node and custom cutter direction all come from this
        /// path, so the properties below read through it.
        /// </summary>
        public SegmentPath Path { get; protected set; }

        protected ICurve Rail { get { return Path?.Curve; } }
        /// <summary>
        /// Null unless the path carries a custom vector. A null value makes Cutters orient each
        /// plane by the rail tangent; a non-null value gives every cutting plane the same normal.
        /// </summary>
        protected Vector3D SegmentVector { get { return !(Path?.IsCustomVector ?? false) ? null : Path.CustomVector; } }
        /// <summary>
        /// Grows each section contour by 10% about its vertex average before it is bounded, so each
        /// cutting rectangle extends a little past the volume's cross-section.
        /// </summary>
        public const double CutterScalar = 1.1;
        private List<double> _segmentLengths;
        public List<double> SegmentLengths
        {
            get { return _segmentLengths; }
            // The check compares list references, so assigning a different list with equal
            // contents still raises a change event.
            set { if (value != _segmentLengths) { List<double> old = _segmentLengths; _segmentLengths = value; RaisePropertyChanged(nameof(SegmentLengths), old, value); } }
        }
        private bool _directionFlipped;
        public bool DirectionFlipped
        {
            get { return _directionFlipped; }
            set { if (value != _directionFlipped) { bool old = _directionFlipped; _directionFlipped = value; RaisePropertyChanged(nameof(DirectionFlipped), old, value); } }
        }

        /// <summary>
        /// Holds the error text from Segmented or from the divider when perform returns false.
        /// </summary>
        public string Log;

        private GeomProcArgs _gpa;
        /// <summary>
        /// Passed to every RunOnGUIIfPossible call so that graph edits are marshalled to the GUI
        /// thread, and used to build the progress callback.
        /// </summary>
        private RFCBackgroundWorker _bw;
        public SegmentNode(string uid,
                            string name,
                            GeometryNode volume,
                            SegmentPath path,
                            List<double> segmentLengths,
                            bool directionFlipped,
                            CAD3DGraph graph,
                            GeomProcArgs gpa = null,
                            RFCBackgroundWorker bw = null)
            : base(uid, name, graph)
        {

            this.NodeType += "Segment";
            this.FileLabel = "SegmentNode";
            this.ParentVolume = volume;
            this.Path = path;
            // Copies the caller's list so later edits to it do not move the cuts. The List copy
            // constructor throws on null, so segmentLengths must be non-null.
            this.SegmentLengths = new List<double>(segmentLengths);
            this.DirectionFlipped = directionFlipped;

            this._gpa = gpa;
            this._bw = bw;
        }

        public void UpdateParentVolumeGeometryNode(GeometryNode gn)
        {
            this.ParentVolume = gn;
        }

        public override bool perform()
        {
            if (GeomGraph == null || ParentVolume == null)
            {
                Log = "Data Error";
                return false;
            }
            else if (!RFCBackgroundWorker.RunOnGUIIfPossible(() => CAD3DGraph.GetIsExternalPiece(this.ParentVolume)
                                                                  && GeomGraph.IsModelLeaf(this.ParentVolume), this._bw))
            {
                return general_segmenter();
            }
            else
            {
                return external_boundary_piece_segmenter();
            }
        }

        private bool general_segmenter()
        {
            // The clean entity is cut with the path's direction. Point filtering is turned on only
            // when a path node exists, and the cutters are scaled by CutterScalar.
            if (!Segmented(ParentVolume?.CleanEntity,
                            this.Rail,
                            this.SegmentLengths,
                            out List<Mesh> sections,
                            out Log,
                            this.SegmentVector,
                            this.PathNode != null,
                            SegmentNode.CutterScalar,
                            this._gpa,
                            GeomProcArgs.ProgressUpdateCallBack(this._bw)))
            {
                return false;
            }
            else
            { 
                // The graph is changed only after the geometric split has produced more than one
                // section.
                return RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    IReadOnlyDictionary<int, EntityOperators.Map.KeyedHashset<int, int>> out_o_src
                        = Boundary.X.ConformalMeshComponents(sections, out IReadOnlyDictionary<int, ColouredMesh> id2cm);
                    if (out_o_src == null)
                    {
                        return false;
                    }
                    else
                    {
                        // Existing children are dropped so that running the node again replaces
                        // its earlier output instead of adding to it.
                        this.clearChildren();

                        // The suffix goes up only for non-null meshes, so a volume named "Block"
                        // gives "Block1", "Block2" and so on with no gaps.
                        int suffix_i = 0;
                        List<GeometryNode> new_gns = new List<GeometryNode>();
                        foreach (var kvp in id2cm)
                        {
                            ColouredMesh cm = kvp.Value;
                            if (cm != null)
                            {
                                DerivedGeometryNode new_gn = new DerivedGeometryNode(uid: Guid.NewGuid().ToString(),
                                                                                            name: $"{this.ParentVolume.Name}{++suffix_i}",
                                                                                            origEnt: null,
                                                                                            cleanEnt: cm,
                                                                                            parent: null,
                                                                                            graph: this.GeomGraph,
                                                                                            components: out_o_src[kvp.Key]);
                                new_gn.Role = this.ParentVolume.Role;
                                new_gn.ApplyProperties(this.ParentVolume);
                                new_gns.Add(new_gn);
                            }
                        }

                        // The volume, plus the path node when there is one, become the inputs of
                        // this operation.
                        IEnumerable<GeometryNode> oldn = this.PathNode == null ? ParentVolume.GetEnumerable()
                                                                               : (new GeometryNode[] { ParentVolume, PathNode });
                        // The new nodes come first, followed by this node itself.
                        IEnumerable<CAD3DNode> newn2o = new_gns.Select(newn => newn as CAD3DNode).Concat(((CAD3DNode)this).GetEnumerable());
                        return OperationNodeExtension.ConnectNodesToOperation(this, oldn, new_gns, newn2o, GeomGraph.addNodesWritable, GeomGraph, true);
                    }
                }, this._bw);
            }
        }

        /// <summary>
        /// Cuts an external piece by building one merged cutter mesh and running a divider over all
        /// external leaves. Every external leaf is therefore rebuilt, and it is not only the
        /// segmented volume that is replaced.
        /// </summary>
        private bool external_boundary_piece_segmenter()
        {
            IDNodeLightMap idnm = null;
            IList<GeometryNode> existing_lgns = null;
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                idnm = new IDNodeLightMap(GeomGraph);
                existing_lgns = GeomGraph.getExternalGeometryLeaves()?.ToArray();
                // Fails when the graph has no external leaves, because the divider has nothing to
                // work on.
                return existing_lgns != null && existing_lgns.Count > 0;
            }, this._bw))
            {
                return false;
            }

            // The cutters are built from the volume's Sub mesh input instead of its clean entity
            // and are merged into one mesh.
            Mesh cutter = SegmentNode.PreviewCutters(ParentVolume?.Sub?.Mesh?.Input,
                                                     Rail,
                                                     SegmentLengths,
                                                     SegmentVector,
                                                     PathNode != null,
                                                     CutterScalar);

            if (cutter == null)
            {
                return false;
            }

            // Wraps the cutter mesh as a light split node named "Cutters". It takes the parent's
            // role and its stage values in order.
            ExternalSplitNodeLight esnl = new ExternalSplitNodeLight(idnm,
                                                                     Guid.NewGuid().ToString(),
                                                                     Guid.NewGuid().ToString(),
                                                                     "Cutters",
                                                                     cutter,
                                                                     this.ParentVolume.Role,
                                                                     this.ParentVolume.AppliedProperties.OrderedStageValues().ToArray(), null, null, true, false);
            // The object initializer belongs only to the GeometryDivider branch. A tolerance of
            // 0.5 is used when exactly one external leaf exists; with two or more leaves it is
            // 0.001.
            GeometryDivider exd = GeomGraph.IsExternalGeometryLess ? new VirtualExternalDivider(GeomGraph, this._gpa, this._bw)
                                                                    : new GeometryDivider(this._gpa, this._bw)
                                                                    {
                                                                        VolumeDeltaTolerance = existing_lgns != null && existing_lgns.Count == 1 ? 0.5 : 0.001//the entity being segmented is the only volume node
                                                                    };

            // Every external leaf is divided by the cutter. The last argument is the set of leaves
            // other than the segmented volume.
            if (!exd.Run(existing_lgns, esnl.GetEnumerable(), null, existing_lgns.Except(ParentVolume.GetEnumerable())))
            {
                this.Log = exd.Log;
                return false;
            }

            return RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                IReadOnlyDictionary<int, EntityOperators.Map.KeyedHashset<int, int>> out_o_src
                    = Boundary.X.ConformalMeshComponents(exd.Pivot2Mesh);
                if (out_o_src == null)
                {
                    return false;
                }

                // Maps each source node uid to the domain ids carved out of that source.
                EntityOperators.Map.KeyedHashset<string, int> src2did = exd.SrcUIDToDomainID;
                if (exd.DomainInfo == null || exd.Domain2Source == null || exd.Pivot2Mesh == null || exd.Domain2Cluster == null || src2did == null)
                {
                    return false;
                }

                this.clearChildren();

                List<GeometryNode> newns = new List<GeometryNode>();

                //create new geometry nodes
                foreach (HashSet<int> dids in src2did.Values)
                {
                    // The suffix restarts for each source, so each source's pieces are numbered
                    // from 1 under that source's own name.
                    int suffix_i = 0;
                    foreach (int did in dids)
                    {
                        // A domain with no source or no mesh is skipped, and it does not use up a
                        // suffix number.
                        if (!exd.Domain2Source.TryGetValue(did, out SourceGeomInfo srcn)) { continue; }
                        
                        IGraphGeometryNode lgn = srcn?.IGN;
                        if (lgn == null || !exd.Pivot2Mesh.TryGetValue(did, out ColouredMesh cm)) { continue; }

                        IReadOnlyList<KeyValuePair<Stage, PropertyData>> materials = lgn.Materials;

                        // A domain with no cluster entry gets NaN as its volume.
                        double volume = exd.Domain2Cluster.TryGetValue(did, out HashSet<int> ids) ? Domain.Info.Volume(exd.DomainInfo, ids) : double.NaN;//it is possible for the volume to be ill-defined

                        string prefix_name = string.IsNullOrEmpty(lgn.Name) ? "Segmented" : lgn.Name;

                        DerivedGeometryNode new_gn = new DerivedGeometryNode(uid: Guid.NewGuid().ToString(),
                                                                                    name: $"{prefix_name}{++suffix_i}",
                                                                                    origEnt: null,
                                                                                    cleanEnt: cm,
                                                                                    parent: null,
                                                                                    graph: this.GeomGraph,
                                                                                    components: out_o_src[did]);
                        new_gn.UpdateVolume(volume);
                        // The source's materials are preferred, with the parent's stage values as
                        // the fallback. The role comes from the source piece and not from the
                        // segmented volume.
                        new_gn.ApplyProperties(materials ?? this.ParentVolume.AppliedProperties.OrderedStageValues());
                        new_gn.Role = lgn.Role;
                        newns.Add(new_gn);
                    }
                }

                // Persistent surfaces from the divider are rebuilt through CreateUpdate. Results
                // that are not geometry nodes are dropped by OfType.
                IEnumerable<GeometryNode> persistent = exd.PersistentSurfaces?.Select(kv => kv.Key.CreateUpdate(kv.Value, kv.Key) as GeometryNode).OfType<GeometryNode>();
                if (persistent != null)
                {
                    newns.AddRange(persistent);
                }
                
                // All existing leaves count as inputs here, because the divider rebuilt every one
                // of them.
                IEnumerable<GeometryNode> oldn = PathNode == null ? existing_lgns : existing_lgns.Concat(PathNode.GetEnumerable());
                IEnumerable<CAD3DNode> newn2o = newns.Select(newn => newn as CAD3DNode).Concat(((CAD3DNode)this).GetEnumerable());
                // The && means the fid-to-index map is built only after the nodes have been
                // connected successfully.
                return OperationNodeExtension.ConnectNodesToOperation(this, oldn, newns, newn2o, GeomGraph.addNodesWritable, GeomGraph, true)
                        && GenerateFid2Uidx(exd.ColouredBoundaryMap?.Colr2FID);
            }, this._bw);
        }

        /// <summary>
        /// Among the closed curves whose region contains p, or whose boundary passes through p,
        /// returns the linear path with the largest area. Returns null if none qualifies with an
        /// area above zero. When areas tie, the first curve found is kept.
        /// </summary>
        public static LinearPath getLargestEnclosingContour(IList<ICurve> ics, Point3D p)
        {
            LinearPath largest_contour = null;
            double largest_area = 0.0;
            foreach (ICurve ic in ics)
            {
                if (ic.IsClosedICurve())
                {
                    LinearPath lpath_ic = ic.ToLinearPath();

                    if (lpath_ic != null)
                    {//compute contour area if point inside or on it
                        double tolerance = Geometer.getTolerance(lpath_ic);
                        Region r = new Region(ic);
                        r.Regen(tolerance);
                        // p is projected into the region's own plane, so the inside test is
                        // two-dimensional.
                        Point2D project_p = r.Plane.Project(p);
                        if (r.IsPointInside(project_p))
                        {
                            double area = SegmentNode.getRegionArea(r);
                            if (area > largest_area)
                            {
                                largest_area = area;
                                largest_contour = lpath_ic;
                            }
                        }
                        else
                        {
                            // If p is not inside, p still counts when the closest point on the
                            // curve coincides with it, meaning p lies on the contour.
                            ic.ClosestPointTo(p, out double param);
                            if (ic.PointAt(param).AreTheSame(p))
                            {
                                double area = SegmentNode.getRegionArea(r);
                                if (area > largest_area)
                                {
                                    largest_area = area;
                                    largest_contour = lpath_ic;
                                }
                            }
                        }
                    }
                }
            }

            return largest_contour;
        }
        /// <summary>
        /// Projects the region's vertices into its plane and returns the polygon area of those 2D
        /// points from Utility.PolygonArea.
        /// </summary>
        public static double getRegionArea(Region r)
        {
            List<Point2D> project = new List<Point2D>();
            foreach (Point3D p in r.Vertices)
            {
                project.Add(r.Plane.Project(p));
            }
            return Utility.PolygonArea(project);
        }

        /// <summary>
        /// Cuts the mesh representations of the geometry nodes using planes
        /// generated from the path and its associated volumes.
        /// </summary>
        public static bool Segmented(Entity vol,
                                     ICurve rail,
                                     List<double> ls,
                                     out List<Mesh> segmented,
                                     out string errMsg,
                                     Vector3D dir = null,
                                     bool check_pt = true,
                                     double scalar = 1.0,
                                     GeomProcArgs gpa = null,
                                     Misc.UpdateProgressCallBack pcb = null)
        {
            segmented = null;
            errMsg = "";
            
            Mesh m = vol.ConvertToMesh();
            // A failed mesh conversion returns false and leaves errMsg empty.
            if (m == null) { return false; }

            //do normal cutting (just on bb)
            if (!Cutters(m, rail, ls, out List<Mesh> cutters, out errMsg, dir, check_pt, scalar))
            {
                return false;
            }

            //generate sections
            if (!CM2Util.Boolean.Split(m, cutters, out segmented, gpa, pcb))
            {
                return false;
            }

            // One section means the cutters did not divide the volume, so success needs at least
            // two pieces.
            return segmented != null && segmented.Count > 1;
        }

        /// <summary>
        /// Builds one rectangular cutter mesh at each interior cut position along the rail. Returns
        /// false on missing input, or when no cutter could be made.
        /// </summary>
        public static bool Cutters(Mesh vol,
                                   ICurve rail,
                                   List<double> ls,
                                   out List<Mesh> cutters,
                                   out string errMsg,
                                   Vector3D dir = null,
                                   bool check_pt = true,
                                   double scalar = 1.0)
        {
            cutters = null;
            errMsg = "";
            if (vol == null || rail == null || ls == null || ls.Count == 0)
            {
                errMsg = "Data Error";
                return false;
            }
            
            cutters = new List<Mesh>();
            double cdist = 0;
            double p = 0;
            // Only the first Count-1 lengths place cuts, each at the running total. For lengths
            // [2, 3, 5] the cuts fall at arc lengths 2 and 5, which gives three segments. A single
            // length produces no cutter.
            for (int i = 0; i < ls.Count - 1; i++)
            {
                cdist += ls[i];
                if (rail.GetParamFromLength(cdist, out p))
                {
                    Point3D pt = rail.PointAt(p);
                    // A custom direction that is null or zero falls back to the rail tangent at
                    // the cut point.
                    Vector3D currdir = dir == null || dir.IsZero ? rail.TangentAt(p) : dir;
                    if (pt == null || currdir == null || currdir.IsZero)
                    {
                        continue;
                    }

                    Plane currpln = new Plane(pt, currdir);

                    // With check_pt, only section contours around the rail point are bounded, so a
                    // cut through a disjoint part of the volume is ignored.
                    if (BoundingRectMeshOfSection(vol, currpln, out Mesh cutter, check_pt ? pt : null, scalar))
                    {
                        cutters.Add(cutter);
                    }
                }
            }

            return cutters != null && cutters.Count > 0;
        }

        /// <summary>
        /// Makes minimum bounding meshes of each section in the markedup
        /// geometry from a mesh m.  If pt is non-null, it will suppress meshes
        /// that do not contain pt inside.  scalar determines how much larger
        /// than the actual section bounding rectangle you would like to make.
        /// 1.5 times is typically good since it double counts regions
        /// in consecutive cuts and makes it more likely the divisions occur
        /// in the cut domain.
        /// </summary>
        public static bool BoundingRectMeshOfSection(Mesh m,
                                                     Plane pln,
                                                     out Mesh br,
                                                     Point3D tpt = null,
                                                     double scalar = 1)
        {
            br = null;
            if (m == null || pln == null)
            {
                return false;
            }

            // Sections the mesh with the plane equation and bounds the resulting contours in the
            // plane's own 2D coordinates.
            if (!BoundingRectOfICurves(m.Section(pln.Equation), pln, out Point2D min, out Point2D max, tpt, scalar))
            {
                return false;
            }

            // The fifth corner repeats the first to close the loop. The corners are mapped back to
            // 3D on the plane.
            Point3D[] plnRect = new Point2D[] { new Point2D(min.X, min.Y), new Point2D(max.X, min.Y),
                                                new Point2D(max.X, max.Y), new Point2D(min.X, max.Y),
                                                new Point2D(min.X, min.Y) }.Select(pt => pln.PointAt(pt))
                                                                           .Where(pt => pt != null)
                                                                           .ToArray();
            // If any corner failed to map to 3D, the rectangle is rejected.
            if(plnRect == null || plnRect.Length != 5)
            {
                return false;
            }

            br = Mesh.CreatePlanar(plnRect,Mesh.natureType.Smooth);
            return br != null && br.Triangles != null && br.Triangles.Length > 0 && br.Vertices != null && br.Vertices.Length > 0;
        }

        /// <summary>
        /// Returns the 2D bounding rectangle of iclist projected into pln inside of ics. ics and pln must match to produce valid results.  A false return is a failure.
        /// </summary>
        public static bool BoundingRectOfICurves(IList<ICurve> ics,
                                                 Plane pln,
                                                 out Point2D min,
                                                 out Point2D max,
                                                 Point3D tpt = null,
                                                 double scalar = 1)
        {
            min = null;
            max = null;
            if (ics == null || ics.Count == 0)
            {
                return false;
            }

            List<Point2D> projectdots = new List<Point2D>();
            foreach (ICurve contour in ics)
            {
                // Contours with fewer than three vertices are skipped because they cannot form a
                // region.
                var lp = contour.ToLinearPath(false);
                if (lp?.Vertices != null && lp.Vertices.Length >= 3)
                {
                    Point3D avg = lp.Vertices.Average();
                    if (avg != null)
                    {
                        // Scales the contour about the average of its vertices. With scalar 1.1,
                        // every vertex moves 10% further from that centre.
                        lp.Scale(avg, scalar);
                        double tol = Geometer.getTolerance(lp);
                        Region dreg = new Region(lp);
                        dreg.Regen(tol);
                        // With a test point, only contours whose scaled region has the point on it
                        // or inside it add their vertices to the bounding set.
                        if (tpt == null || Geometer.PointOnOrInsideRegion(dreg, tpt, false, out Point3D _))
                        {
                            foreach (Point3D dot in dreg.Vertices)
                            {
                                Point2D projectdot = pln.Project(dot);
                                if (projectdot != null)
                                {
                                    projectdots.Add(projectdot);
                                }
                            }
                        }
                    }
                }
            }

            if (projectdots.Count == 0)
            {
                return false;
            }

            // The single rectangle bounds the vertices of every contour that passed the filter.
            Utility.ComputeBoundingRect(projectdots, out min, out max);
            return min != null && max != null;
        }

        /// <summary>
        /// Gives the same cutters as Cutters, merged into one cleaned mesh. Returns null when no
        /// cutter could be built.
        /// </summary>
        public static Mesh PreviewCutters(Entity vol,
                                           ICurve rail,
                                           List<double> ls,
                                           Vector3D dir = null,
                                           bool check_pt = true,
                                           double scalar = 1.0)
        {
            if (!Cutters(vol.ConvertToMesh(), rail, ls, out List<Mesh> cutters, out string _, dir, check_pt, scalar))
            {
                return null;
            }
            
            Misc.Concat(cutters, out List<IndexTriangle> tris, out List<Point3D> vertices);
            return vertices.CleanMesh(tris, true);
        }

        /// <summary>
        /// Sums every length, including the last one, which Cutters does not use as a cut position.
        /// </summary>
        public double GetSegmentsTotalLength()
        {
            double totalLength = 0;
            foreach (var length in this.SegmentLengths)
                totalLength += length;
            return totalLength;
        }
    }
}
