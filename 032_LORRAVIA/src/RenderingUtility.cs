using Eyeshot3DView;
using System;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace LORRAVIA
{
    public static class RenderingUtility
    {
        /// <summary>
        /// Fully opaque alpha; also the upper bound for converted transparency.
        /// </summary>
        private const int OPAQUE_VALUE = 255;

        /// <summary>
        /// Gets  the eyeshot material from viewports layout.
        /// </summary>
        /// <param name="viewportLayout">View layout that holds the material.</param>
        /// <param name="materialName">The material name.</param>
        /// <param name="material">The material.</param>
        /// <exception cref="System.ArgumentException">Material name cannot be null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Viewport layout cannot be null.</exception>
        public static bool GetMaterialFromViewportLayoutByName(LORRAVIAViewportLayout viewportLayout, string materialName, out Material material)
        {
            // Unlike the renderer's private lookup, this throws on empty input instead of
            // returning null.
            if (string.IsNullOrEmpty(materialName))
            {
                throw new ArgumentException("Material name cannot be null or empty.");
            }
            if (viewportLayout == null)
            {
                throw new ArgumentNullException("Viewport layout cannot be null.");
            }
            return viewportLayout.Materials.TryGetValue(materialName, out material);
        }
        /// <summary>
        /// Sets the viewports eyeshot solid model eyeshot material shading colour.
        /// </summary>
        /// <param name="viewContext">The current view context.</param>
        /// <param name="material">Material object.</param>
        /// <param name="colour">Material colour.</param>
        /// <param name="transparency">Colour transparency.</param>
        public static void SetMaterialForShading(CADProjectViewContext viewContext, Material material, Color colour, int transparency = -1)
        {
            CADDisplaySettings displaySettings = viewContext.DefaultDisplaySettings;
            // Fallback when no display settings exist; the -1 default gives full opacity,
            // otherwise pass an alpha from 0 to 255.
            if (displaySettings == null)
            {
                if (transparency == -1)
                {
                    transparency = OPAQUE_VALUE;
                }
                material.Ambient = Color.FromArgb(transparency, colour.R / 2, colour.G / 2, colour.B / 2);
                material.Diffuse = Color.FromArgb(transparency, colour.R / 2, colour.G / 2, colour.B / 2);
                material.Specular = Color.FromArgb(transparency, 128, 128, 128);
                material.Shininess = 1f;
                return;
            }
            var matShadingSettings = displaySettings.ViewportLayoutParams.MaterialShading;
            CADMaterialShadingSettings.ApplyShadingSettingsToMaterial(ref material, matShadingSettings, colour, transparency);
        }
        /// <summary>
        /// Convert a base 1 percentage (0.5 = 50%) to an integer between 255 and 0. 255 being, meaning completely opaque 
        /// and 0 being, meaning completely transparent. 
        /// </summary>
        /// <param name="view">The view's opacity.</param>
        /// <returns>Converted input to an integer.</returns>
        public static int ConvertedViewTransparency(this GeometryNodeView view)
        {
            // Truncates rather than rounds, so 0.5 gives 127; the result is clamped to 0 to 255.
            int v = (int)(view.Transparency * OPAQUE_VALUE);
            v = (v < 0) ? 0 : v;
            v = (v > OPAQUE_VALUE) ? OPAQUE_VALUE : v;
            return v;
        }
    }
}
