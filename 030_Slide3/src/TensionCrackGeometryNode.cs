/*
 * Defines a geometry node for the surface of a tension crack, with two constructors. One takes a
 * dummy and a surface entity; the other takes original and clean entities and a label. Both set
 * the same file label and the tension-crack role.
 */
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The surface of a tension crack, made by a TensionCrackOperationNode from its parent.
    /// </summary>
    public class TensionCrackGeometryNode : GeometryNode
    {
        public const string FILE_LABEL = "TensionCrackGeometryNode";

        public TensionCrackGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity dummy, devDept.Eyeshot.Entities.Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, dummy, surface, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.TENSIONCRACK_ROLE;
        }

        public TensionCrackGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, true, null, null)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.TENSIONCRACK_ROLE;
        }

        /// <summary>
        /// Returns only the property applied at the first stage, Stages[0], not the one of the
        /// current or any later stage.
        /// </summary>
        public PropertyData current_property { get { return AppliedProperties[GeomGraph.StagedProject.Stages[0]]; } }
    }
}
