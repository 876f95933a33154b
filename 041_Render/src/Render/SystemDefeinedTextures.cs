/*
 * Builds the textured materials for construction, excavation and derived geometry and registers
 * them with a viewport layout on construction. Construction materials are opaque, one per
 * category. Each excavation and derived category gets a ladder of six materials that differ only
 * in diffuse alpha. Every family has plain, selected and highlighted variants that share one image
 * and differ in ambient colour. Lookups by category string return a material, or null for an
 * unknown category.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using System.ComponentModel;
using System.Linq;

namespace Render
{
    public class SystemDefeinedTextures
    {
        private readonly Dictionary<string, devDept.Graphics.Material> _nonTransparentTextures = new Dictionary<string, devDept.Graphics.Material>();//need only one for the set
        /// <summary>
        /// Maps a category to its alpha ladder; index i holds the material named category + i.
        /// </summary>
        private readonly Dictionary<string, List<devDept.Graphics.Material>> _translucentTextures = new Dictionary<string, List<devDept.Graphics.Material>>();
        /// <summary>
        /// Number of alpha steps; each ladder has TRANSPARENCY_SCALES_NUM + 1 entries, indexed 0
        /// through 5.
        /// </summary>
        public const int TRANSPARENCY_SCALES_NUM = 5;
        private const int OPAQUE = 0xFE;
        /// <summary>
        /// Both dictionaries are filled first, then every material they hold is added to the
        /// layout, so lookups here and the layout's material table see the same objects.
        /// </summary>
        public SystemDefeinedTextures(BaseViewportLayout viewportLayout)
        {
            InitNonTransparentTextures();
            foreach (var material in _nonTransparentTextures.Values)
            {
                viewportLayout.Materials.AddOrReplace(material);
            }
            InitTranslucentTextures();
            foreach (var materials in _translucentTextures.Values)
            {
                foreach (var material in materials)
                {
                    viewportLayout.Materials.AddOrReplace(material);
                }
            }
        }

        private void InitNonTransparentTextures()
        {
            var constructionAmbientColor = System.Drawing.Color.White;
            // The theme colour is read once at construction, and Color is a struct, so later theme
            // changes do not reach these materials.
            System.Drawing.Color constructionDiffuseColor = ThemeControl.GetViewportColor("ConstructionMaterialColor");
            var constructionMaterialImage = "/ScientificComputing;component/Images/lines_construction.png";
            InitNonTransparentTextureByCategory("construction_material", constructionAmbientColor, constructionDiffuseColor, constructionMaterialImage);
            InitNonTransparentTextureByCategory("selected_construction_material", ColourManagement.SELECTED_COLOUR, constructionDiffuseColor, constructionMaterialImage);
            InitNonTransparentTextureByCategory("highlighted_construction_material", ColourManagement.HIGHLIGHT_COLOUR, constructionDiffuseColor, constructionMaterialImage);
        }

        private void InitTranslucentTextures()
        {
            var excavationAmbientColor = System.Drawing.Color.White;
            var excavationDiffuseColor = System.Drawing.Color.White;
            int excavationTransparency = 125;
            var dotsPictureTexture = "/ScientificComputing;component/Images/dots_excavation.png";
            InitTranslucentTexturesByCategory("excavation_material", excavationAmbientColor, excavationDiffuseColor, excavationTransparency, dotsPictureTexture);
            InitTranslucentTexturesByCategory("selected_excavation_material", ColourManagement.SELECTED_COLOUR, excavationDiffuseColor, excavationTransparency, dotsPictureTexture);
            InitTranslucentTexturesByCategory("highlighted_excavation_material", ColourManagement.HIGHLIGHT_COLOUR, excavationDiffuseColor, excavationTransparency, dotsPictureTexture);
            const int DERIVED_MATERIAL_OPAQUE = 125;
            var derivedMaterialAmbientColor = System.Drawing.Color.White;
            var derivedMaterialDiffuseColor = System.Drawing.Color.White;
            var derivedMaterialTexture = "/ScientificComputing;component/Images/yellow_black.png";
            InitTranslucentTexturesByCategory("derive_material", derivedMaterialAmbientColor, derivedMaterialDiffuseColor, DERIVED_MATERIAL_OPAQUE, derivedMaterialTexture);
            InitTranslucentTexturesByCategory("selected_derive_material", ColourManagement.SELECTED_COLOUR, derivedMaterialDiffuseColor, DERIVED_MATERIAL_OPAQUE, derivedMaterialTexture);
            InitTranslucentTexturesByCategory("highlighted_derive_material", ColourManagement.HIGHLIGHT_COLOUR, derivedMaterialDiffuseColor, DERIVED_MATERIAL_OPAQUE, derivedMaterialTexture);
        }
      
        /// <summary>
        /// Descriptions match the base category keys; the selected and highlighted variants prefix
        /// them with selected_ or highlighted_.
        /// </summary>
        public enum PredeinedTexturCategory
        {
            [Description("construction_material")] Construction,
            [Description("derive_material")] DerivedMaterial,
            [Description("excavation_material")] Excavation
        }

        #region init opaque and transparent textures and materials

        private void InitTranslucentTexturesByCategory(string category, System.Drawing.Color ambientColour, System.Drawing.Color diffuseColor, int diffuseTransparency, string texture)
        {
            // Template for the ladder: only its Ambient, Specular, Shininess and TextureImage are
            // reused, and it is neither stored nor registered. Ambient channels are halved by
            // integer division, so White becomes 127 each, with alpha OPAQUE.
            var longestTranslucentMaterial = new devDept.Graphics.Material(category, GetImageOnce(texture))
                                       {
                                           Ambient = System.Drawing.Color.FromArgb(OPAQUE, ambientColour.R / 2, ambientColour.G / 2, ambientColour.B / 2),
                                           Diffuse = System.Drawing.Color.FromArgb(diffuseTransparency, diffuseColor.R / 2, diffuseColor.G / 2, diffuseColor.B / 2),
                                       };
            var translucentMaterials = new List<devDept.Graphics.Material>();
            // The inclusive bound yields six materials, and alpha is i * 255 / 5 truncated: 0, 51,
            // 102, 153, 204, 255. Diffuse RGB is halved as for ambient.
            for (int i = 0; i <= TRANSPARENCY_SCALES_NUM; i++)
            {
                var transparency = (int)(i * 255d / TRANSPARENCY_SCALES_NUM);
                var translucentMaterial = new devDept.Graphics.Material(category + i.ToString(), longestTranslucentMaterial.Ambient, longestTranslucentMaterial.Specular, longestTranslucentMaterial.Shininess, longestTranslucentMaterial.TextureImage)
                {
                    Diffuse = System.Drawing.Color.FromArgb(transparency, diffuseColor.R / 2, diffuseColor.G / 2, diffuseColor.B / 2),
                };
                translucentMaterials.Add(translucentMaterial);
            }
            // Dictionary.Add throws if the same category is initialised twice.
            _translucentTextures.Add(category, translucentMaterials);
        }

        //textures dimentions MUST be proportional to the geometry object, otherwise the texture get distorted
        private void InitNonTransparentTextureByCategory(string category, System.Drawing.Color ambientColor, System.Drawing.Color diffuseColor, string texture)
        {
            // Unlike the ambient, the diffuse colour is used as given, not halved.
            var opaqueMaterialTexture = new devDept.Graphics.Material(category, GetImageOnce(texture))
                                       {
                                           Ambient = System.Drawing.Color.FromArgb(OPAQUE, ambientColor.R / 2, ambientColor.G / 2, ambientColor.B / 2),
                                           Diffuse = diffuseColor
                                       };
            _nonTransparentTextures.Add(category, opaqueMaterialTexture);
        }
        #endregion

        #region read in and decode image & adjust transparency
        private static Bitmap GetImageOnce(string imageFile)
        {
            // Loads an application pack resource, so imageFile must be a pack path starting with
            // /; OnLoad reads the whole image immediately.
            var textureDecoder = BitmapDecoder.Create(new Uri("pack://application:,,," + imageFile), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            // Single throws unless the image has exactly one frame. Pbgra32 and Format32bppPArgb
            // share the premultiplied four-byte layout, so the pixels can be copied raw.
            var source = new FormatConvertedBitmap(textureDecoder.Frames.Single(), System.Windows.Media.PixelFormats.Pbgra32, null, 0);
            var bitmap32Argb = new Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format32bppPArgb);
            var data = bitmap32Argb.LockBits(new Rectangle(
                  Point.Empty, bitmap32Argb.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole image into a buffer of Height * Stride bytes of the
            // locked bitmap.
            source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bitmap32Argb.UnlockBits(data);
            return bitmap32Argb;
        }
        #endregion

        #region get textures/ materials

        public bool IsNonTransparentTexture(string category)
        {
           return _nonTransparentTextures.ContainsKey(category);
        }

        public devDept.Graphics.Material GetNonTransparentTexture(string category)
        {
            return _nonTransparentTextures.TryGetValue(category, out var ret) ? ret : null;
        }

        public bool IsTranslucentTexture(string category)
        {
            return _translucentTextures.ContainsKey(category);
        }

        /// <summary>
        /// Unknown categories return null, and scale is clamped to 0..5: 7 returns the alpha 255
        /// entry at index 5, and -2 the alpha 0 entry at index 0.
        /// </summary>
        public devDept.Graphics.Material GetTranslucentTextureByTransparencyValue(string category, int scale/*0-5*/)
        {
            if (!_translucentTextures.TryGetValue(category, out var translucentTextures))
            {
                return null;
            }
            scale = Math.Max(0, Math.Min(scale, 5));
            return translucentTextures[scale];
        }
        #endregion
    }
}
