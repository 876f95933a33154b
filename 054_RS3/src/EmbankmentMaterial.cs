/*
 * Groups a display name, a colour and material data for an embankment.
 */
using System.Windows.Media;

namespace RS3 {
    public class EmbankmentMaterial {

        // Member Variables
        public string Name { get; set; }
        public Color Colour { get; set; }
        public MaterialData Material {get; set; }
    }
}
