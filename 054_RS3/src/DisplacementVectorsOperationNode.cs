using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Eyeshot.Translators;
using LORRAVIA;
using LORRAVIA.DataModel;
using devDept.Geometry;
using RFCCollections;
using CroppingMesh = LORRAVIA.EdgyMesh;

namespace RS3
{
    /// <summary>
    /// Creates one displacement-vector display child for its geometry parents.
    /// </summary>
    public class DisplacementVectorsOperationNode : DeformationRelatedOperationNode
    {
        /// <summary>
        /// Consutrctor
        /// </summary>
        /// <param name="uid">record uid</param>
        /// <param name="name">record name</param>
        /// <param name="geometry">geometry node to get the list of query polys on</param>
        /// <param name="resultMaterial">The material to get displacements from</param>
        /// <param name="graph"></param>
        public DisplacementVectorsOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, CAD3DGraph graph) :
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
        public DisplacementVectorsOperationNode(string uid, string name, List<GeometryNode> geometryNodes, int resultMaterial, CAD3DGraph graph) : base(uid, name, geometryNodes, resultMaterial, graph)
        {
            FileLabel = "DisplacementVectorsOperationNode";
            NodeType = NodeType + "DisplacementVectors";
        }

        public override bool perform()
        {            
            // Each perform discards the previous display node and creates a new one with a fresh
            // GUID.
            clearChildren();
            string newName;
            // More than one parent means the whole external shell is used, which
            // DeformationRelatedNode reads the same way; otherwise exactly one parent is expected
            // and Single throws if there are none.
            if (Parents.Count > 1)
            {
                newName = "External Displacement Vectors";
            }
            else
            {
                newName = Parents.Single().Name + " Displacement Vectors";
            }
            CAD3DNode node = new DisplacementVectorsNode(Guid.NewGuid().ToString(), newName, GeomGraph, this, ResultMaterial, false);
            addChild(node);

            return true;
        }
    }
}
