/*
 * Defines a geometry node for a tension crack given by location. It tags itself with its own file
 * label and the tension-crack role, and it reads back the property applied at the project's first
 * stage.
 */
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A tension crack surface built from the points of a TensionCrackByLocationData.
    /// </summary>
    public class TensionCrackByLocationNode : GeometryNode
    {
        public const string FILE_LABEL = "TensionCrackByLocationNode";

        public TensionCrackByLocationNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, true, null, null)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.TENSIONCRACK_ROLE;
        }

        /// <summary>
        /// Indexes AppliedProperties by Stages[0], so this returns the property of the first stage,
        /// whatever later stages hold.
        /// </summary>
        public PropertyData current_property { get { return AppliedProperties[GeomGraph.StagedProject.Stages[0]]; } }
    }
}
