/*
 * Turns a geometry node into a discarded one through a graph operation. A DiscardedOperationNode
 * takes the node to discard as its single parent. Its perform clears its children, then adds a
 * DiscardedGeometryNode child whose entity is a point at the centre of the discarded node's
 * bounding box. It then relabels the discarded node itself through discardNode.
 * DiscardedExternalPiecesCheck is a separate static test: it asks whether the external pieces left
 * after a discard still pass ExternalValidation, and returns an error message when they do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Eyeshot.Entities;



namespace LORRAVIA
{
    public class DiscardedOperationNode : OperationNode
    {
        #region Construction

        public DiscardedOperationNode(string uid, string name, GeometryNode toDiscard,
            CAD3DGraph graph)
            : base(uid, name, graph)
        {
            NodeType += "DiscardedOperation";
            FileLabel = "DiscardedOperationNode";
            if (toDiscard != null)
            {
                addParent(toDiscard);
            }
        }

        #endregion

        #region queries

        /// <summary>
        /// Single requires exactly one parent, so the operation must be built with a non-null
        /// toDiscard before ToDiscard or perform is used.
        /// </summary>
        public GeometryNode ToDiscard
        {
            get { return (GeometryNode)Parents.Single(); }
        }

        #endregion

        #region perform

        public override bool perform()
        {
            // Clearing first means a repeated perform replaces the earlier discarded child instead
            // of adding a second one.
            clearChildren();

            string uid = Guid.NewGuid().ToString();
            string name = NameUtility.AppendedName(null, ToDiscard,
                "discarded", "node");

            Point3D p;
            if (ToDiscard.CleanEntity == null)
            {
                // With no clean entity the marker falls back to the centre of the graph's box; for
                // example, BoxMin (0,0,0) and BoxMax (10,4,2) give (5,2,1).
                p = 0.5 * (GeomGraph.BoxMin + GeomGraph.BoxMax);
            }
            else
            {
                // Regenerates the entity when its box is not yet computed, so the midpoint below
                // has both corners to work from.
                if (ToDiscard.CleanEntity.BoxMin == null)
                    ToDiscard.CleanEntity.Regen(0);
                p = 0.5 * (ToDiscard.CleanEntity.BoxMin + ToDiscard.CleanEntity.BoxMax);
            }
            Entity entityDiscarded = new devDept.Eyeshot.Entities.Point(p);

            GeometryNode newNode = new DiscardedGeometryNode(uid, name, null,
                entityDiscarded, this, GeomGraph);
            this.addChild(newNode);

            DiscardedOperationNode.discardNode(ToDiscard, GeomGraph.StagedProject);
            return true;
        }

        /// <summary>
        /// Replaces every applied property with one entry that maps the first stage to excavated
        /// material, then sets the construction role and hides the node; Stages.First throws if the
        /// project has no stages.
        /// </summary>
        public static void discardNode(GeometryNode toDiscard, IStagedProject stagedProject)
        {
            toDiscard.AppliedProperties.Clear();
            toDiscard.AppliedProperties.Add(stagedProject.Stages.First(), 
                    stagedProject.ExcavatedMaterialOb());
            toDiscard.Role = CAD3DGraph.CONSTRUCTION_ROLE;
            toDiscard.hide_from_visibility_tree = true;
        }

        public static bool DiscardedExternalPiecesCheck(CAD3DGraph g, IEnumerable<GeometryNode> gns,
            out string errmsg)
        {
            errmsg = "";
            if (g == null || gns == null)
            {
                errmsg = "Error validating the external pieces to be discarded";
                return false;
            }

            var discardedExternalPieces = gns.Where(gn => CAD3DGraph.GetIsExternalPiece(gn));

            // There is nothing to validate when there is no external geometry or none of the
            // selected nodes is an external piece, so the check passes with an empty message.
            if (g.External == null || g.IsExternalGeometryLess ||
                !discardedExternalPieces.Any())
            {
                return true;
            }

            // The pieces that would remain are all external volume leaves minus the selected ones;
            // ExternalValidation judges that remainder and reports the hole or part count used in
            // the messages below.
            var includedExternalPieces = g?.getExternalVolumeLeaves()?.Except(discardedExternalPieces);
            ExternalValidation.Error error;
            int holes;
            bool checkOk = ExternalValidation.Check(includedExternalPieces, out error, out holes);

            if (!checkOk)
            {
                switch (error)
                {
                    case ExternalValidation.Error.EmptyModel:
                        errmsg = "Error: Cannot discard the entire model";
                        break;
                    case ExternalValidation.Error.DisjointParts:
                        errmsg = "Error: The selected pieces for discarding would have the model split in " + holes + " disjoint parts";
                        break;
                    case ExternalValidation.Error.HasHoles:
                        errmsg = "Error: The discarded pieces would leave " + holes + " hole in the model";
                        break;
                    default:
                        errmsg = "Error validating the external pieces to be discarded";
                        break;
                }
                return false;
            }

            return true;
        }
        #endregion

    }

    public class DiscardedGeometryNode : DerivedGeometryNode,
        IUnusableGeometryNode, ITaggable
    {
        #region construction

        public DiscardedGeometryNode(string uid, string name, Entity origEntity, 
            Entity cleanEntity, DiscardedOperationNode parent,
            CAD3DGraph graph)
            : base(uid, name, origEntity, cleanEntity, parent, graph)
        {
            NodeType += "DiscardedGeometry";
            FileLabel = "DiscardedGeometryNode";

            Role = CAD3DGraph.DISCARDED_ROLE;
            hide_from_visibility_tree = true;
        }

        #endregion        
    }
}
