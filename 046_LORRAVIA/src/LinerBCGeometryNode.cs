using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class LinerBCGeometryNode : BoundaryApplicationGeometryNode
    {
        public LinerBCGeometryNode(string uid, string name, PropertyApplicatorNode parent,
                Tuple<Entity, EntityLevel, List<int>> applied_geometry,
                bool initializeLater)
            : base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            FileLabel = "LinerBCGeometryNode";
            // Liners are kept on edges only; any other level is set to none.
            if (EntityLevel.EDGE != this.AppliedOn)
            {
                AppliedOn = EntityLevel.NONE;
            }
            Role = CAD3DGraph.LINER_BC_ROLE;
        }
        public LinerBCGeometryNode(string uid,
            string name,
            Entity origEntity,
            Entity cleanEntity,
            EntityLevel applied_on,
            List<int> idx,
            LabelModel label,
            CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            FileLabel = "LinerBCGeometryNode";
            Role = CAD3DGraph.LINER_BC_ROLE;
        }
        
        /// <summary>
        /// cannot apply this property to a geometry node as a child element of a capping node
        /// only need one geo node per set of capped entities. they'll be guaranteed to have the same
        /// cap as there cap corresponds to the same selected edge.
        /// </summary>
        /// <param name="p"></param>
        public override void ApplyPropertyForAllStages(PropertyData p)
        {

        }

        /// <summary>
        /// Gets the type of application if applicable for this node.
        /// </summary>
        /// <returns></returns>
        public LinerBCType? Type()
        {
            // Gives null when the parent is not a property applicator or its property is not a
            // liner.
            return ((ParentOperation as PropertyApplicatorNode)?.AppliedProperty as LinerBCData)?.type;
        }
    }
}
