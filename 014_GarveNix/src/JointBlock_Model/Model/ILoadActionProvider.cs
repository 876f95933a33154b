using System.Collections.Generic;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// What the support pressure actions need: adding a support pressure.
    /// </summary>
    public interface ILoadActionProvider : IGraphActionProvider
    {
        SupportPressureOperationNode AddSupportPressure(IList<GeometryNode> parents, IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices, PropertyData appliedProperty,
            BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null);
    }
}
