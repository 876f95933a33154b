/*
 * Produces coloured voxel meshes for preview. It asks a voxelizer for its voxelized geometries and
 * matches each one, by ID, to a geometry node. Each match is coloured from the node's applied
 * properties for the given stage.
 */
using LORRAVIA;
using LORRAVIA.Vector.XYZ;
using BlockModel;
using BlockModel.Interface;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace BlockModeler
{
    public class GeometryNodeVoxelizationPreviewer
    {
        private readonly Stage _stage;
        IList<GeometryNode> _geometry_nodes;
        /// <summary>
        /// Built once in the constructor from the node list, so nodes added to that list later are
        /// not looked up.
        /// </summary>
        Dictionary<string, GeometryNode> _uid_to_geometry_node;
        public readonly IVoxelizer<VoxelizedMeshGeometry> Voxelizer;

        public GeometryNodeVoxelizationPreviewer(
            IVoxelizer<VoxelizedMeshGeometry> voxelizer,
            IList<GeometryNode> geometry_nodes, 
            Stage stage
            )
        {
            this.Voxelizer = voxelizer;
            _geometry_nodes = geometry_nodes;
            _stage = stage;
            initialize();
        }

        void initialize()
        {
            _uid_to_geometry_node = _geometry_nodes.UID2GeometryNode();
        }

        /// <summary>
        /// Lazily enumerated: voxelization and colouring happen only when the caller iterates.
        /// Items whose ID has no matching node are dropped, not yielded uncoloured.
        /// </summary>
        public IEnumerable<VoxelizedMeshGeometry> GenerateAndColourVoxelizedGeometries()
        { 
            var meshes = Voxelizer.GetVoxelizedGeometries();

            foreach (var item in meshes)
            {
                GeometryNode node;
                if(_uid_to_geometry_node.TryGetValue(item.ID, out node))
                {
                    item.Mesh.Color = ColourManagement.ConvertColour(node.AppliedProperties[_stage].Colour);
                    // byEntity makes the mesh render with the colour set above instead of a layer
                    // or material colour.
                    item.Mesh.ColorMethod = colorMethodType.byEntity;
                    yield return item;
                }
            }
        }
    }
}
