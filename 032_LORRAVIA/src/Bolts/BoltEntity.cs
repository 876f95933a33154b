/*
 * A line segment for one bolt that also carries the colour of its bolt property, read later when
 * packing per-vertex colours.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Drawing;

namespace LORRAVIA.Bolts
{
    public class BoltEntity : Line
    {
        public Color PropertyColor { get; set; }

        public BoltEntity(Point3D startPt, Point3D endPt, Color propertyColor) : base(startPt, endPt)
        {
            PropertyColor = propertyColor;
        }
    }
}
