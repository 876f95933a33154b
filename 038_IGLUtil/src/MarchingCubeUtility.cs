using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;

namespace IGLUtil {
    /// <summary>
    /// Exposes a Marching cube reconstruction approach to a STL Eyeshot Mesh using libigl.
    /// </summary>
    public static class MarchingCubeUtility {
        #region Methods

        /// <summary>
        /// Generates a watertight version of a non-manifold entity.
        ///
        /// Passed entity (Mesh) should be a triangulation of type STL. Output will also be a triangulated Mesh entity, but of type Solid (watertight).
        /// </summary>
        /// <param name="mesh">Input STL Eyeshot Mesh</param>
        /// <param name="partition">Partition in X,Y,Z for marching cubes</param>
        /// <param name="processed">Watertight Solid</param>
        /// <returns>Marching cubes reconstruction pass or fail</returns>
        public static bool Reconstruct(Mesh mesh, int partition, out Mesh processed) {
            // Set before any early return so callers never see a stale mesh on failure.
            processed = null;
            if (mesh == null) {
                return false;
            }

            var iglInterop = new IGL_Interop.MarchingCubeInterop();

            // This interop takes triangles first, then vertices. The closest-point interop takes
            // them in the opposite order, so keep each call matching its own interop.
            iglInterop.SetMesh(
                    mesh.Triangles?.Serialize(),
                    mesh.Vertices?.Serialize());

            if (!iglInterop.Process(partition)) {
                return false;
            }

            // The native side reports counts of triangles and vertices, so the flat buffers hold
            // three ints per triangle and three doubles per vertex. For example, 100 triangles and
            // 52 vertices need 300 ints and 156 doubles.
            var fCount = iglInterop.NumTriangles() * 3;
            var vCount = iglInterop.NumVertices() * 3;
            var faces = new int[fCount];
            var verts = new double[vCount];

            iglInterop.GetMesh(faces, verts);

            var facesDeserialized = faces.Deserialize();
            var vertsDeserialized = verts.Deserialize();

            // The result is only a success when cleanup produces a mesh.
            processed = MeshUtility.CleanMesh(vertsDeserialized, facesDeserialized, true);

            return processed != null;
        }

        #endregion
    }
}
