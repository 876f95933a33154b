using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A user-defined slip surface; its shape comes from the surface property applied to it
    /// (sphere, ellipsoid, planes, NURBS or a wedge model).
    /// </summary>
    public class SurfaceNode : GeometryNode
    {
        public const string FILE_LABEL = "UserDefSurfaceNode";

        public SurfaceNode(string uid, string name, Entity entity, CAD3DGraph graph)
            : base(uid, name, null, entity, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.SURFACE_ROLE;
        }

        /// <summary>
        /// The surface property applied at the first (only) stage.
        /// </summary>
        public PropertyData surface_props
        {
            get { return AppliedProperties[GeomGraph.StagedProject.Stages[0]]; }
        }
    }
}
