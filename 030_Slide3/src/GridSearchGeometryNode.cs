using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The grid of a grid search, drawn from its GridSearchData; it has no entity of its own in
    /// the file.
    /// </summary>
    public class GridSearchGeometryNode : GeometryNode
    {
        public const string FILE_LABEL = "GridSearchGeometryNode";

        public GridSearchGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, true, null, null)
        {
            FileLabel = FILE_LABEL;
        }
    }
}
