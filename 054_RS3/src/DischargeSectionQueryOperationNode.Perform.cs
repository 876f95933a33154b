using System.Linq;
using LORRAVIA;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Query operation node of a discharge section.
    ///
    /// Performing this operation node creates the results geometry node for its discharge section geometry node.
    /// </summary>
    public partial class DischargeSectionQueryOperationNode : LORRAVIA.OperationNode
    {
	    /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uid">unique id</param>
        /// <param name="name">name associated to this discharge section</param>
        /// <param name="dsGeometryNode">Discharge section geometry node</param>
        /// <param name="solidsResultsMetaData">Metadata associated for where to get values from for solids</param>
        /// <param name="graph">Hold reference to associate Graph Node</param>
        public DischargeSectionQueryOperationNode(string uid, string name,
                    DischargeSectionGeometryNode dsGeometryNode, ResultsSolidsMetaData solidsResultsMetaData,
                    RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            Role = LORRAVIA.CAD3DGraph.QUERY_ROLE;
            FileLabel = "DischargeSectionQueryOperationNode";
            this.SolidsResultsMetaData = solidsResultsMetaData;
            this.addParent(dsGeometryNode);
        }

        /// <summary>
        /// This function is re-implemented by the subclasses to correctly compute their output from the inputs.
        /// </summary>
        public override bool perform()
        {
            bool success = false;
            // Children are cleared first, so repeated performs never build up duplicate result
            // nodes.
            this.clearChildren();

            // SingleOrDefault throws if there is more than one parent. With no parent, nothing is
            // created and the call returns false.
            GeometryNode parentGeom = this.Parents.SingleOrDefault() as GeometryNode;

            if (parentGeom != null)
            {
                // clear children and recalculate just this child.
                DischargeSectionQueryGeometryNode queryNode = new DischargeSectionQueryGeometryNode(
                    DischargeSectionQueryGeometryNode.getDischargeSectionQueryGeometryNodeID(DSNode),
                    parentGeom.Name + " Results", RS3Graph, this, false);

                PropertyData modelProperty = null;
                var parentSection = parentGeom.breadthFirstSearchAncestors(n => n is DischargeSectionOperationNode)
                    as DischargeSectionOperationNode;
                if (parentSection != null)
                {
                    modelProperty = parentSection.WaterProperty;
                }

                // When no water property is found, the result node keeps its default property.
                if (modelProperty != null)
                {
                    queryNode.ApplyPropertyForAllStages(modelProperty);
                }

                addChild(queryNode);
                success = true;
            }
            return success;
        }

        #region Class Properties

        /// <summary>
        /// Discharge Section Geometry Node
        /// Helper function to get from the grahp.
        /// There should only be one parent for this query operation
        /// </summary>
        public DischargeSectionGeometryNode DSNode
        {
            // Throws when there are no parents or when the first parent is not a discharge section
            // geometry node.
            get { return (DischargeSectionGeometryNode)this.Parents[0]; }
        }

        /// <summary>
        /// Associated RS3 Model Graph
        /// </summary>
        public RS3ModelGraph RS3Graph
        {
            get { return (RS3ModelGraph)this.GeomGraph; }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Get the query operation node id from discharge section geometry node
        /// </summary>
        /// <param name="dsNode">The discharge section geometry node</param>
        public static string getDischargeSectionQueryOperationNodeID(DischargeSectionGeometryNode dsNode)
        {
            // The "op-" prefix keeps this ID distinct from the "geom-" ID of the result geometry
            // node built from the same section UID.
            return "op-" + dsNode.UID;
        }

        #endregion


    }
}
