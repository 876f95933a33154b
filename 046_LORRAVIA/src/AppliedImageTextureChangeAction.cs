/*
 * Undoable switch of a node's active applied image texture for one stage. The constructor finds
 * the texture currently active on the node and keeps its name. Do and Undo both re-resolve the
 * node and its texture mapping from the stored ID, then pass a texture name to
 * AssignNodeTextureOnNode, which maps that name back to an ID. The action marks Results as
 * unaffected.
 */
using System;
using System.Linq;
using LORRAVIA;
using static LORRAVIA.GeometryNode;

namespace LORRAVIA
{
    public class AppliedImageTextureChangeAction : UndoableAction
    {
        private CAD3DProject _project;
        private string _nodeID;
        private Stage _stage;
        private string _newtextureName;
        private string _oldTextureName;

        public AppliedImageTextureChangeAction(CAD3DProject project,
            string nodeID, Stage stage, string newTextureName)
            : base("Change applied image texture")
        {
            _project = project;
            _stage = stage;
            _nodeID = nodeID;
            _newtextureName = newTextureName;

            GeometryNode _;
            NodeTextureMappingModel nodeTexture;
            string error;
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage,
                nodeID, out _, out nodeTexture, out error))
            {
                // Construction fails with the resolver's error text, so an unresolvable node never
                // yields an action.
                throw new Exception(error);
            }

            // The old texture is the applied entry whose ImageTextureID equals the mapping's
            // AppliedTexture; Undo later uses its Name, not its ID.
            var appliedTexture = _.AppliedImageTextures[_stage].Where(t => t.ImageTextureID == nodeTexture?.AppliedTexture)
                .FirstOrDefault();

            if (appliedTexture == null)
            {
                throw new Exception("Applied texture not found.");
            }

            _oldTextureName = appliedTexture.Name;

            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            GeometryNode node;
            NodeTextureMappingModel nodeTexture;
            string error;
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage,
                _nodeID, out node, out nodeTexture, out error))
            {
                // A node that can no longer be resolved makes Do report failure without changing
                // anything.
                return false;
            }

            AssignNodeTextureOnNode(_newtextureName, node, nodeTexture);

            return true;
        }

        public override bool Undo()
        {
            //replace with old textures.
            GeometryNode node;
            NodeTextureMappingModel nodeTexture;
            string error;
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage, 
                _nodeID, out node, out nodeTexture, out error))
            {
                return false;
            }

            AssignNodeTextureOnNode(_oldTextureName, node, nodeTexture);

            return true;
        }

        private void AssignNodeTextureOnNode(string textureName, GeometryNode node, NodeTextureMappingModel nodeTexture)
        {
            // Textures are matched by Name, so when several share a name the first one wins.
            var id = node.AppliedImageTextures[_stage]
                .Where(tex => tex.Name == textureName)
                ?.FirstOrDefault()
                ?.ImageTextureID;

            // If there is no match, or the texture is already active, the node is left untouched
            // and the caller still gets true.
            if (!string.IsNullOrEmpty(id) && nodeTexture.AppliedTexture != id)
            {
                node.AssignImageTexture(_stage, _project, id);
            }
        }
    }
}
