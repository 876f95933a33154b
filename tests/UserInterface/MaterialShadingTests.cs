using System.Drawing;
using LORRAVIA;
using Xunit;

namespace Tests.UserInterface
{
    /// <summary>
    /// The shaded material that 032's renderers build from an entity colour with the view's
    /// shading factors.
    /// </summary>
    public class MaterialShadingTests
    {
        [Fact]
        public void Default_factors_keep_brightness_of_pure_red()
        {
            var mat = new devDept.Graphics.Material("m");

            CADMaterialShadingSettings.ApplyShadingSettingsToMaterial(ref mat, new CADMaterialShadingSettings(), Color.Red, 255);

            Assert.Equal(255, mat.Diffuse.R);
        }
    }
}
