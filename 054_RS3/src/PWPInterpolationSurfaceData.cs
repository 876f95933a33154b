/*
 * Describes a PWP interpolation surface as a PropertyData entry with a name, a colour and the
 * property type "PWP Interpolation". Every constructor sets the same FileLabel. Clone goes through
 * the copy constructor, and XML reading and writing is left to the base class. A static palette
 * supplies default colours and cycles when callers ask by index.
 */
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public class PWPInterpolationSurfaceData : PropertyData
    {

        public PWPInterpolationSurfaceData(string name, Color colour)
            : base(name, colour, "PWP Interpolation", null)
        {
            this.FileLabel = "PWP Interpolation Surface";
        }

        public PWPInterpolationSurfaceData(string name, Color colour, bool isPonded)
            : base(name, colour, "PWP Interpolation", null)
        {
            this.FileLabel = "PWP Interpolation Surface";
        }

        /// <summary>
        /// Copy constructor used by Clone; it carries over the source's name, colour and property
        /// type.
        /// </summary>
        public PWPInterpolationSurfaceData(PWPInterpolationSurfaceData w)
            : base(w.Name, w.Colour, w.PropertyType, null)
        {
            this.FileLabel = "PWP Interpolation Surface";
        }

        public PWPInterpolationSurfaceData()
            : base("PWP Interpolation", null)
        {
            this.FileLabel = "PWP Interpolation Surface";
        }

        public override  void copyProperties(PropertyData other)
        {
           
        }


        public override object Clone()
        {
            return new PWPInterpolationSurfaceData(this);
        }

        public override void fromXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xWaterData, xDoc);
        }

        public override XObjectElement toXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            // Returns the same element that was passed in, after the base class has written into
            // it.
            base.toXML(xWaterData, xDoc);
            return xWaterData;
        }

        #region Colour Methods

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 0, 114, 255), //blue
            Color.FromArgb(255, 19, 36, 126), //dark blue
            Color.FromArgb(255, 50, 215, 213),//cyan
            Color.FromArgb(255, 54, 50, 215), // indigo
        };

        public static Color getDefaultColor()
        {
            return PWPInterpolationSurfaceData._DEFAULT_COLOURS[0];
        }

        /// <summary>
        /// Wraps the index around the four-colour palette, so index 5 gives 5 % 4 = 1, the dark
        /// blue entry.
        /// </summary>
        public static Color getDefaultColor(int indx)
        {
            return PWPInterpolationSurfaceData._DEFAULT_COLOURS[indx % PWPInterpolationSurfaceData._DEFAULT_COLOURS.Length];
        }

        #endregion

        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Groundwater/add_water_surface.ico";
        }
    }
}
