using CM2Interop;
using CM2Util;
using static CM2Util.Boolean;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using IGLUtil;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static EntityOperators.MeshUtility;

namespace LORRAVIA
{
    /// <summary>
    /// Contains static class methods that calculate geometric properties....
    /// </summary>
    public static partial class Geometer
    {
        /// <summary>
        /// Determines the intersections between surfaces.
        /// </summary>
        /// <param name="surface1">The surface1.</param>
        /// <param name="surface2">The surface2.</param>
        /// <param name="paths">The paths.</param>
        /// <returns></returns>
        public static bool GetIntersectionsBetweenSurfaces(Mesh surface1, Mesh surface2, out List<LinearPath> paths)
        {
            paths = new List<LinearPath>();
            SurfaceImprinter im = new SurfaceImprinter();

            // Both surfaces are concatenated into one triangle and point list. Each input keeps
            // its own colour so the imprinter can tell which surface a triangle came from.
            Misc.Concat(new List<Mesh> { surface1, surface2 }, out List<IndexTriangle> allTriangles, out List<Point3D> allPoints, out KeyedHashset<int, int> allColours);

            im.SetMesh(allTriangles, allPoints, allColours);
            im.Run();

            if (im.ImprintedEdges.Count > 0)
            {
                // Compute intersection contours
                List<List<int>> contours = Edge.FindContours(im.ImprintedEdges, false);

                // Imprinted edges that form no contour give false even though the imprinter found
                // edges.
                if (contours == null || contours.Count == 0)
                    return false;

                // Create linear paths
                if (paths == null)
                    paths = new List<LinearPath>(contours.Count);

                foreach (List<int> contour in contours)
                {
                    LinearPath path = new LinearPath(contour.Count);

                    for (int i = 0; i < contour.Count; i++)
                    {
                        // Contour entries index the imprinter's output points (OPts), not the
                        // input points, because imprinting adds new vertices along the
                        // intersection.
                        path.Vertices[i] = im.OPts.ElementAt(contour[i]);
                    }

                    paths.Add(path);
                }
            }

            // Returns false, with an empty list, when the surfaces do not touch.
            return paths.Count > 0;
        }

