/*
 * Assigns each triangle of a mesh to the id of the block that contains its centroid, then builds
 * one mesh per id. Triangles whose block has no id in idMap are grouped under the empty string,
 * which MeshBlockModelProjector maps to its default property.
 */
using BlockModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using devDept.Geometry;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class TriangleCentroidProjectionApproach : IBlockModelProjectionApproach
    {
        private readonly IValueHavingBlockModelQuery<string> idMap;

        public TriangleCentroidProjectionApproach(IValueHavingBlockModelQuery<string> idMap)
        {
            this.idMap = idMap;
        }

        public Dictionary<string, Mesh> BuildMeshByMaterials(BlockModelMaterialFunctionInformation bmFuncInfo, Mesh targetMesh)
        {
            Dictionary<string, List<IndexTriangle>> indexByID = new Dictionary<string, List<IndexTriangle>>();

            foreach (IndexTriangle triangle in targetMesh.Triangles)
            {
                Point3D centroid = GetCentroidPosition(
                    targetMesh.Vertices[triangle.V1],
                    targetMesh.Vertices[triangle.V2],
                    targetMesh.Vertices[triangle.V3]);

                // The centroid picks a single block even when the triangle spans several blocks.
                // For example, vertices (0,0,0), (3,0,0) and (0,3,0) give the centroid (1,1,0),
                // and only that point's block is used.
                var blockIndex = bmFuncInfo.bmNew.Coordinates.WorldToIndex((centroid.X, centroid.Y, centroid.Z));
                string key = idMap.TryGetValue(blockIndex, out var id) ? id : string.Empty;

                // The first triangle seen for an id creates that id's list; later triangles append
                // to it.
                if (!indexByID.TryGetValue(key, out var records))
                {
                    indexByID.Add(key, new List<IndexTriangle> { triangle });
                }
                else
                {
                    records.Add(triangle);
                }
            }

            Dictionary<string, Mesh> meshByID = new Dictionary<string, Mesh>();
            foreach (var entry in indexByID)
            {
                meshByID.Add(entry.Key, BuildMeshFromTriangles(entry.Value, targetMesh.Vertices));
            }

            return meshByID;      
        }

        static Point3D GetCentroidPosition(Point3D pt1, Point3D pt2, Point3D pt3)
        {
            return (pt1 + pt2 + pt3) / 3.0;
        }

        static Mesh BuildMeshFromTriangles(List<IndexTriangle> triangles, Point3D[] vertices)
        {
            // Each group's mesh receives a copy of the whole vertex array, so the triangle indices
            // stay valid without remapping. Vertices a group does not use are carried along.
            return new Mesh(vertices.DeepCopyClone(), triangles.DeepCopyClone());
        }
    }
}
