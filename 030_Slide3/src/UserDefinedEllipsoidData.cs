/*
 * Stores the parameters of an ellipsoid slip surface as a user-defined surface property of type
 * ELLIPSOID. copyProperties lets the base copy the surface type, then copies centre, axes, angles
 * and rotation axis, cloning the point and vector. Clone builds a new object with the same name
 * and colour and fills it through copyProperties. fromXML and toXML handle each value under its
 * own name after the base part.
 */
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// An ellipsoidal slip surface: its centre, the lengths of its three axes, its rotations about
    /// X, Y and Z, and the angle and axis of a further rotation about a horizontal axis.
    /// </summary>
    public class UserDefinedEllipsoidData : UserDefinedSurfaceData
    {
        public const string USER_DEFINED_ELLIPSOID_STRING = "User Defined Ellipsoid";

        public UserDefinedEllipsoidData()
            : base(SurfaceOptions.SurfaceType.ELLIPSOID)
        {
            FileLabel = USER_DEFINED_ELLIPSOID_STRING;
        }

        public UserDefinedEllipsoidData(string name, Color colour)
            : base(name, colour, SurfaceOptions.SurfaceType.ELLIPSOID)
        {
            FileLabel = USER_DEFINED_ELLIPSOID_STRING;
        }

        public Point3D Center { get; set; } = new Point3D();
        public double axis1 { get; set; }
        public double axis2 { get; set; }
        public double axis3 { get; set; }
        public double angle1 { get; set; }
        public double angle2 { get; set; }
        public double angle3 { get; set; }
        public double symangle { get; set; }
        /// <summary>
        /// Defaults to the unit X axis (1, 0, 0), so an ellipsoid never given a rotation axis still
        /// has a non-zero one.
        /// </summary>
        public Vector3D rotaxis { get; set; } = new Vector3D(1, 0, 0);

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            if (other is UserDefinedEllipsoidData e)
            {
                // Cloning keeps the copy's centre and rotation axis separate objects from the
                // source's, so changing one does not move the other.
                Center = (Point3D)e.Center.Clone();
                axis1 = e.axis1;
                axis2 = e.axis2;
                axis3 = e.axis3;
                angle1 = e.angle1;
                angle2 = e.angle2;
                angle3 = e.angle3;
                symangle = e.symangle;
                rotaxis = (Vector3D)e.rotaxis.Clone();
            }
        }

        public override object Clone()
        {
            // Name and colour go through the constructor because copyProperties here copies only
            // the surface type and the ellipsoid fields.
            UserDefinedEllipsoidData ret = new UserDefinedEllipsoidData(Name, Colour);
            ret.copyProperties(this);
            return ret;
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            // readPoint and readVector fall back to the current Center and rotaxis, so a file
            // without them keeps the origin and the X axis.
            Center = readPoint(x, "Center", Center);
            axis1 = x.Item("axis1", axis1);
            axis2 = x.Item("axis2", axis2);
            axis3 = x.Item("axis3", axis3);
            angle1 = x.Item("angle1", angle1);
            angle2 = x.Item("angle2", angle2);
            angle3 = x.Item("angle3", angle3);
            symangle = x.Item("symangle", symangle);
            rotaxis = readVector(x, "rotaxis", rotaxis);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            // A point or vector is written as three items, for example CenterX, CenterY and
            // CenterZ.
            writePoint(x, "Center", Center);
            x.Item("axis1", axis1);
            x.Item("axis2", axis2);
            x.Item("axis3", axis3);
            x.Item("angle1", angle1);
            x.Item("angle2", angle2);
            x.Item("angle3", angle3);
            x.Item("symangle", symangle);
            writeVector(x, "rotaxis", rotaxis);
            return x;
        }
    }
}
