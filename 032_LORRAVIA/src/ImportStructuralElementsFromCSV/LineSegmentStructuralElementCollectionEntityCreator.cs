using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Creates LineSegmentStructuralElementCollectionEntity from LineSegmentStructuralElementGeometry.
    /// Each segment becomes two vertices (start, end).
    /// </summary>
    public static class LineSegmentStructuralElementCollectionEntityCreator
    {
        /// <summary>
        /// Gets vertices from segments. Each segment contributes two points (start, end).
        /// </summary>
        public static Point3D[] GetVerticesFromSegments(IEnumerable<LineSegmentStructuralElementGeometry> segments)
        {
            // A null sequence gives an empty array, which still meets the entity's multiple-of-two
            // rule.
            if (segments == null)
                return System.Array.Empty<Point3D>();

            // Materialised once so the count and the enumeration come from the same snapshot.
            var list = segments.ToList();
            // Two slots per segment. Example: 3 segments give 6 vertices, ordered start0, end0,
            // start1, end1, and so on.
            var vertices = new Point3D[list.Count * LineSegmentStructuralElementCollectionEntity.LineVertexNum];
            int i = 0;
            foreach (var seg in list)
            {
                // The segment's own Point3D instances are stored here; the entity constructor or
                // CloneVertices copies them.
                vertices[i++] = seg.Start;
                vertices[i++] = seg.End;
            }
            return vertices;
        }

        /// <summary>
        /// Creates a line segment entity from segments, coloured and weighted by entity.
        /// </summary>
        public static LineSegmentStructuralElementCollectionEntity Create(
            IEnumerable<LineSegmentStructuralElementGeometry> segments,
            Color color,
            float lineWeight)
        {
            var vertices = GetVerticesFromSegments(segments);
            // byEntity methods make the entity's own colour and weight win over layer settings.
            var entity = new LineSegmentStructuralElementCollectionEntity(vertices)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = lineWeight
            };
            return entity;
        }
    }
}
