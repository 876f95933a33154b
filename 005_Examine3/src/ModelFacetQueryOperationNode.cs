/*
 * Query operation node that sits under a geometry node and, each time perform runs, rebuilds
 * exactly one ModelFacetQueryNode child holding the query result. The geometry is added as its
 * parent at construction, and the result node is named after that parent and carries the same
 * result material.
 */
using LORRAVIA;
using System;
using System.Linq;

namespace Examine3
{
    public class ModelFacetQueryOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        public ModelFacetQueryOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, Examine3ModelGraph graph)
            : base(uid, name, graph)
        {
            Role = CAD3DGraph.QUERY_ROLE;
            FileLabel = "ModelFacetQueryOperationNode";
            // Appends to the node type inherited from the base class instead of replacing it.
            NodeType += "ModelFacetQuery";
            ResultMaterial = resultMaterial;
            // With a null geometry no parent is added, and perform's Parents.Single() then throws
            // because there is no parent.
            if (geometry != null)
            { addParent(geometry); }
        }

        /// <summary>
        ///  Property to return the parent graph as the proper type
        /// </summary>
        public Examine3ModelGraph Examine3Graph { get { return (Examine3ModelGraph)GeomGraph; } }

        public int ResultMaterial { get; private set; }

        /// <summary>
        /// Each run clears the old children first, so repeated runs leave one result node with a
        /// new GUID rather than piling them up.
        /// </summary>
        public override bool perform()
        {
            //destroy all children,
            clearChildren();

            ModelFacetQueryNode resultsNode = new ModelFacetQueryNode(Guid.NewGuid().ToString(),
                Parents.Single().Name + " Results", Examine3Graph, this, ResultMaterial, false);
            addChild(resultsNode);

            return true;
        }
    }

}
