/*
 * Gives each vertex of an edited mesh the texture coordinate of a nearby vertex on a reference
 * mesh. For each vertex it finds the closest reference triangle, picks the corner of that triangle
 * nearest to the vertex, and copies that corner's per-vertex coordinate. It returns false at the
 * first index that cannot be resolved.
 */
namespace LORRAVIA {
    using System.Collections.Generic;
    using System.Drawing;

    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using EntityOperators;
    using IGLUtil;

    public static class EditedGeometryTextureCoordinatesGenerator {
        public static bool TryGenerateTextureCoordinatesFromReferencedMesh(
            Mesh meshToProcess,
            Mesh referenceMesh,
            PointF[] refrenceTexCoords,
            out PointF[] texCoords) {

            // Allocated before any check, so on a false result the unfilled entries hold default
            // (0,0) points.
            texCoords = new PointF[meshToProcess.Vertices.Length];
            if (!ClosestPointsUtility.FindClosestTriangles(referenceMesh, meshToProcess.Vertices, out IList<int> closestTriangleIndices)) {
                return false;
            }

            for (int i = 0; i < meshToProcess.Vertices.Length; i++) {
                // Closest-triangle indices are read by position, one for each vertex of
                // meshToProcess.
                int processingTriangleIndex = closestTriangleIndices[i];
                if (!referenceMesh.Triangles.ValidIndex(processingTriangleIndex)) {
                    return false;
                }

                IndexTriangle triangle = referenceMesh.Triangles[processingTriangleIndex];
                int closestPointIndex = GetClosestPointFromTriangle(meshToProcess.Vertices[i], referenceMesh, triangle);

                // Validate the referenced texCoords for the retrieved point.
                if (!refrenceTexCoords.ValidIndex(closestPointIndex)) {
                    return false;
                }

                texCoords[i] = refrenceTexCoords[closestPointIndex];
            }

            return true;
        }

        /// <summary>
        /// The comparison is strict, so ties keep the earlier corner: distances 2, 1, 1 to V1, V2,
        /// V3 give V2.
        /// </summary>
        private static int GetClosestPointFromTriangle(
            Point3D queryVertex,
            Mesh referenceMesh,
            IndexTriangle triangle) {

            IEnumerable<(Point3D Point3D, int Index)> GetTriangleVerticesIndexedPoints() {
                yield return (referenceMesh.Vertices[triangle.V1], triangle.V1);
                yield return (referenceMesh.Vertices[triangle.V2], triangle.V2);
                yield return (referenceMesh.Vertices[triangle.V3], triangle.V3);
            }

            var closestDistance = double.MaxValue;
            var closestPointIndex = triangle.V1;
            foreach (var indexedPoint in GetTriangleVerticesIndexedPoints()) {
                var distance = CustomVector.AbsDist(queryVertex, indexedPoint.Point3D);
                if (distance < closestDistance) {
                    closestDistance = distance;
                    closestPointIndex = indexedPoint.Index;
                }
            }

            return closestPointIndex;
        }
    }
}
