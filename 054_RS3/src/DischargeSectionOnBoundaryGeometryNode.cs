/*
 * Discharge section placed on a boundary of existing geometry rather than built as new geometry.
 * The first constructor works through a property applicator and applies the given property to
 * every stage at once. The second rebuilds the node from stored entities, indices and a label, and
 * applies no property. Both set the discharge role and the shared file label.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RS3
{
    public class DischargeSectionOnBoundaryGeometryNode : BoundaryApplicationGeometryNode, IDischargeSectionGeometry
    {
        public const string NodeFileLabel = "DischargeSectionOnBoundaryGeometryNode";

        public DischargeSectionOnBoundaryGeometryNode(string uid, string name, PropertyApplicatorNode operation_node,
            Tuple<Entity, EntityLevel, List<int>> applied_on, PropertyData prop)
            : base(uid, name, operation_node, applied_on, false, true)
        {
            Role = CAD3DGraph.DISCHARGE_ROLE;
            FileLabel = NodeFileLabel;
            ApplyPropertyForAllStages(prop);
        }

        public DischargeSectionOnBoundaryGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater, null)
        {
            Role = CAD3DGraph.DISCHARGE_ROLE;
            FileLabel = NodeFileLabel;
        }

        /// <summary>
        /// Returns this node itself to satisfy the discharge-section interface.
        /// </summary>
        public GeometryNode DischargeSectionNode { get { return this; } }
    }
}
