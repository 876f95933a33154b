/*
 * Splits an excavation volume into pieces that were divided beforehand, without any boolean
 * operations. Parent 0 is the volume and every later parent is a predivided piece. perform makes
 * one SplittedGeometryNode child per piece, giving it the piece's solid, the volume's role and the
 * piece's properties. Splitter is fixed to null.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class ExternalPresplittedNode : ExternalSplitterNode
    {
        public ExternalPresplittedNode(string uid, string name, GeometryNode volume, List<PredividedExternalPieceNode> presplitVolumes, CAD3DGraph graph) 
            : base(uid, name, volume, null, graph)
        {
            FileLabel = "ExternalPresplittedNode";
            if (presplitVolumes != null)
            {
                foreach (PredividedExternalPieceNode node in presplitVolumes)
                {
                    addParent(node);
                }
            }
        }

        public override GeometryNode Splitter { get { return null; } protected set { } }

        public override bool perform()
        {
            bool ret_val = false;

            clearChildren();

            // The volume's clean entity is regenerated before the children are built.
            ParentVolume.CleanEntity.Regen(0);

            // With only the volume as parent there is nothing to copy, and perform returns false
            // after having cleared the children.
            if (1 < Parents.Count)
            {
                for (int i = 1; i < Parents.Count; i++) // Starting at 1 because 0 is the excavation
                {
                    PredividedExternalPieceNode node_i = Parents[i] as PredividedExternalPieceNode;
                    Solid positiveChildVolume = node_i.CleanEntity as Solid;

                    //Add intersecting volumes as children of the intersection node
                    string pname = NameUtility.GetNumberedName(ParentVolume.Name);

                    string uid = Guid.NewGuid().ToString();
                    GeometryNode node = new SplittedGeometryNode(uid, pname, null, positiveChildVolume, this, this.GeomGraph);
                    node.Role = ParentVolume.Role;
                    node.ApplyProperties(node_i);
                    addChild(node);                    
                }
                ret_val = true;
            }

            return ret_val;
        }
    }
}