        /// <summary>
        /// Obsolete. Use <see cref="RFCIntersection.ray_triangle"/>
        /// </summary>
        /// <param name="o"></param>
        /// <param name="r"></param>
        /// <param name="mt"></param>
        /// <param name="pts"></param>
        /// <param name="x"></param>
        /// <param name="parallel_eps"></param>
        /// <param name="dist_eps"></param>
        /// <param name="uv_eps"></param>
        /// <returns></returns>
        [Obsolete("Being replaced by RFCIntersection.ray_triangle")]
        public static bool LineTriangleIntersection(Point3D o, Vector3D r, IndexTriangle mt, IList<Point3D> pts, out Point3D x, 
            double parallel_eps = 1e-06,
            double dist_eps = 0d,
            double uv_eps = 1e-06)
        {
            x = null;

            // Check validity
            if (o == null || r == null || mt == null || pts == null || !pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                return false;

            // Retrieve triangle
            Vector3 v0 = pts[mt.V1].to_vector3();
            Vector3 v1 = pts[mt.V2].to_vector3();
            Vector3 v2 = pts[mt.V3].to_vector3();

            // _____ Möller-Trumbore intersection algorithm

            // Find triangle edges
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;

            Vector3 d = r.to_vector3();
            Vector3 ov = o.to_vector3();

            // Cross product, Base perpendicular to ray
            Vector3 p = d.cross(e2);
            double det = e1.dot(p);

            // A determinant near zero means the ray is parallel to the triangle's plane, and
            // dividing by it would blow up. A ray lying in the plane is therefore reported as no
            // hit.
            if (Math.Abs(det) < parallel_eps)
                return false;

            // The barycentric range is widened by uv_eps on both sides so that rays hitting
            // exactly on an edge or vertex still count despite rounding. With uv_eps=1e-06 the
            // accepted range is [-0.000001, 1.000001].
            double min = -uv_eps, max = 1.0 + uv_eps;
            double inv_det = 1.0 / det;

            Vector3 T = ov - v0; // Triangle to ray origin vector
            double u = inv_det * T.dot(p);

            if (u < min || u > max)
                return false;

            Vector3 q = T.cross(e1);
            double v = inv_det * d.dot(q);

            // Only u + v is checked against the upper bound, because u alone was already bounded
            // above. Together with v >= min this keeps the point within the widened triangle.
            if (v < min || u + v > max)
                return false;

            double t = inv_det * e2.dot(q);
            // t is the distance along r in multiples of its length. With the default dist_eps of
            // 0, hits behind the origin and hits exactly at the origin are rejected, and x stays
            // null.
            if (t > dist_eps)
            {
                // The hit point is built from the original Point3D and Vector3D rather than the
                // Vector3 copies, so it is expressed in the caller's types.
                x = o + r * t;
            }

            return x != null;
        }

        /// <summary>
        /// Created for comparing intersection point against the <see cref="RFCIntersection.ray_triangle_and_collinear"/>
        /// </summary>
        /// <param name="o"></param>
        /// <param name="r"></param>
        /// <param name="v0"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        [Obsolete("Created for comparing intersection point against the RFCIntersection.ray_triangle_and_collinear")]
        public static bool LineTriangleIntersectionSlow(Point3D o, Vector3D r, Point3D v0, Point3D v1, Point3D v2, out Point3D x)
        {
            Point3D[] tri = new Point3D[] { v0, v1, v2 };
            Plane pla = new Plane(v0, v1, v2);

            // Calculate intersection
            if (!Utility.LinePlaneIntersection(o, o + r, pla.Equation, out x))
                return false;

            // Check that intersection point is in the direction of the ray.
            Vector3D o_to_x = new Vector3D(o, x);
            // A negative dot product means the plane hit lies behind the origin. Hits exactly at
            // the origin, where the dot product is zero, are accepted.
            if (Vector3D.Dot(r, o_to_x) < 0)
                return false;

            // Check that intersection point is within plane.
            List<Point3D> pts = tri.ToList();
            // The candidate point is appended as the fourth entry, so the triangle test sees the
            // three corners followed by the point to check.
            pts.Add(x);
            return RTreeUtility.ArePointsInTriangle(pts, pla, 1e-06);
        }

        /// <summary>
        /// Returns the normal of a triangle.
        /// </summary>
        /// <param name="triangle"></param>
        /// <param name="points"></param>
        /// <param name="n"></param>
        /// <param name="normalize"></param>
        /// <returns></returns>
        public static bool GetNormal(IndexTriangle triangle, IList<Point3D> points, out Vector3D n, bool normalize = true)
        {
            n = null;

            // Check validity
            if (triangle == null || points == null || !points.IsValidIndex(triangle.V1, triangle.V2, triangle.V3))
                return false;

            return Geometer.GetNormal(points[triangle.V1], points[triangle.V2], points[triangle.V3], out n, normalize);
        }

        /// <summary>
        /// Gets the normal of a triangle from 3 given points.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="n"></param>
        /// <param name="normalize"></param>
        /// <returns></returns>
        public static bool GetNormal(Point3D a, Point3D b, Point3D c, out Vector3D n, bool normalize = true)
        {
            bool result = Geometer.GetNormal(a, b, c, out double n0, out double n1, out double n2, normalize);

            if (result)
            { n = new Vector3D(n0, n1, n2); }
            else
            { n = null; }

            return result;
        }

        /// <summary>
        /// Gets the normal of a triangle from 3 given points.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="normalize"></param>
        /// <param name="n0"></param>
        /// <param name="n1"></param>
        /// <param name="n2"></param>
        /// <returns></returns>
        public static bool GetNormal(Point3D a, Point3D b, Point3D c, out double n0, out double n1, out double n2, bool normalize = true)
        {
            n0 = double.NaN; n1 = double.NaN; n2 = double.NaN;

            if (a == null || b == null || c == null)
                return false;

            return Geometer.GetNormal(a[0], a[1], a[2], b[0], b[1], b[2], c[0], c[1], c[2], out n0, out n1, out n2, normalize);
        }

        public static bool GetNormal(double a0, double a1, double a2,
          double b0, double b1, double b2,
          double c0, double c1, double c2, out double n0, out double n1, out double n2, bool normalize = true)
        {
            Cross(a0, a1, a2, // A
            b0, b1, b2, // B
            c0, c1, c2, // C
            out n0, out n1, out n2); // Cross product, not normalized

            // Normalize normal to magnitude 1
            return normalize ? Normalize(n0, n1, n2, out n0, out n1, out n2) : true;
        }

        public static void Cross(double a0, double a1, double a2, // Point/Vector A 
            double b0, double b1, double b2, // Point/Vector B
            double c0, double c1, double c2, // Point/Vector C
            out double n0, out double n1, out double n2)
        {
            // The normal comes from (A - B) x (A - C). For A=(0,0,0), B=(1,0,0), C=(0,1,0) the
            // edges are (-1,0,0) and (0,-1,0), giving (0,0,1). Swapping B and C flips the sign, so
            // the winding order of the points decides which way the normal faces.
            Geometer.Cross(a0 - b0, a1 - b1, a2 - b2, // Vector from B to A
                a0 - c0, a1 - c1, a2 - c2, // Vector from C to A
                out n0, out n1, out n2);
        }

        /// <summary>
        /// Returns the cross product of two vectors.
        /// </summary>
        /// <param name="a0"></param>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <param name="b0"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="c0"></param>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        public static void Cross(double a0, double a1, double a2, // Vector A
            double b0, double b1, double b2, // Vector B
            out double c0, out double c1, out double c2)
        {
            // Cross product
            // Calculation approach (Explained as a first year concept graphically)
            // https://www.youtube.com/watch?v=W8qdJ0bKub0

            c0 = a1 * b2 - a2 * b1;
            // Standard right-handed cross product. For a=(1,0,0) and b=(0,1,0) it gives c=(0,0,1).
            // Swapping the two vectors negates every component.
            c1 = a2 * b0 - a0 * b2;
            c2 = a0 * b1 - a1 * b0;
        }

