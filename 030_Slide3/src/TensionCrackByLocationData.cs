/*
 * Keeps a tension crack as a list of 3D points, tags each instance with its own file label, and
 * copies, reads and writes the list alongside the base crack data.
 */
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A tension crack defined by the points it passes through.
    /// </summary>
    public class TensionCrackByLocationData : TensionCrackData
    {
        public const string TENSION_CRACK_BY_LOCATION_STRING = "Tension Crack By Location";

        public TensionCrackByLocationData()
        {
            // Set in the constructor so that each instance of this class carries this label unless
            // FileLabel is reassigned later.
            FileLabel = TENSION_CRACK_BY_LOCATION_STRING;
        }

        public List<Point3D> points { get; set; } = new List<Point3D>();

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            // The list is rebuilt, so adding or removing points on one crack leaves the source's
            // list unchanged; for any other PropertyData, only the base fields are copied.
            if (other is TensionCrackByLocationData t)
                points = new List<Point3D>(t.points);
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            int n = x.Item("NumPoints", 0);
            // A count of zero or less leaves the current list as it is rather than clearing it.
            if (n > 0)
            {
                points = new List<Point3D>(n);
                for (int i = 0; i < n; i++)
                    points.Add(new Point3D(x.Item("X" + i, 0.0), x.Item("Y" + i, 0.0), x.Item("Z" + i, 0.0)));
            }
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            // For example, two points give NumPoints 2 and the keys X0, Y0, Z0, X1, Y1 and Z1, the
            // layout fromXML reads back by index.
            x.Item("NumPoints", points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                x.Item("X" + i, points[i].X);
                x.Item("Y" + i, points[i].Y);
                x.Item("Z" + i, points[i].Z);
            }
            return x;
        }
    }
}
