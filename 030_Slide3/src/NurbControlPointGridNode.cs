using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The control point grid of a NURBS surface: a geometry node showing the grid's points,
    /// carrying the grid data as its property.
    /// </summary>
    public class NurbControlPointGridNode : GeometryNode
    {
        public const string FILE_LABEL = "NurbCPGrid";

        /// <summary>
        /// A null grid leaves the property to be applied later, as when the node is read back.
        /// </summary>
        public NurbControlPointGridNode(NurbControlPointGridData grid, string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            if (grid != null)
                ApplyPropertyForAllStages(grid);
        }
    }
}
