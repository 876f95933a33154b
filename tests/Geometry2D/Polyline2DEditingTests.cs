/*
 * Each test builds one polyline or helper directly and checks one result: how many entered points
 * form a polygon, what Redo returns after an arc ends on its start, whether duplicate removal
 * shortens or resets a polyline, and where reversing moves intersection points.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry2D
{
    /// <summary>
    /// Drawing and cleaning 2D polylines (026): the polyline under construction, the arc builder's
    /// redo and the duplicate-vertex clean-up of the geometry rules.
    /// </summary>
    public class Polyline2DEditingTests
    {
        [Fact]
        public void PolygonWithTwoEnteredPoints_IsNotFormed()
        {
            var polygon = new ConstructingPolyline(true);
            polygon.AddPoint(new System.Windows.Point(0, 0));
            polygon.AddPoint(new System.Windows.Point(4, 0));

            // Two entered points are not enough for a closed polygon; the third point forms it.
            Assert.False(polygon.IsFormed());

            polygon.AddPoint(new System.Windows.Point(4, 3));
            Assert.True(polygon.IsFormed());
        }

        /// <summary>
        /// The arc's last point, put back on the redo stack by Finish, lies on the start point.
        /// </summary>
        [Fact]
        public void ArcRedoAfterFinishOnTheStartPoint_EndsTheArc()
        {
            var arc = new ArcHelper();
            arc.options.arcMethod = ArcOptions.arcDefinitionMethod.START_CENTER_ANGLE;
            arc.Start(new List<LORRAVIA2DPoint> { new LORRAVIA2DPoint(1, 1) });
            arc.AddPoint(new LORRAVIA2DPoint(1, 1));
            // The added point equals the start, so the arc ends at once, before StartAgain.
            Assert.False(arc.IsBuilding);
            arc.StartAgain();

            // Redo gets the point that Finish pushed, and because it lies on the start it ends the
            // arc again instead of resuming it.
            Assert.False(arc.Redo());
        }

        [Fact]
        public void RemoveDuplicateVertices_DropsAPolygonsRepeatedClosingVertex_AndLeavesACleanOneAlone()
        {
            var closedTwice = new LORRAVIA2DPolyline(new List<LORRAVIA2DPoint>
            {
                new LORRAVIA2DPoint(0, 0), new LORRAVIA2DPoint(4, 0), new LORRAVIA2DPoint(4, 3), new LORRAVIA2DPoint(0, 0),
            }, true);
            // The fourth point repeats the first within 1e-6, so the drawn points drop from four
            // to three.
            CAD2DGeometryRuleHelpers.RemoveDuplicateVertices(closedTwice, 1e-6);
            Assert.Equal(3, closedTwice.PointsForDrawing.Count);

            var clean = new LORRAVIA2DPolyline(new List<LORRAVIA2DPoint>
            {
                new LORRAVIA2DPoint(0, 0), new LORRAVIA2DPoint(4, 0), new LORRAVIA2DPoint(4, 3),
            }, true);
            bool reset = false;
            // The handler records whether the helper rebuilt the polyline. A polygon without
            // duplicates must not raise PolylineReset.
            clean.PolylineReset += sender => reset = true;
            CAD2DGeometryRuleHelpers.RemoveDuplicateVertices(clean, 1e-6);
            Assert.False(reset);
        }

        /// <summary>
        /// Reversing a clockwise polygon keeps its intersection points on the segment they lie on,
        /// in the new direction.
        /// </summary>
        [Fact]
        public void OrderVertices_KeepsIntersectionsOnTheirSegment()
        {
            var polygon = new Intersecting2DPolyline(new List<LORRAVIA2DPoint>
            {
                new LORRAVIA2DPoint(0, 0), new LORRAVIA2DPoint(0, 4), new LORRAVIA2DPoint(4, 4), new LORRAVIA2DPoint(4, 0),
            }, true);
            // Two intersections at parameters 0.25 and 0.75 along segment 0, which runs from (0,0)
            // to (0,4).
            polygon.AddIntersectionPointsPreSorted(new Dictionary<int, List<System.Tuple<double, LORRAVIA2DPoint>>>
            {
                [0] = new List<System.Tuple<double, LORRAVIA2DPoint>> { System.Tuple.Create(0.25, new LORRAVIA2DPoint(0, 1)), System.Tuple.Create(0.75, new LORRAVIA2DPoint(0, 3)) },
            });

            // The square is clockwise, so OrderVertices reverses it. Segment 0 becomes segment 2,
            // from (0,4) to (0,0), and (0,3) now comes before (0,1).
            polygon.OrderVertices();

            Assert.Equal(new[] { (4.0, 0.0), (4.0, 4.0), (0.0, 4.0), (0.0, 3.0), (0.0, 1.0), (0.0, 0.0) },
                polygon.PointsForDrawing.Select(p => (p.X, p.Y)));
            Dictionary<int, List<System.Tuple<double, LORRAVIA2DPoint>>> reordered = null;
            // ClearIntersectedPoints raises IntersectionRemap with the map as it stood before
            // clearing, and the handler captures it.
            polygon.IntersectionRemap += (sender, before, after) => reordered = before;
            polygon.ClearIntersectedPoints();
            // In the new direction, parameter 0.25 from (0,4) is (0,3) and 0.75 is (0,1), so the
            // same parameters stay on segment 2.
            Assert.Equal(new[] { 0.25, 0.75 }, reordered[2].Select(t => t.Item1));
        }
    }
}