        /// <summary>
        /// Returns the unitalized version of the vector.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool Normalize(double x, double y, double z, out double a, out double b, out double c)
        {
            a = x; b = y; c = z;

            double lenth = Geometer.GetLength(x, y, z);

            // The threshold equals double machine epsilon; any shorter vector, including the zero
            // vector from a degenerate triangle, returns false with a, b and c left as the
            // unscaled input instead of NaN.
            if (lenth < 2.220446049250313e-16)
                return false;

            a /= lenth;
            b /= lenth;
            c /= lenth;

            return true;
        }

        /// <summary>
        /// Gets the length of a line.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double GetLength(double x, double y, double z)
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// (UTILITY METHOD)
        /// Retrieved the unique points of the list and checks if the number of points are greater than or equal to the minimum number of point provided.
        /// </summary>
        /// <param name="pts">The points.</param>
        /// <param name="unique_pts">The unique_pts.</param>
        /// <param name="minimum">The minimum.</param>
        /// <returns></returns>
        public static bool GetUniquePointsAndCheckMinimum(IList<Point3D> pts, out List<Point3D> unique_pts, int minimum = 3)
        {
            unique_pts = null;
            if (pts == null)
                return false;
            unique_pts = Utility.GetUniqueVertices(pts);
            // Duplicates are removed before counting, so for example four points where two
            // coincide fail the default minimum of 3 only if fewer than three distinct points
            // remain.
            return unique_pts.Count >= minimum;
        }

        #region CalmeraGeologyTool_V2 Extended Functions

        /// <summary>
        /// Merges <see cref="Mesh"/> objects and combines them using IGL union function.
        /// </summary>
        /// <param name="meshesToMerge"></param>
        /// <returns></returns>
        public static Mesh MergeAndCombineMeshes(IEnumerable<Mesh> meshesToMerge)
        {
            if (meshesToMerge == null || !meshesToMerge.Any())
            {
                throw new ArgumentNullException("meshesToMerge", "Input cannot be null or zero.");
            }

            // A single mesh is returned as the same instance with no cleanup or union, so callers
            // receive their own object back.
            if (!meshesToMerge.Skip(1).Any())
            {
                return meshesToMerge.First();
            }

            Misc.Concat(meshesToMerge, out List<IndexTriangle> allTriangles, out List<Point3D> allPoints, out KeyedHashset<int, int> allColours);

            // Cleanup must run before the union. Returning null here means the combined geometry
            // could not be repaired.
            if (!Repair.BasicCleanUp(
                allTriangles, out allTriangles,
                allPoints, out allPoints,
                allColours, out KeyedHashset<int, int> pointColour, null, true, true, true))
            {
                return null;
            }

            // Colour triangles and invert them for igl
            int[] rgb = null;
            CM2Util.Intersect.OrderTrianglesByColour(allTriangles, out allTriangles, pointColour, out pointColour, out rgb);

            // Each colour maps back to the triangles of one input mesh. Only the first colour per
            // triangle is used, so mixed colours within a mesh are not represented.
            var allTriangleColours = pointColour.InverseMap(0); //NOTE: This assumes that all triangles of one mesh contain the same colour. Just grabs the first colour

            var triangleIndexTypeConv = allTriangles.Select(meshTriangle => new IndexTriangle(meshTriangle.V1, meshTriangle.V2, meshTriangle.V3)).ToArray();
            var pointPoint3Conv = allPoints.Select(meshPoint => new Point3D(meshPoint.X, meshPoint.Y, meshPoint.Z)).ToArray();

            if (!CM2Util.Intersect.RunIGL(triangleIndexTypeConv, out List<IndexTriangle> mInters, pointPoint3Conv, out List<Point3D> p_m, allTriangleColours, out KeyedHashset<int, int> newMInterColour, null, false, false))
            {
                return null;
            }
            HashSet<int> surfaceResultIndexes;
            // The result is accepted only when colour 1 is present in the output map. Otherwise
            // the whole merge returns null.
            if (!newMInterColour.TryGetValue(1, out surfaceResultIndexes))
            {
                return null;
            }

            return new Mesh(p_m, mInters);
        }

