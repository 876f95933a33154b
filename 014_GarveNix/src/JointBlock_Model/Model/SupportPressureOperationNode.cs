/*
 * Carries a support pressure through the load application path. Every argument, including the
 * optional imprint operand, imprint nodes and wizard parameters, goes unchanged to
 * LoadOperationNode, and only the file label differs.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Applies a support pressure to faces, as a load.
    /// </summary>
    public class SupportPressureOperationNode : LoadOperationNode
    {
        public SupportPressureOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph,
            GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null, BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph, imprint_operand_, imprint_nodes_, params_)
        {
            // This runs after the base constructor, so it overrides any label the base assigned.
            FileLabel = "SupportPressureOperationNode";
        }
    }
}
