using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A user-defined slip surface, made by a UserDefinedSurfaceOperationNode from its parent
    /// surface. Its shape parameters (planes, NURBS) come with the surface property; a surface
    /// with neither is analysed as the general surface of its entity.
    /// </summary>
    public class UserDefinedSurfaceGeometryNode : DerivedGeometryNode
    {
        public const string FILE_LABEL = "UserDefinedSurfaceGeometryNode";

        public UserDefinedSurfaceGeometryNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, dummy, surface, parent, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.SURFACE_ROLE;
        }

        public UserDefinedSurfaceGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.SURFACE_ROLE;
        }

        /// <summary>
        /// The shape parameters of the surface; set from the applied surface property.
        /// </summary>
        public UserDefinedSurfaceData surface_params { get; set; }
    }
}