        /// <summary>
        /// Crops input mesh by checking against the 'hollowed' merged mesh. Parts of the mesh are also cropped based on the
        /// winding number system by generating a volume check instance for every input mesh. The cropped parts
        /// are then combined to form the final cropped mesh.
        /// </summary>
        /// <param name="mergedMesh"></param>
        /// <param name="preMergeMeshes"></param>
        /// <param name="meshToCrop"></param>
        /// <param name="croppedMesh"></param>
        /// <param name="numParts"></param>
        public static bool CropMesh(Mesh mergedMesh, IEnumerable<Mesh> preMergeMeshes, Mesh meshToCrop, out Mesh croppedMesh, int numParts = 32)
        {
            // A null or empty input throws. Any later failure returns false with croppedMesh left
            // null.
            if (mergedMesh == null || meshToCrop == null || preMergeMeshes == null || !preMergeMeshes.Any())
            {
                throw new ArgumentNullException("Input cannot be null or zero.");
            }

            croppedMesh = null;

            // Reset volume checks from input cutter list
            var preMergeMeshesWindingNumbers = new List<IsInsideVolumeCheck>();
            foreach (var input_cut_mesh in preMergeMeshes)
            {
                // A winding-number check is built for every cutter up front. A single cutter that
                // cannot be converted fails the whole crop.
                if (!input_cut_mesh.Convert(out IsInsideVolumeCheck cutter_wn, default(WindingNumberBase.Topology)))
                {
                    return false;
                }
                preMergeMeshesWindingNumbers.Add(cutter_wn);
            }

            var mergedMeshRTree = RTreeUtility.BuildTree(mergedMesh.Triangles, mergedMesh.Vertices);

            HashSet<int> mergedMeshIntersectionTriangleIDs = new HashSet<int>();

            // This filter also fills mergedMeshIntersectionTriangleIDs as a side effect. It must
            // run before that set is used to build the intersection subset below.
            List<IndexTriangle> meshToCropIntersectionTriangles = meshToCrop.Triangles
                .Where(t => TriangleIsCropIntersection(t)).ToList();

            // No intersection, return triangles that are in cut target if they are intersection free and are contained within the cutters, else return empty list
            if (!meshToCropIntersectionTriangles.Any())
            {
                List<IndexTriangle> containedCropMesh = new List<IndexTriangle>();
                foreach (var cutterWindingNumber in preMergeMeshesWindingNumbers)
                {
                    List<IndexTriangle> trianglesInCutter = ConstructTrianglesInMesh(cutterWindingNumber, meshToCrop.Triangles, meshToCrop.Vertices);
                    if (trianglesInCutter != null)
                    {
                        containedCropMesh.AddRange(trianglesInCutter);
                    }
                }
                // With no intersections, the result is only the triangles whose centroid lies
                // inside some cutter. Unused vertices are then dropped so the output mesh stays
                // compact.
                bool containedCropMeshFound = containedCropMesh != null && containedCropMesh.Any();
                if (containedCropMeshFound)
                {
                    if (!containedCropMesh.FilterOutUnusedVertices(meshToCrop.Vertices, out containedCropMesh, out List<Point3D> cleanPts, out int[] cc))
                    {
                        return false;
                    }

                    croppedMesh = cleanPts.CleanMesh(containedCropMesh, true); // Clean the pts and normalize
                }
                return containedCropMeshFound;
            }

            // Create the single merged mesh from the parts
            Mesh mergedMeshesTrianglesForIntersection = new Mesh(mergedMesh.Vertices,
                    mergedMesh.Triangles.SubSet(mergedMeshIntersectionTriangleIDs));
            // The tree given to the split indexes the triangles of that subset.
            var intersectionRTree = RTreeUtility.BuildTree(mergedMeshesTrianglesForIntersection.Triangles, mergedMeshesTrianglesForIntersection.Vertices);


            // Every task shares the same string as its lock. Each must receive the same instance
            // for mutual exclusion.
            var localLockObject = "LockObject"; // For async read-write access
            // The intersection work is split into numParts slices, and task i handles slice i.
            // Each slice yields its own mesh with its own vertex list.
            var tasks = Enumerable.Range(0, numParts).Select(i => Task.Factory.StartNew(() =>
            {
                // Constructs the intersection section for this thread part i
                Mesh constructedMesh = meshToCrop.GetIntersectionMeshTest(
                mergedMeshesTrianglesForIntersection, intersectionRTree,
                localLockObject, numParts, i, out bool intersectionRemains);

                // Not sure when this would happen
                if (!intersectionRemains || constructedMesh == null || !constructedMesh.Triangles.Any())
                {
                    return null;
                }

                // Check all winding numbers and construct a new mesh of trianlges
                List<IndexTriangle> combinedMesh = new List<IndexTriangle>(constructedMesh.Triangles.Length);
                // A triangle found inside several cutters is added once per cutter. Duplicates are
                // left for the final cleanup to remove.
                foreach (var cutterWindingNumber in preMergeMeshesWindingNumbers)
                {
                    List<IndexTriangle> trianglesInCutter = ConstructTrianglesInMesh(
                        cutterWindingNumber,
                        constructedMesh.Triangles.ToArray(), // constructedMesh will have both intersection and non intersection triangles
                        constructedMesh.Vertices);

                    if (trianglesInCutter != null)
                    {
                        combinedMesh.AddRange(trianglesInCutter);
                    }
                }
                return combinedMesh.Any() ? new Mesh(constructedMesh.Vertices, combinedMesh) : null;
            }
            )).ToArray();

            Task.WaitAll(tasks);

            var meshes = tasks.Select(t => t.Result)
                .WhereInstanced()
                .ToList();

            // Pre-compute mesh containedness and mark all finished triangles due to no intersection.
            var containedTriangles = new List<IndexTriangle>();
            foreach (var pre in preMergeMeshesWindingNumbers)
            {
                // Only triangles that crossed nothing are classified here, since intersecting ones
                // were already handled by the tasks above. Distinct then removes triangles counted
                // by more than one cutter.
                var containedSubset = meshToCrop.Triangles.Except(meshToCropIntersectionTriangles).ToArray();
                List<IndexTriangle> contained = ConstructTrianglesInMesh(pre, containedSubset, meshToCrop.Vertices);
                if (contained != null)
                {
                    containedTriangles.AddRange(contained);
                }
            }
            containedTriangles = containedTriangles.Distinct().ToList();

            if (containedTriangles != null && containedTriangles.Any())
            {
                meshes.Add(new Mesh(meshToCrop.Vertices, containedTriangles));
            }

            // Combine meshes together into whole
            Misc.Concat(meshes, out List<IndexTriangle> allTriangles, out List<Point3D> allPoints);
            // The pieces come from separate vertex lists. Cleanup merges their shared vertices and
            // removes duplicate triangles before the final mesh is built.
            Repair.BasicCleanUp(
                allTriangles, out allTriangles,
                allPoints, out allPoints,
                null, out KeyedHashset<int, int> newColours, //--- PRE CLEAN
                null, true, true, true);             //--- POST CLEAN

            if (allTriangles == null || allPoints == null)
            {
                return false;
            }

            return (croppedMesh = new Mesh(allPoints, allTriangles)) != null;

            // Constructs all triangles that are contained within the input mesh ie 'inside cutter'
            List<IndexTriangle> ConstructTrianglesInMesh(IsInsideVolumeCheck windingNumberCalculator, IndexTriangle[] triangles, IList<Point3D> points)
            {
                List<IndexTriangle> trianglesInsideMesh = new List<IndexTriangle>();

                // A triangle counts as inside when the winding number at its centroid puts the
                // centroid inside the cutter. Triangles spanning a boundary are therefore judged by
                // their centre alone. The centroids are queried in one run; the check is shared by
                // the parallel tasks, so a run holds it.
                Point3D[] centroids = triangles.Select(tri => tri.GeometricalCentroid(points)).ToArray();
                List<int> insideIds;
                lock (windingNumberCalculator)
                {
                    if (!windingNumberCalculator.QueryPointsOf(WindingNumberBase.Side.Inside, out insideIds, centroids))
                        insideIds = null;
                }
                if (insideIds != null)
                    trianglesInsideMesh.AddRange(insideIds.Select(id => triangles[id]));

                // Returns null rather than an empty list when nothing is inside, which is why
                // callers test for null.
                return trianglesInsideMesh.Any() ? trianglesInsideMesh : null;
            }

            bool TriangleIsCropIntersection(IndexTriangle tvert)
            {
                bool OverlapFilter(int index)
                {
                    IndexTriangle triangle = mergedMesh.Triangles[index];
                    if (triangle == null || !mergedMesh.Vertices.IsValidIndex(triangle.V1, triangle.V2, triangle.V3))
                    {
                        return false;
                    }

                    var thisTriangle = tvert;
                    var thisPoint = meshToCrop.Vertices;
                    if (thisTriangle == null || !thisPoint.IsValidIndex(thisTriangle.V1, thisTriangle.V2, thisTriangle.V3))
                        return false;


                    if (LORRAVIAIntersection.triangle_and_triangle(triangle, mergedMesh.Vertices, thisTriangle, thisPoint,
                        out var intersections, out var infinite_collinear))
                    {
                        // The merged-mesh triangle is recorded so that only triangles actually
                        // crossed are passed to the split step. The set is written while the
                        // filter runs.
                        mergedMeshIntersectionTriangleIDs.Add(index);
                        return true;
                    }

                    return false;

                }

                // The bounding box is swollen before the R-tree search so that triangles which
                // only touch at the box edge are still tested exactly.
                var box = tvert == null ? null : RTreeUtility.GetRTreeRectangle(tvert, meshToCrop.Vertices);
                bool overlapFound = box != null && mergedMeshRTree.Search(box.swell(), OverlapFilter) > 0;

                return overlapFound;
            }
        }

