/*
 * Runs the query step for one discharge section. The operation takes that section's geometry node
 * as its parent, and perform rebuilds its single child, a results geometry node named after the
 * parent. The child copies, for all stages, the water property of the nearest ancestor discharge
 * section operation, and its ID comes from the section's UID.
 */
using System.Linq;
using System.Security.AccessControl;
using EntityOperators;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    public partial class DischargeSectionQueryOperationNode : OperationNode
    {
        public DischargeSectionQueryOperationNode(string uid, string name, DischargeSectionGeometryNode dsGeometryNode, ResultsSolidsMetaData solidsResultsMetaData, RS3ModelGraph graph) : base(uid, name, graph)
        {
            Role = CAD3DGraph.QUERY_ROLE;
            FileLabel = "DischargeSectionQueryOperationNode";

            SolidsResultsMetaData = solidsResultsMetaData;

            this.addParent(dsGeometryNode);
        }

        public override bool perform()
        {
            bool success = false;

            // Children are cleared first so a repeated perform replaces the old results node
            // instead of adding another.
            this.clearChildren();

            // SingleOrDefault gives null with no parents and throws with more than one; a parent
            // that is not a GeometryNode also gives null, and perform then returns false.
            var parent = this.Parents.SingleOrDefault() as GeometryNode;

            if (parent != null)
            {
                var geometryNode = new DischargeSectionQueryGeometryNode(DischargeSectionQueryGeometryNode.getDischargeSectionQueryGeometryNodeID(DSNode), parent.Name + " Results",
                   RS3Graph, this, false);

                //the discharge section query node should have the property of its parent discharge section operation node
                PropertyData parentDSOperationWaterProperty = null;
                // The search runs over the parent's ancestors; if none is a
                // DischargeSectionOperationNode, the child gets no water property.
                var parentDSOperationNode = parent.breadthFirstSearchAncestors(n => n is DischargeSectionOperationNode) as DischargeSectionOperationNode;
                if(parentDSOperationNode != null)
                {
                    parentDSOperationWaterProperty = parentDSOperationNode.WaterProperty;
                }
                if (parentDSOperationWaterProperty != null)
                    geometryNode.ApplyPropertyForAllStages(parentDSOperationWaterProperty);

                this.addChild(geometryNode);

                success = true;
            }

            return success;
        }

        public DischargeSectionGeometryNode DSNode
        {
            get
            {
                return (DischargeSectionGeometryNode)Parents[0];
            }
        }

        public RS3ModelGraph RS3Graph { get { return (RS3ModelGraph)GeomGraph; } }

        public static string getDischargeSectionQueryOperationNodeID(DischargeSectionGeometryNode dsNode)
        {
            return ("op-" + dsNode.UID);
        }
    }
}
