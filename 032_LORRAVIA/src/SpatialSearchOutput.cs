/*
 * Holds a spatial search result: parent nodes, selected face pieces, the imprint operand and
 * imprint nodes. The constructor keeps the references it is given, so LoadSearch clearing faces
 * empties the caller's list.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class SpatialSearchOutput
    {
        public HashSet<GeometryNode> parent_nodes { get; set; }
        public List<EntityPiece> faces { get; set; }
        public GeometryNode imprint_operand { get; set; }
        public List<GeometryNode> imprint_nodes { get; set; }

        public SpatialSearchOutput(
            HashSet<GeometryNode> parent_nodes,
            List<EntityPiece> faces,
            GeometryNode imprint_operand,
            List<GeometryNode> imprint_nodes)
        {
            this.parent_nodes = parent_nodes;
            this.faces = faces;
            this.imprint_nodes = imprint_nodes;
            this.imprint_operand = imprint_operand;
        }
    }
}
