/*
 * Displays the deformation of geometry and is created as the child of a DeformationOperationNode.
 * All mesh generation comes from DeformationRelatedNode. This type only sets its file label and
 * adds the tagging, non-export and unadded-entity interfaces.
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
    public class DeformationNode : DeformationRelatedNode, ICanHaveUnaddedEntity, INotExportableGeometryNode, ITaggable
    {
        /// <summary>
        /// Constructor
        /// </summary>        
        public DeformationNode(string uid, string name, CAD3DGraph graph, DeformationOperationNode parent, int resultMaterial, bool initializeLater) :
            this(uid, name, null, graph, parent, resultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeformationNode(string uid, string name, LabelModel label, CAD3DGraph graph, DeformationOperationNode parent, int resultMaterial, bool initializeLater) :
            base(uid, name, label, graph, parent, resultMaterial, initializeLater)
        {
            // File label written for this node type.
            FileLabel = "DeformationNode";
        }
    }
}
