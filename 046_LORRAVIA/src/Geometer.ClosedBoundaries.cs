using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using IGL_Interop;
using EntityOperators;
using EntityOperators.Map;
using IGLUtil;
using Dallatix.RTree;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public static partial class Geometer
    {
        private class TrianglesAdjacentToEdge
        {
            public int triangle0;
            public bool orientation0;
            public int triangle1;
            public bool orientation1;
            public TrianglesAdjacentToEdge()
            {
                this.triangle0 = -1;
                this.triangle1 = -1;
            }
        }

        /// <summary>
        /// Calculates the intersection curves of all input meshes.
        /// </summary>
        /// <param name="ims">A reference to a the list of meshes to calculate intersection curves for.</param>
        /// <returns>List of LinearPaths</returns>
        public static List<LinearPath> IntersectionCurves(IReadOnlyList<Mesh> ims)
        {
            // Fewer than two meshes cannot intersect, so null is returned rather than an empty
            // list; every failure below also returns null.
            if (ims == null || ims.Count < 2)
            {
                return null;
            }

            List<IndexTriangle> concatTris;
            List<Point3D> concatPts;
            KeyedHashset<int, int> concatIDToInput;
            if (!Misc.CleanConcat(ims, out concatTris, out concatPts, out concatIDToInput))
            {
                return null;
            }

            // Offset points to the bounding box centre
            Point3D centroid = Misc.GetBoundingBoxCentre(concatPts);
            if (centroid != null)
            {
                // Points are shifted so the bounding box centre sits at the origin before the
                // intersection runs, and shifted back by the same centroid afterwards; both shifts
                // must use the same centroid or the output vertices end up displaced.
                concatPts = concatPts.Select(pt => pt - centroid).ToList();
            }

            // Run the IGL
            List<IndexTriangle> intersectedConcatTris;
            List<Point3D> intersectedConcatVertices;
            KeyedHashset<int, int> concatIDToIntersectionID;
            if (!Intersect.RunIGL(concatTris, out intersectedConcatTris, concatPts, out intersectedConcatVertices, concatIDToInput, out concatIDToIntersectionID, null))
            {
                return null;
            }

            // Offset back to the original positioning
            if (centroid != null)
            {
                // This runs only when the forward shift ran, so the output vertices share the
                // coordinate frame of the input meshes.
                intersectedConcatVertices = intersectedConcatVertices.Select(pt => pt + centroid).ToList();
            }

            // Inverse the mapping
            Dictionary<int, HashSet<int>> outputToInput = Misc.IdxToColour(concatIDToIntersectionID);
            if (outputToInput == null)
            {
                return null;
            }
            
            // Get the map of edge -> adjacent triangles
            Dictionary<(int, int), HashSet<int>> edges2Tri = MeshUtility.Edge.EdgeToMTMap(intersectedConcatTris);
            if (edges2Tri == null)
            {
                return null;
            }

            // An edge is kept as an intersection edge when at least three output triangles share
            // it and those triangles come from two or more input meshes; an edge shared by only
            // two triangles is ordinary surface.
            HashSet<(int,int)> innerEdges = new HashSet<(int, int)>();
            HashSet<int> allInputsIDs = new HashSet<int>();
            foreach (var edgeToTris in edges2Tri)
            {
                var thisEdge = edgeToTris.Key;
                var adjTris = edgeToTris.Value;
                if (!MeshUtility.IsInvalid(thisEdge) && adjTris != null && adjTris.Count >= 3)
                {
                    // The set is reused across edges, so it must be cleared first or inputs from
                    // earlier edges would count towards this one.
                    allInputsIDs.Clear();
                    foreach (var triID in adjTris)
                    {
                        if (outputToInput.TryGetValue(triID, out HashSet<int> inputs))
                        {
                            foreach (var input in inputs)
                            {
                                allInputsIDs.Add(input);
                            }
                        }
                    }
                    if (allInputsIDs.Count >= 2)
                    {
                        innerEdges.Add(thisEdge);
                    }
                }
            }

            // Use a set of tris with elements belonging to two or more input geometries
            // to mitigate non-manifold contours.
            HashSet<int> useTris = new HashSet<int>();
            foreach (var kvp in outputToInput)
            {
                var tri = kvp.Key;
                var inputs = kvp.Value;
                if (inputs != null && inputs.Count >= 2)
                {
                    useTris.Add(tri);
                }
            }

            // Boundary edges of the overlap triangles are added to the edges found above; a failed
            // contour search is not fatal and only the earlier edges are used.
            if (MeshUtility.Edge.GetContourEdges(intersectedConcatTris.SubSet(useTris), out HashSet<(int, int)> boundaryEdges))
            {
                foreach (var contourEdge in boundaryEdges.Where(e => !MeshUtility.IsInvalid(e)))
                {
                    innerEdges.Add(contourEdge);
                }
            }

            // Find the contours at the intersected points
            List<List<int>> contours = MeshUtility.Edge.FindContours(innerEdges, false);

            // A null contours can occur if there is no intersection
            if (contours == null || contours.Count == 0)
            {
                return null;
            }

            // Create the linear paths
            List<LinearPath> outPaths = new List<LinearPath>();

            // Contours with fewer than two points are skipped because a path needs at least two
            // vertices; the result can therefore be an empty list even when contours were found.
            foreach (var contour in contours.Where(contour => contour != null))
            {
                var linePts = intersectedConcatVertices.SubSet(contour);

                if (linePts != null && linePts.Count >= 2)
                {
                    LinearPath linearPath = new LinearPath(linePts);
                    outPaths.Add(linearPath);
                }
            }

            return outPaths;
        }

        /// <summary>
        /// Given an open triangle mesh, return linear paths of all the closed boundaries found in the mesh
        /// </summary>
        /// <param name="mesh">The mesh to find closed boundaries on</param>
        /// <returns>A list of paths</returns>
        public static IList<LinearPath> FindClosedBoundaries(Mesh mesh)
        {
            if(mesh?.Triangles == null)
            {
                throw new ArgumentNullException("Triangles cannot be null");
            }
            if(!mesh.Triangles.Any())
            {
                throw new ArgumentException("mesh must have at least one triangle");
            }

            var boundaries = new List<LinearPath>();

            // Find mesh in case there are more than one boundaries
            var wns = MeshUtility.Tri.FindDisjoint(mesh);

            foreach (var part in wns)
            {
                if (!MeshUtility.Edge.GetContourEdges(part.Triangles, out HashSet<(int, int)> boundaryEdges))
                {
                    throw new InvalidOperationException("Error finding contour edges from mesh");
                }

                // Find edges forming cycles. Each cycle is a boundary
                var boundaryPtIDs = GraphAlgo.FindCycles(boundaryEdges);
                foreach (var ptIDs in boundaryPtIDs)
                {
                    // Cycle vertex ids index into the part's own vertex list, not the original
                    // mesh's.
                    var vertices = ptIDs.Select(vertex_id => part.Vertices[vertex_id]).ToArray();
                    CollectionUtil.AddRange(boundaries, new[] { new LinearPath(vertices) });
                }
            }

            return boundaries;
        }

        /// <summary>
        /// For each point in the mesh, query the point against the provided winding number class
        /// </summary>
        /// <param name="windingNumber">The winding number to be queried</param>
        /// <param name="meshTriangles">The mesh triangles to be queried</param>
        /// <param name="meshPoints">Vertex positions corresponding to the triangles</param>
        internal static List<IndexTriangle> GetInsidePoints(CM2Util.Boolean.IsInsideVolumeCheck windingNumber, IList<IndexTriangle> meshTriangles, IList<Point3D> meshPoints)
        {
            // Either list being empty returns null rather than an empty list; a null argument
            // throws here.
            if (!meshTriangles.Any() || !meshPoints.Any())
            {
                return null;
            }

            // Each triangle is tested by its centroid, the mean of its three vertices, so a
            // triangle that straddles the volume's surface is classed by its centre alone. For
            // example, vertices (0,0,0), (3,0,0) and (0,3,0) give (1,1,0).
            var meshPointsToQuery = meshTriangles.Select(meshTriangle => CustomVector.Average(new[] { meshPoints[meshTriangle.V1], meshPoints[meshTriangle.V2], meshPoints[meshTriangle.V3] })).ToArray();
            if (!meshPointsToQuery.CreateQueryData(out QueryDataInterop meshPointsToQueryData) ||
                !windingNumber.Run(meshPointsToQueryData) ||
                !windingNumber.QueryPointsOf(WindingNumberBase.Side.Inside, out List<int> insideMeshIDs) ||
                !insideMeshIDs.Any())
            {
                return null;
            }

            // Inside ids are positions in the query array, which has one entry per triangle in
            // order, so they index straight into meshTriangles.
            return meshTriangles.SubSet(insideMeshIDs);
        }

        /// <summary>
        /// Builds an axis-aligned 3D box around the triangle, padded by eps on every side so that
        /// flat or touching triangles still overlap in spatial index searches. For example, x
        /// values 1, 4 and 2 with eps 1e-6 give xmin 0.999999 and xmax 4.000001.
        /// </summary>
        internal static Rectangle GetRTreeRectangle(IndexTriangle mt, IList<Point3D> pts, double eps = 1e-06)
        {
            // X and Y are read through the 2D casts and Z from the 3D points; together they cover
            // all three axes.
            Point2D v0 = (Point2D)pts[mt.V1];
            Point2D v1 = (Point2D)pts[mt.V2];
            Point2D v2 = (Point2D)pts[mt.V3];
            Point3D v0_z = pts[mt.V1];
            Point3D v1_z = pts[mt.V2];
            Point3D v2_z = pts[mt.V3];
            double xmin = Math.Min(Math.Min(v0.X, v1.X), v2.X) - eps;
            double xmax = Math.Max(Math.Max(v0.X, v1.X), v2.X) + eps;
            double ymin = Math.Min(Math.Min(v0.Y, v1.Y), v2.Y) - eps;
            double ymax = Math.Max(Math.Max(v0.Y, v1.Y), v2.Y) + eps;
            double zmin = Math.Min(Math.Min(v0_z.Z, v1_z.Z), v2_z.Z) - eps;
            double zmax = Math.Max(Math.Max(v0_z.Z, v1_z.Z), v2_z.Z) + eps;
            return new Rectangle(xmin, ymin, xmax, ymax, zmin, zmax);
        }

        /// <summary>
        /// For each point in the mesh subject, query the point against the provided winding number class
        /// </summary>
        /// <param name="windingNumber">The winding number to be queried</param>
        /// <param name="meshTriangles">The mesh subject triangles to be queried</param>
        /// <param name="meshPoints">The mesh subject points to be queried</param>
        internal static List<IndexTriangle> GetInsidePoints_Selective(CM2Util.Boolean.IsInsideVolumeCheck windingNumber, IList<IndexTriangle> meshTriangles, IList<Point3D> meshPoints)
        {
            if (!meshTriangles.Any() || !meshPoints.Any())
            {
                return null;
            }

            // Each triangle is tested by its centroid, so a triangle crossing the surface counts
            // as inside only when its centre is.
            var meshPointsToQuery = meshTriangles.Select(meshTriangle => CustomVector.Average(new[] { meshPoints[meshTriangle.V1], meshPoints[meshTriangle.V2], meshPoints[meshTriangle.V3] })).ToArray();
            if (!meshPointsToQuery.CreateQueryData(out QueryDataInterop meshPointsToQueryData) ||
                !windingNumber.Run(meshPointsToQueryData) ||
                !windingNumber.QueryPointsOf(WindingNumberBase.Side.Inside, out List<int> insideMeshIDs) ||
                !insideMeshIDs.Any())
            {
                return null;
            }

            // Inside ids follow the triangle order of the query array, so they select triangles
            // directly.
            return meshTriangles.SubSet(insideMeshIDs);
        }
    }
}
