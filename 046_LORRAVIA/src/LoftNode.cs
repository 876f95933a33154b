/*
 * Builds a triangle mesh that lofts through an ordered series of curves and publishes it as a
 * derived geometry node in a CAD graph. LoftNode takes its curves from its parent nodes in the
 * order they were added and turns them into linear paths. In getLoft it meshes each consecutive
 * pair through CustomLoft.LoftBetweenTwoICurves and can fill the first and last closed paths as
 * caps. The pieces are then concatenated and passed through a hybrid intersection step to give one
 * cleaned mesh. CustomLoft equalises two paths' vertex counts by inserting points on their longest
 * segments, aligns the second path's start and direction to the first, and triangulates the strip
 * between them quad by quad.
 */
using Deswik.Entities.Cad;
using Deswik.Serialization;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A graph operation whose parents are the curves to loft; after a successful perform, its
    /// single child is the resulting mesh.
    /// </summary>
    public class LoftNode : OperationNode
    {
        /// <summary>
        /// When set and the first path is closed, getLoft fills that path with a cap mesh; an open
        /// first path gets no cap whatever this flag says.
        /// </summary>
        public bool CloseTop;
        /// <summary>
        /// When set and the last path is closed, getLoft fills that path with a cap mesh; an open
        /// last path gets no cap.
        /// </summary>
        public bool CloseBottom;
        /// <summary>
        /// The order of curves becomes the order of Parents, and perform lofts through Parents in
        /// sequence, so reordering the list changes which curves are joined.
        /// </summary>
        public LoftNode(string uid, 
            string name, 
            IList<ObservableIndexedGeometryNode> curves, 
            int degree, 
            bool cap0,
            bool cap1,
            CAD3DGraph graph) : base(uid, name, graph)
        {
            // Appended rather than assigned, so any type tag already set by the base constructor
            // is kept.
            this.NodeType += "Loft";
            this.Degree = degree;

            foreach (var c in curves)
            {
                this.addParent(c.Node);
            }

            CloseTop = cap0;
            CloseBottom = cap1;

            this.FileLabel = "LoftNode";
        }

        public int Degree { get; private set; }

        /// <summary>
        /// Rejects null curves, curves that collapse to a point and curves without positive length.
        /// LoftBetweenICurves fails the whole loft if any input fails this test.
        /// </summary>
        public static bool isLoftable(ICurve curve)
        {
            return curve != null && !curve.IsPoint && 0.0 < curve.Length();
        }

        public override bool perform()
        {
            // Each parent's clean entity is read as an ICurve and the list is converted to linear
            // paths. If that conversion yields null, lps is null, getLoft returns null and perform
            // reports failure.
            var lps = this.Parents.Select(n => n as GeometryNode).Select(gn => gn.CleanEntity
                as ICurve).ToList().ToLinearPath()?.ToArray();
            Mesh loft = getLoft(lps, CloseTop, CloseBottom);
            if (loft == null)
                return false;

            // Old children are cleared only after a loft has succeeded, so a failed rerun leaves
            // the previous result in place. Clearing also keeps the node from piling up one loft
            // child per run.
            this.clearChildren();

            var lNode = new DerivedGeometryNode(Guid.NewGuid().ToString(), "Loft", null, loft, this, this.GeomGraph);
            lNode.ApplyPropertyForAllStages(this.GeomGraph.GetCurrentDefaultProperty());
            this.addChild(lNode);
            return true;
        }       

        /// <summary>
        /// Needs at least two paths. A pair that fails to loft is skipped, but a cap that cannot be
        /// filled aborts with null. Example: three paths give pieces for pairs (0,1) and (1,2),
        /// plus up to two caps.
        /// </summary>
        public static Mesh getLoft(IList<LinearPath> lps, bool cap0, bool cap1)
        {
            if (lps == null || lps.Count < 2)
                return null;
            List<Mesh> meshes = new List<Mesh>();
            for (int i = 0; i < lps.Count - 1; ++i)
            {
                var mesh = CustomLoft.LoftBetweenTwoICurves(lps[i], lps[i + 1]);
                if (mesh != null)
                    meshes.Add(mesh);
            }
            if (cap0 && lps.First().IsClosedICurve())
            {
                if (!HoleFinder.fillPolyline(false, lps.First().Vertices, out Mesh hole))
                    return null;
                meshes.Add(hole);
            }
            if (cap1 && lps.Last().IsClosedICurve())
            {
                if (!HoleFinder.fillPolyline(false, lps.Last().Vertices, out Mesh hole))
                    return null;
                meshes.Add(hole);
            }

            CM2Util.Messenger messenger = new CM2Util.Messenger();
            // All pieces are merged into one triangle list and one point list before the
            // intersection step.
            CM2Util.Misc.Concat(meshes, out List<IndexTriangle> lofTriangles, out List<Point3D> lofPoints,
                out EntityOperators.Map.KeyedHashset<int, int> lofPointRoute, 0, 0);
            // If RunHybrid reports failure the whole loft is discarded; otherwise its cleaned
            // points and triangles form the result.
            if (!CM2Util.Intersect.RunHybrid(lofTriangles, out List<IndexTriangle> lofCleanTriangles,
                lofPoints, out List<Point3D> lofCleanPoints, lofPointRoute,
                out _, new CM2Util.IntersectSettings{}, out _, out _,
                messenger, false, null))
                return null;
            
            return new Mesh(lofCleanPoints, lofCleanTriangles);
        }

        public class CustomLoft
        {
            /// <summary>
            /// Fits one plane to all points and returns each point's projection in that plane's 2D
            /// coordinates, in input order, so index i still matches pts[i]. Fewer than three
            /// points, an exception from the fit or no plane all give null.
            /// </summary>
            public static List<Point2D> FitPlaneAndProject(IList<Point3D> pts)
            {
                if (pts == null || pts.Count < 3)
                    return null;

                Plane plane = null;
                try
                {
                    plane = Utility.FitPlane(pts);
                }
                catch (Exception)
                {
                    return null;
                }
                if (plane == null)
                    return null;

                return pts.Select(pt => plane.Project(pt)).ToList();
            }

            /// <summary>
            /// Tolerances that LoftBetweenICurves passes to IsPlanar and IsLinear when it decides
            /// whether a pair of curves may be re-paired by distance.
            /// </summary>
            public const double PLANAR_TOL = 0.0001;
            public const double LINEAR_TOL = 0.0001;


            /// <summary>
            /// Pads a path to n distinct vertices by inserting evenly spaced points on its longest
            /// segments. Example: an open path of three vertices with segments of length 4 and 2
            /// and n = 5 gets one midpoint in each segment, giving five vertices.
            /// </summary>
            public static List<Point3D> VertexInsert(LinearPath input, int n)
            {
                if (input?.Vertices == null || input.Vertices.Any(pt => pt == null))
                    return null;
                var pts = input.Vertices.ToList();
                int vertexCount = pts.Count;
                // A closed path repeats its first vertex at the end. That copy is not counted, so
                // n refers to distinct vertices, and the returned list keeps the closing copy.
                if (input.IsClosedICurve())
                    vertexCount--;
                int addition = n - vertexCount;
                // i counts the insertions still owed and j caps the number of passes at addition.
                // When addition is zero or negative no pass runs and the vertices come back
                // unchanged.
                for (int i = addition, j = 0; j < addition && i >= 0; ++j)
                {
                    List<LineIndexed> each_line_length = new List<LineIndexed>();
                    for (int k = 0; k < pts.Count - 1; ++k)
                    {
                        each_line_length.Add(new LineIndexed(k, k + 1, CustomVector.AbsDist(pts[k], pts[k + 1])));
                    }
                    // Takes the addition longest segments, then orders them by start index from
                    // high to low, so inserting points into a later segment does not shift the
                    // indices of earlier segments still to be processed.
                    var sorted_lines = each_line_length.OrderByDescending(line => line.Length).Where((line, index)
                        => index < addition).OrderByDescending(line => line.P0);

                    // total_length sums only the chosen segments and stays fixed for the whole
                    // pass while i shrinks.
                    var total_length = sorted_lines.Sum(line => line.Length);
                    foreach (var line_indexed in sorted_lines)
                    {
                        if (i < 1)
                            break;
                        // Each segment gets a share of the remaining insertions in proportion to
                        // its length, at least one and at most i. Example: segments of length 2
                        // then 4, total 6, with i = 2. The first gets ceil(2*2/6) = 1, leaving i =
                        // 1; the second gets ceil(4*1/6) = 1, leaving i = 0.
                        int division = (int)Math.Ceiling((1.0 * line_indexed.Length * i) / total_length);
                        division = division > 0 ? Math.Min(i, division) : 1;
                        Segment3D sg = new Segment3D(pts[line_indexed.P0], pts[line_indexed.P1]);
                        // Points are inserted at P1 from the largest t downward, so each new point
                        // lands before the one before it. For division 2, t = 2/3 goes in first
                        // and t = 1/3 then lands before it, giving P0, 1/3, 2/3, P1.
                        for (int l = division - 1; l >= 0; --l)
                        {
                            double t = (l + 1.0) /(division + 1.0);
                            var pt = sg.PointAt(t);
                            pts.Insert(line_indexed.P1, pt);
                        }
                        i -= division;
                    }
                }
                return pts;
            }

            /// <summary>
            /// Immutable record of one segment of the working vertex list: its endpoint indices and
            /// its length.
            /// </summary>
            internal class LineIndexed
            {
                public LineIndexed(int p0, int p1, double length)
                {
                    _p0 = p0;
                    _p1 = p1;
                    _length = length;
                }

                protected int _p0;
                protected int _p1;
                protected double _length;
                public int P0 { get { return _p0; } }
                public int P1 { get { return _p1; } }
                public double Length { get { return _length; } }
            }

            /// <summary>
            /// Matches points of a and b one to one, greedily by ascending 2D distance, and adds
            /// the pairs as Index values to valid_match. valid_match is then replaced by a copy
            /// sorted by a's Index. Returns whether the matched b indices run in one direction.
            /// </summary>
            internal static bool match_vertices(List<Point2DIndexed> a, List<Point2DIndexed> b, ref List<Tuple<int, int>> valid_match, bool prior_dominant)
            {
                bool found = false;
                if (valid_match == null)
                    valid_match = new List<Tuple<int, int>>();

                if (a != null && b != null)
                {
                    // priority pairs the i-th entries of both lists by their Index values; it
                    // filters matches only when prior_dominant is set.
                    List<Tuple<int, int>> priority = new List<Tuple<int, int>>();
                    for (int i = 0; i < Math.Min(a.Count, b.Count); ++i)
                        priority.Add(new Tuple<int, int>(a[i].Index, b[i].Index));

                    //forward
                    EntityOperators.Map.Oneto1<int, int> forward_map = new EntityOperators.Map.Oneto1<int, int>(0);
                    // These maps relate list positions to Index values; their Reverse side turns
                    // an Index back into a position in a or b.
                    for (int i = 0; i < a.Count; ++i)
                    {
                        forward_map.Add(i, a[i].Index);
                    }

                    //backward
                    EntityOperators.Map.Oneto1<int, int> backward_map = new EntityOperators.Map.Oneto1<int, int>(0);
                    for (int i = 0; i < b.Count; ++i)
                        backward_map.Add(i, b[i].Index);

                    // Holds every pair of points with their 2D distance, keyed by Index values.
                    List<Tuple<int, int, double>> cd_matrix = new List<Tuple<int, int, double>>();
                    for (int i = 0; i < a.Count; ++i)
                    {
                        int pt_a_in = a[i].Index;
                        int pt_a = forward_map.Reverse[pt_a_in];
                        for (int j = 0; j < b.Count; ++j)
                        {
                            int pt_b_in = b[j].Index;
                            int pt_b = backward_map.Reverse[pt_b_in];
                            cd_matrix.Add(new Tuple<int, int, double>(pt_a_in, pt_b_in, a[pt_a].Point.AbsDist(b[pt_b].Point)));
                        }
                    }

                    // OrderBy is stable, so pairs at equal distance stay in a-then-b order.
                    var sorted_values = cd_matrix.OrderBy(v => v.Item3);

                    List<int> assigned_a = new List<int>();
                    List<int> assigned_b = new List<int>();

                    // Greedy matching: the closest pair whose points are both still free is taken.
                    // Both points are then marked used even when prior_dominant rejects the pair,
                    // so each point appears in at most one match.
                    foreach (var v in sorted_values)
                    {
                        int pt_a = forward_map.Reverse[v.Item1];
                        int pt_b = backward_map.Reverse[v.Item2];
                        bool prioritized = priority.Any(v2 => v2.Item1 == v.Item1 && v2.Item2 == v.Item2);

                        if (!assigned_a.Contains(pt_a) && !assigned_b.Contains(pt_b))
                        {
                            if ((prior_dominant & prioritized) || !prior_dominant)
                                valid_match.Add(new Tuple<int, int>(v.Item1, v.Item2));
                            assigned_a.Add(pt_a);
                            assigned_b.Add(pt_b);
                        }
                    }

                    // After sorting by a's Index, itag adds one when b's Index rises and subtracts
                    // one otherwise, and found needs every step to go the same way. Example:
                    // (0,2),(1,3),(2,4) gives itag 2 = 3 - 1, so true; (0,0),(1,2),(2,1) gives 0,
                    // so false. One match gives true and none gives false.
                    int itag = 0;
                    if (valid_match.Count > 0)
                    {
                        valid_match = valid_match.OrderBy(v => v.Item1).ToList();

                        for (int i = 0; i < valid_match.Count - 1; ++i)
                            itag += (valid_match[i + 1].Item2 - valid_match[i].Item2 > 0) ? 1 : -1;
                    }
                    found = Math.Abs(itag) == valid_match.Count - 1;
                }
                return found;
            }


            /// <summary>
            /// Pairs the vertices of two equal-length point lists by nearness after laying both
            /// flat and centring them on each other. The pairs come back as two aligned lists
            /// ordered by a's index. Fewer than two points, unequal counts or a failed plane fit
            /// leave both outputs null.
            /// </summary>
            public static void MapVerticesByDistance(List<Point3D> a, List<Point3D> b, out List<Point3D> c_vertices, out List<Point3D> d_vertices)
            {
                c_vertices = null;
                d_vertices = null;

                if (a == null || b == null || a.Count != b.Count || a.Count <= 1)
                    return;

                int n = a.Count;
                List<Point3D> copy_a = new List<Point3D>(a);
                List<Point3D> copy_b = new List<Point3D>(b);

                // The closing vertex is removed only when both lists are closed; otherwise it
                // takes part in matching like any other point.
                bool a_closed = CustomVector.AreTheSame(a[0], a[n - 1], 1e-6);
                bool b_closed = CustomVector.AreTheSame(b[0], b[n - 1], 1e-6);

                if (a_closed && b_closed)
                {
                    copy_a.RemoveAt(n - 1);
                    copy_b.RemoveAt(n - 1);
                }
                    
                //Fit plane
                var pa = FitPlaneAndProject(copy_a);
                var pb = FitPlaneAndProject(copy_b);
                if (pa == null || pb == null)
                    return;

                var avg_pa = CustomVector.Average(pa);
                var avq_pb = CustomVector.Average(pb);
                // vec_ba runs from a's centroid to b's, so subtracting it moves pb's centroid onto
                // pa's, and matching then compares shapes rather than positions.
                var vec_ba = new Vector2D(avg_pa, avq_pb);
                for (int i = 0; i < pb.Count; ++i)
                    pb[i] -= vec_ba;

                List<Point2DIndexed> hp = new List<Point2DIndexed>();
                List<Point2DIndexed> hq = new List<Point2DIndexed>();
                List<Tuple<int, int>> m_valid = null;

                hp.Clear(); hq.Clear();
                for (int i = 0; i < pa.Count; ++i)
                    hp.Add(new Point2DIndexed(pa[i], i));
                for (int j = 0; j < pb.Count; ++j)
                    hq.Add(new Point2DIndexed(pb[j], j));

                // With prior_dominant false every greedy match is kept, so with equal counts every
                // vertex of a ends up paired. The order check that match_vertices returns plays no
                // part here.
                match_vertices(hp, hq, ref m_valid, false);
                c_vertices = new List<Point3D>();
                d_vertices = new List<Point3D>();
                for (int i = 0; i < m_valid.Count; ++i)
                {
                    var a_index = m_valid[i].Item1;
                    var b_index = m_valid[i].Item2;
                    c_vertices.Add(copy_a[a_index]);
                    d_vertices.Add(copy_b[b_index]);
                }

                // Appending the first matched pair again closes both outputs, matching the closed
                // inputs.
                if (a_closed && b_closed)
                {
                    c_vertices.Add(c_vertices[0]);
                    d_vertices.Add(d_vertices[0]);
                }
                    
            }

            /// <summary>
            /// Pairs a projected point with its position in the list it came from.
            /// </summary>
            internal class Point2DIndexed
            {
                public Point2DIndexed(Point2D pt, int index)
                { _pt = pt; _index = index; }

                protected Point2D _pt;
                protected int _index = -1;

                public Point2D Point { get { return _pt; } }
                public int Index { get { return _index; } }
            }


            /// <summary>
            /// Tries n cyclic shifts of secondary, reversed if asked, and sums the distances from
            /// each primary vertex to its shifted partner. offset and min_distance are updated
            /// whenever a sum beats the current minimum, which may come from an earlier call.
            /// Callers pass non-empty lists.
            /// </summary>
            public static bool MinDistanceVertexOrder(List<Point3D> primary, List<Point3D> secondary, int n, bool reversed, ref int offset, ref double min_distance)
            {
                bool found = false;
                if (primary != null && secondary != null)
                {
                    List<Point3D> copy = secondary.ToList();
                    if (reversed)
                        copy.Reverse();

                    for (int offset_count = 0; offset_count < n; ++offset_count)
                    {
                        double distance = 0;
                        for (int j = 0; j < primary.Count; ++j)
                        {
                            distance += Point3D.Distance(primary[j], copy[(offset_count + j) % copy.Count]);
                        }
                        if (distance < min_distance)
                        {
                            found = true;
                            min_distance = distance;
                            offset = offset_count;
                        }
                    }
                }
                // Returns true only when a reversed call beat the incoming min_distance. Calling
                // forward first and reversed second therefore tells whether the reversed
                // orientation is the better one.
                return reversed & found;
            }

            /// <summary>
            /// Returns b rotated, and reversed if that fits better, so that its vertices line up
            /// with a at the least total distance; a itself is not changed. Returns null when
            /// either list is null or empty.
            /// </summary>
            public static List<Point3D> MatchVertices(List<Point3D> a, List<Point3D> b, bool closed_path)
            {
                int offset = -1;
                double min_distance = double.MaxValue;

                //Remove repeated vertex for loops
                List<Point3D> matched = null;
                List<Point3D> copy_p0 = null;
                List<Point3D> copy_p1 = null;
                if (a != null && a.Count > 0 && b != null && b.Count > 0)
                {
                    copy_p0 = a.ToList();
                    copy_p1 = b.ToList();
                    if (closed_path)
                    {
                        copy_p0.RemoveAt(copy_p0.Count - 1);
                        copy_p1.RemoveAt(copy_p1.Count - 1);
                    }
                }

                if (copy_p0 != null && copy_p0.Count > 0 && copy_p1 != null && copy_p1.Count > 0)
                {
                    // A closed path may start at any of its vertices, so every cyclic shift is
                    // tried; an open path only slides by up to the count difference. Example: open
                    // lists of 5 and 5 vertices try the single shift 0.
                    int numOfColapse = closed_path ? copy_p1.Count : Math.Abs(copy_p0.Count - copy_p1.Count) + 1;
                    
                    MinDistanceVertexOrder(copy_p0, copy_p1, numOfColapse, false, ref offset, ref min_distance);
                    // Runs after the forward search and shares offset and min_distance with it, so
                    // reverse is true only when a reversed alignment is strictly closer than the
                    // best forward one.
                    bool reverse = MinDistanceVertexOrder(copy_p0, copy_p1, numOfColapse, true, ref offset, ref min_distance);
                    if(reverse)
                        copy_p1.Reverse();

                    // Example: for closed squares where b's second vertex lies nearest a's first,
                    // offset is 1, so matched starts at b[1] and b[1] is appended again to close
                    // it.
                    matched = new List<Point3D>();
                    for (int i = 0; i < copy_p1.Count; ++i)
                        matched.Add(copy_p1[(i + offset) % copy_p1.Count]);
                    
                    if(closed_path)
                        matched.Add(matched.First());
                }
                return matched;
            }

            /// <summary>
            /// Splits the list into two halves, one per curve, and triangulates the strip between
            /// them one quad per step, with the diagonal chosen by the angle test below. Fewer than
            /// four vertices give no triangles.
            /// </summary>
            internal static List<IndexTriangle> loft_surface(List<Point3D> vertices, int offset)
            {
                var tris = new List<IndexTriangle>();
                if (vertices != null && vertices.Count > 3)
                {
                    // a and b run along the first curve and d and c along the second, forming the
                    // quad a-b-c-d.
                    int mid = vertices.Count / 2;

                    for (int i = 0; i < mid - 1; ++i)
                    {
                        int a = i;
                        int b = i + 1;
                        int c = i + 1 + mid;
                        int d = i + mid;

                        //AC
                        Segment3D l1 = new Segment3D(vertices[a], vertices[c]);
                        // For diagonal AC, the directions from that line to B and to D are
                        // compared; an angle near 180 degrees means B and D lie on opposite sides
                        // of AC.
                        Point3D bProjected = vertices[b].ProjectTo(l1);
                        Point3D dProjected = vertices[d].ProjectTo(l1);
                        Vector3D v1 = new Vector3D(bProjected, vertices[b]);
                        v1.Normalize();
                        Vector3D v2 = new Vector3D(dProjected, vertices[d]);
                        v2.Normalize();
                        double ACdist = Vector3D.AngleBetween(v1, v2);

                        //BD
                        Segment3D l2 = new Segment3D(vertices[b], vertices[d]);
                        // The same test for diagonal BD, using the directions from that line to A
                        // and to C.
                        Point3D aProjected = vertices[a].ProjectTo(l2);
                        Point3D cProjected = vertices[c].ProjectTo(l2);
                        Vector3D v3 = new Vector3D(aProjected, vertices[a]);
                        v3.Normalize();
                        Vector3D v4 = new Vector3D(cProjected, vertices[c]);
                        v4.Normalize();
                        double BDdist = Vector3D.AngleBetween(v3, v4);

                        //ABC|ACD
                        if (ACdist > BDdist)
                        {
                            // The quad is split along the diagonal with the larger angle, and
                            // offset shifts the indices into the combined vertex list of the whole
                            // loft.
                            tris.Add(new IndexTriangle(a + offset, b + offset, c + offset));
                            tris.Add(new IndexTriangle(c + offset, d + offset, a + offset));
                        }
                        //BDA|BDC
                        else
                        {
                            tris.Add(new IndexTriangle(d + offset, a + offset, b + offset));
                            tris.Add(new IndexTriangle(b + offset, c + offset, d + offset));
                        }
                    }
                }
                return tris;
            }

            /// <summary>
            /// Meshes the strip between two curves: both become linear paths, are padded to equal
            /// vertex counts, the second is aligned to the first, and the pair is triangulated. Any
            /// failed conversion or alignment gives null.
            /// </summary>
            public static Mesh LoftBetweenTwoICurves(ICurve ic_a, ICurve ic_b)
            {
                if (ic_a == null || ic_b == null)
                    return null;

                var A1 = ic_a.IsClosedICurve();
                var A2 = ic_b.IsClosedICurve();

                var lp_a = ic_a.ToLinearPath(A1);
                if (lp_a == null)
                    return null;

                var lp_b = ic_b.ToLinearPath(A2);
                if (lp_b == null)
                    return null;

                //Lace is designed to lace curves with same number of vertices.
                //RhinoLoft is designed keeping exact vertices from input curves
                //therefore if possible both curves are going to discretize
                //in the same number of vertices to match and allow lace.
                int n = lp_a.Vertices.Length < lp_b.Vertices.Length ? lp_b.Vertices.Length : lp_a.Vertices.Length;

                // Both paths are padded to the larger vertex count. For closed paths the closing
                // copy is not counted, so closed paths of 5 and 4 vertices, each with its closing
                // copy, both become 6.
                lp_a = new LinearPath(VertexInsert(lp_a, n));
                lp_b = new LinearPath(VertexInsert(lp_b, n));

                // Closed matching is used only when both curves are closed; b is rotated, and
                // reversed if needed, to line up with a.
                List<Point3D> vertices_matched = MatchVertices(lp_a.Vertices.ToList(), lp_b.Vertices.ToList(), A1 && A2);
                if (vertices_matched == null)
                    return null;
                else
                    lp_b = new LinearPath(vertices_matched);

                return CustomLoft.LoftBetweenICurves(new List<ICurve> { lp_a, lp_b });
            }

            /// <summary>
            /// Triangulates the strips between consecutive curves using their NURBS vertices after
            /// Regen and returns one cleaned mesh. Gives null when fewer than two curves are
            /// passed.
            /// </summary>
            public static Mesh LoftBetweenICurves(List<ICurve> icurves)
            {
                Mesh loft_output = null;
                if (icurves != null && icurves.Count > 1)
                {
                    List<List<Point3D>> verticesOfCurves = new List<List<Point3D>>();
                    foreach (var c in icurves)
                    {
                        if (LoftNode.isLoftable(c))
                        {
                            var nc = c.GetNurbsForm();
                            if (nc != null)
                            {
                                nc.Regen(0.0);
                                if (nc.Vertices != null)
                                    verticesOfCurves.Add(nc.Vertices.ToList());
                            }
                        }
                    }

                    // Any curve that is not loftable or yields no NURBS vertices fails the whole
                    // loft, as does any difference in vertex counts.
                    bool curves_success = verticesOfCurves.Count == icurves.Count;
                    if (curves_success)
                    {
                        int max_num_of_vertices = verticesOfCurves[0].Count;
                        foreach (var v in verticesOfCurves)
                            curves_success &= max_num_of_vertices == v.Count;
                    }

                    if (curves_success)
                    {
                        List<IndexTriangle> tris = new List<IndexTriangle>();
                        List<Point3D> all_vertices = new List<Point3D>();
                        int offset = 0;
                        for (int j = 0; j < icurves.Count - 1; ++j)
                        {
                            var c_j = icurves[j];
                            List<Point3D> ver_j = verticesOfCurves[j];
                            var c_jp1 = icurves[j + 1];
                            List<Point3D> ver_jp1 = verticesOfCurves[j + 1];

                            Plane p0;
                            bool planar0 = c_j.IsPlanar(PLANAR_TOL, out p0);

                            Segment3D s0 = null;
                            bool linear0 = c_j.IsLinear(LINEAR_TOL, out s0);


                            Plane p1;
                            bool planar1 = c_jp1.IsPlanar(PLANAR_TOL, out p1);

                            Segment3D s1 = null;
                            bool linear1 = c_jp1.IsLinear(LINEAR_TOL, out s1);

                            // Vertices are re-paired by nearness only for two non-linear curves
                            // lying in overlapping planes, and the remapped lists replace ver_j
                            // and ver_jp1 for this pair only. If remapping fails they become null,
                            // the strip gets no vertices and this pair adds no triangles.
                            if (!linear0 && !linear1 && planar0 && planar1 && Filter.PlanesOverlap(p0, p1, PLANAR_TOL))
                                MapVerticesByDistance(ver_j, ver_jp1, out ver_j, out ver_jp1);


                            List<Point3D> vertices_between = new List<Point3D>();
                            if (ver_j != null && ver_jp1 != null)
                            {
                                vertices_between.AddRange(ver_j);
                                vertices_between.AddRange(ver_jp1);
                            }
                            
                            // Each pair's vertices are appended as a fresh block, so a shared
                            // curve appears once per pair, and offset makes the strip's indices
                            // point into that block.
                            offset = all_vertices.Count;

                            var temporalTris = loft_surface(vertices_between, offset);

                            all_vertices.AddRange(vertices_between);
                            tris.AddRange(temporalTris);
                        }


                        loft_output = EntityOperators.MeshUtility.CleanMesh(all_vertices, tris, true);
                    }

                }
                return loft_output;

            }
        }
    }
}
