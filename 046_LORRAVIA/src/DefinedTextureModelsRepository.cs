/*
 * Keeps loaded textures in two dictionaries: texture UID to TextureModel, and image file path to
 * texture UID. Path lookups go through the UID map, so a path only resolves while its texture is
 * still defined there. The Add methods fill both maps, ClearAllTextures empties both and disposes
 * every image, and the remaining methods read or rewrite the path map.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class DefinedTextureModelsRepository
    {
        /// <summary>
        /// Run time texture with uid matchs rfc texture id
        /// </summary>
        private Dictionary<string, string> _runTimeImageFileTextureUIDDict;

        private readonly Dictionary<string, TextureModel> _definedTextures;


        public DefinedTextureModelsRepository()
        {
            _runTimeImageFileTextureUIDDict = new Dictionary<string, string>();
            this._definedTextures = new Dictionary<string, TextureModel>();
        }

        public bool TryGetTextureModelByImagePath(string imagePath, out TextureModel texture)
        {
            texture = null;
            // An empty path, or a path with no mapping, returns false with texture left null;
            // otherwise the UID found is resolved by TryGetTextureByID.
            if (string.IsNullOrEmpty(imagePath) || !_runTimeImageFileTextureUIDDict.TryGetValue(imagePath, out var uid))
            {
                return false;
            }

            return TryGetTextureByID(uid, out texture);
        }

        public bool TryGetTextureByID(string uid, out TextureModel texture)
        {
            texture = null;
            if (string.IsNullOrEmpty(uid))
            {
                return false;
            }

            return _definedTextures.TryGetValue(uid, out texture);
        }

        /// <summary>
        /// The image is wrapped in a TextureModel with a fresh GUID UID. The path Add throws
        /// ArgumentException if that path is already mapped, and in that case the texture is not
        /// stored by UID either.
        /// </summary>
        public void AddTextureWithImage(System.Drawing.Image image, out TextureModel newTexture, string imagePath = "")
        {
            newTexture = new TextureModel(image, imagePath);
            if (!string.IsNullOrEmpty(imagePath))
            {
                _runTimeImageFileTextureUIDDict.Add(imagePath, newTexture.UID);
            }
            _definedTextures.Add(newTexture.UID, newTexture);   
        }

        /// <summary>
        /// Adding the same texture twice is tolerated in the UID map, but the path map still throws
        /// ArgumentException on a path that is already mapped, even when it maps to the same UID.
        /// </summary>
        public void AddTexture(TextureModel texture, string imagePath = "")
        {
            if(!_definedTextures.ContainsKey(texture.UID))
            {
                _definedTextures.Add(texture.UID, texture);
            }            

            if (!string.IsNullOrEmpty(imagePath))
            {
                _runTimeImageFileTextureUIDDict.Add(imagePath, texture.UID);
            }            
        }

        public IEnumerable<TextureModel> GetAllTextures()
        {
            return this._definedTextures.Values;
        }

        public void ClearAllTextures()
        {
            this._runTimeImageFileTextureUIDDict.Clear();
            
            // Each image is disposed before the map is cleared, so TextureModel references
            // obtained earlier keep pointing at disposed images.
            foreach(var texture in this._definedTextures.Values)
            {
                texture.Dispose(); // dispose the image to reduce memory usage.

            }
            this._definedTextures.Clear();
        }

        public bool TryGetImageFilePathFromTextureID(string textureID, out string imageFilePath)
        {
            // A linear scan of the path map returns the first path mapped to this UID; with no
            // match, the default pair's null key makes the result false.
            imageFilePath = _runTimeImageFileTextureUIDDict.FirstOrDefault(x => x.Value == textureID).Key;
            return !string.IsNullOrEmpty(imageFilePath);
        }

        public IEnumerable<KeyValuePair<string, string>> GetAllTexturesWithImagePaths()
        {
            return this._runTimeImageFileTextureUIDDict.AsEnumerable();
        }

        /// <summary>
        /// Does nothing for empty paths, identical paths or an unmapped oldPath. The new entry
        /// takes textureID as passed, not the UID oldPath held, and Add throws if newPath is
        /// already mapped.
        /// </summary>
        public void ReplaceTextureImagePath(string oldPath, string newPath, string textureID)
        {
            if(string.IsNullOrEmpty(oldPath) || string.IsNullOrEmpty(newPath) || oldPath == newPath)
            {
                return;
            }
            if(_runTimeImageFileTextureUIDDict.ContainsKey(oldPath))
            {
                _runTimeImageFileTextureUIDDict.Remove(oldPath);
                _runTimeImageFileTextureUIDDict.Add(newPath, textureID);
            }
        }
    }
}
