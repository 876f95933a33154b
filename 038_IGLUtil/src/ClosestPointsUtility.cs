using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;
namespace IGLUtil {
    /// <summary>
    /// Exposes multiple closest point approaches from libigl
    /// </summary>
    public static class ClosestPointsUtility {
        #region Methods

        /// <summary>
        /// Compute the signed distance between a mesh and an array of query points. (Distances are positive away from outwards faces and negative otherwise). 
        /// </summary>
        /// <param name="mesh">An eyeshot mesh</param>
        /// <param name="query_points">An arra of eyeshot points to compute the signed distance to mesh</param>
        /// <param name="signed_distances">Returned array of signed distances for each query point</param>
        /// <returns>True if operation was success</returns>
        public static bool ComputeSignedDistance(Mesh mesh, IList<Point3D> query_points, out double[] signed_distances) {
            signed_distances = null;
            // A null or empty point list fails early and leaves the out value null.
            if (mesh == null || query_points == null || !query_points.Any()) {
                return false;
            }

            // Each call builds a fresh interop and loads the mesh again, so nothing carries over
            // between queries.
            var iglInterop = new IGL_Interop.ClosestPointsInterop();

            // This interop takes vertices first, then triangles, which is the reverse of the
            // marching cube interop.
            iglInterop.SetMesh(
                    mesh.Vertices?.Serialize(),
                    mesh.Triangles?.Serialize());

            if (!iglInterop.ComputeSignedDistance(query_points.Serialize())) {
                return false;
            }

            // One distance per query point. The native side writes into this caller-allocated
            // buffer, so it must be sized before GetSignedDistance.
            signed_distances = new double[query_points.Count];

            iglInterop.GetSignedDistance(signed_distances);

            return signed_distances.Length == query_points.Count;
        }

        /// <summary>
        /// Finds the closest points on mesh
        /// </summary>
        /// <param name="mesh">An eyeshot mesh</param>
        /// <param name="query_points">An array of eyeshot points</param>
        /// <param name="closest_points">Returned points from mesh that are closest</param>
        /// <returns>True if operation was success</returns>
        public static bool FindClosestPoints(
                Mesh mesh,
                IList<Point3D> query_points,
                out IList<Point3D> closest_points) {
            closest_points = null;
            if (mesh == null || query_points == null || !query_points.Any()) {
                return false;
            }

            var iglInterop = new IGL_Interop.ClosestPointsInterop();

            iglInterop.SetMesh(
                    mesh.Vertices?.Serialize(),
                    mesh.Triangles?.Serialize());
            
            if (!iglInterop.ComputeClosestPoints(query_points.Serialize())) {
                return false;
            }

            // Three doubles per query point, in x, y, z order. For example, 4 points need 12
            // doubles, which deserialize back into 4 points.
            var closestPointsSerialized = new double[query_points.Count * 3];
            
            iglInterop.GetClosestPoints(closestPointsSerialized);

            closest_points = closestPointsSerialized.Deserialize();

            // Fails if deserialization yields a different number of points than were queried.
            return closest_points.Count == query_points.Count;
        }

        /// <summary>
        /// Finds triangles on mesh that are closest to query points
        /// </summary>
        /// <param name="mesh">An eyeshot mesh</param>
        /// <param name="query_points">An array of eyeshot points</param>
        /// <param name="closest_triangles">Return indices of triangles of mesh that are closest</param>
        /// <returns>True if operation was success</returns>
        public static bool FindClosestTriangles(
                Mesh mesh,
                IList<Point3D> query_points,
                out IList<int> closest_triangles) {
            closest_triangles = null;
            if (mesh == null || query_points == null || !query_points.Any()) {
                return false;
            }

            var iglInterop = new IGL_Interop.ClosestPointsInterop();

            iglInterop.SetMesh(
                    mesh.Vertices?.Serialize(),
                    mesh.Triangles?.Serialize());
            
            // The triangle indices come out of the same closest-point computation, so
            // ComputeClosestPoints must run before GetTriangleIndex.
            if (!iglInterop.ComputeClosestPoints(query_points.Serialize())) {
                return false;
            }
            
            // One triangle index per query point, indexing into the mesh's triangle list.
            var closestTriSerialized = new int[query_points.Count];

            iglInterop.GetTriangleIndex(closestTriSerialized);

            // The int array is returned directly as the list, so no copy is made.
            closest_triangles = closestTriSerialized;

            return closest_triangles.Count == query_points.Count;
        }

        #endregion Methods
    }
}
