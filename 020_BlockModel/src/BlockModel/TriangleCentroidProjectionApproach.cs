using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace BlockModel
{
    /// <summary>
    /// The projection approach by computing the position of the triangle centroid.
    /// </summary>
    public class TriangleCentroidProjectionApproach : IBlockModelProjectionApproach
    {
        private readonly IValueHavingBlockModelQuery<string> idMap;

        public TriangleCentroidProjectionApproach(IValueHavingBlockModelQuery<string> idMap)
        {
            this.idMap = idMap;
        }

        /// <summary>
        /// Compute the encapsulating block of the mesh triangle and place it into a mesh by the dictionary with material ID.
        /// </summary>
        /// <param name="bmFuncInfo">Defined block model material information.</param>
        /// <param name="targetMesh">Target mesh in the world space for block model projection to perform.</param>
        /// <returns>A dictionary containing a collection of new mesh created by grouping mesh triangles using the output block model material ID.</returns>
        public Dictionary<string, Mesh> BuildMeshByMaterials(
            BlockModelMaterialFunctionInformation bmFuncInfo,
            Mesh targetMesh)
        {
            // Dictionary with generated triangles grouped by assigned material
            var triangleByMaterials = new Dictionary<string, List<IndexTriangle>>();
            // Each triangle is assigned whole to the block containing its centroid, even when it
            // spans several blocks.
            foreach (var triangle in targetMesh.Triangles)
            {
                // Get centroid position of triangle in world space
                var centroid = GetCentroidPosition(targetMesh.Vertices[triangle.V1], targetMesh.Vertices[triangle.V2],
                    targetMesh.Vertices[triangle.V3]);

                // The centroid must be in world space, which is why the caller passes the mesh
                // already translated.
                var blockModelIndex =
                    bmFuncInfo.bmNew.Coordinates.WorldToIndex((centroid.X, centroid.Y, centroid.Z)); // Get IJK index

                //Find the material by IJK index
                var materialID = idMap.TryGetValue(blockModelIndex, out string mat) ? mat : string.Empty;
                if (!triangleByMaterials.TryGetValue(materialID, out var triangles)) // Try to get existing list
                {
                    // Create a new list if it given material ID does not exist
                    var x = new List<IndexTriangle>() { triangle };
                    triangleByMaterials.Add(materialID, x);
                }
                else
                {
                    // Otherwise add existing list
                    triangles.Add(triangle);
                }
            }

            // for each triangle group, create a triangle.
            var meshByMaterials = new Dictionary<string, Mesh>();
            foreach (var kvp in triangleByMaterials)
            {
                // Every group copies the full vertex array, so the triangle indices stay valid
                // without remapping. Unused vertices are carried into each mesh.
                meshByMaterials.Add(kvp.Key, BuildMeshFromTriangles(kvp.Value, targetMesh.Vertices));
            }

            return meshByMaterials;
        }

        private static Point3D GetCentroidPosition(Point3D pt1, Point3D pt2, Point3D pt3)
        {
            // The centroid is the average of the three vertices. For example, (0,0,0), (3,0,0) and
            // (0,3,0) give (1,1,0).
            return (pt1 + pt2 + pt3) / 3.0;
        }

        private static Mesh BuildMeshFromTriangles(List<IndexTriangle> triangles, Point3D[] vertices)
        {
            return new Mesh(vertices.DeepCopyClone(), triangles.DeepCopyClone());
        }
    }

    /// <summary>
    /// Data structure for block model.
    /// Input: block index.
    /// Output: target block.
    /// </summary>
    public class BlockModelIJKIndexLookUp : IBlockLookUpable
    {
        private readonly Dictionary<(int, int, int), MaterialBlock> _bmIJKLookUp;

        public BlockModelIJKIndexLookUp(BlockModelWithMaterial bmMaterial, BlockModelParameters parameters)
        {
            _bmIJKLookUp = new Dictionary<(int, int, int), MaterialBlock>();
            if (bmMaterial?.Blocks != null)
            {
                foreach (var block in bmMaterial?.Blocks)
                {
                    var blockCenter = block.Location;
                    // Blocks whose centre has no IJK index are left out. Two blocks with the same
                    // index make Add throw.
                    if (parameters.ComputeIJK(blockCenter, out var ijkIndex))
                    {
                        _bmIJKLookUp.Add(ijkIndex, block);
                    }
                }
            }
        }

        /// <summary>
        /// Try to find the target block from block model in material and parameters by given position.
        /// </summary>
        public bool TryLookUpBlockByPosition(BlockModelWithMaterial bmMaterial, BlockModelParameters parameters, Point3D position, out MaterialBlock block)
        {
            block = null;
            if (parameters == null)
            {
                return false;
            }

            // The index must be both computable and valid for the grid; otherwise no block is
            // returned.
            if (!parameters.ComputeIJK(ConvertFromPoint3DToDoubleTuple(position), out var writingIndex)
                || !parameters.IsBlockIndexValid(writingIndex))
            {
                return false;
            }

            return _bmIJKLookUp.TryGetValue(writingIndex, out block);
        }

        private static (double, double, double) ConvertFromPoint3DToDoubleTuple(Point3D pt)
        {
            return (pt.X, pt.Y, pt.Z);
        }
    }
}
