/*
 * Turns triangle meshes, edge lists and curve sets into boundary polylines, and adds helper
 * geometry for sections, extrusion, perpendicular vectors and self-intersection checks. The
 * boundary path starts in getBoundingCurveVertexIndices, which keeps only the edges used by
 * exactly one triangle and hands them to the index overload of connectEdges to chain into
 * vertex-index polylines. getBoundingCurves then turns those index chains into LinearPaths over
 * the mesh points. getSurfaceMeshFromSelectedFaces gathers triangles from face pieces, solids and
 * meshes into one shared point list, cleans and intersects them, and splits the result into
 * disjoint meshes. Nothing is stored between calls; every method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using static CM2Util.Misc;
using System.Linq;

namespace LORRAVIA
{
    public static partial class Geometer
    {
        /// <summary>
        /// Grows chains one edge at a time, so the result depends on the order the collection
        /// enumerates edges. Example: chains [1,2] and [3,4] with edge (2,3) give codes 0 and 2 and
        /// merge into [1,2,3,4]. An edge that closes a chain on itself repeats the start index,
        /// e.g. [3,2,1] plus (1,3) becomes [3,2,1,3].
        /// </summary>
        public static List<List<int>> connectEdges(ICollection<Tuple<int, int>> edges)
        {
            var containedEdges = new List<List<int>>();
            foreach (Tuple<int, int> edge in edges)
            {
                // Each entry pairs a code with a chain that shares an end with this edge: 0 means
                // the chain ends at Item1, 1 that it starts at Item1, 2 that it starts at Item2, 3
                // that it ends at Item2. Only one code is recorded per chain, in the order the
                // checks run.
                var availablePoly = new List<Tuple<short, List<int>>>();
                foreach (List<int> con in containedEdges)
                {
                    if (edge.Item2 == con[0]) // e1e2 e2cx
                    {
                        availablePoly.Add(Tuple.Create<short, List<int>>(0x02, con));
                    }
                    else if (edge.Item1 == con[0]) // e1e2 e1cx
                    {
                        availablePoly.Add(Tuple.Create<short, List<int>>(0x01, con));
                    }
                    else if (edge.Item1 == con[con.Count - 1]) // e1e2 cxe1
                    {
                        availablePoly.Add(Tuple.Create<short, List<int>>(0x00, con));
                    }
                    else if (edge.Item2 == con[con.Count - 1]) // e1e2 cxe2
                    {
                        availablePoly.Add(Tuple.Create<short, List<int>>(0x03, con));
                    }
                }
                if (0 < availablePoly.Count)
                {
                    var newCon = new List<int>();
                    // The first match is rebuilt so that newCon always starts at Item1 and ends at
                    // Item2; the second-chain cases below rely on this orientation.
                    switch (availablePoly[0].Item1)
                    {
                        case 0x00:
                            newCon.AddRange(availablePoly[0].Item2);
                            newCon.Add(edge.Item2);
                            break;
                        case 0x01:
                            // Chain starts at Item1, so it is reversed to end at Item1 before
                            // Item2 is appended.
                            for (var i = availablePoly[0].Item2.Count - 1; 0 <= i; i--)
                            {
                                newCon.Add(availablePoly[0].Item2[i]);
                            }
                            newCon.Add(edge.Item2);
                            break;
                        case 0x02:
                            newCon.Add(edge.Item1);
                            newCon.AddRange(availablePoly[0].Item2);
                            break;
                        case 0x03:
                            newCon.Add(edge.Item1);
                            // Chain ends at Item2, so it is reversed to start at Item2 after Item1
                            // is placed in front.
                            for (var i = availablePoly[0].Item2.Count - 1; 0 <= i; i--)
                            {
                                newCon.Add(availablePoly[0].Item2[i]);
                            }
                            break;
                    }
                    containedEdges.Remove(availablePoly[0].Item2);
                    // A second chain is joined only when exactly two chains touch this edge; its
                    // shared endpoint is skipped so the joint vertex is not doubled.
                    if (availablePoly.Count == 2)
                    {
                        switch (availablePoly[1].Item1)
                        {
                            case 0x00:
                                // Second chain ends at Item1: inserting its elements from Count-2
                                // down to 0 at the front leaves them in their original order,
                                // ahead of newCon.
                                for (var i = availablePoly[1].Item2.Count - 2; 0 <= i; i--)
                                {
                                    newCon.Insert(0, availablePoly[1].Item2[i]);
                                }
                                break;
                            case 0x01:
                                // Second chain starts at Item1: inserting elements 1 onward at the
                                // front each time reverses them in front of newCon.
                                for (int i = 1; i < availablePoly[1].Item2.Count; i++)
                                {
                                    newCon.Insert(0, availablePoly[1].Item2[i]);
                                }
                                break;
                            case 0x02:
                                for (int i = 1; i < availablePoly[1].Item2.Count; i++)
                                {
                                    newCon.Add(availablePoly[1].Item2[i]);
                                }
                                break;
                            case 0x03:
                                for (int i = availablePoly[1].Item2.Count - 2; 0 <= i; i--)
                                {
                                    newCon.Add(availablePoly[1].Item2[i]);
                                }
                                break;
                        }
                        containedEdges.Remove(availablePoly[1].Item2);
                    }
                    // The merged chain is appended after the old chains are removed, so it can
                    // take part in later joins.
                    containedEdges.Add(newCon);
                }
                else
                {
                    // No chain touches this edge, so it starts a new two-vertex chain.
                    containedEdges.Add(new List<int> { edge.Item1, edge.Item2 });
                }
            }
            return containedEdges;
        }

        /// <summary>
        /// Returns null for a null or empty array. Each Line adds its start point and each
        /// LinearPath adds all its vertices but the last, so shared joints are not repeated; the
        /// end point of the final curve closes the list. Curves of other types add no points of
        /// their own.
        /// </summary>
        public static List<Point3D> connectEdges(ICurve[] edges)
        {
            List<Point3D> pPoints = null;
            if (null != edges && 0 != edges.Length)
            {
                var tempPath = new CompositeCurve(edges, true);
                // The capacity is only a starting size; LinearPath pieces can add more points than
                // edges.Length + 1.
                pPoints = new List<Point3D>(edges.Length + 1);
                for (int i = 0; i < tempPath.CurveList.Count; i++)
                {
                    if (tempPath.CurveList[i] is Line)
                    {
                        pPoints.Add(tempPath.CurveList[i].StartPoint);
                    }
                    else if (tempPath.CurveList[i] is LinearPath)
                    {
                        var tempLP = (LinearPath)tempPath.CurveList[i];
                        for (int j = 0; j < tempLP.Vertices.Length - 1; j++)
                        {
                            pPoints.Add(tempLP.Vertices[j]);
                        }
                    }
                }
                pPoints.Add(tempPath.CurveList[tempPath.CurveList.Count - 1].EndPoint);
            }
            return pPoints;
        }

        public static List<devDept.Eyeshot.Entities.LinearPath> ConnectSplitLinearPaths(IEnumerable<devDept.Eyeshot.Entities.LinearPath> paths)
        {
            // Stays null when the input is null, the tree cannot be built or no contours are
            // found, so callers must tell null apart from an empty list.
            var pnew = default(List<devDept.Eyeshot.Entities.LinearPath>);
            if (paths == null) return pnew;
            var utol = 0.000001;
            var overts = default(IList<devDept.Geometry.Point3D>);
            // Vertices from all paths go into one tree with tolerance 1e-6; FindPoint later maps
            // each vertex to an index in overts, so ends of split paths that are found as the same
            // point share an index and can be chained.
            var vtree = RTreeUtility.BuildTree(paths.Where(path => path.Vertices != null).SelectMany(path => path.Vertices).ToList(), out overts, true, utol);
            if (vtree == null || overts == null) return pnew;
            var uedges = new HashSet<(int, int)>();
            foreach (var path in paths)
            {
                var ipts = path.Vertices.Select(pt => RTreeUtility.FindPoint(vtree, pt, overts, true, false, utol)).ToList();
                for (var i = 0; i < ipts.Count - 1; i++)
                {
                    var i1 = ipts[i];
                    var i2 = ipts[i + 1];
                    // Edges are stored in an ordered form so that the same segment walked in
                    // either direction lands in the HashSet once.
                    var edge = EntityOperators.MeshUtility.Edge.Ordered(i1, i2, true);
                    // Edges flagged invalid by MeshUtility are dropped before chaining.
                    if (EntityOperators.MeshUtility.IsInvalid(edge)) continue;
                    uedges.Add(edge);
                }
            }
            var edgecons = EntityOperators.MeshUtility.Edge.FindContours(uedges);
            if (edgecons == null) return pnew;
            pnew = new List<LinearPath>();
            foreach (var cons in edgecons)
            {
                if (cons == null) continue;
                // Index -1 is filtered out before the indices are mapped back to points, and paths
                // that fail IsValid are skipped.
                var apath = new LinearPath(cons.Where(vindex => vindex != -1).Select(vindex => overts[vindex]).ToList());
                if (!apath.IsValid()) continue;
                pnew.Add(apath);
            }
            return pnew;
        }

        /// <summary>
        /// bc stays null only for a null mesh; otherwise it is a list, possibly empty. Contour
        /// indices outside the vertex array are skipped, and contours left with one point or fewer
        /// are dropped.
        /// </summary>
        public static void GetBoundingCurves(Mesh mesh, out List<ICurve> bc)
        {
            bc = null;
            if (mesh == null) return;
            var edgecons = EntityOperators.MeshUtility.Edge.FindContours(mesh);
            bc = new List<ICurve>();
            foreach (var cons in edgecons)
            {
                if (cons == null) continue;
                var pts = new List<Point3D>();
                foreach (var vindex in cons)
                {
                    if (vindex < 0 || vindex >= mesh.Vertices.Length) continue;
                    pts.Add(mesh.Vertices[vindex]);
                }
                if (pts.Count <= 1) continue;
                bc.Add(new LinearPath(pts));
            }
        }

        public static List<ICurve> getBoundingCurves(Mesh mesh)
        {
            return getBoundingCurves(mesh.Vertices, mesh.Triangles);
        }

        /// <summary>
        /// Each index chain becomes one LinearPath over the given points, in the same order as the
        /// chains from getBoundingCurveVertexIndices.
        /// </summary>
        public static List<ICurve> getBoundingCurves(IReadOnlyList<Point3D> pts, IReadOnlyList<IndexTriangle> triangles)
        {
            List<List<int>> bc_indices = getBoundingCurveVertexIndices(pts, triangles);
            var bounding_curves = new List<ICurve>(bc_indices.Count);
            foreach (var curve in bc_indices)
            {
                var path_points = new Point3D[curve.Count];
                for (int p = 0; p < path_points.Length; p++)
                {
                    path_points[p] = pts[curve[p]];
                }

                var bc = new LinearPath(path_points);
                bounding_curves.Add(bc);
            }

            return bounding_curves;
        }

        public static List<LinearPath> getBoundingLinearPaths(Mesh mesh)
        {
            return getBoundingCurves(mesh).ToLinearPath();
        }

        /// <summary>
        /// Boundary edges are those used by one triangle only. Example: triangles (0,1,2) and
        /// (0,2,3) share (0,2), which is removed, leaving (0,1),(1,2),(2,3),(0,3) for chaining.
        /// </summary>
        public static List<List<int>> getBoundingCurveVertexIndices(IReadOnlyList<Point3D> pts, IReadOnlyList<IndexTriangle> triangles)
        {
            var edges = new HashSet<Tuple<int, int>>();

            // collect tris ordered edges
            foreach (var tri in triangles)
            {
                // Each edge is stored with the smaller index first, so (3,1) and (1,3) compare
                // equal as tuples in the set and the dictionary.
                var ptri_edges = new Tuple<int, int>[3];
                ptri_edges[0] = Tuple.Create(tri.V1, tri.V2);
                if (ptri_edges[0].Item2 < ptri_edges[0].Item1) ptri_edges[0] = Tuple.Create(tri.V2, tri.V1);
                ptri_edges[1] = Tuple.Create(tri.V2, tri.V3);
                if (ptri_edges[1].Item2 < ptri_edges[1].Item1) ptri_edges[1] = Tuple.Create(tri.V3, tri.V2);
                ptri_edges[2] = Tuple.Create(tri.V1, tri.V3);
                if (ptri_edges[2].Item2 < ptri_edges[2].Item1) ptri_edges[2] = Tuple.Create(tri.V3, tri.V1);
                edges.Add(ptri_edges[0]);
                edges.Add(ptri_edges[1]);
                edges.Add(ptri_edges[2]);
            }

            // find duplicate edges(should only be two each)
            var duplicate_edges = new Dictionary<Tuple<int, int>, int>();
            foreach (var tri in triangles)
            {
                var ptri_edges = new Tuple<int, int>[3];
                ptri_edges[0] = Tuple.Create(tri.V1, tri.V2);
                if (ptri_edges[0].Item2 < ptri_edges[0].Item1) ptri_edges[0] = Tuple.Create(tri.V2, tri.V1);
                ptri_edges[1] = Tuple.Create(tri.V2, tri.V3);
                if (ptri_edges[1].Item2 < ptri_edges[1].Item1) ptri_edges[1] = Tuple.Create(tri.V3, tri.V2);
                ptri_edges[2] = Tuple.Create(tri.V1, tri.V3);
                if (ptri_edges[2].Item2 < ptri_edges[2].Item1) ptri_edges[2] = Tuple.Create(tri.V3, tri.V1);

                for (int i = 0; i < 3; i++)
                {
                    var edge_count = -1;
                    // The first sighting of an edge records a count of 1; any later sighting
                    // removes it from the boundary set, so edges shared by two or more triangles
                    // are all dropped.
                    if (duplicate_edges.TryGetValue(ptri_edges[i], out edge_count))
                    {
                        duplicate_edges[ptri_edges[i]] = edge_count + 1;
                        edges.Remove(ptri_edges[i]);
                    }
                    else
                    {
                        duplicate_edges.Add(ptri_edges[i], 1);
                    }
                }
            }

            // The surviving edges are chained into vertex-index polylines; closed loops repeat
            // their first index at the end.
            return connectEdges(edges);
        }

        /// <summary>
        /// A tol of -1 means no tolerance is given: the entity is meshed with a null tolerance and
        /// the section uses getTolerance of the mesh. Returns null when input or plane is null or
        /// when the converted entity is not an IFace.
        /// </summary>
        public static ICurve[] getSectionCurves(Entity input, Plane plane, double tol = -1)
        {
            ICurve[] section_curve = null;
            if (null != input && null != plane)
            {
                var mesh_com = tol == -1 ? ConvertToMesh(input, null, false, true) : ConvertToMesh(input, tol, false, true);  // if solid or surface.
                var face_com = mesh_com as IFace;

                if (null != face_com) section_curve = face_com.Section(plane, tol == -1 ? getTolerance(mesh_com) : tol);
            }
            return section_curve;
        }

        /// <summary>
        /// verts holds x,y,z triples and polygons holds triangle index triples, so both lengths are
        /// expected to be multiples of three. The mesh is moved by minus center, which puts the
        /// point given as center at the origin.
        /// </summary>
        public static Mesh getReconstructedSurface(double[] verts, int[] polygons, double[] center)
        {
            var pts = new List<Point3D>(verts.Length / 3);
            var mts = new List<IndexTriangle>(polygons.Length / 3);

            for (var i = 0; i < verts.Length; i += 3)
            {
                pts.Add(new Point3D(verts[i], verts[i + 1], verts[i + 2]));
            }
            for (var i = 0; i < polygons.Length; i += 3)
            {
                mts.Add(new IndexTriangle(polygons[i], polygons[i + 1], polygons[i + 2]));
            }

            var msh = new Mesh { Vertices = pts.ToArray(), Triangles = mts.ToArray() };
            msh.Translate(-1 * center[0], -1 * center[1], -1 * center[2]);
            return msh;
        }

        /// <summary>
        /// Both outputs stay null and false is returned only for a null input; otherwise the result
        /// is true only if at least one triangle was collected.
        /// </summary>
        public static bool GetTrianglesAndVerticesFromEntityPieces(IEnumerable<EntityPiece> pcs, out List<IndexTriangle> allmts, out List<Point3D> allpts)
        {
            allmts = null;
            allpts = null;
            if (pcs == null)
            {
                return false;
            }
            allmts = new List<IndexTriangle>();
            allpts = new List<Point3D>();
            foreach (EntityPiece pc in pcs)
            {
                // Only face-level pieces are used; the face's triangle indices are looked up
                // through the reverse of MTtoFace using the piece's RefID.
                if (pc.EntityLevel != EntityLevel.FACE)
                {
                    continue;
                }
                var vind = pc.ViewIndependentNode;
                var sub = vind?.Sub;
                var mesh = sub?.Mesh;
                if (mesh == null)
                {
                    continue;
                }
                var mts = mesh.Ts;
                var pts = mesh.Vs;
                if (mts == null || mts.Count == 0 || pts == null || pts.Count == 0)
                {
                    continue;
                }
                if (!sub.MTtoFace.GetReverse(pc.RefID, out var forw) || forw == null)
                {
                    continue;
                }

                // Triangles with invalid indices are skipped. Each kept triangle gets three new
                // points, so triangle k refers to points 3k, 3k+1 and 3k+2 and no points are
                // shared between triangles.
                foreach (var f in forw)
                {
                    if (!mesh.Ts.IsValidIndex(f))
                    {
                        continue;
                    }
                    var mt = mesh.Ts[f];
                    if (!mesh.Vs.IsValidIndex(mt.V1, mt.V2, mt.V3))
                    {
                        continue;
                    }

                    var ipt = allpts.Count;
                    allmts.Add(new IndexTriangle(ipt, ipt + 1, ipt + 2));
                    allpts.Add(mesh.Vs[mt.V1]);
                    allpts.Add(mesh.Vs[mt.V2]);
                    allpts.Add(mesh.Vs[mt.V3]);
                }
            }
            return allmts.Any() && allpts.Any();
        }

        public static bool getSurfaceMeshFromSelectedFaces(IEnumerable<IViewIndependentEntityWrapper> iviews, out List<Mesh> ms)
        {
            ms = null;
            if (iviews == null)
            {
                return false;
            }

            // Face pieces are gathered first. If none give triangles, empty lists are used so that
            // solids and meshes can still be added.
            if (!GetTrianglesAndVerticesFromEntityPieces(iviews.Where(iview => iview is EntityPiece).Select(iview => iview as EntityPiece), out var mts, out var pts))
            {
                mts = new List<IndexTriangle>();
                pts = new List<Point3D>();
            }

            foreach (GeometryNode gn in iviews.Where(iview => iview is GeometryNode).Select(iview => iview as GeometryNode))
            {
                Entity ent = gn?.CleanEntity;
                if (ent == null)
                {
                    continue;
                }

                if (ent is Solid)
                {
                    EntityOperators.MeshUtility.SolidTrianglesAndPoints(ent as Solid, out var smts, out var spts, out _, true);
                    if (smts == null || smts.Count == 0 || spts == null || spts.Count == 0)
                    {
                        continue;
                    }
                    // Indices are offset by the current point count before appending. Example:
                    // with 6 points already stored, triangle (0,1,2) of this solid becomes
                    // (6,7,8).
                    var ipt = pts.Count;
                    foreach (var smt in smts)
                    {
                        mts.Add(new IndexTriangle(smt.V1 + ipt, smt.V2 + ipt, smt.V3 + ipt));
                    }
                    pts.AddRange(spts);
                }
                else if (ent is Mesh)
                {
                    var smts = (ent as Mesh).Triangles;
                    var spts = (ent as Mesh).Vertices;
                    if (smts == null || smts.Length == 0 || spts == null || spts.Length == 0)
                    {
                        continue;
                    }
                    var ipt = pts.Count;
                    foreach (var smt in smts)
                    {
                        mts.Add(new IndexTriangle(smt.V1 + ipt, smt.V2 + ipt, smt.V3 + ipt));
                    }
                    pts.AddRange(spts);
                }
            }

            if (pts == null || pts.Count == 0 || mts == null || mts.Count == 0)
            {
                return false;
            }

            var msh = EntityOperators.MeshUtility.CleanMesh(pts, mts, true);

            if (msh == null) return false;

            // Every triangle index is mapped to the value 0 before the intersection run.
            var tongue_inter_dict = new KeyedHashset<int, int>();
            for (int i = 0; i < msh.Triangles.Length; i++)
                tongue_inter_dict.Add(i, 0);

            // RunHybrid runs in Once mode on the cleaned mesh; a failed run makes the whole method
            // return false.
            if (!CM2Util.Intersect.RunHybrid(msh.Triangles, out var triBlade_tris, msh.Vertices, out var triBlade_pts, tongue_inter_dict, out var _, new IntersectSettings(IntersectSettings.Mode.Once), out _, out _, null))
                return false;

            // The intersected triangles are split into disjoint meshes; success needs at least one
            // of them.
            ms = EntityOperators.MeshUtility.Tri.FindDisjoint(new Mesh(triBlade_pts, triBlade_tris));
            return (ms != null && ms.Any());
        }

        /// <summary>
        /// Needs at least two points, otherwise planeMesh is null. The points are placed at maxZVal
        /// and extruded by minZVal minus maxZVal. Example: minZVal 0 and maxZVal 5 give the vector
        /// (0,0,-5).
        /// </summary>
        public static void Extrude2DSurfaceFromPoints(List<Point2D> inputPts, double minZVal, double maxZVal, out Mesh planeMesh)
        {
            if (null == inputPts || inputPts.Count < 2)
            {
                planeMesh = null;
                return;
            }

            var pPts = new List<Point3D>(inputPts.Count);
            for (int i = 0; i < inputPts.Count; i++)
            {
                pPts.Add(new Point3D(inputPts[i].X, inputPts[i].Y, maxZVal));
            }

            var vct = new Vector3D(0, 0, minZVal - maxZVal);
            // When both heights are equal the extrusion vector would be zero, so a depth of one
            // unit downward is used instead.
            if (Math.Abs(maxZVal - minZVal) < double.Epsilon) vct.Z = -1;

            var pPath = new LinearPath(pPts);

            // Any exception from ExtrudeAsMesh is caught and reported as a null mesh.
            try
            {
                planeMesh = pPath.ExtrudeAsMesh(vct, 0, Mesh.natureType.Smooth);
            }
            catch
            {
                planeMesh = null;
            }
        }

        /// <summary>
        /// Returns the zero vector when vec's length is not above machine epsilon. The result is
        /// not normalized, and its length is the length of vec times the sine of its angle to the
        /// chosen axis.
        /// </summary>
        public static Vector3D getSomePerpendicular(Vector3D vec)
        {
            var ret = new Vector3D(0, 0, 0);
            if (2.220446049250313e-16 < vec.Length)
            {
                var lenVec = Vector3D.AxisX;
                ret = Vector3D.Cross(vec, lenVec);
                // The ratio equals the squared sine of the angle between vec and the X axis; when
                // it is near zero, vec is almost parallel to X and the Y axis is used instead.
                // Example: (1,0,0) crossed with Y gives (0,0,1).
                if (ret.LengthSquared / vec.LengthSquared < 2.220446049250313e-16)
                {
                    lenVec = Vector3D.AxisY;
                    ret = Vector3D.Cross(vec, lenVec);
                }
            }

            return ret;
        }

        /// <summary>
        /// Non-planar curves always return false. When sample_length is not positive, the curve is
        /// sampled every hundredth of its length, the samples are projected into the plane's 2D
        /// coordinates and tested as a polygon.
        /// </summary>
        public static bool IsPlanarPolygonSelfIntersecting(ICurve c, double sample_length = -1)
        {
            var tolerance = getTolerance(c);
            if (c.IsPlanar(tolerance, out var plane1))
            {
                if (sample_length <= 0) sample_length = c.Length() / 100;
                var p2ds = new List<Point2D>();
                foreach (var pt in c.GetPointsByLengthPerSegment(sample_length))
                {
                    p2ds.Add(plane1.Project(pt));
                }
                return Utility.IsPolygonSelfIntersecting(p2ds);

            }
            return false;
        }

        /// <summary>
        /// Null polylines and those with fewer than four vertices return false.
        /// </summary>
        public static bool IsSelfIntersecting(Polyline2 poly)
        {
            if(poly == null)
            {
                return false;
            }
            if(poly.Vertices.Count < 4)
            {
                return false;
            }

            Point3D p1 = new Point3D();
            Point3D p2 = new Point3D();
            double a, b;
            int lastidx = poly.Vertices.Count - 1;
            // Segment i runs from vertex i to i+1 and is compared only with segments that start at
            // least two vertices later, so neighbours that share a vertex are not tested.
            for(int i = 0; i < lastidx; i++)
            {
                for(int j = i + 2; j<poly.Vertices.Count; j++)
                {
                    // For the last vertex the pairing wraps to vertex 0, and the inner loop stops
                    // there unless the last vertex equals the first.
                    int crossidx = j < lastidx ? j + 1 : 0;
                    //eliminate same vertex cross condition:
                    if(crossidx == 0 && poly.Vertices[lastidx] != poly.Vertices[0])
                    {
                        break;
                    }
                    if (LineLineIntersect3D(poly.Vertices[i], poly.Vertices[i + 1], poly.Vertices[j], 
                        poly.Vertices[crossidx], out p1, out p2, out a, out b))
                    {
                        // Only crossings strictly inside both segments count; meeting at an
                        // endpoint does not.
                        if (a > 0 && a < 1 && b > 0 && b < 1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// All vertices are projected onto vertical_plane and kept as 3D points on it; triangles
        /// whose direction n, built from their three corners, is orthogonal to the plane's Z axis
        /// are left out. The result is true when ss.Count divided by the number of kept triangles
        /// is above percent_tolerance. Example: 30 of 200 gives 0.15, which is above 0.1.
        /// </summary>
        public static bool IsBackwardsFolding(Mesh mesh, Plane vertical_plane, double percent_tolerance)
        {
            IList<Point3D> project_onto_plane(Mesh g, Plane plane) => g.Vertices.Select(pt => plane.PointAt(plane.Project(pt))).ToArray();

            // Intersection runs in Once mode with a custom tolerance of 1e-6.
            var settings = new IntersectSettings(IntersectSettings.Mode.Once)
            {
                ToleranceOption = IntersectSettings.ToleranceOptions.Custom,
                Tol = 1e-6
            };

            var vals = project_onto_plane(mesh, vertical_plane);
            var mts = mesh.Triangles.Where(t =>
            {
                var vs = mesh.Vertices;
                var n = new Vector3D(vs[t.V1], vs[t.V2], vs[t.V3]);
                n.Normalize();
                return !Vector3D.AreOrthogonal(vertical_plane.AxisZ, n);
            }).ToArray();

            // If no projected triangles intersect, the result is false without computing the
            // ratio.
            if (!Intersect.IsAnyTriangleIntersecting(mts, vals, out var ss, settings, null))
            {
                return false;
            }

            var percentage_intersect = (double)ss.Count / mts.Count();

            if (percentage_intersect > percent_tolerance)
            {
                return true;
            }

            return false;
        }
    }
}