        /// <summary>
        /// Crops a surface to the part that lies inside a closed volume. Triangles that intersect the volume are
        /// split in parallel parts, the remaining triangles are kept when their centroid lies inside the volume.
        /// </summary>
        /// <param name="vol"></param>
        /// <param name="sur"></param>
        /// <param name="inside"></param>
        /// <param name="bw"></param>
        /// <param name="num_parts"></param>
        /// <returns></returns>
        public static bool SurfaceCropping(Mesh vol, Mesh sur, out Mesh inside, RFCBackgroundWorker bw = null, int num_parts = 32)
        {
            inside = null;

            // The volume must convert into a winding-number check, or the crop returns false
            // before any work is done.
            if (!vol.Convert(out IsInsideVolumeCheck vol_wn, default(WindingNumberBase.Topology)))
            {
                return false;
            }

            var vol_tree = RTreeUtility.BuildTree(vol.Triangles, vol.Vertices);

            HashSet<int> unique_vol_mtids = new HashSet<int>();

            // As a side effect this fills unique_vol_mtids, which the volume subset below depends
            // on, so the order of these steps matters.
            List<IndexTriangle> sur_intersected = sur.Triangles
                .Where(t => TriangleIntersectsVolume(t)).ToList();

            // No intersection, return the surface triangles that are inside the volume
            if (!sur_intersected.Any())
            {
                List<IndexTriangle> trianglesInside = TrianglesInsideVolume(vol_wn, sur.Triangles, sur.Vertices);
                bool insideFound = trianglesInside != null && trianglesInside.Any();
                if (insideFound)
                {
                    if (!trianglesInside.FilterOutUnusedVertices(sur.Vertices, out trianglesInside, out List<Point3D> cleanPts, out int[] cc))
                    {
                        return false;
                    }

                    inside = cleanPts.CleanMesh(trianglesInside, true); // Clean the pts and normalize
                }
                return insideFound;
            }

            Mesh vol_mesh_for_intersection = new Mesh(vol.Vertices,
                    vol.Triangles.SubSet(unique_vol_mtids));
            // The tree given to the split indexes the triangles of that subset.
            var vol_intersection_tree = RTreeUtility.BuildTree(vol_mesh_for_intersection.Triangles, vol_mesh_for_intersection.Vertices);

            var localLockObject = "LockObject"; // For async read-write access
            var tasks = Enumerable.Range(0, num_parts).Select(i => Task.Factory.StartNew(() =>
            {
                // Constructs the intersection section for this thread part i
                Mesh constructedMesh = sur.GetIntersectionMeshTest(
                vol_mesh_for_intersection, vol_intersection_tree,
                localLockObject, num_parts, i, out bool intersectionRemains);

                // A slice with nothing left to split contributes no mesh.
                if (!intersectionRemains || constructedMesh == null || !constructedMesh.Triangles.Any())
                {
                    return null;
                }

                List<IndexTriangle> trianglesInVolume = TrianglesInsideVolume(
                    vol_wn,
                    constructedMesh.Triangles.ToArray(),
                    constructedMesh.Vertices);

                return trianglesInVolume != null ? new Mesh(constructedMesh.Vertices, trianglesInVolume) : null;
            }
            )).ToArray();

            Task.WaitAll(tasks);

            var meshes = tasks.Select(t => t.Result)
                .WhereInstanced()
                .ToList();

            // Triangles without intersection that are inside the volume
            List<IndexTriangle> containedTriangles = TrianglesInsideVolume(vol_wn, sur.Triangles.Except(sur_intersected).ToArray(), sur.Vertices);
            if (containedTriangles != null && containedTriangles.Any())
            {
                meshes.Add(new Mesh(sur.Vertices, containedTriangles));
            }

            // Combine meshes together into whole
            Misc.Concat(meshes, out List<IndexTriangle> allTriangles, out List<Point3D> allPoints);

            // All pieces are merged and cleaned. The result reports whether a mesh was produced.
            return (inside = allPoints.CleanMesh(allTriangles, true)) != null;

            // Constructs all triangles whose centroid is inside the volume
            List<IndexTriangle> TrianglesInsideVolume(IsInsideVolumeCheck windingNumberCalculator, IndexTriangle[] triangles, IList<Point3D> points)
            {
                List<IndexTriangle> trianglesInsideVolume = new List<IndexTriangle>();

                // The centroids are queried in one run; the check is shared by the parallel tasks,
                // so a run holds it.
                Point3D[] centroids = triangles.Select(tri => tri.GeometricalCentroid(points)).ToArray();
                List<int> insideIds;
                lock (windingNumberCalculator)
                {
                    if (!windingNumberCalculator.QueryPointsOf(WindingNumberBase.Side.Inside, out insideIds, centroids))
                        insideIds = null;
                }
                if (insideIds != null)
                    trianglesInsideVolume.AddRange(insideIds.Select(id => triangles[id]));

                return trianglesInsideVolume.Any() ? trianglesInsideVolume : null;
            }

            bool TriangleIntersectsVolume(IndexTriangle tvert)
            {
                bool OverlapFilter(int index)
                {
                    IndexTriangle triangle = vol.Triangles[index];
                    if (triangle == null || !vol.Vertices.IsValidIndex(triangle.V1, triangle.V2, triangle.V3))
                    {
                        return false;
                    }

                    var thisTriangle = tvert;
                    var thisPoint = sur.Vertices;
                    if (thisTriangle == null || !thisPoint.IsValidIndex(thisTriangle.V1, thisTriangle.V2, thisTriangle.V3))
                        return false;

                    if (LORRAVIAIntersection.triangle_and_triangle(triangle, vol.Vertices, thisTriangle, thisPoint,
                        out var intersections, out var infinite_collinear))
                    {
                        // Records which volume triangles the surface crosses, so the split works
                        // against that subset only.
                        unique_vol_mtids.Add(index);
                        return true;
                    }

                    return false;
                }

                // Reports whether any volume triangle within the swollen box truly intersects this
                // surface triangle.
                var box = tvert == null ? null : RTreeUtility.GetRTreeRectangle(tvert, sur.Vertices);
                return box != null && vol_tree.Search(box.swell(), OverlapFilter) > 0;
            }
        }

