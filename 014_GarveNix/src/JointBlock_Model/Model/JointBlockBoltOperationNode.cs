/*
 * A bolt operation node for the jointed block model that passes every argument unchanged to
 * BoltOperationNode and adds only its own file label.
 */
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Applies a bolt or a pattern of bolts of a block bolt property.
    /// </summary>
    public class JointBlockBoltOperationNode : BoltOperationNode
    {
        /// <summary>
        /// The imprint operand, imprint nodes and wizard parameters are optional and default to
        /// null.
        /// </summary>
        public JointBlockBoltOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, IList<EntityPiece> pieces,
            List<Point3D> locations, Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty,
            BoltApplicationProperties boltAppProps, BoundaryApplicationDuration duration,
            CAD3DGraph graph,
            GeometryNode imprint_operand_ = null,
            List<GeometryNode> imprint_nodes_ = null,
            BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, pieces, locations, location_to_subEntityIdx, appliedProperty, boltAppProps, duration, graph, imprint_operand_, imprint_nodes_, params_)
        {
            // Set after the base constructor has run, so this label replaces any label the base
            // constructor assigned.
            FileLabel = "JointBlockBoltOperationNode";
        }
    }
}
