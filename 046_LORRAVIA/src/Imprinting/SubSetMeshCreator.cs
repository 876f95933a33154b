/*
 * Builds a standalone mesh from a chosen subset of another mesh's triangles, keeping only the
 * vertices those triangles use and renumbering them from zero.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA.Imprinting
{
    public static class SubSetMeshCreator
    {
        public static Mesh CreateMeshFromTrianglesSubSet(Mesh target, IEnumerable<int> trisSubSet)
        {
            List<IndexTriangle> rawTriangles = new List<IndexTriangle>();
            // A set, so a vertex shared by several chosen triangles is copied once.
            HashSet<int> trianglesVertsSet = new HashSet<int>();
           
            //collect all the triangles first
            foreach (var triIdx in trisSubSet)
            {
                // Each index must be a valid triangle of target; a repeated index yields a
                // repeated triangle.
                var tri = target.Triangles[triIdx];
                rawTriangles.Add(new IndexTriangle(tri.V1, tri.V2, tri.V3));

                trianglesVertsSet.Add(tri.V1);
                trianglesVertsSet.Add(tri.V2);
                trianglesVertsSet.Add(tri.V3);
            }
            
            //create vertices and the mappings from previous
            var vertexMapping = new Dictionary<int, int>();
            var verts = new List<Point3D>();
            int idx = 0;
            // If vertices enumerate as 5, 9, 2, 7 they become 0 to 3, so triangle (9, 2, 7)
            // becomes (1, 2, 3).
            foreach (var prevIdx in trianglesVertsSet)
            {
                vertexMapping[prevIdx] = idx++;
                verts.Add(target.Vertices[prevIdx]);
            }

            //create the triangles with the mapping applied
            var tris = rawTriangles.Select(t => new IndexTriangle(vertexMapping[t.V1], vertexMapping[t.V2], vertexMapping[t.V3])).ToArray();
            return new Mesh(verts, tris);
        }
    }
}
