/*
 * Stores the points of a weak layer surface and copies them along with the other weak layer
 * settings. It saves them as a count followed by one X, Y, Z key triple per point.
 */
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A weak layer defined by the points its surface passes through.
    /// </summary>
    public class WeakLayerSurfaceByLocationData : WeakLayerSurfaceData
    {
        public const string WEAK_LAYER_SURFACE_BY_LOCATION_STRING = "Weak Layer Surface By Location";

        public WeakLayerSurfaceByLocationData()
        {
            // Replaces the label set by the base constructor, so this type is saved under its own
            // label.
            FileLabel = WEAK_LAYER_SURFACE_BY_LOCATION_STRING;
        }

        public List<Point3D> points { get; set; } = new List<Point3D>();

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            if (other is WeakLayerSurfaceByLocationData w)
                points = new List<Point3D>(w.points);
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            int n = x.Item("NumPoints", 0);
            // With no NumPoints key or a count of zero, the existing points are kept; a missing
            // coordinate key reads as zero.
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
            // For example, two points give NumPoints 2 and the keys X0, Y0, Z0, X1, Y1, Z1.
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
