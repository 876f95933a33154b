using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Represent applied texture on mesh model.
    /// After importing textured mesh, texture will apply to mesh model in Topography Editor,
    /// which means texture will recorded into CADGrpah and TemporaryData for export.
    /// </summary>
    public class TextureInfo
    {
        

        public TextureInfo(string name, string textureID)
        {
            Name = name;
            ImageTextureID = textureID;
        }

        public string Name { get; set; }
        public string ImageTextureID { get; set; }

        private const string TEXTURE_NAME_PREFIX = "Texture ";
        
        /// <summary>
        /// Get the texture name that hasn't been used for now.
        /// </summary>
        /// <param name="appliedTextures">Texture info that has been applied in stage</param>
        /// <returns>Display name for texture info</returns>
        public static string GetTextureName(List<TextureInfo> appliedTextures)
        {
            int textureNamePostfix = 1;
            // A null or empty list returns "Texture 1".
            if (appliedTextures == null || !appliedTextures.Any())
            {
                return TEXTURE_NAME_PREFIX + textureNamePostfix.ToString();
            }


            HashSet<string> existingNames = appliedTextures.Select(t => t.Name).ToHashSet();


            string newTextureName = string.Empty;
            // The loop ends because the set is finite, and at most Count + 1 candidates are tried.
            do
            {
                newTextureName = TEXTURE_NAME_PREFIX + textureNamePostfix.ToString();
                textureNamePostfix++;
            } while (existingNames.Contains(newTextureName));

            return newTextureName;
        }


        /// <summary>
        /// Create a new applied texture on model with base off currently applied textures,
        /// with name that hasn't been uses
        /// </summary>
        /// <param name="appliedTextures">Current list of texture</param>
        /// <param name="textureID">Uid of the new instance</param>
        /// <returns>A new instance of texture info</returns>
        public static TextureInfo InstantiateNewTextureInfo(List<TextureInfo> appliedTextures, string textureID)
        {
            var name = GetTextureName(appliedTextures);
            return new TextureInfo(name, textureID);
        }
    }
}
