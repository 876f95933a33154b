/*
 * Undoable action that adds an image texture to one geometry node for one stage and records the
 * texture applied before it, so Undo can restore that texture. The constructor keeps the node's
 * UID and the old texture. Do and Undo each look up the node and its texture mapping again through
 * TexturesEditUtilty, so they act on whatever node the project holds for that UID at the time. Do
 * appends the texture entry, applies it and switches to the new texture coordinates from the
 * status, and Undo reverses these steps. VerifyActionDoable lets callers reject a texture the node
 * already has before they build the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class AddImageTextureAction : UndoableAction
    {
        private readonly CAD3DProject _project;
        private readonly string _nodeID;
        private readonly TextureModel _texture;
        private readonly Stage _stage;
        /// <summary>
        /// Texture ID that was applied before this action. Undo assigns it again.
        /// </summary>
        private readonly string _oldTexture;
        /// <summary>
        /// Supplies both the new coordinates used by Do and the old coordinates used by Undo.
        /// </summary>
        private readonly TextureStatus _status;

        public const string TEXTURE_ALREAY_EXIST = "Image texture already exists.";

        public AddImageTextureAction(CAD3DProject project, Stage stage, GeometryNode node, TextureModel texture, TextureStatus status)
            : base("Add Image Texture")
        {
            _stage = stage;
            _project = project;
            _nodeID = node.UID;
            _texture = texture;
            // Throws in the constructor when the node has no texture mapping for this stage, so an
            // action never exists without an old texture to restore.
            if (!_project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(node.NodeTextures[_stage], out NodeTextureMappingModel nodeTexture))
            {
                throw new Exception("Node texture not exist in this project.");
            }
            _oldTexture = nodeTexture.AppliedTexture;
            _status = status;
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            // If the lookup fails, Do returns false and changes nothing. errorMsg is not copied
            // into Log.
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage, _nodeID, out GeometryNode node, out NodeTextureMappingModel nodeTexture, out string errorMsg))
            {
                return false;
            }
            if (node.AppliedImageTextures[_stage] == null)
            {
                node.AppliedImageTextures.Add(_stage, new List<TextureInfo>());
            }
            var currentTextureInfos = node.AppliedImageTextures[_stage];
            // The new entry is built from the current list and the texture UID, then appended to
            // that list.
            currentTextureInfos.Add(TextureInfo.InstantiateNewTextureInfo(currentTextureInfos, _texture.UID));
            node.AssignImageTexture(_stage, _project, _texture.UID);
            nodeTexture.TextureCoordinates = _status.NewTextureCoordinates;
            return true;
        }

        public override bool Undo()
        {
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage, _nodeID, out GeometryNode node, out NodeTextureMappingModel nodeTexture, out string errorMsg))
            {
                return false;
            }
            var result = node.AppliedImageTextures[_stage];
            // Undo fails and writes a message to Log when no entry for this texture is left on the
            // node.
            if (result == null || !result.Exists(it => it.ImageTextureID == _texture.UID))
            {
                Log = string.Concat(Log, "Image texture not exist in the Geometry Node.");
                return false;
            }
            // Undo runs in this order: restore the coordinates, remove every entry with this
            // texture UID (duplicates included), then reapply the old texture.
            nodeTexture.TextureCoordinates = _status.OldTextureCoordinates;
            result?.RemoveAll(it => it.ImageTextureID == _texture.UID);
            node.AssignImageTexture(_stage, _project, _oldTexture);
            return true;
        }

        public static bool VerifyActionDoable(CAD3DProject project, Stage stage, GeometryNode node, TextureModel texture, out string undoableMsg)
        {
            undoableMsg = "";
            // Only this stage's list is checked for a matching UID. On a match it returns false
            // with TEXTURE_ALREAY_EXIST.
            if (node.AppliedImageTextures[stage].Exists(it => it.ImageTextureID == texture.UID))
            {
                undoableMsg = TEXTURE_ALREAY_EXIST;
                return false;
            }
            return true;
        }
    }
}
