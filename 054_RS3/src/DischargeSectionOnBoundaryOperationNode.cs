/*
 * Turns each applied piece of boundary geometry into its own discharge-section-on-boundary child
 * node carrying the applied property. Every perform call first clears the old children, so the
 * children always match the current applied geometry. Unique node names come from the RS3 model
 * graph's name registry.
 */
using System.Collections.Generic;

namespace RS3
{
    using devDept.Eyeshot.Entities;
    using LORRAVIA;
    using Tooler;

    /// <summary>
    /// DischargeSectionOnBoundaryOperationNode creates discharge sections on the applied boundary geometry.
    /// It returns with the result of a successful operation.
    /// </summary>
    public class DischargeSectionOnBoundaryOperationNode : PropertyApplicatorNode, IDischargeSectionOperation
    {
        public const string NodeFileLabel = "DischargeSectionOnBoundaryOperationNode";

        public DischargeSectionOnBoundaryOperationNode(string uid, string name, IList<GeometryNode> parentNodes, IList<EntityPiece> appliedOn,
            PropertyData appliedProperty, BoundaryApplicationDuration duration,
            CAD3DGraph graph)
            : base(uid, name, parentNodes, appliedOn, appliedProperty, duration, graph)
        {
            FileLabel = NodeFileLabel;
        }

        /// <summary>
        /// This function creates a discharge section node for each applied geometry.
        /// </summary>
        public override bool perform()
        {
            // Without an RS3ModelGraph there is no name registry, so it fails before clearing any
            // children.
            if(_rs3graph == null)
                return false;

            clearChildren();

            foreach (var geometry in AppliedGeometry)
            {
                // A fresh GUID serves as the uid, and the registry makes the display name unique
                // per uid.
                string uid = System.Guid.NewGuid().ToString();
                string name = _rs3graph.NodeNames.AddOrMakeUniqueName(uid, "Discharge Section (on boundary)");
                var node = new DischargeSectionOnBoundaryGeometryNode(uid, name, this, geometry, applied_property);
                addChild(node);
            }

            return true;
        }

        public PropertyData WaterProperty
        {
            get { return AppliedProperty; }
        }

        /// <summary>
        /// Null when the graph passed to the constructor is not an RS3ModelGraph.
        /// </summary>
        private RS3ModelGraph _rs3graph
        {
            get { return _geomGraph as RS3ModelGraph; }
        }
    }
}
