/*
 * Result node of a model facet query: a surface query node that is tied to one operation node and
 * reaches the query's geometry through that operation. The operation node creates it with itself
 * as parent, and GeometryNode walks two parent levels up to reach the geometry. Intersecting with
 * the mesh is a no-op for this node type.
 */
using LORRAVIA;
using System;
using System.Linq;

namespace Examine3
{
    public class ModelFacetQueryNode : SurfaceQueryNode
    {
        /// <summary>
        /// Forwards to the full constructor with a null label.
        /// </summary>
        public ModelFacetQueryNode(string uid, string name, Examine3ModelGraph graph, ModelFacetQueryOperationNode parent, int resultMaterial, bool initializeLater)
            : this(uid, name, null, graph, parent, resultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// Passes false for the base constructor flag between resultMaterial and initializeLater;
        /// what that flag controls is decided in the base class.
        /// </summary>
        public ModelFacetQueryNode(string uid, string name, LabelModel label, Examine3ModelGraph graph, ModelFacetQueryOperationNode parent, int resultMaterial, bool initializeLater)
            : base(uid, name, label, graph, resultMaterial, false, initializeLater)
        {
            FileLabel = "ModelFacetQueryNode";
            // The parent slots are grown and the parent operation set only when a parent is given,
            // so a null parent leaves the node with no parents.
            if (parent != null)
            {
                growParents(1);
                ParentOperation = parent;
            }
        }

        /// <summary>
        /// Property to return the parent graph as the proper type
        /// </summary>
        public Examine3ModelGraph Examine3Graph { get { return (Examine3ModelGraph)GeomGraph; } }

        /// <summary>
        /// Property that gets the geometry that defines the facets
        /// </summary>
        public GeometryNode GeometryNode
        {
            // Walks node → parent operation → that operation's parent. With no parents it returns
            // null. Single throws if either level has more than one parent, and the cast throws if
            // the top node is not a GeometryNode.
            get
            {
                GeometryNode result = null;
                if (Parents.Any())
                {
                    result = (GeometryNode)Parents.Single().Parents.Single();
                }
                return result;
            }
        }

        /// <summary>
        /// Empty on purpose for this node type: it does no mesh intersection.
        /// </summary>
        public override void IntersectWithMesh()
        { }
    }
}