        /// <summary>
        /// Splits the triangles of one part of the mesh that meet the cutter along the lines where
        /// they cross it. The triangles are taken in <paramref name="numParts"/> consecutive parts so
        /// that parts can run in parallel; this does part <paramref name="part"/>.
        /// </summary>
        /// <param name="mesh">Mesh whose triangles are split</param>
        /// <param name="cutter">Mesh the triangles are split against</param>
        /// <param name="cutterTree">Tree of the cutter's triangles, by their index in the cutter</param>
        /// <param name="lockObject">Object the parallel parts share; the split only reads the shared meshes and tree, so it takes no lock on it</param>
        /// <param name="numParts">Number of parts the triangles are divided into</param>
        /// <param name="part">The part to split, from 0</param>
        /// <param name="intersectionRemains">Whether any triangle of the part meets the cutter</param>
        /// <returns>The triangles of the part that meet the cutter, those that cross it replaced by
        /// the pieces on either side of the crossing; null when none meets it.</returns>
        public static Mesh GetIntersectionMeshTest(this Mesh mesh, Mesh cutter, RTree<int> cutterTree,
            object lockObject, int numParts, int part, out bool intersectionRemains)
        {
            intersectionRemains = false;
            if (mesh?.Triangles == null || mesh.Vertices == null || cutter?.Triangles == null || cutter.Vertices == null
                || cutterTree == null || numParts < 1 || part < 0 || part >= numParts)
                return null;

