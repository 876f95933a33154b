using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using devDept.Geometry;

using LORRAVIA;
using LORRAVIA.DataModel;

using RFCCollections;


namespace RS3
{
    /// <summary>
    /// Shared base for deformation-style result displays; the result material index and the source
    /// geometry parents are fixed at construction.
    /// </summary>
    public abstract class DeformationRelatedOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        /// <summary>
        /// Consutrctor
        /// </summary>
        /// <param name="uid">record uid</param>
        /// <param name="name">record name</param>
        /// <param name="geometry">geometry node to get the list of query polys on</param>
        /// <param name="resultMaterial">The material to get displacements from</param>
        /// <param name="graph"></param>
        public DeformationRelatedOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, CAD3DGraph graph) :
            this(uid, name, new List<GeometryNode>() { geometry }, resultMaterial, graph)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uid">node uid</param>
        /// <param name="name">node name</param>
        /// <param name="geometryNodes">geometry model groups</param>
        /// <param name="resultMaterial">Material model group to get the displacements from</param>
        /// <param name="graph">3d graph</param>
        public DeformationRelatedOperationNode(string uid, string name, List<GeometryNode> geometryNodes, int resultMaterial, CAD3DGraph graph) : base(uid, name, graph)
        {
            Role = CAD3DGraph.QUERY_ROLE;
            ResultMaterial = resultMaterial;

            // Null lists and null entries are skipped, so an operation may end up with fewer
            // parents than geometry nodes passed in.
            if (geometryNodes != null)
            {
                foreach (var gn in geometryNodes)
                {
                    if (gn != null) { addParent(gn); }
                }
            }
        }


        public int ResultMaterial { get; private set; }
    }
}
