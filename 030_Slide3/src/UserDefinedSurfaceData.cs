using System.Collections.Generic;
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The shape of a user-defined slip surface; the kinds of surface (sphere, ellipsoid, planes,
    /// NURBS) derive from it and keep their own parameters. Each kind is saved under its own file
    /// label, so the project reads it back as the same kind.
    /// </summary>
    public class UserDefinedSurfaceData : PropertyData
    {
        public const string USER_DEFINED_SURFACE_STRING = "User Defined Surface";

        public UserDefinedSurfaceData(SurfaceOptions.SurfaceType surfaceType)
            : base("", Color.FromArgb(255, 0, 0, 0), USER_DEFINED_SURFACE_STRING)
        {
            UDsurfType = surfaceType;
            FileLabel = USER_DEFINED_SURFACE_STRING;
        }

        public UserDefinedSurfaceData(string name, Color colour, SurfaceOptions.SurfaceType surfaceType)
            : base(name, colour, USER_DEFINED_SURFACE_STRING)
        {
            UDsurfType = surfaceType;
            FileLabel = USER_DEFINED_SURFACE_STRING;
        }

        /// <summary>
        /// The kind of surface; written to the compute file with its parameters.
        /// </summary>
        public SurfaceOptions.SurfaceType UDsurfType { get; set; }

        public override void copyProperties(PropertyData other)
        {
            if (other is UserDefinedSurfaceData u)
            {
                UDsurfType = u.UDsurfType;
            }
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            UDsurfType = x.Item("UDsurfType", UDsurfType);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("UDsurfType", UDsurfType);
            return x;
        }

        #region XML helpers
        /// <summary>
        /// A point as three items named after it (nameX, nameY, nameZ).
        /// </summary>
        protected static void writePoint(XObjectElement x, string name, Point3D p)
        {
            x.Item(name + "X", p.X);
            x.Item(name + "Y", p.Y);
            x.Item(name + "Z", p.Z);
        }

        /// <summary>
        /// Missing items keep the coordinates of the given point.
        /// </summary>
        protected static Point3D readPoint(XObjectElement x, string name, Point3D p)
        {
            return new Point3D(x.Item(name + "X", p.X), x.Item(name + "Y", p.Y), x.Item(name + "Z", p.Z));
        }

        protected static void writeVector(XObjectElement x, string name, Vector3D v)
        {
            x.Item(name + "X", v.X);
            x.Item(name + "Y", v.Y);
            x.Item(name + "Z", v.Z);
        }

        protected static Vector3D readVector(XObjectElement x, string name, Vector3D v)
        {
            return new Vector3D(x.Item(name + "X", v.X), x.Item(name + "Y", v.Y), x.Item(name + "Z", v.Z));
        }

        /// <summary>
        /// A list of numbers as a child element holding one "Value" element per number.
        /// </summary>
        protected static void writeValues(XObjectElement x, string name, IEnumerable<double> values)
        {
            XObjectElement xValues = new XObjectElement(name, typeof(List<double>));
            foreach (double v in values)
                xValues.Add(new XObjectElement("Value", typeof(double), v));
            x.Add(xValues);
        }

        /// <summary>
        /// A missing list reads as empty.
        /// </summary>
        protected static List<double> readValues(XObjectElement x, string name)
        {
            List<double> values = new List<double>();
            XObjectElement xValues = x.ObjectElement(name);
            if (xValues != null)
            {
                foreach (XObjectElement xValue in xValues.ObjectElements())
                    values.Add(System.Xml.XmlConvert.ToDouble(xValue.Value));
            }
            return values;
        }

        /// <summary>
        /// A list of points as a child element holding one "Point" element per point.
        /// </summary>
        protected static void writePoints(XObjectElement x, string name, IEnumerable<Point3D> points)
        {
            XObjectElement xPoints = new XObjectElement(name, typeof(List<Point3D>));
            foreach (Point3D p in points)
            {
                XObjectElement xPoint = new XObjectElement("Point", typeof(Point3D));
                writePoint(xPoint, "", p);
                xPoints.Add(xPoint);
            }
            x.Add(xPoints);
        }

        protected static List<Point3D> readPoints(XObjectElement x, string name)
        {
            List<Point3D> points = new List<Point3D>();
            XObjectElement xPoints = x.ObjectElement(name);
            if (xPoints != null)
            {
                foreach (XObjectElement xPoint in xPoints.ObjectElements())
                    points.Add(readPoint(xPoint, "", new Point3D()));
            }
            return points;
        }
        #endregion XML helpers
    }
}