            var triangles = mesh.Triangles;
            var points = mesh.Vertices;
            int first = (int)((long)triangles.Length * part / numParts);
            int last = (int)((long)triangles.Length * (part + 1) / numParts);

            var outPoints = new List<Point3D>();
            var outTriangles = new List<IndexTriangle>();
            var pointIds = new Dictionary<Point3D, int>();
            int pointId(Point3D p)
            {
                if (!pointIds.TryGetValue(p, out int id))
                {
                    id = outPoints.Count;
                    outPoints.Add(p);
                    pointIds.Add(p, id);
                }
                return id;
            }

            for (int t = first; t < last; t++)
            {
                var tri = triangles[t];
                if (tri == null || !points.IsValidIndex(tri.V1, tri.V2, tri.V3))
                    continue;
                var box = RTreeUtility.GetRTreeRectangle(tri, points);
                if (box == null)
                    continue;

                bool meets = false;
                var cuts = new List<(Point3D, Point3D)>();
                foreach (int c in cutterTree.Intersects(box.swell()))
                {
                    var other = cutter.Triangles.IsValidIndex(c) ? cutter.Triangles[c] : null;
                    if (other == null || !cutter.Vertices.IsValidIndex(other.V1, other.V2, other.V3))
                        continue;
                    if (!LORRAVIAIntersection.triangle_and_triangle(tri, points, other, cutter.Vertices,
                        out var intersections, out var infinite_collinear))
                        continue;
                    meets = true;
                    // Coplanar overlaps and single touching points do not divide the triangle.
                    if (!infinite_collinear && intersections.Count == 2)
                        cuts.Add((intersections[0], intersections[1]));
                }
                if (!meets)
                    continue;
                intersectionRemains = true;

                var corners = new List<Point3D> { points[tri.V1], points[tri.V2], points[tri.V3] };
                foreach (var polygon in SplitConvexPolygon(corners, cuts))
                {
                    // Each convex piece keeps the triangle's winding and is fanned from its first corner.
                    for (int k = 1; k + 1 < polygon.Count; k++)
                    {
                        outTriangles.Add(new IndexTriangle(pointId(polygon[0]), pointId(polygon[k]), pointId(polygon[k + 1])));
                    }
                }
            }

