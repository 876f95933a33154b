/*
 * Query node that shows discharge velocity over a geometry surface and is built as the child of a
 * DischargeVelocityOperationNode. It reuses the surface mesh generation of DeformationRelatedNode.
 * It differs only in the solid data type it requests and in reporting a fixed data type.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using RFCCollections;
using CroppingMesh = LORRAVIA.EdgyMesh;


using LORRAVIA;

using devDept.Geometry;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using LORRAVIA.DataModel;

using RS3;



namespace RS3
{
    public class DischargeVelocityNode : DeformationRelatedNode, INotExportableGeometryNode, ITaggable
    {
        /// <summary>
        /// Constructor
        /// </summary>        
        public DischargeVelocityNode(string uid, string name, CAD3DGraph graph, DischargeVelocityOperationNode parent, int resultMaterial, bool initializeLater) :
            this(uid, name, null, graph, parent, resultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DischargeVelocityNode(string uid, string name, LabelModel label, CAD3DGraph graph, DischargeVelocityOperationNode parent, int resultMaterial, bool initializeLater) :
            base(uid, name, label, graph, parent, resultMaterial, initializeLater)
        {
            FileLabel = "DischargeVelocityNode";
        }

        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            // Requests type 48 instead of the 47 requested by DeformationRelatedNode.
            requiredSolidDataTypes.Add(48ul);
        }

        /// <summary>
        /// Reports that the displayed data type is fixed rather than variable.
        /// </summary>
        public override bool getUsesVariableDataType()
        {
            return false;
        }
    }
}
