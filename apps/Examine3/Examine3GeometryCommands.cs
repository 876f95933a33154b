using System.Collections.Generic;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// The geometry commands of Examine3: the external box is sized from and given the geology and
    /// excavation roles, and only geometry in the geometry roles is copied or moved.
    /// </summary>
    public class Examine3GeometryCommands : GeometryCommands
    {
        public Examine3GeometryCommands(Workspace ws) : base(ws)
        {
        }

        protected override void SetupCreateExternalRoles(out List<string> roles_to_consider, out List<string> roles_for_expansion, out string default_role)
        {
            roles_to_consider = new List<string> { CAD3DGraph.GEOLOGY_ROLE, CAD3DGraph.EXCAVATION_ROLE };
            roles_for_expansion = new List<string>(roles_to_consider);
            default_role = CAD3DGraph.GEOLOGY_ROLE;
        }

        /// <summary>
        /// The 2D boundary-constrained mesher that builds surfaces from contours.
        /// </summary>
        protected override IV1BCMesher GetV1BCMesher() => new V1BCMesher();

        protected override bool CanManipulateGeometryOfNode(GeometryNode n) => CAD3DGraph.IsGeometryRole(n.Role);

        protected override bool IsCopyableSelectedGeometryNode(IViewIndependentEntityWrapper wrapper) => wrapper is GeometryNode n && CAD3DGraph.IsGeometryRole(n.Role);
    }
}
