/*
 * Pairs one preview line segment with its property data; the geometry is fixed at construction,
 * the property can be reassigned, and neither may start out null.
 */
using System;

namespace LORRAVIA
{
    public class PreviewLineSegmentEntry
    {
        public LineSegmentStructuralElementGeometry Geometry { get; }

        public PropertyData Property { get; set; }

        public PreviewLineSegmentEntry(LineSegmentStructuralElementGeometry geometry, PropertyData property)
        {
            if (geometry == null) throw new ArgumentNullException(nameof(geometry));
            if (property == null) throw new ArgumentNullException(nameof(property));

            Geometry = geometry;

            Property = property;
        }
    }
}
