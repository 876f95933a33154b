using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace LORRAVIA.Imprinting
{
    /// <summary>
    /// Map each triangle from restored host to original host.
    /// </summary>
    public class ToHostMappingBuilder
    {
        private readonly Mesh _original;
        private readonly Mesh _restored;

        /// <summary>
        /// Key: the vertex from original mesh.
        /// Value: the index of the vertex in mesh.Vertices
        /// </summary>
        private readonly Dictionary<Point3D, int> _originalMeshVertexIndicesLookup = new Dictionary<Point3D, int>();
        private readonly Dictionary<IndexTriangle, int> _originalMeshTrianglesLookup = new Dictionary<IndexTriangle, int>();

        /// <summary>
        /// Key: the triangle that is intersected and restored with new vertices
        /// Value: the index of the mapped triangle on original mesh.
        /// </summary>
        public List<int> ToHostMapping { get; } = new List<int>();

        public ToHostMappingBuilder(Mesh original, Mesh restored)
        {
            _original = original;
            _restored = restored;

            // Dictionary.Add throws on a duplicate key, so the original mesh must not contain two
            // vertices with equal coordinates.
            for (int i = 0; i < _original.Vertices.Length; i++)
            {
                _originalMeshVertexIndicesLookup.Add(original.Vertices[i], i);
            }

            // Triangles with identical index order also throw here, so the original mesh must not
            // repeat a triangle.
            for (int i = 0; i < _original.Triangles.Length; i++)
            {
                _originalMeshTrianglesLookup.Add(original.Triangles[i], i);
            }
        }

        /// <summary>
        /// Throws rather than adding a placeholder, so a successful run yields exactly one entry
        /// per restored triangle.
        /// </summary>
        public void FindMappedTriangleOnOriginal(int restoredTriIdx)
        {
            if (!_restored.Triangles.ValidIndex(restoredTriIdx))
                throw new ArgumentOutOfRangeException("restoredTriIdx");

            IndexTriangle triOnRestored = _restored.Triangles[restoredTriIdx];
            int triIdxOnOriginal = FindMappedTriangleOnOriginal(triOnRestored);
            
            if (triIdxOnOriginal == -1)
                throw new Exception("Cannot find the mapped triangle from original mesh.");

            ToHostMapping.Add(triIdxOnOriginal);
        }

        /// <summary>
        /// Exact vertex matching is tried first; the geometric containment search only runs for
        /// triangles that gained new vertices.
        /// </summary>
        private int FindMappedTriangleOnOriginal(IndexTriangle triOnRestored)
        {
            if (AllVerticesMatched(triOnRestored, out int triIdxOnOriginal))
                return triIdxOnOriginal;

            return FindMappedImprintedTrianglesFromOrignal(triOnRestored);
        }

        /// <summary>
        /// Check if vertices from restored mesh's triangle can be found in the original mesh.
        /// </summary>
        /// <param name="triOnRestored"></param>
        /// <param name="triIdxOnOriginal"></param>
        /// <returns></returns>
        private bool AllVerticesMatched(IndexTriangle triOnRestored, out int triIdxOnOriginal)
        {
            triIdxOnOriginal = -1;
            
            // check if all three vertices have a vertex on original mesh.
            if (!TryFindVertexIndicesOnOriginal(triOnRestored, out int v1, out int v2, out int v3))
                return false;

            // The lookup key keeps the restored winding, so a rotated or flipped index order
            // misses and falls through to the scan below.
            IndexTriangle triOnOriginal = new IndexTriangle(v1, v2, v3);
            
            // if the vertex order is the same, return directly from the lookup
            if (_originalMeshTrianglesLookup.TryGetValue(triOnOriginal, out triIdxOnOriginal))
                return true;

            // if not, the vertices order doesn't play an important role in this case ->
            // check if a triangle in original mesh contains all three vertices
            for (int i = 0; i < _original.Triangles.Length; i++)
            {
                IndexTriangle tri = _original.Triangles[i];
                // Returns the first original triangle holding all three indices; with duplicate
                // vertex indices this could match a different triangle.
                if (UnOrderedTriangleMatched(tri, v1, v2, v3))
                {
                    triIdxOnOriginal = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find the indices on the original mesh of the three vertices of the restored mesh's triangle.
        /// </summary>
        /// <param name="triOnRestored"></param>
        /// <returns></returns>
        private bool TryFindVertexIndicesOnOriginal(IndexTriangle triOnRestored, out int v1, out int v2, out int v3)
        {
            v1 = v2 = v3 = -1;

            // Vertices are matched by exact Point3D equality, so a coordinate off by any rounding
            // is treated as new.
            return _originalMeshVertexIndicesLookup.TryGetValue(_restored.Vertices[triOnRestored.V1], out v1) &&
                   _originalMeshVertexIndicesLookup.TryGetValue(_restored.Vertices[triOnRestored.V2], out v2) &&
                   _originalMeshVertexIndicesLookup.TryGetValue(_restored.Vertices[triOnRestored.V3], out v3);
        }

        /// <summary>
        /// Check if each of the given vertex index is present in the triOnOriginal.
        /// </summary>
        /// <param name="triOnOriginal">the triangle on original mesh</param>
        /// <param name="v1">vertex 1's index.</param>
        /// <param name="v2">vertex 2's index.</param>
        /// <param name="v3">vertex 3's index.</param>
        /// <returns></returns>
        private bool UnOrderedTriangleMatched(IndexTriangle triOnOriginal, int v1, int v2, int v3)
        {
            // A triangle with repeated indices yields a set of fewer than three, which can still
            // contain all of v1, v2, v3 if they repeat too.
            HashSet<int> vertexIndicesOnOriginalTriangle = new HashSet<int>(triOnOriginal.ToArray());
            
            return vertexIndicesOnOriginalTriangle.Contains(v1) &&
                   vertexIndicesOnOriginalTriangle.Contains(v2) &&
                   vertexIndicesOnOriginalTriangle.Contains(v3);
        }

        /// <summary>
        /// Returns -1 when no original triangle contains the restored one; the first containing
        /// triangle wins.
        /// </summary>
        private int FindMappedImprintedTrianglesFromOrignal(IndexTriangle triOnRestored)
        {
            int mappedIndexOnOriginal = -1;
            Point3D pt1 = _restored.Vertices[triOnRestored.V1];
            Point3D pt2 = _restored.Vertices[triOnRestored.V2];
            Point3D pt3 = _restored.Vertices[triOnRestored.V3];

            // loop over all the triangles in original mesh
            for (int i = 0; i < _original.Triangles.Length; i++)
            {
                IndexTriangle testTriOnOriginal = _original.Triangles[i];
                Point3D ptOriginal1 = _original.Vertices[testTriOnOriginal.V1];
                Point3D ptOriginal2 = _original.Vertices[testTriOnOriginal.V2];
                Point3D ptOriginal3 = _original.Vertices[testTriOnOriginal.V3];

                // check if the three vertices from the triangle in original mesh can form a triangle
                // encapsulates a triangle from restored mesh.
                if (InsideTriangleChecker.InsideTargetTriangle(ptOriginal1,
                                                               ptOriginal2,
                                                               ptOriginal3,
                                                               pt1,
                                                               pt2,
                                                               pt3))
                {
                    mappedIndexOnOriginal = i;
                    break;
                }
            }

            return mappedIndexOnOriginal;
        }
    }
}
