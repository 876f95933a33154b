/*
 * Turns nested lists of curves into a triangle mesh of the areas the curves enclose. Mesh drives
 * the whole path. IntersectCurves splits self-intersecting curves, rebuilds each curve crossed by
 * another curve of its own set as a polyline through the crossing points, and snaps close vertices
 * with ICurveConnectivity. GetMeshableGeometryHull wraps the set in an enlarged rectangle and
 * lists its segments, and the tessellation of that outline is handed to PostProcess. PostProcess
 * uses MeshConnectivity to flood-fill triangles into regions split by curve edges, keeps regions
 * that do not contain a border test point as PolygonalRegions, and merges them into TriangleMesh.
 * Mesh sets _CurvesX, _Triangulation and _mx in that order, and PostProcess and GetRegion read
 * them.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using RTree = Dallatix.RTree;


namespace TunnelDesigner
{
    /// <summary>
    /// This class can be used to create a triangular mesh (in the geometric sense) based 
    /// on a collection of Curve objects. 
    /// Assumption: Each Curve is not self-intersecting
    /// </summary>
    internal class Triangulation
    {
        // Constructor
        public Triangulation(IList<IList<ICurve>> curves)
        {
            // The list reference is stored as given, so Mesh reads whatever the list holds at the
            // time it runs.
            _Curves = curves;
            // Both outputs start empty, so reading them before a successful Mesh gives an empty
            // mesh and an empty list rather than null.
            TriangleMesh = new Mesh();
            PolygonalRegions = new List<Mesh>();
        }

        /// <summary>
        /// Returns true only when PostProcess keeps at least one region, and errmsg says why on a
        /// false return. Exceptions thrown on the way are caught and reported with a generic
        /// message. Early failures return before TriangleMesh and PolygonalRegions are reset, so a
        /// failed call leaves the results of an earlier successful call in place.
        /// </summary>
        public bool Mesh(out string errmsg)
        {
            try
            {
                ///////////////////////////////////////////////////////////////////////////
                /// Retrieve Curve(s), detect curve(s) intersection(s) and construct
                /// piece-wise linear representetion of curves
                ///////////////////////////////////////////////////////////////////////////

                // Validate
                if (!_Curves.Any())
                {
                    // Only an empty outer list is rejected here; inner lists pass this check
                    // whatever they hold.
                    errmsg = "Mesh operation not correctly used.";
                    return false;
                }

                // Determine intersection of any curve(s) with any curve(s)
                if (!IntersectCurves(_Curves, out _CurvesX, out errmsg))
                {
                    // IntersectCurves has already put the exception message into errmsg, so this
                    // text is appended to it rather than replacing it.
                    errmsg += " Problem intersecting curves.";
                    return false;
                }

                // Get meshable boundary representation of curves
                if (!GetMeshableGeometryHull(_CurvesX, out var linset))
                {
                    errmsg = "Problem connecting curves for meshing.";
                    return false;
                }

                // Validate that linset exists
                if (!linset.Any())
                {
                    errmsg = "Nothing to mesh.";
                    return false;
                }

                // Currently we are only reading first set of points/segments, but leaving the ability
                //  to read all sets in case in the future we may want to mesh on more than one plane
                if (linset.Count() > 1)
                {
                    // GetMeshableGeometryHull yields one tuple per curve set, so any input with
                    // two or more inner lists ends here, even when all of its curves lie in one
                    // plane.
                    errmsg = "Unhandled Usage. Only meshing first set of curves (in same plane) for now." + Environment.NewLine +
                        "TODO: Need to update this method to handle set of curves on multiple planes";
                    return false;
                }

                // Item1 is the enlarged rectangle outline when the bounding-box step succeeded,
                // otherwise the first curve's vertices, and it is passed as the boundary of the
                // tessellation.
                var boundaryPoints = linset.First().Item1;
                var innerPoints = linset.First().Item2;
                // Item3 holds the segments joining consecutive vertices of the first curve plus
                // every segment of the other curves. PostProcess later looks for mesh edges lying
                // along curve segments, so these segments need to come out as edges of the
                // tessellation.
                var edges = linset.First().Item3;

                ///////////////////////////////////////////////////////////////////////////
                /// Perform Mesh Operation
                ///////////////////////////////////////////////////////////////////////////

                // Perform operation
                Mesh tesselation = UtilityEx.Triangulate(boundaryPoints, null, null, edges);

                // Validate in case we couldn't mesh geometry for reasons outside our control..
                if (tesselation == null || !tesselation.Vertices.Any() || !tesselation.Triangles.Any())
                {
                    // Covers a null result as well as a mesh with no vertices or no triangles.
                    errmsg = "Unexpected problem meshing geometry: look at input geometry" + Environment.NewLine;
                    errmsg += "  Assumption: each input curve is not self-intersecting.";
                    return false;
                }

                ///////////////////////////////////////////////////////////////////////////
                /// Post-Process
                ///////////////////////////////////////////////////////////////////////////

                // Process mesh operations
                TriangleMesh = new Mesh();
                PolygonalRegions = new List<Mesh>();
                // Must be set before PostProcess runs, because PostProcess builds the connectivity
                // and the test point from this mesh.
                _Triangulation = tesselation;
                return PostProcess(out errmsg);
            }
            catch (Exception)
            {
                // Any exception from the steps above ends here, including one raised by a null
                // curve list.
                errmsg = "Unexpected problem with material region construction!";
                return false;
            }
        }

        /// <summary>
        /// Splits the tessellation into regions separated by curve edges and keeps those regions
        /// that do not contain the test point. Returns false with an empty errmsg when _CurvesX is
        /// empty, when _Triangulation is missing, or when no region is kept.
        /// </summary>
        private bool PostProcess(out string errmsg)
        {
            errmsg = "";
            if (!_CurvesX.Any() || _Triangulation == null)
            {
                errmsg = errmsg ?? "";
                return false;
            }

            // Get mesh connectivity
            _mx = new MeshConnectivity(_Triangulation); // map mesh for us

            // Get test point - this is a point we know is within the polygonal region
            var pt = GetTestPoint(_Triangulation);

            // Get triangles - these are all the triangles in the triangulation mesh
            var triangles = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
            // Copies the connectivity triangles into a set that the region loop below shrinks. The
            // combinatorial comparer treats (a,b,c) and any reordering of it as one entry.
            foreach (var t in _mx.Triangles)
            {
                triangles.Add(t);
            }

            // Get boundary edges 
            var bdyTri = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
            var bdyedges = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());
            // Marks as a boundary every mesh edge that lies along a straight step of a snapped
            // curve, so the flood fill below cannot cross that edge.
            foreach (var curve in _CurvesX)
            {
                foreach (var c in curve)
                {
                    // Consecutive vertex pairs of each curve are treated as straight segments,
                    // whether or not the curve is a polyline.
                    var verts = ((Entity)c).Vertices;
                    var i = 0;
                    for (var j = 1; j < verts.Count(); j++)
                    {
                        var p1 = ((Point3D)((Point2D)verts[i]).Clone());
                        var p2 = ((Point3D)((Point2D)verts[j]).Clone());

                        var bp1 = new Point3D(((Point3D)p1).X, ((Point3D)p1).Y, p1.Z);
                        var bp2 = new Point3D(((Point3D)p2).X, ((Point3D)p2).Y, p2.Z);
                        // Edges gathered before the walk stops are kept even when it returns
                        // false. A step whose end points match no mesh vertex adds nothing.
                        _mx.FindEdgesSpanSegment(bp1, bp2, out List<Tuple<int, int>> bdyedgesi);
                        foreach (var be in bdyedgesi)
                        {
                            bdyedges.Add(be);
                            // bdyTri gathers the triangles on each side of every boundary edge.
                            foreach (var tri in _mx.Edge2Tri(be))
                            {
                                bdyTri.Add(tri);
                            }
                        }
                        i++;
                    }
                }
            }

            // For each triangle create a mesh, that is grown into a region
            var i_t = 0;
            // n_t caps the loop. Each pass removes at least its seed triangle, because GetRegion
            // always adds the seed, so the set empties within n_t passes. For example, 40
            // triangles split by curves into regions of 30 and 10 take two passes.
            var n_t = triangles.Count();
            var tris = new List<List<Tuple<int, int, int>>>();
            do
            {
                if (triangles.Any())
                {
                    var t = triangles.First();
                    var r = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
                    // GetRegion grows r from t across shared edges and stops at boundary edges, so
                    // r is one connected area enclosed by curve edges and the tessellation border.
                    GetRegion(t, bdyedges, ref r);
                    if (r.Any())
                    {
                        tris.Add(r.ToList());
                        // Rebuilt with the same comparer, so later lookups still ignore the order
                        // of vertex indices.
                        triangles = new HashSet<Tuple<int, int, int>>(triangles.Except(r, new Tuple3CombinatorialEqualityComparer<int>()), new Tuple3CombinatorialEqualityComparer<int>());
                    }
                    i_t++;
                }
            } while (triangles.Any() && i_t < n_t);

            // Each region is turned into bounding curves and tested against the test point, and a
            // region is kept only when the point is not inside it. For example, with one closed
            // square curve inside the rectangle, the fill yields the square's interior and the
            // ring around it. The test point lies on the rectangle border, so the ring contains it
            // and is dropped, while the interior is kept.
            foreach (var tri in tris)
            {
                var indices = new List<IndexTriangle>();
                foreach (var t in tri)
                {
                    // Index triples are positions in _mx.Vertices, which is why the mesh below is
                    // built over that full vertex list.
                    indices.Add(new IndexTriangle(t.Item1, t.Item2, t.Item3));                    
                }

                var curves = Geometer.getBoundingCurvesManifold(_mx.Vertices, indices.AsReadOnly()).ToList();
                var reg = new Region(curves);
                if (!reg.IsPointInside(pt))
                {
                    // Each kept region gets its own mesh, which is welded, has its normals fixed
                    // and its bounding box refreshed before it is stored.
                    var mcloned = new Mesh(_mx.Vertices.ToArray(), indices);
                    mcloned.Weld();
                    mcloned.FixNormals();
                    ((Entity)mcloned).UpdateBoundingBox((devDept.Eyeshot.TraversalParams)null);
                    PolygonalRegions.Add(mcloned);
                }
            }

            // TriangleMesh starts null so that the first kept region is cloned rather than merged
            // into. This keeps the PolygonalRegions entries apart from the merged result.
            TriangleMesh = null;
            foreach (var m in PolygonalRegions)
            {
                if (TriangleMesh == null)
                {
                    TriangleMesh = ((Entity)m).Clone() as Mesh;
                }
                else
                {
                    TriangleMesh.MergeWith(m, true, true);
                }
            }
            // Null here means that no region was kept, so Mesh returns false while errmsg stays
            // empty.
            if (TriangleMesh == null)
            {
                return false;
            }
            TriangleMesh.Weld();
            TriangleMesh.FixNormals();
            return true;
        }

        /// <summary>
        /// Depth-first flood fill. It adds t to r, then recurses into every edge neighbour not yet
        /// in r, except neighbours across one of t's boundary edges. r is only ever added to, so
        /// the caller sees every triangle reached. The recursion depth grows with the number of
        /// triangles in the region.
        /// </summary>
        private void GetRegion(Tuple<int, int, int> t, HashSet<Tuple<int, int>> bdyedges, ref HashSet<Tuple<int, int, int>> r)
        {
            if (t == null)
            {
                return;
            }
            r.Add(t);

            // Neighbours are the triangles that share any of t's three edges.
            var tri_t = _mx.Tri2AdjT(t);
            if (HasBdyEdge(t, bdyedges))
            {
                // Only triangles across boundary edges are removed; neighbours across the ordinary
                // edges of the same triangle are still followed.
                var excl = GetBdyTri(t, bdyedges);
                tri_t = tri_t.Except(excl, new Tuple3CombinatorialEqualityComparer<int>()).ToList();
            }
            foreach (var x in tri_t)
            {
                // The membership check stops revisits; without it the fill would bounce between
                // two neighbours without end.
                if (!r.Contains(x))
                {
                    GetRegion(x, bdyedges, ref r);
                }
            }
        }

        /// <summary>
        /// The edge order inside each pair does not matter, because bdyedges uses the combinatorial
        /// comparer and a lookup of (a,b) finds a stored (b,a).
        /// </summary>
        private bool HasBdyEdge(Tuple<int,int,int> t, HashSet<Tuple<int,int>> bdyedges)
        {
            var e1 = Tuple.Create(t.Item1, t.Item2);
            var e2 = Tuple.Create(t.Item1, t.Item3);
            var e3 = Tuple.Create(t.Item2, t.Item3);
            return (bdyedges.Contains(e1) || bdyedges.Contains(e2) || bdyedges.Contains(e3));
        }

        /// <summary>
        /// Returns the triangles lying across t's boundary edges. For example, t = (1,2,3) with
        /// boundary edge (2,3), shared with (2,3,9), returns [(2,3,9)]; t itself is removed from
        /// each edge's triangle list.
        /// </summary>
        private IList<Tuple<int,int,int>> GetBdyTri(Tuple<int,int,int> t, HashSet<Tuple<int,int>> bdyedges)
        {
            var e1 = Tuple.Create(t.Item1, t.Item2);
            var e2 = Tuple.Create(t.Item1, t.Item3);
            var e3 = Tuple.Create(t.Item2, t.Item3);
            HashSet<Tuple<int, int, int>> r = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
            List<Tuple<int, int>> edges = new List<Tuple<int, int>>();
            edges.Add(e1); edges.Add(e2); edges.Add(e3);
            foreach (var e in edges)
            {
                if (bdyedges.Contains(e))
                {
                    // Every edge of a connectivity triangle has an entry in the edge-to-triangle
                    // map, so this lookup finds one.
                    var tris = _mx.Edge2Tri(e);

                    List<Tuple<int, int, int>> tris_bdy = new List<Tuple<int, int, int>>();
                    tris_bdy.Add(t);
                    var tri_e = tris.Except(tris_bdy, new Tuple3CombinatorialEqualityComparer<int>());
                    foreach (var x in tri_e)
                    {
                        r.Add(x);
                    }
                }
            }
            return r.ToList();
        }

        /// <summary>
        /// Returns the centroid of a triangle that touches an unshared edge, which places it on the
        /// outer border of the tessellation. Returns null when the mesh has no triangles.
        /// </summary>
        private Point3D GetTestPoint(Mesh m)
        {
            if (m == null || m.Triangles == null || !m.Triangles.Any())
            {
                return null;
            }

            // Welds m in place before its edges are gathered; PostProcess built _mx from this same
            // mesh before calling here.
            m.Weld();

            var SomeTri = -1;
            
            // Boundary edges
            Utility.GetEdgesWithoutDuplicates(m.Triangles, m.Vertices.Count(), out LinkedList<SharedEdge>[] edgeBag);

            // Boundary triangles are incident on an unshared edge.
            // Get 1 Triangle: retrieve the triangle index of the first unshared edge
            foreach (var bag in edgeBag)
            {
                // Stops at the first shared-edge entry whose Dad is -1, and its Mum is then used
                // as an index into m.Triangles.
                foreach (SharedEdge dog in bag)
                {
                    if (dog.Dad  == - 1)  
                    {
                        SomeTri = dog.Mum;
                        break;
                    }
                }
                // Leaves the outer loop as well once a triangle has been found.
                if (SomeTri != -1)
                {
                    break;
                }
            }

            var t = m.Triangles[SomeTri];
            Point3D p1 = (Point3D)((Point2D)m.Vertices[((IndexLine)t).V1]).Clone();
            Point3D p2 = (Point3D)((Point2D)m.Vertices[((IndexLine)t).V2]).Clone();
            Point3D p3 = (Point3D)((Point2D)m.Vertices[t.V3]).Clone();
            // Averages the three corners, so (0,0,0), (3,0,0) and (0,3,0) give (1,1,0).
            return (p1 + p2 + p3) / 3.0;

        }

        ////////////////////////////////////////////////////////////////////////
        /// HELPER METHODS
        ////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Intersects curves against curves and adjusts points accordingly
        /// </summary>
        private bool IntersectCurves(IList<IList<ICurve>> curve_set, out IList<IList<ICurve>> x_curve_set, out string err_msg)
        {
            // t receives the curve parameter from each Project call below.
            double t = 0.0;

            // Prepare output
            x_curve_set = new List<IList<ICurve>>(curve_set.Count());
            err_msg = "";

            // Runs in two passes per curve set. The first splits each curve at its
            // self-intersections. The second replaces each curve crossed by another curve of the
            // same inner list with a LinearPath through its own vertices and the crossing points,
            // ordered along the curve. Curves are compared only within their own inner list, never
            // across lists. Any exception returns false with its message in err_msg and an empty
            // x_curve_set.
            try
            {
                // Break curve into decomposed components upon self-intersection
                List<IList<ICurve>> curves0 = new List<IList<ICurve>>();
                foreach (var cs in curve_set)
                {
                    List<ICurve> cs1 = new List<ICurve>();
                    foreach (var c in cs)
                    {

                        // A curve whose decomposition throws is left out of the set without an
                        // error, because DecomposeSelfIntersectingCurves then returns false with
                        // an empty list.
                        if (DecomposeSelfIntersectingCurves(c, out List<ICurve> cs0))
                        {
                            cs1.AddRange(cs0);
                        }
                    }
                    curves0.Add(cs1);
                }

                // Find intersecting points between each curve and all the other curves
                List<IList<ICurve>> curves = new List<IList<ICurve>>(curves0.Count());
                foreach (var cs0 in curves0)
                {
                    // For each curve, find intersecting points with any other curve in the set
                    List<ICurve> cs = new List<ICurve>();
                    // Every ordered pair i,j is tested, so each crossing is found from both curves
                    // and both are rebuilt.
                    for (var i = 0; i < cs0.Count(); i++)
                    {
                        var xpts = new HashSet<Point3D>();
                        for (var j = 0; j < cs0.Count(); j++)
                        {
                            if (i != j)
                            {
                                var pts = Curve.Intersection(cs0[i], cs0[j]);
                                if (pts != null && pts.Any())
                                {
                                    foreach (var pt in pts)
                                    {
                                        xpts.Add(pt);
                                    }
                                }
                            }
                        }

                        // If the curve has any intersecting points 
                        if (xpts.Any())
                        {
                            // Create a copy of curve that we would want to subdivide into piecewise linear segment.. 
                            var curve = cs0[i].GetNurbsForm();

                            // Keyed by curve parameter, so iterating Values lists the points in
                            // order along the curve; two points that project to the same parameter
                            // keep only the later one. For example, a segment from (0,0) to (10,0)
                            // crossed at (4,0) sorts to (0,0), (4,0), (10,0) and becomes a
                            // two-segment polyline.
                            SortedDictionary<double, Point3D> xpts1 = new SortedDictionary<double, Point3D>();
                            // The curve's own vertices are included so the rebuilt path keeps its
                            // shape instead of joining only the crossing points.
                            var xpts2 = ((cs0[i] as Entity)?.Vertices != null && (cs0[i] as Entity).Vertices.Any()) ? new List<Point3D>((cs0[i] as Entity).Vertices) : new List<Point3D>();
                            xpts2.AddRange(xpts);
                            foreach (var xp in xpts2)
                            {
                                // Points that do not project onto the curve are left out of the
                                // path.
                                if (curve.Project(xp, out t))
                                {
                                    xpts1[t] = new Point3D(((Point3D)xp).X, ((Point3D)xp).Y, xp.Z);
                                }
                            }
                            List<Point3D> ptsUnsorted = xpts1.Values.ToList();

                            // A closed curve, or one whose first and last vertices are equal, gets
                            // its first point appended again so that the LinearPath closes.
                            if (curve.IsClosed ||
                                ((cs0[i] as Entity)?.Vertices != null && (cs0[i] as Entity).Vertices.Any() &&
                                (cs0[i] as Entity).Vertices.First() == (cs0[i] as Entity).Vertices.Last()))
                            {
                                ptsUnsorted.Add(((Point3D)ptsUnsorted.First()).Clone() as Point3D);     // Piecewise linear path is closed
                            }

                            var newpath = new LinearPath(ptsUnsorted);
                            Aux.RegenCurve(newpath);
                            cs.Add(newpath);
                        }
                        else
                        {
                            // Curves with no crossings are kept as the original objects, not
                            // converted to polylines.
                            cs.Add(cs0[i]);
                        }
                    }
                    curves.Add(cs);
                }

                // Snap points together within tolerance
                var snap = new ICurveConnectivity(curves);

                // Retrieve new Curve set format
                x_curve_set = snap.CurvesSnapped.ToList();
            }
            catch (Exception ex)
            {
                // The message is passed up so that Mesh can append its own text to it.
                err_msg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits a curve into segments upon detection of self-intersection points
        /// </summary>
        private bool DecomposeSelfIntersectingCurves(ICurve c, out List<ICurve> cs)
        {
            // Returns the curve's pieces when at least one pair of pieces crosses away from their
            // end points, otherwise a one-element list holding c itself. On an exception it
            // returns false with an empty list.
            try
            {
                Aux.RegenCurve(c as Entity);
                // This tolerance separates a real crossing from pieces that merely meet at shared
                // ends; a shortest piece of 0.2 gives a cTol of 2e-7.
                var cTol = MinEdgeLength(c) * 1e-6;
                List<ICurve> cs0 = c.GetIndividualCurves().ToList();
                HashSet<int> idx = new HashSet<int>();
                if (c is Curve)
                {
                    // For a Curve, the pieces from Decompose replace those from
                    // GetIndividualCurves, and each piece is regenerated before it is measured.
                    cs0 = ((c as Curve).Decompose()).Cast<ICurve>().ToList();
                    cs0.ForEach(c_ => Aux.RegenCurve(c_ as Entity));
                }
                cs = new List<ICurve>(cs0.Count());
                for (var i = 0; i < cs0.Count(); i++)
                {
                    // Pieces shorter than 1e-12 are skipped on both sides of the pair test.
                    if (cs0[i].Length() >= 1e-12)
                    {
                        var found = false;
                        for (var j = 0; j < cs0.Count(); j++)
                        {
                            if (i != j && cs0[j].Length() >= 1e-12)
                            {
                                var pts = Curve.Intersection(cs0[i], cs0[j]);
                                if (pts != null && pts.Any())
                                {
                                    var ptsNoExtrema = pts.ToList();
                                    // Each Remove drops only the first point within cTol of that
                                    // end, so consecutive pieces that meet at a shared vertex do
                                    // not count as crossing.
                                    ptsNoExtrema.Remove(ptsNoExtrema.Find(p => p.DistanceTo(cs0[i].StartPoint) < cTol));
                                    ptsNoExtrema.Remove(ptsNoExtrema.Find(p => p.DistanceTo(cs0[i].EndPoint) < cTol));
                                    ptsNoExtrema.Remove(ptsNoExtrema.Find(p => p.DistanceTo(cs0[j].StartPoint) < cTol));
                                    ptsNoExtrema.Remove(ptsNoExtrema.Find(p => p.DistanceTo(cs0[j].EndPoint) < cTol));
                                    if (ptsNoExtrema.Any())
                                    {
                                        // One crossing is enough. The loops stop at the first one
                                        // found, and idx only records that a crossing exists.
                                        idx.Add(i);
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
                // When the curve is split, all pieces are returned, including those shorter than
                // 1e-12 that the test skipped.
                if (idx.Any())
                {
                    cs.AddRange(cs0);
                }
                else
                {
                    cs.Add(c);
                }
            }
            catch (Exception)
            {
                cs = new List<ICurve>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses a bounding box to connect curves
        /// </summary>
        private bool GetMeshableGeometryHull(IList<IList<ICurve>> curve_set, out List<Tuple<List<Point3D>,List<Point3D>,List<Segment3D>>> linear_set)
        {
            // For each curve set, builds a rectangle 1.5 times the set's extents in a plane fitted
            // to its points. Each tuple is (rectangle outline, first-curve points, all segments).
            // If the rectangle step throws or the extents are below 1e-12, Item1 stays the first
            // curve's points.
            linear_set = new List<Tuple<List<Point3D>, List<Point3D>, List<Segment3D>>>();

            GetMeshableGeometry(curve_set, out List<Tuple<List<Point3D>, List<Segment3D>>> ls);
            foreach (var t in ls)
            {
                var points = t.Item1;
                var edges = t.Item2;

                //Create a bounding box
                var pts = points;
                var ptsExt = pts;
                try
                {

                    // Segment end points are included so that curves other than the first also
                    // widen the box.
                    List<Point3D> ptsSpan = new List<Point3D>(pts);
                    foreach (var seg in edges)
                    {
                        ptsSpan.Add(seg.P0);
                        ptsSpan.Add(seg.P1);
                    }
                    Point3D minC, maxC;
                    Utility.ComputeBoundingBox<Point3D>(ptsSpan, out minC, out maxC);
                    var size = new Size3D(minC, maxC);
                    // A zero X extent falls back to Y, and a zero Y extent falls back to Z, so a
                    // box that is flat in one axis still gives two widths; a box of 10 by 0 by 4
                    // gives Wx 10 and Wy 4.
                    var Wx = size.X > 0.0 ? size.X : size.Y;
                    var Wy = size.Y > 0.0 ? size.Y : size.Z;

                    if (Wx > 1e-12 && Wy > 1e-12)
                    {
                        // The fitted plane is moved to the world origin, so the rectangle is built
                        // there, shifted by minC and scaled 1.5 about the box centre; widths 10
                        // and 4 become 15 by 6.
                        Plane plane = Utility.FitPlane(ptsSpan);
                        plane.Origin = Point3D.Origin;
                        Region rect = Region.CreateRectangle(plane, Wx, Wy, false);
                        ((Entity)rect).Translate(((Point2D)minC).X, ((Point2D)minC).Y, minC.Z);
                        ((Entity)rect).Scale((minC + maxC) / 2.0, 1.5);

                        // Create Mesh from mesh boundaries

                        var rectcurves = Geometer.getBoundingCurvesManifold(rect.ConvertToMesh(0.0, devDept.Eyeshot.Entities.Mesh.natureType.Smooth));

                        // The outline vertices of the rectangle's mesh become the tessellation
                        // boundary; if no curve comes back, the first curve's points remain.
                        if (rectcurves.Any())
                        {
                            ptsExt = new List<Point3D>((rectcurves.First() as Entity).Vertices);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Add geometry to set 
                var e = new List<Segment3D>();
                var k = 0;
                // Links consecutive first-curve points into segments, so n points give n-1
                // segments, and the other curves' segments follow them.
                for (var j = 1; j < pts.Count(); j++)
                {
                    var pt_i = pts[k];
                    var pt_j = pts[j];
                    e.Add(new Segment3D(pt_i, pt_j));
                    k = k + 1;
                }
                e.AddRange(edges);

                // Item1 and Item2 are the same list when the rectangle step did not replace
                // ptsExt.
                linear_set.Add(Tuple.Create(ptsExt, pts, e));
            }

            return true;
        }

        /// <summary>
        /// Represents intersecting curves in terms of linear segments and corresponding points
        /// </summary>
        private bool GetMeshableGeometry(IList<IList<ICurve>> curve_set, out List<Tuple<List<Point3D>,List<Segment3D>>> linear_set)
        {
            // Splits each curve set into the first curve's vertices, kept as points, and the
            // segments of every other curve. The first curve is found by reference comparison with
            // cvs.First(), so only that object is treated as points. A curve that is not an Entity
            // makes the cast null and the Vertices access throw, which Mesh catches.
            linear_set = new List<Tuple<List<Point3D>, List<Segment3D>>>();
            foreach (var cvs in curve_set)
            {
                // Prep mesh vertices and edges for mapping purposes
                var points = new List<Point3D>();
                var segments = new List<Segment3D>();
                foreach (var c in cvs)
                {
                    Aux.RegenCurve(c as Entity);

                    // Add vertices
                    if (c == cvs.First())
                    {
                        points.AddRange((c as Entity).Vertices);
                    }
                    else
                    {
                        // Add edges
                        List<Point3D> pts = ((c as Entity).Vertices).ToList();
                        var i = 0;
                        // A curve with n vertices adds n-1 segments, and a single-vertex curve
                        // adds none.
                        for (var j = 1; j < pts.Count(); j++)
                        {
                            var pt_i = pts[i];
                            var pt_j = pts[j];
                            segments.Add(new Segment3D(pt_i, pt_j));
                            i = i + 1;
                        }
                    }
                }

                // Append set
                linear_set.Add(Tuple.Create(points, segments));
            }

            // This method has no failure path of its own; exceptions pass to the caller.
            return true;
        }

        /// <summary>
        /// Returns the shortest edge length of the decomposed curve (approximately)
        /// </summary>
        private double MinEdgeLength(ICurve curve)
        {
            // Starts from the whole length, so a curve with no piece of at least 1e-6 returns its
            // total length; pieces of 5, 7 and 1e-8 in a curve of total length 12 give 5.
            var maxval = (double)curve.Length();
            foreach (var c in curve.GetIndividualCurves())
            {
                if (c.Length() >= 1e-6)
                {
                    maxval = Math.Min(maxval, c.Length());
                }
            }
            return maxval;
        }

        ////////////////////////////////////////////////////////////////////////
        /// PRIVATE FIELDS
        ////////////////////////////////////////////////////////////////////////

        // Public properties
        // Merged mesh of all polygonal regions
        public Mesh TriangleMesh { get; private set; }

        // Storage of all polygonal regions generated from curves
        public List<Mesh> PolygonalRegions { get; private set; }

        // Points, index points, curves,...
        private IList<IList<ICurve>> _Curves = new List<IList<ICurve>>();
        /// <summary>
        /// Holds the split, rebuilt and snapped curves from IntersectCurves; PostProcess uses their
        /// vertices to find boundary edges.
        /// </summary>
        private IList<IList<ICurve>> _CurvesX = new List<IList<ICurve>>();

        // Triangulation mesh
        private MeshConnectivity _mx { get; set; }
        /// <summary>
        /// The raw tessellation, set by Mesh just before PostProcess, which builds _mx from it.
        /// </summary>
        private Mesh _Triangulation { get; set;  }

        /// <summary>
        /// A mesh connectivity data structure
        /// </summary>
        private class MeshConnectivity
        {
            /// <summary>
            /// Builds every lookup table at once; the private constructor runs first to create the
            /// empty collections that Initialize clears and fills.
            /// </summary>
            public MeshConnectivity(Mesh m) : this()
            {
                _m = m;
                Initialize(_m);
            }

            public Mesh Msh { get { return _m; } }
            /// <summary>
            /// The vertex indices in every edge and triangle tuple are positions in this list.
            /// </summary>
            public IReadOnlyList<Point3D> Vertices { get { return _vertices; } }
            public HashSet<Tuple<int,int>> Edges { get { return _edges; } }
            public HashSet<Tuple<int,int,int>> Triangles { get { return _triangles; } }

            /// <summary>
            /// Walks from the vertex at p1 to the vertex at p2 along edges that are collinear with
            /// p1→p2 and whose ends project within the segment, collecting each edge stepped over.
            /// Returns false when an end point is not found, when both ends are the same vertex,
            /// when a step has no candidate or more than one, or when the walk ends away from p2.
            /// edges keeps what was collected before any false return.
            /// </summary>
            public bool FindEdgesSpanSegment(Point3D p1, Point3D p2, out List<Tuple<int,int>> edges)
            {
                edges = new List<Tuple<int, int>>();
                Point3D p1_, p2_;
                // End points are matched exactly first, and otherwise snapped to the nearest
                // vertex by HasVertex.
                if (!HasVertex(p1, out p1_) || !HasVertex(p2, out p2_))
                {
                    return false;
                }
                if (p1_ == p2_)
                {
                    return false;
                }

                var cach = 0;
                // The edge count bounds the walk, so a cycle of collinear edges cannot loop
                // without end.
                var nedg = _edges.Count;

                // Walked edges are excluded so that the step back toward p1 is never a candidate.
                // For example, with vertices at (0,0), (1,0) and (2,0) and a segment from (0,0) to
                // (2,0), the second step from (1,0) sees only the edge to (2,0).
                HashSet<Tuple<int, int>> _cVisited = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());

                var _p1_p2 = new Segment3D(p1_, p2_);

                var i0 = _vertex_to_idx[p1_];
                var iN = _vertex_to_idx[p2_];
                var ii = i0;
                var ij = i0;

                // A start vertex with no edges means that no walk can begin.
                if (!_vidx_to_edges.ContainsKey(ii))
                {
                    return false;
                }
                do
                {
                    IList<Tuple<int,int>> e_ = new List<Tuple<int, int>>();
                    foreach (var e in _vidx_to_edges[ii])
                    {
                        ij = GetJ(e, ii);
                        if (ij >= 0)
                        {
                            var pi = (Point3D)((Point2D)_vertices[ii]).Clone();
                            var pj = (Point3D)((Point2D)_vertices[ij]).Clone();
                            var _pi_pj = new Segment3D(pi, pj);
                            if (Segment3D.AreCollinear(_p1_p2, _pi_pj))
                            {
                                double ti = _p1_p2.Project(pi);
                                double tj = _p1_p2.Project(pj);
                                // Both ends must project to parameters in [0,1]. This keeps the
                                // walk between p1 and p2 and rejects collinear edges that reach
                                // past either end.
                                if ((ti >= 0.0 && ti <= 1.0) && (tj >= 0.0 && tj <= 1.0))
                                {
                                    if (!_cVisited.Contains(e))
                                    {
                                        e_.Add(Tuple.Create(ii, ij));
                                    }
                                }
                            }
                        }
                    }
                    if (!e_.Any())
                    {
                        return false;
                    }
                    // Two candidates mean that the path forks, so no single chain of edges can be
                    // picked.
                    if (e_.Count() > 1)
                    {
                        return false;
                    }
                    else
                    {
                        edges.Add(e_.First());
                        _cVisited.Add(e_.First());
                    }
                    // Moves to the far end of the chosen edge; the loop ends on reaching p2's
                    // index or after nedg steps.
                    ij = GetJ(e_.First(), ii);

                    ii = ij;
                    cach++;
                } while (ij != iN && cach < nedg);

                // Catches the step limit being hit before p2 was reached.
                if (_vertices[ij] != p2_)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// The dictionary is indexed directly, so an edge that is not in the mesh throws
            /// instead of returning an empty list.
            /// </summary>
            public List<Tuple<int,int,int>> Edge2Tri(Tuple<int,int> e)
            {
                return _edges_to_adjT[e].ToList();
            }

            /// <summary>
            /// Returns every triangle that shares an edge with tri, without tri itself. Triangles
            /// across a boundary edge are included, and GetRegion removes them.
            /// </summary>
            public List<Tuple<int,int,int>> Tri2AdjT(Tuple<int, int, int> tri)
            {
                HashSet<Tuple<int, int, int>> eadjt = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
                foreach (var e in _tri_to_edges[tri])
                {                    
                    foreach (var nt in _edges_to_adjT[e])
                    {
                        eadjt.Add(nt);
                    }
                }
                eadjt.Remove(tri);

                return eadjt.ToList();
            }
            ////////////////////////////////////////////////////////////////////
            /// PRIVATE METHODS
            ////////////////////////////////////////////////////////////////////          

            /// <summary>
            /// Private constructor
            /// </summary>
            private MeshConnectivity ()
            {
                _vertices = new List<Point3D>();
                _edges = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());
                _triangles = new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>());
                _vertex_to_idx = new Dictionary<Point3D, int>();
                _vidx_to_edges = new Dictionary<int, HashSet<Tuple<int, int>>>();
                _edges_to_adjT = new Dictionary<Tuple<int, int>, HashSet<Tuple<int,int,int>>>(new Tuple2CombinatorialEqualityComparer<int>());
                _tri_to_edges = new Dictionary<Tuple<int, int, int>, HashSet<Tuple<int, int>>>(new Tuple3CombinatorialEqualityComparer<int>());
            }

            /// <summary>
            /// Initialize the data structure with a collections of points and index 
            /// triangles referring to the points.
            /// </summary>
            private bool Initialize(Mesh m)
            {
                // Clear keeps the comparers from the constructor, so the rebuild starts from empty
                // collections with the same key rules.
                Clear();
                foreach (IndexTriangle t in m.Triangles)
                {
                    // Create in-memory representation of the vertices
                    foreach (var v in m.Vertices)
                    {
                        // The pass over all of m.Vertices fills the map during the first triangle,
                        // and later triangles find every vertex already present. A mesh with no
                        // triangles leaves the vertex list empty.
                        if (!(_vertex_to_idx.ContainsKey(v)))
                        {
                            _vertex_to_idx[v] = _vertices.Count();
                            _vertices.Add((Point3D)((Point2D)v).Clone());
                        }
                    }

                    // Create in-memory representation of the triangles
                    Point3D v1 = m.Vertices[t.V1], v2 = m.Vertices[t.V2], v3 = m.Vertices[t.V3];
                    // Vertices that are equal as dictionary keys share one index, so triangles
                    // that use duplicate coordinates become connected.
                    int idx_v1 = _vertex_to_idx[v1], idx_v2 = _vertex_to_idx[v2], idx_v3 = _vertex_to_idx[v3];
                    // Edges are compared without regard to order, so e1 of one triangle and the
                    // reversed edge of its neighbour are the same key in every map.
                    Tuple<int, int> e1 = Tuple.Create(idx_v1, idx_v2), e2 = Tuple.Create(idx_v2, idx_v3), e3 = Tuple.Create(idx_v3, idx_v1);
                    _edges.Add(e1);
                    _edges.Add(e2);
                    _edges.Add(e3);

                    if (!(_vidx_to_edges.ContainsKey(idx_v1)))
                    {
                        _vidx_to_edges.Add(idx_v1, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    if (!(_vidx_to_edges.ContainsKey(idx_v2)))
                    {
                        _vidx_to_edges.Add(idx_v2, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    if (!(_vidx_to_edges.ContainsKey(idx_v3)))
                    {
                        _vidx_to_edges.Add(idx_v3, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    _vidx_to_edges[idx_v1].Add(e1);
                    _vidx_to_edges[idx_v1].Add(e3);
                    _vidx_to_edges[idx_v2].Add(e1);
                    _vidx_to_edges[idx_v2].Add(e2);
                    _vidx_to_edges[idx_v3].Add(e2);
                    _vidx_to_edges[idx_v3].Add(e3);

                    // Triangles
                    var tri = new Tuple<int, int, int>(idx_v1, idx_v2, idx_v3);
                    _triangles.Add(tri);

                    // Adjacent Triangles
                    if (!_edges_to_adjT.ContainsKey(e1))
                    {
                        // An edge shared by two triangles ends up listing both of them, while a
                        // border edge lists one; Tri2AdjT and Edge2Tri read this map.
                        _edges_to_adjT.Add(e1, new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>()));
                    }
                    if (!_edges_to_adjT.ContainsKey(e2))
                    {
                        _edges_to_adjT.Add(e2, new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>()));
                    }
                    if (!_edges_to_adjT.ContainsKey(e3))
                    {
                        _edges_to_adjT.Add(e3, new HashSet<Tuple<int, int, int>>(new Tuple3CombinatorialEqualityComparer<int>()));
                    }
                    _edges_to_adjT[e1].Add(tri);
                    _edges_to_adjT[e2].Add(tri);
                    _edges_to_adjT[e3].Add(tri);

                    // Triangle to Edges
                    if (!_tri_to_edges.ContainsKey(tri))
                    {
                        _tri_to_edges.Add(tri, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                    }
                    _tri_to_edges[tri].Add(e1);
                    _tri_to_edges[tri].Add(e2);
                    _tri_to_edges[tri].Add(e3);
                }
                // The shortest edge is searched on squared distances and the square root is taken
                // once, so squared lengths 4 and 9 give 2. With no edges it becomes the square
                // root of double.MaxValue.
                _shortest_edge_len = double.MaxValue;
                foreach (var e in _edges)
                {
                    var dist = Point3D.DistanceSquared(_vertices[e.Item1], _vertices[e.Item2]);
                    if (dist < _shortest_edge_len)
                    {
                        _shortest_edge_len = dist;
                    }
                }
                _shortest_edge_len = Math.Sqrt(_shortest_edge_len);
                return true;
            }

            /// <summary>
            /// Clear data structure
            /// </summary>
            private void Clear()
            {
                // _vTree is dropped so that HasVertex rebuilds it from the new vertices.
                _shortest_edge_len = double.MaxValue;
                _vTree = null;
                _vertices.Clear();
                _edges.Clear();
                _triangles.Clear();
                _vertex_to_idx.Clear();
                _vidx_to_edges.Clear();
                _edges_to_adjT.Clear();
                _tri_to_edges.Clear();
            }

            /// <summary>
            /// Returns the other end of edge e from vertex i, or -1 when i is not on e; edge (3,8)
            /// gives 8 for i 3, 3 for i 8 and -1 for i 5.
            /// </summary>
            private int GetJ(Tuple<int,int> e, int i)
            {
                if (e.Item1 == i)
                {
                    return e.Item2;
                }
                else if (e.Item2 == i)
                {
                    return e.Item1;
                }
                return -1;
            }

            /// <summary>
            /// Given a point on the mesh, return the closest point on the mesh.
            /// </summary>
            private bool HasVertex(Point3D pt, out Point3D q)
            {
                // An exact key match returns true with q a copy of pt. Otherwise q is the nearest
                // tree point within the search radius, and true is returned only when its squared
                // distance to pt is above zero and below eps.
                q = new Point3D(((Point3D)pt).X, ((Point3D)pt).Y, pt.Z);
                if (_vertex_to_idx.ContainsKey(pt))
                {
                    return true;
                }
                q = null;
                // eps is a thousandth of the shortest mesh edge, so a shortest edge of 2 gives an
                // eps of 0.002 and a search radius of 4*eps, which is 0.008.
                double eps = _shortest_edge_len / 1000.0;
                if (_vTree == null)
                {
                    // Built on first use and kept until Clear; each vertex is stored as a cube of
                    // half-width eps around it.
                    _vTree = new RTree.RTree<Point3D>();
                    foreach (var p in _vertices)
                    {
                        if (!_vTree.hasItem(p))
                        {
                            RTree.Rectangle rectangle = new RTree.Rectangle(((Point3D)p).X - eps, ((Point3D)p).Y - eps, ((Point3D)p).X + eps, ((Point3D)p).Y + eps, p.Z - eps, p.Z + eps);
                            _vTree.Add(rectangle, ((Point3D)p).Clone() as Point3D);
                        }
                    }
                }
                double depsDist = 2.0 * eps;
                RTree.Point location = new RTree.Point(((Point3D)pt).X, ((Point3D)pt).Y, pt.Z);
                List<Point3D> points = _vTree.Nearest(location, 2.0 * depsDist);
                double curDist = double.MaxValue;
                foreach (var p in points)
                {
                    if (!(p == null))
                    {
                        var dist = Point3D.DistanceSquared(pt, p);
                        if (dist < curDist)
                        {
                            q = p;
                            curDist = dist;
                        }
                    }
                }
                if (q != null && curDist > 0 && curDist < eps)
                {
                    return true;
                }
                return false;
            }

            private Mesh _m;

            /// <summary>
            /// The shortest edge length from Initialize, from which HasVertex derives its eps.
            /// </summary>
            private double _shortest_edge_len;
            private RTree.RTree<Point3D> _vTree;
            private List<Point3D> _vertices;
            private HashSet<Tuple<int,int>> _edges;
            private HashSet<Tuple<int,int,int>> _triangles;
            /// <summary>
            /// Maps a vertex to its position in _vertices; keys follow Point3D equality.
            /// </summary>
            private Dictionary<Point3D, int> _vertex_to_idx;
            /// <summary>
            /// Maps a vertex index to every edge touching it, which FindEdgesSpanSegment walks
            /// through.
            /// </summary>
            private Dictionary<int, HashSet<Tuple<int,int>>> _vidx_to_edges;
            /// <summary>
            /// Maps an edge to the triangles that contain it, for neighbour lookups.
            /// </summary>
            private Dictionary<Tuple<int, int>, HashSet<Tuple<int,int,int>>> _edges_to_adjT;
            /// <summary>
            /// Maps a triangle to its three edges, read by Tri2AdjT.
            /// </summary>
            private Dictionary<Tuple<int,int,int>, HashSet<Tuple<int,int>>> _tri_to_edges;
        }

        /// <summary>
        /// A collection of geometric points and line segments that describe a linear collection of curves (polyline representation).
        /// The datastructure provides useful topology information for the set of ICurve objects.
        /// By default, the geometry is snapped together withing a calculated epsilon value.
        /// </summary>
        private class ICurveConnectivity
        {
            // Private constructor
            private ICurveConnectivity()
            {
                // Data
                _shortest_edge_len = -1.0;
                // Clear in Initialize drops both trees created here. Initialize rebuilds _vTree,
                // while _eTree stays null until IntersectEdge2Edge builds it.
                _vTree = new RTree.RTree<Point3D>();
                _eTree = new RTree.RTree<Tuple<int, int>>();
                _vertices = new List<Point3D>();
                _edges = new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>());
                _vertex_to_idx = new Dictionary<Point3D, int>();
                _vidx_to_edges = new Dictionary<int, HashSet<Tuple<int, int>>>();
            }

            // Constructors
            public ICurveConnectivity(IList<ICurve> c) : this ()
            {
                // Wraps a single curve list as a one-set collection so that both constructors
                // share Initialize.
                _curves = new List<IList<ICurve>>() { c };
                Initialize(_curves);
            }
            public ICurveConnectivity(IList<IList<ICurve>> c) : this()
            {
                _curves = c;
                Initialize(_curves);
            }

            /// <summary>
            /// Given a point on the mesh, return the closest point on the mesh.
            /// </summary>
            public bool SnapVertex2Vertex(Point3D pt, out Point3D q)
            {
                // Unlike HasVertex, an exact match here returns false, with q a copy of pt. True
                // means that pt lay near, but not on, a stored point, and q is that point.
                q = new Point3D(((Point3D)pt).X, ((Point3D)pt).Y, pt.Z);
                if (_vertex_to_idx.ContainsKey(pt))
                {
                    return false;
                }
                q = null;
                // Reads _vTree as Initialize left it, so only points inserted there can be
                // returned, not vertices that were snapped onto them.
                double eps = _shortest_edge_len / 1000.0;               

                double depsDist = 2.0 * eps;
                RTree.Point location = new RTree.Point(((Point3D)pt).X, ((Point3D)pt).Y, pt.Z);
                List<Point3D> points = _vTree.Nearest(location, 2.0 * depsDist);
                double curDist = double.MaxValue;
                foreach (var p in points)
                {
                    if (!(p == null))
                    {
                        var dist = Point3D.DistanceSquared(pt, p);
                        if (dist < curDist)
                        {
                            q = p;
                            curDist = dist;
                        }
                    }
                }
                // Uses the same squared-distance test as HasVertex.
                if (q != null && curDist > 0 && curDist < eps)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Given an edge, snap a point onto the edge.
            /// </summary>
            public bool IntersectEdge2Edge(Point3D pa_, Point3D pb_, out List<Point3D> q)
            {
                // Finds the points where segment pa→pb crosses stored edges. Returns false when
                // either end already is a stored vertex or when nothing crosses.
                q = new List<Point3D>();
                var pa = new Point3D(((Point3D)pa_).X, ((Point3D)pa_).Y, pa_.Z);
                var pb = new Point3D(((Point3D)pb_).X, ((Point3D)pb_).Y, pb_.Z);

                if (_vertex_to_idx.ContainsKey(pa) || _vertex_to_idx.ContainsKey(pb))
                {
                    return false;
                }

                double eps = _shortest_edge_len / 1000.0;

                // After Initialize this field is null, so the first call fills the tree with one
                // box per edge.
                if (_eTree == null)
                {
                    _eTree = new RTree.RTree<Tuple<int, int>>();
                    foreach (var e in _edges)
                    {
                        if (!_eTree.hasItem(e))
                        {
                            Point3D pe1 = (Point3D)((Point3D)_vertices[e.Item1]).Clone();
                            Point3D pe2 = (Point3D)((Point3D)_vertices[e.Item2]).Clone();
                            Vector3D v = new Vector3D(pe1, pe2);
                            v.Normalize();
                            // Each end is pushed out by eps along the edge, so the box also covers
                            // crossings right at the edge's ends.
                            pe1 -= eps * v;
                            pe2 += eps * v;
                            RTree.Rectangle rectangle = new RTree.Rectangle(((Point3D)pe1).X, ((Point3D)pe1).Y, ((Point3D)pe2).X, ((Point3D)pe2).Y, pe1.Z, pe2.Z);
                            _eTree.Add(rectangle, e);
                        }
                    }
                }
                
                // Determine search parameters
                double searchRadius = (pa.DistanceTo(pb) / 2.0) + eps;
                Point3D location = (pa + pb) / 2.0;
                RTree.Point mpt = new RTree.Point(((Point3D)location).X, ((Point3D)location).Y, location.Z);

                // Query R-Tree
                List<Tuple<int, int>> intersectedEdges = _eTree.Nearest(mpt, searchRadius);
                HashSet<Point3D> IntersectedPts = new HashSet<Point3D>();
                Line lx = new Line(pa, pb);
                foreach (var e in intersectedEdges)
                {
                    if (e == null)
                    {
                        continue;
                    }
                    Point3D pe1 = (Point3D)((Point3D)_vertices[e.Item1]).Clone();
                    Point3D pe2 = (Point3D)((Point3D)_vertices[e.Item2]).Clone();
                    Line le = new Line(pe1, pe2);
                    // Each nearby edge is intersected with pa→pb as a line pair, and the points
                    // from all edges are gathered into one set.
                    Point3D[] intersection = Curve.Intersection(lx, le);
                    if (intersection.Any())
                    {
                        foreach (var xpt in intersection)
                        {
                            IntersectedPts.Add(xpt);
                        }
                    }
                }

                q = IntersectedPts.ToList();
                return q.Any();
            }


            ////////////////////////////////////////////////////////////////////////
            /// PRIVATE METHODS
            ////////////////////////////////////////////////////////////////////////

            /// <summary>
            /// Initialize the data structure with a collections of points and index 
            /// triangles referring to the points.
            /// </summary>
            private bool Initialize(IList<IList<ICurve>> curve_sets)
            {
                // Builds the snapped curve list in three passes. It first finds the shortest step
                // between consecutive vertices over all curves, then snaps each vertex onto a
                // point already in _vTree, and finally indexes the vertices and edges.
                Clear(); // ensure data structure is "Cleared"

                // Retrieve distance metric based on shortest edge in geometry
                _shortest_edge_len = double.MaxValue;
                foreach (var cs in curve_sets)
                {
                    foreach (var c in cs)
                    {
                        var vrtx = (c as Entity).Vertices;
                        var i = 0;
                        for (var j = 1; j < vrtx.Count(); j++)
                        {
                            var v_i = vrtx[i];
                            var v_j = vrtx[j];
                            var field_dist = Point3D.DistanceSquared(v_i, v_j);
                            if (field_dist < _shortest_edge_len)
                            {
                                _shortest_edge_len = field_dist;
                            }
                            i = i + 1;
                        }
                    }
                }
                _shortest_edge_len = Math.Sqrt(_shortest_edge_len);
                var eps = _shortest_edge_len / 1000.0;

                // Snap curve vertices together based on shortest edge distance
                _curves_snapped = new List<IList<ICurve>>(curve_sets.Count());
                // A fresh tree collects the first occurrence of each vertex location while
                // snapping proceeds.
                _vTree = new RTree.RTree<Point3D>();

                // Retrieve individual curves
                foreach (var cs in curve_sets)
                {
                    // Snap vertices together from individual curves vertices
                    var cs_ = new List<ICurve>();

                    // Retrieve individual curves
                    foreach (var c in cs)
                    {
                        var vrtx = (c as Entity).Vertices;

                        // Retrieve vertices and snap together
                        for (var i = 0; i < vrtx.Count(); i++)
                        {
                            var v = vrtx[i];
                            var v_ = new Point3D(((Point3D)v).X, ((Point3D)v).Y, v.Z);

                            Point3D pt = null;
                            double curDist = double.MaxValue;
                            double depsDist = Math.Sqrt(eps);
                            RTree.Point location = new RTree.Point(((Point3D)v_).X, ((Point3D)v_).Y, v_.Z);
                            List<Point3D> points = _vTree.Nearest(location, 2.0 * depsDist);
                            foreach (var p in points)
                            {
                                if (!(p == null))
                                {
                                    var dist = Point3D.DistanceSquared(v_, p);
                                    if (dist < curDist)
                                    {
                                        pt = p;
                                        curDist = dist;
                                    }
                                }
                            }
                            // A vertex within eps of an earlier inserted point, measured as
                            // squared distance, is overwritten in the curve's vertex collection by
                            // a copy of that point. Otherwise the vertex is inserted as a new tree
                            // point, so the first occurrence of a location wins.
                            if (!(pt == null) && curDist > 0 && curDist < eps)
                            {
                                var pt_ = new Point3D(((Point3D)pt).X, ((Point3D)pt).Y, pt.Z);
                                vrtx[i] = pt_;
                            }
                            else if (!(_vTree.hasItem(v_)))
                            {
                                RTree.Rectangle rectangle = new RTree.Rectangle(((Point3D)v_).X - eps, ((Point3D)v_).Y - eps, ((Point3D)v_).X + eps, ((Point3D)v_).Y + eps, v_.Z - eps, v_.Z + eps);
                                _vTree.Add(rectangle, ((Point3D)v_).Clone() as Point3D);
                            }
                        }

                        // cs_ holds the same curve objects that came in.
                        cs_.Add(c);
                    }

                    _curves_snapped.Add(cs_);
                }

                // Create a collection of points vertices
                foreach (var cs in _curves_snapped)
                {
                    // Vertices
                    foreach (var c in cs)
                    {
                        var vrtx = (c as Entity).Vertices;
                        foreach (var v in vrtx)
                        {
                            // Vertices are indexed by value, so points made equal by snapping
                            // share one index.
                            var vprime = new Point3D(((Point3D)v).X, ((Point3D)v).Y, v.Z);
                            if (!_vertex_to_idx.ContainsKey(vprime))
                            {
                                _vertex_to_idx[vprime] = _vertices.Count();
                                _vertices.Add(vprime);
                            }
                        }

                        // Topology
                        var i = 0;
                        for (var j = 1; j < vrtx.Count(); j++)
                        {
                            var vi = vrtx[i];
                            var vj = vrtx[j];

                            var vi_ = new Point3D(((Point3D)vi).X, ((Point3D)vi).Y, vi.Z);
                            var vj_ = new Point3D(((Point3D)vj).X, ((Point3D)vj).Y, vj.Z);

                            // Both ends were indexed in the loop just above, so these lookups find
                            // them.
                            var idx_vi = _vertex_to_idx[vi_];
                            var idx_vj = _vertex_to_idx[vj_];

                            var edge = new Tuple<int, int>(idx_vi, idx_vj);
                            _edges.Add(edge);

                            if (!(_vidx_to_edges.ContainsKey(idx_vi)))
                            {
                                _vidx_to_edges.Add(idx_vi, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                            }
                            if (!(_vidx_to_edges.ContainsKey(idx_vj)))
                            {
                                _vidx_to_edges.Add(idx_vj, new HashSet<Tuple<int, int>>(new Tuple2CombinatorialEqualityComparer<int>()));
                            }
                            _vidx_to_edges[idx_vi].Add(edge);
                            _vidx_to_edges[idx_vj].Add(edge);

                            i = i + 1;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Clear data structure
            /// </summary>
            private void Clear()
            {
                // The vertex list and the maps are emptied but keep their comparers, and both
                // trees are set to null.
                _vTree = null;
                _eTree = null;
                _vertices.Clear();
                _edges.Clear();
                _vertex_to_idx.Clear();
                _vidx_to_edges.Clear();
            }            

            //////////////////////////////////////////////////////////////////////////////////
            /// Public Properties / Data Read-Only
            //////////////////////////////////////////////////////////////////////////////////
            public IList<IList<ICurve>> Curves { get { return _curves; } }
            public IList<IList<ICurve>> CurvesSnapped { get { return _curves_snapped; } }
            public IReadOnlyList<Point3D> Vertices { get { return _vertices; } }
            public HashSet<Tuple<int, int>> Edges { get { return _edges; } }

            //////////////////////////////////////////////////////////////////////////////////
            /// Private Data
            //////////////////////////////////////////////////////////////////////////////////
            private IList<IList<ICurve>> _curves;
            /// <summary>
            /// Filled by Initialize and read by IntersectCurves through CurvesSnapped.
            /// </summary>
            private IList<IList<ICurve>> _curves_snapped;

            /// <summary>
            /// The shortest step between consecutive curve vertices, set by Initialize; every eps
            /// in this class is a thousandth of it.
            /// </summary>
            private double _shortest_edge_len;
            private RTree.RTree<Point3D> _vTree;
            private RTree.RTree<Tuple<int, int>> _eTree;
            private List<Point3D> _vertices;
            private HashSet<Tuple<int, int>> _edges;
            private Dictionary<Point3D, int> _vertex_to_idx;
            private Dictionary<int, HashSet<Tuple<int, int>>> _vidx_to_edges;
        }

        /// <summary>
        /// Class for equality between vertex indices (Assumption, Tuple: [x1,x2,x3] with x1,x2,x3 ordered. It checks all the element combinations that match)
        /// </summary>
        private class Tuple3CombinatorialEqualityComparer<T> : EqualityComparer<Tuple<T, T, T>>
        {
            // Compare equality
            public override bool Equals(Tuple<T, T, T> c1, Tuple<T, T, T> c2)
            {
                // Null on either side never compares equal, not even when both sides are null.
                if (c1 == null || c2 == null)
                {
                    return false;
                }

                // Example: (1,23,123) == (1,23,123)
                if ((c1.Item1.Equals(c2.Item1) &&
                    c1.Item2.Equals(c2.Item2) &&
                    c1.Item3.Equals(c2.Item3))

                 // Example: (1,23,123) == (1,123,23)
                 || (c1.Item1.Equals(c2.Item1) &&
                    c1.Item2.Equals(c2.Item3) &&
                    c1.Item3.Equals(c2.Item2))

                  // Example: (1,23,123) == (23,1,123)
                  || (c1.Item1.Equals(c2.Item2) &&
                     c1.Item2.Equals(c2.Item1) &&
                     c1.Item3.Equals(c2.Item3))

                  // Example: (1,23,123) == (23,123,1)
                  || (c1.Item1.Equals(c2.Item2) &&
                     c1.Item2.Equals(c2.Item3) &&
                     c1.Item3.Equals(c2.Item1))

                  // Example: (1,23,123) == (123,1,23)
                  || (c1.Item1.Equals(c2.Item3) &&
                     c1.Item2.Equals(c2.Item1) &&
                     c1.Item3.Equals(c2.Item2))

                 // Example: (1,23,123) == (123,23,1)
                 || (c1.Item1.Equals(c2.Item3) &&
                    c1.Item2.Equals(c2.Item2) &&
                    c1.Item3.Equals(c2.Item1)))
                {
                    return true;
                }

                return false;
            }

            // For good measure
            public override int GetHashCode(Tuple<T, T, T> c)
            {
                // Summing the item hashes gives every ordering the same hash, which the order-free
                // Equals needs; for ints, (1,2,3) and (3,1,2) both hash to 6 and compare equal.
                return 0 + c.Item1.GetHashCode() + c.Item2.GetHashCode() + c.Item3.GetHashCode();
            }
        } 

        /// <summary>
        /// Class for equality between vertex indices (Assumption, Point2D : [x1, x2] with x1,x2 ordered. It checks all the element combinations that match)
        /// </summary>
        private class Tuple2CombinatorialEqualityComparer<T> : EqualityComparer<Tuple<T, T>>
        {
            /// <summary>
            /// Treats (a,b) and (b,a) as the same edge, so (4,7) equals (7,4).
            /// </summary>
            public override bool Equals(Tuple<T, T> c1, Tuple<T, T> c2)
            {
                if (c1 == null || c2 == null)
                {
                    return false;
                }

                // Example: (1,23) == (1,23)
                if ((c1.Item1.Equals(c2.Item1) && c1.Item2.Equals(c2.Item2))

                 // Example: (1,23) == (23,1)
                 || (c1.Item1.Equals(c2.Item2) && c1.Item2.Equals(c2.Item1)))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode(Tuple<T, T> c)
            {
                // The sum keeps the hash independent of order; for ints, (4,7) and (7,4) both give
                // 11.
                return 0 + c.Item1.GetHashCode() + c.Item2.GetHashCode();
            }
        } 
    }
}
