using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A search plane of a multiplanar search, made by a MultiplanarSurfaceOperationNode from its
    /// parent surface and carrying the multiplanar surface property.
    /// </summary>
    public class MultiplanarSurfaceGeometryNode : DerivedGeometryNode
    {
        public const string FILE_LABEL = "MultiplanarSurfaceGeometryNode";

        public MultiplanarSurfaceGeometryNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, dummy, surface, parent, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.MULTIPLANAR_ROLE;
        }

        public MultiplanarSurfaceGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.MULTIPLANAR_ROLE;
        }
    }
}
