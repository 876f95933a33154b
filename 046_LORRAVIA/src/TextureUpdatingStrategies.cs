/*
 * Holds two strategies for applying an image texture to a node at a stage: one registers a new
 * mapping model and the other retargets an existing one. Callers must run TextureApplicableOnNode
 * before OnApplyTextureOnNode, because the updating strategy fills its _nodeTexture and
 * _nodeAppliedTextureIndex during that check. Both record the mapping model's UID in the shared
 * TextureStatus.
 */
namespace LORRAVIA {
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Check if add the model to the container is valid and the model to be added is not current model exist in container.
    /// </summary>
    internal class AddingTextureModelProcess : INodeTextureApplicable {
        private readonly GeometryNode _node;
        private readonly TextureStatus _status;
        private readonly TexturesClearAction _clearAction;
        public AddingTextureModelProcess(GeometryNode node, TextureStatus status, TexturesClearAction clearAction) {
            _node = node;
            _status = status;
            _clearAction = clearAction;
        }

        public void OnApplyTextureOnNode(CAD3DProject project, Stage stage, string textureID, bool undo) {
            // With a clear action present, applying only undoes that clear and creates no new
            // model.
            if (_clearAction != null) {
                _clearAction.Undo();
                return;
            }

            NodeTextureMappingModel model = TexturesApplyUtility.GenerateNodeTextureModel(_node.UID, textureID, _status.NewTextureCoordinates);
            project.NodeTextureModels.AddNodeTextureMappingModel(model);
            var newTextureInfos = new List<TextureInfo>();
            newTextureInfos.Add(TextureInfo.InstantiateNewTextureInfo(newTextureInfos, textureID));
            _node.AppliedImageTextures.Update(stage, newTextureInfos);
            // Recording the UID makes a later applicability check see that a model already exists.
            _status.NewNodeTextureID = model.UID;
            model.TextureCoordinates = _status.NewTextureCoordinates;
            _node.AssignNodeTexture(stage, model.UID);
        }

        public bool TextureApplicableOnNode(CAD3DProject project, Stage stage, string textureID) {
            if (!project.Textures.TryGetTextureByID(textureID, out TextureModel _)) {
                return false;
            }

            if (_clearAction != null && _clearAction.NodeToProcess == null) {
                return false;
            }

            // Applicable only when no model has been recorded yet or the recorded one is gone from
            // the project, which prevents a second model for the same status.
            return string.IsNullOrEmpty(_status.NewNodeTextureID) 
                   || !project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(_status.NewNodeTextureID, out NodeTextureMappingModel _);
        }
    }

    /// <summary>
    /// Check if node model to update is valid, also check if the texture model is exist in container. 
    /// </summary>
    internal class UpdatingTextureModelProcess : INodeTextureApplicable {
        private readonly GeometryNode _node;
        private readonly TextureStatus _status;
        private readonly string _nodeTextureID;
        private NodeTextureMappingModel _nodeTexture;
        private int _nodeAppliedTextureIndex;
        public UpdatingTextureModelProcess(GeometryNode node, string nodeTextureID, TextureStatus status) {
            _nodeTextureID = nodeTextureID;
            _node = node;
            _status = status;
        }

        public void OnApplyTextureOnNode(CAD3DProject project, Stage stage,string textureID, bool undo) {
            List<TextureInfo> appliedTextures = _node.AppliedImageTextures[stage];
            appliedTextures[_nodeAppliedTextureIndex].ImageTextureID = textureID;
            _status.NewNodeTextureID = _nodeTexture.UID;
            // Undo selects the old coordinates and redo the new ones, on the same model object.
            _nodeTexture.TextureCoordinates = undo ? _status.OldTextureCoordinates : _status.NewTextureCoordinates;
            _node.AssignImageTexture(stage, project, textureID);
        }

        public bool TextureApplicableOnNode(CAD3DProject project, Stage stage, string textureID) {
            if (!project.Textures.TryGetTextureByID(textureID, out TextureModel _)) {
                return false;
            }

            // The out argument fills the _nodeTexture field that OnApplyTextureOnNode later uses.
            if (!project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(_nodeTextureID, out _nodeTexture)) {
                return false;
            }

            List<TextureInfo> nodeTheeTitlesStageGrass = _node.AppliedImageTextures[stage];
            if (nodeTheeTitlesStageGrass == null || !nodeTheeTitlesStageGrass.Any()) {
                return false;
            }

            // Finds the stage's texture entry whose id matches the model's texture; -1 means the
            // node does not use it at this stage.
            _nodeAppliedTextureIndex = nodeTheeTitlesStageGrass.FindIndex(t => t.ImageTextureID == _nodeTexture.AppliedTexture);
            return _nodeAppliedTextureIndex != -1;
        }
    }
}
