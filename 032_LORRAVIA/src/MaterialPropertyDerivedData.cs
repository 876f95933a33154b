/*
 * Wraps an IMaterialPropertySource and exposes the colour and name of its material property. Each
 * getter reads through the source's MaterialProperty on every access, so the values follow the
 * source rather than being captured when the object is built.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    public class MaterialPropertyDerivedData
    {
        #region Construction
        public MaterialPropertyDerivedData(IMaterialPropertySource materialPropertySource)
        {
            MaterialPropertySource = materialPropertySource;
        }
        #endregion

        #region Properties
        public IMaterialPropertySource MaterialPropertySource { get; }
        public Color MaterialPropertyColour
        {
            get => MaterialPropertySource.MaterialProperty.Colour;
        }
        public string MaterialPropertyName
        {
            get => MaterialPropertySource.MaterialProperty.Name;
        }
        #endregion
    }
}
