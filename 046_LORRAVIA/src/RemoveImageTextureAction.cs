/*
 * Undoable action that removes the currently applied image texture from one geometry node for one
 * stage. The constructor records that texture's entry and picks the next texture to apply. Do
 * removes the entry and applies the replacement. When no textures remain, Do instead hands off to
 * a TexturesClearAction and keeps it for Undo. Undo first undoes that clear action if one was
 * used, then puts the old entry back and applies it again.
 */
using System;
using System.Linq;

namespace LORRAVIA
{
    public class RemoveImageTextureAction : UndoableAction
    {
        private readonly CAD3DProject _project;
        private readonly Stage _stage;
        private readonly string _nodeID;
        private readonly TextureInfo _oldTexture;
        private readonly string _newTexture;
        private TexturesClearAction clearAction;

        public RemoveImageTextureAction(CAD3DProject project, Stage stage, GeometryNode node) : base("Remove Image Texture")
        {
            _stage = stage;
            _nodeID = node.UID;
            _project = project;
            if (!_project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(node.NodeTextures[_stage], out var nodeTexture))
            {
                throw new Exception("Node texture not exist in this project.");
            }
            // First() needs the stage list to hold an entry for the applied texture; otherwise it
            // throws.
            _oldTexture = node.AppliedImageTextures[_stage].Where(it => it.ImageTextureID == nodeTexture.AppliedTexture).First();
            // Must run after _oldTexture is set, because GetNewTextureID skips that entry.
            _newTexture = GetNewTextureID(node);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage, _nodeID, out GeometryNode node, out NodeTextureMappingModel nodeTexture, out string errorMsg))
            {
                return false;
            }
            var result = node.AppliedImageTextures[_stage];
            // Do fails and changes nothing when the old entry is already gone.
            if (!result.Exists(it => it.ImageTextureID == _oldTexture.ImageTextureID))
            {
                return false;
            }
            result?.RemoveAll(it => it.ImageTextureID == _oldTexture.ImageTextureID);
            // Once the list is empty, the clear action runs instead of a texture being assigned.
            // It is created once and reused on redo.
            if (!result.Any())
            {
                clearAction = clearAction ?? new TexturesClearAction(_project, _stage, node);
                return clearAction.Do();
            }
            // _newTexture was chosen in the constructor: it is the first other entry present at
            // that time, or string.Empty if there was none.
            node.AssignImageTexture(_stage, _project, _newTexture);
            return true;
        }

        public override bool Undo()
        {
            // The clear action is undone before the old entry is added back.
            if (clearAction != null && !clearAction.Undo())
            {
                return false;
            }
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage, _nodeID, out GeometryNode node, out NodeTextureMappingModel nodeTexture, out string errorMsg))
            {
                return false;
            }
            var result = node.AppliedImageTextures[_stage];
            // Undo refuses if the old entry is already present, so the entry is never added twice.
            if (result.Exists(it => it.ImageTextureID == _oldTexture.ImageTextureID))
            {
                return false;
            }
            result.Add(_oldTexture);
            node.AssignImageTexture(_stage, _project, _oldTexture.ImageTextureID);
            return true;
        }

        /// <summary>
        /// Returns the ID of the first entry that is not the recorded old entry, compared by
        /// reference. With entries [A, B, C] and A as the old entry, it returns B's ID. A list
        /// holding only the old entry gives string.Empty.
        /// </summary>
        private string GetNewTextureID(GeometryNode node)
        {
            string id = string.Empty;
            var textureInfoList = node.AppliedImageTextures[_stage];
            for (int i = 0; i < textureInfoList.Count; i++)
            {
                if (textureInfoList[i] == _oldTexture) continue;
                id = textureInfoList[i].ImageTextureID;
                break;
            }
            return id;
        }
    }
}
