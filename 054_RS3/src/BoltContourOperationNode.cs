/*
 * Creates one BoltContourGeometryNode child per location of its bolt geometry parent that has at
 * least one result section in the bolt results metadata, rebuilding all children on each perform.
 * BoltNode casts the single parent added in the constructor, and child names are that parent's
 * name plus " Results".
 */
using LORRAVIA;
using System.Linq;

namespace RS3 {
    
    public class BoltContourOperationNode : OperationNode, LORRAVIA.IValidChildNodeOfModelLeaf, ITaggable {

        public BoltContourOperationNode(string uid, string name, BoltGeometryNode boltGeometryNode, ResultsBoltsMetaData boltsResultsMetaData, CAD3DGraph graph)
            : base(uid, name, graph) {
            this.Role = CAD3DGraph.QUERY_ROLE;
            this.FileLabel = "BoltContourOperationNode";
            this.BoltsResultsMetaData = boltsResultsMetaData;

            this.addParent(boltGeometryNode);
        }

        public override bool perform() {
            this.clearChildren();
            
            int numLocations = this.BoltNode.getNumLocations();
            for (int index = 0; index < numLocations; ++index)
            {
                ResultsBoltsMetaData.BoltIdentifier boltID = new ResultsBoltsMetaData.BoltIdentifier(this.BoltNode.UID, index);
                int numSections = this.BoltsResultsMetaData.getBoltNumSections(boltID);
                // Locations without sections get no child, so child indices can skip values.
                if (0 < numSections)
                {
                    CAD3DNode geomNode = new BoltContourGeometryNode(BoltContourGeometryNode.getBoltContourGeometryNodeID(this.BoltNode, index),
                        this.Parents.Single<LORRAVIA.CAD3DNode>().Name + " Results", this.GeomGraph, this, index, false);
                    this.addChild(geomNode);
                }
            }
            return true;
        }

        public LORRAVIA.BoltGeometryNode BoltNode {
            get {
                return (LORRAVIA.BoltGeometryNode)this.Parents[0];
            }
        }

        public ResultsBoltsMetaData BoltsResultsMetaData {
            get; private set;
        }

        #region ID Getters

        /// <summary>
        /// IDs are the bolt node UID prefixed with "op-".
        /// </summary>
        public static string getBoltContourOperationNodeID(LORRAVIA.IBoltNode boltNode) {
            return "op-" + boltNode.UID;
        }

        #endregion IDGetters
    }
}
