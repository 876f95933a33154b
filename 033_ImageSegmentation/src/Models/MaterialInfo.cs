/*
 * Stores one material as an id, a display brush and a name, all set by the constructor and held in
 * public fields.
 */
using System.Windows.Media;

namespace ImageSegmentation.Models
{
    /// <summary>
    /// Storage container for a material.
    /// </summary>
    public class MaterialInfo
    {
        public string id;
        public SolidColorBrush materialColor;
        public string materialName;

        public MaterialInfo(string materialID, SolidColorBrush color, string name)
        {
            id = materialID;
            materialColor = color;
            materialName = name;
        }
    }
}
