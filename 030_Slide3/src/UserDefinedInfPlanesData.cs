/*
 * Stores a slip surface of infinite planes as four parallel coefficient lists; index i across
 * planeA to planeD gives plane i. copyProperties copies the type through the base, then builds new
 * lists so the copy owns its coefficients, and Clone builds on it. fromXML replaces each list with
 * what the file holds, and toXML writes each list as a child element.
 */
using System.Collections.Generic;
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A slip surface made of infinite planes (a multiplanar conglomerate): a centre and the
    /// coefficients A, B, C, D of each plane Ax + By + Cz + D = 0.
    /// </summary>
    public class UserDefinedInfPlanesData : UserDefinedSurfaceData
    {
        public const string USER_DEFINED_INF_PLANES_STRING = "User Defined Planes";

        public UserDefinedInfPlanesData()
            : base(SurfaceOptions.SurfaceType.MULTIPLANAR_CONGLOMERATE)
        {
            FileLabel = USER_DEFINED_INF_PLANES_STRING;
        }

        public UserDefinedInfPlanesData(string name, Color colour)
            : base(name, colour, SurfaceOptions.SurfaceType.MULTIPLANAR_CONGLOMERATE)
        {
            FileLabel = USER_DEFINED_INF_PLANES_STRING;
        }

        public Point3D Center { get; set; } = new Point3D();
        public List<double> planeA { get; set; } = new List<double>();
        public List<double> planeB { get; set; } = new List<double>();
        public List<double> planeC { get; set; } = new List<double>();
        public List<double> planeD { get; set; } = new List<double>();

        /// <summary>
        /// The number of complete planes, those with all four coefficients.
        /// </summary>
        public int numplanes
        {
            get
            {
                // Takes the shortest list length. For example, with 3 A, 3 B, 2 C and 3 D values,
                // n drops from 3 to 2 at planeC, so only planes 0 and 1 count; any empty list
                // makes it 0.
                int n = planeA.Count;
                if (planeB.Count < n) n = planeB.Count;
                if (planeC.Count < n) n = planeC.Count;
                if (planeD.Count < n) n = planeD.Count;
                return n;
            }
        }

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            if (other is UserDefinedInfPlanesData p)
            {
                Center = (Point3D)p.Center.Clone();
                // A new List holds its own copy of the values, so editing the clone's planes
                // leaves the source untouched.
                planeA = new List<double>(p.planeA);
                planeB = new List<double>(p.planeB);
                planeC = new List<double>(p.planeC);
                planeD = new List<double>(p.planeD);
            }
        }

        public override object Clone()
        {
            UserDefinedInfPlanesData ret = new UserDefinedInfPlanesData(Name, Colour);
            ret.copyProperties(this);
            return ret;
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            Center = readPoint(x, "Center", Center);
            // Unlike Center, a list missing from the file reads as empty rather than keeping the
            // current values.
            planeA = readValues(x, "planeA");
            planeB = readValues(x, "planeB");
            planeC = readValues(x, "planeC");
            planeD = readValues(x, "planeD");
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            writePoint(x, "Center", Center);
            writeValues(x, "planeA", planeA);
            writeValues(x, "planeB", planeB);
            writeValues(x, "planeC", planeC);
            writeValues(x, "planeD", planeD);
            return x;
        }
    }
}
