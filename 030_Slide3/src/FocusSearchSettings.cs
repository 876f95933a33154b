using System.Windows.Media;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A focus search region: the kind of geometry the search is focused on, whose file label is
    /// the type written to the compute file, and for a plane whether surfaces must be tangent to
    /// it.
    /// </summary>
    public class FocusSearchSettings : PropertyData
    {
        public const string FOCUS_SEARCH_STRING = "Focus Search";

        public enum GeometryType
        {
            [DescriptionWithFileLabel("Volume", "volume")]
            VOLUME = 0,
            [DescriptionWithFileLabel("Entity", "entity")]
            ENTITY,
            [DescriptionWithFileLabel("Surface", "surface")]
            SURFACE,
            [DescriptionWithFileLabel("Plane", "plane")]
            PLANE,
            [DescriptionWithFileLabel("Curve", "curve")]
            CURVE,
            [DescriptionWithFileLabel("Point", "point")]
            POINT
        }

        public FocusSearchSettings()
            : base("", Color.FromArgb(255, 0, 0, 0), FOCUS_SEARCH_STRING)
        {
            FileLabel = FOCUS_SEARCH_STRING;
        }

        public GeometryType geometry_type { get; set; } = GeometryType.VOLUME;
        public bool IsTangent { get; set; }

        public override void copyProperties(PropertyData other)
        {
            if (other is FocusSearchSettings f)
            {
                geometry_type = f.geometry_type;
                IsTangent = f.IsTangent;
            }
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            geometry_type = x.Item("geometry_type", geometry_type);
            IsTangent = x.Item("IsTangent", IsTangent);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("geometry_type", geometry_type);
            x.Item("IsTangent", IsTangent);
            return x;
        }
    }
}
