/*
 * Converts between per-corner texture coordinates, three for each triangle in triangle order, and
 * per-vertex coordinates indexed like mesh.Vertices.
 */
namespace LORRAVIA {
    using System.Drawing;
    using devDept.Eyeshot.Entities;

    public static class TextureCoordinatesConverter {
        public static PointF[] ConvertMeshTriangularTexCoordsToVertexTexCoords(
            Mesh mesh,
            PointF[] triangularTexCoords) {

            var texCoords = new PointF[mesh.Vertices.Length];
            // Triangle tri reads corner entries 3*tri to 3*tri+2, so triangle 2 uses entries 6, 7
            // and 8. A vertex shared by several triangles keeps the value from the last triangle
            // that lists it, and a vertex in no triangle stays (0,0).
            for (int tri = 0; tri < mesh.Triangles.Length; tri++) {
                var t = mesh.Triangles[tri];
                texCoords[t.V1] = triangularTexCoords[tri * 3];
                texCoords[t.V2] = triangularTexCoords[tri * 3 + 1];
                texCoords[t.V3] = triangularTexCoords[tri * 3 + 2];
            }
            return texCoords;
        }

        public static PointF[] ConvertVertexTexCoordsToMeshTriangularTexCoords(
            Mesh mesh,
            PointF[] vertexTexCoords) {

            int i = 0;
            // Output length comes from mesh.TextureCoords while the loop writes three entries for
            // each triangle, so that array's length must be at least three times the triangle
            // count.
            PointF[] triCoords = new PointF[mesh.TextureCoords.Length];
            foreach (var t in mesh.Triangles) {
                triCoords[i] = vertexTexCoords[t.V1];
                triCoords[i + 1] = vertexTexCoords[t.V2];
                triCoords[i + 2] = vertexTexCoords[t.V3];
                i += 3;
            }
            return triCoords;
        }
    }
}
