/*
 * Base property for anisotropic surfaces: it sets the file label, supplies default colours and an
 * icon path, and clones itself through the copy constructor. XML reading and writing defer to
 * PropertyData.
 */
using devDept.Geometry;
using System.Windows.Media;

namespace LORRAVIA
{
    public class AnisotropicSurfaceData : PropertyData
    {
        public const string ANISOTROPIC_SURFACE_STRING = "Anisotropic Surface";
        public const string ANISOTROPIC_SURFACE_BY_LOCATION_STRING = "Anisotropic Surface By Location";

        public AnisotropicSurfaceData(string name, Color colour, IStagedProject project) : base(name, colour, ANISOTROPIC_SURFACE_STRING, project)
        {
            base.FileLabel = ANISOTROPIC_SURFACE_STRING;
        }

        /// <summary>
        /// Takes the name, colour and property type from w, then copyFrom copies the rest.
        /// </summary>
        public AnisotropicSurfaceData(AnisotropicSurfaceData w, IStagedProject project) : base(w.Name, w.Colour, w.PropertyType, project)
        {
            base.FileLabel = ANISOTROPIC_SURFACE_STRING;
            copyFrom(w);
        }

        /// <summary>
        /// Creates an unnamed surface coloured opaque black.
        /// </summary>
        public AnisotropicSurfaceData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), ANISOTROPIC_SURFACE_STRING, project)
        {
            base.FileLabel = ANISOTROPIC_SURFACE_STRING;
        }

        public override void copyProperties(PropertyData other)
        {
        }

        public override void fromXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xWaterData, xDoc);
        }

        public override XObjectElement toXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xWaterData, xDoc);

            return xWaterData;
        }
        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 102, 0, 0),
            Color.FromArgb(255, 153, 0, 0),
            Color.FromArgb(255, 204, 0, 0),
        };
        public static Color getDefaultColor()
        {
            return _DEFAULT_COLOURS[0];
        }
        /// <summary>
        /// Cycles through the three colours: index 4 gives 4 % 3 = 1, the second colour.
        /// </summary>
        public static Color getDefaultColor(int indx)
        {
            return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length];
        }

        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/anisotropicregion.ico";
        }
        /// <summary>
        /// Returns a plain AnisotropicSurfaceData built with this object's staged project, even
        /// when called on a subclass that does not override Clone.
        /// </summary>
        public override object Clone()
        {
            return new AnisotropicSurfaceData(this, StagedProject);
        }
    }
}
