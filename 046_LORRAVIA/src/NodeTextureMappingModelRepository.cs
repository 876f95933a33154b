/*
 * Holds node texture mappings by their UID in one dictionary, rejecting null models and duplicate
 * UIDs on add. NodeTextureModels hands out that same dictionary, so code using it can change the
 * contents without these checks.
 */
using System;
using System.Collections.Generic;


namespace LORRAVIA
{
    public class NodeTextureMappingModelRepository
    {
        private Dictionary<string, NodeTextureMappingModel> _nodeTextureModels;
        public Dictionary<string, NodeTextureMappingModel> NodeTextureModels
        {
            get { return _nodeTextureModels; }           
        }

        public NodeTextureMappingModelRepository()
        {
            _nodeTextureModels = new Dictionary<string, NodeTextureMappingModel>();
        }

        public void AddNodeTextureMappingModel(NodeTextureMappingModel nodeTextureModel)
        {
            if(nodeTextureModel == null)
            {
                throw new ArgumentNullException("Node texture model cannot be null.");
            }
            
            // A model whose UID is already stored is rejected, even if it is the same instance.
            if (_nodeTextureModels.ContainsKey(nodeTextureModel.UID))
            {
                throw new ArgumentException("Node texture mapping model already exist.");
            }


            _nodeTextureModels.Add(nodeTextureModel.UID, nodeTextureModel);
        }


        public bool TryGetNodeTextureMappingModelByUID(string uid, out NodeTextureMappingModel nodeTextureMappingModel)
        {
            // A missing UID returns false, while a null or empty UID throws ArgumentException.
            if(string.IsNullOrEmpty(uid))
            {
                throw new ArgumentException("UID cannot be null or empty.");
            }

            return _nodeTextureModels.TryGetValue(uid, out nodeTextureMappingModel);
        }

        public void ClearAll()
        {
            _nodeTextureModels.Clear();
        }
    }
}
