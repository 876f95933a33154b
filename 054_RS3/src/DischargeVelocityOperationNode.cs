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
    /// Inherits from DeformationOperationNode but overrides perform to create a discharge-velocity
    /// display instead of a deformation one.
    /// </summary>
    public class DischargeVelocityOperationNode : DeformationOperationNode
    {
        /// <summary>
        /// Consutrctor
        /// </summary>
        /// <param name="uid">record uid</param>
        /// <param name="name">record name</param>
        /// <param name="geometry">geometry node to get the list of query polys on</param>
        /// <param name="resultMaterial">The material to get displacements from</param>
        /// <param name="graph"></param>
        public DischargeVelocityOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, CAD3DGraph graph) :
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
        public DischargeVelocityOperationNode(string uid, string name, List<GeometryNode> geometryNodes, int resultMaterial, CAD3DGraph graph) : base(uid, name, geometryNodes, resultMaterial, graph)
        {
            FileLabel = "DischargeVelocityOperationNode";
            NodeType = NodeType + "DischargeVelocity";
        }

        public override bool perform()
        {            
            // Any earlier display child is replaced, never added beside.
            clearChildren();
            string newName;
            // Several parents select the external shell; with one parent its name is used, and
            // Single throws when there are none.
            if (Parents.Count > 1)
            {
                newName = "External Discharge Velocity";
            }
            else
            {
                newName = Parents.Single().Name + " Discharge Velocity";
            }
            CAD3DNode node = new DischargeVelocityNode(Guid.NewGuid().ToString(), newName, GeomGraph, this, ResultMaterial, false);
            addChild(node);

            return true;
        }
    }
}
