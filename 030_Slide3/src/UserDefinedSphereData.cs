/*
 * Stores a spherical slip surface, a centre and a radius, as a user-defined surface property of
 * type SPHERE. copyProperties lets the base copy the type and then clones the centre. Clone passes
 * name and colour through the constructor. fromXML and toXML handle the centre as CenterX, CenterY
 * and CenterZ and the radius as one item.
 */
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A spherical slip surface: its centre and radius.
    /// </summary>
    public class UserDefinedSphereData : UserDefinedSurfaceData
    {
        public const string USER_DEFINED_SPHERE_STRING = "User Defined Sphere";

        public UserDefinedSphereData()
            : base(SurfaceOptions.SurfaceType.SPHERE)
        {
            FileLabel = USER_DEFINED_SPHERE_STRING;
        }

        public UserDefinedSphereData(string name, Color colour)
            : base(name, colour, SurfaceOptions.SurfaceType.SPHERE)
        {
            FileLabel = USER_DEFINED_SPHERE_STRING;
        }

        public Point3D Center { get; set; } = new Point3D();
        /// <summary>
        /// The radius starts at 0 and keeps its current value when the file has no radius item.
        /// </summary>
        public double radius { get; set; }

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            if (other is UserDefinedSphereData s)
            {
                Center = (Point3D)s.Center.Clone();
                radius = s.radius;
            }
        }

        public override object Clone()
        {
            UserDefinedSphereData ret = new UserDefinedSphereData(Name, Colour);
            ret.copyProperties(this);
            return ret;
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            Center = readPoint(x, "Center", Center);
            radius = x.Item("radius", radius);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            writePoint(x, "Center", Center);
            x.Item("radius", radius);
            return x;
        }
    }
}