            return outTriangles.Any() ? new Mesh(outPoints, outTriangles) : null;
        }

        /// <summary>
        /// Splits a planar convex polygon by the lines through the given segments lying in its
        /// plane. A piece is split only where the segment itself crosses it, so the pieces never
        /// straddle a segment. The pieces keep the polygon's winding.
        /// </summary>
        private static List<List<Point3D>> SplitConvexPolygon(List<Point3D> polygon, IEnumerable<(Point3D, Point3D)> segments)
        {
            var pieces = new List<List<Point3D>> { polygon };
            Vector3D normal = Vector3D.Cross(polygon[1] - polygon[0], polygon[2] - polygon[0]);
            if (normal.IsZero)
                return pieces;
            normal.Normalize();

            foreach (var (p, q) in segments)
            {
                Vector3D along = q - p;
                double length = along.Length;
                if (length <= 0)
                    continue;
                along.Normalize();
                // The splitting plane holds the segment and the polygon's normal.
                Vector3D side = Vector3D.Cross(along, normal);
                double eps = 1e-9 * Math.Max(1.0, length);

                var next = new List<List<Point3D>>(pieces.Count + 1);
                foreach (var piece in pieces)
                {
                    var distances = piece.Select(v => Vector3D.Dot(side, v - p)).ToArray();
                    if (!distances.Any(d => d > eps) || !distances.Any(d => d < -eps))
                    {
                        next.Add(piece);
                        continue;
                    }

                    var front = new List<Point3D>();
                    var back = new List<Point3D>();
                    var crossings = new List<Point3D>();
                    for (int i = 0; i < piece.Count; i++)
                    {
                        int j = (i + 1) % piece.Count;
                        double di = distances[i], dj = distances[j];
                        if (di >= -eps) front.Add(piece[i]);
                        if (di <= eps) back.Add(piece[i]);
                        if (Math.Abs(di) <= eps) crossings.Add(piece[i]);
                        if ((di > eps && dj < -eps) || (di < -eps && dj > eps))
                        {
                            var x = piece[i] + (piece[j] - piece[i]) * (di / (di - dj));
                            front.Add(x);
                            back.Add(x);
                            crossings.Add(x);
                        }
                    }

                    // The chord the line cuts through the piece must overlap the segment itself.
                    var along_chord = crossings.Select(x => Vector3D.Dot(along, x - p)).ToArray();
                    bool crossesSegment = along_chord.Length >= 2
                        && along_chord.Max() > eps && along_chord.Min() < length - eps;
                    if (!crossesSegment || front.Count < 3 || back.Count < 3)
                    {
                        next.Add(piece);
                        continue;
                    }
                    next.Add(front);
                    next.Add(back);
                }
                pieces = next;
            }
            return pieces;
        }

        #endregion
    }
}
