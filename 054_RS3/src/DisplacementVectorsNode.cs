/*
 * Query node that shows displacement vectors over a geometry surface, as the child of a
 * DisplacementVectorsOperationNode. Surface mesh generation and the requested solid data type are
 * inherited unchanged from DeformationRelatedNode.
 */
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
    public class DisplacementVectorsNode : DeformationRelatedNode, INotExportableGeometryNode, ITaggable
    {
        /// <summary>
        /// Constructor
        /// </summary>        
        public DisplacementVectorsNode(string uid, string name, CAD3DGraph graph, DisplacementVectorsOperationNode parent, int resultMaterial, bool initializeLater) :
            this(uid, name, null, graph, parent, resultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DisplacementVectorsNode(string uid, string name, LabelModel label, CAD3DGraph graph, DisplacementVectorsOperationNode parent, int resultMaterial, bool initializeLater) :
            base(uid, name, label, graph, parent, resultMaterial, initializeLater)
        {
            FileLabel = "DisplacementVectorsNode";
        }

        /// <summary>
        /// Overridden to report a fixed, not variable, data type.
        /// </summary>
        public override bool getUsesVariableDataType()
        {
            return false;
        }
    }
}
