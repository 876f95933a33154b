/*
 * Groundwater boundary condition node on a face, edge, vertex or whole entity. The applicator
 * constructor collapses any other applied level to the whole entity, and the second constructor
 * rebuilds the node from stored entities, indices and a label. Both set the groundwater BC role.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    public class GWBCGeometryNode : BoundaryApplicationGeometryNode
    {
        public GWBCGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, bool initializeLater)
            : base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            FileLabel = "GWBCGeometryNode";
            if (this.AppliedOn != EntityLevel.FACE && this.AppliedOn != EntityLevel.EDGE && this.AppliedOn != EntityLevel.VERTEX)
            {
                this.AppliedOn = EntityLevel.ENTITY;
            }
            Role = CAD3DGraph.GWBC_ROLE;
        }
        public GWBCGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater, null)
        {
            FileLabel = "GWBCGeometryNode";
            Role = CAD3DGraph.GWBC_ROLE;
        }

        public override void ApplyProperty(Stage s, PropertyData p)
        {
            base.ApplyProperty(s, p);
        }
        /// <summary>
        /// Does nothing and does not call the base, so a property applied for all stages leaves
        /// this node unchanged. Per-stage properties still reach the base through ApplyProperty.
        /// </summary>
        public override void ApplyPropertyForAllStages(PropertyData p)
        {
        }
    }
}
