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
    /// Creates one deformed-mesh display child for its geometry parents.
    /// </summary>
    public class DeformationOperationNode : DeformationRelatedOperationNode
    {
        /// <summary>
        /// Consutrctor
        /// </summary>
        /// <param name="uid">record uid</param>
        /// <param name="name">record name</param>
        /// <param name="geometry">geometry node to get the list of query polys on</param>
        /// <param name="resultMaterial">The material to get displacements from</param>
        /// <param name="graph"></param>
        public DeformationOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, CAD3DGraph graph) : 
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
        public DeformationOperationNode(string uid, string name, List<GeometryNode> geometryNodes, int resultMaterial, CAD3DGraph graph) : base(uid, name, geometryNodes, resultMaterial, graph)
        {
            FileLabel = "DeformationOperationNode";
            NodeType = NodeType + "Deformation";
        }

        public override bool perform()
        {            
            // Old children are removed so repeated performs never stack duplicate displays.
            clearChildren();
            string newName;
            // Several parents stand for the external shell; a single parent lends its name, and
            // zero parents makes Single throw.
            if (Parents.Count > 1)
            {
                newName = "External Deformation";
            }
            else
            {
                newName = Parents.Single().Name + " Deformation";
            }
            CAD3DNode node = new DeformationNode(Guid.NewGuid().ToString(), newName, GeomGraph, this, ResultMaterial, false);
            addChild(node);

            return true;
        }
    }
}
