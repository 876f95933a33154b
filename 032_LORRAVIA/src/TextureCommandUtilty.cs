using System;
using System.Drawing;
using System.IO;

namespace LORRAVIA
{
    /// <summary>
    /// Helpers of the texture commands.
    /// </summary>
    public static class TextureCommandUtilty
    {
        /// <summary>
        /// Gives the project's texture for an image file: the one already made from that file, or
        /// a new texture read from it and added to the project. False, with a message for the
        /// user, when the file cannot be read as an image.
        /// </summary>
        public static bool OnImportTextureFromFile(string imageFilePath, CAD3DProject proj, out TextureModel texture, out string error)
        {
            texture = null;
            error = null;
            if (proj == null)
            {
                error = "No project is open to add the texture to.";
                return false;
            }
            if (string.IsNullOrEmpty(imageFilePath) || !File.Exists(imageFilePath))
            {
                error = "The image file '" + imageFilePath + "' does not exist.";
                return false;
            }

            if (proj.Textures.TryGetTextureModelByImagePath(imageFilePath, out texture))
            {
                return true;
            }

            Image image;
            try
            {
                // The image is copied so the file is not kept locked while the texture lives.
                using (var fromFile = Image.FromFile(imageFilePath))
                {
                    image = new Bitmap(fromFile);
                }
            }
            catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is IOException)
            {
                error = "The file '" + imageFilePath + "' could not be read as an image.";
                return false;
            }

            proj.Textures.AddTextureWithImage(image, out texture, imageFilePath);
            return true;
        }
    }
}
