/*
 * Finds which layout dividers lie near a point on the control. Each viewport with a nonzero size
 * gives side segments, chosen by flags taken from its normalized rectangle. Each segment is paired
 * with the divider id that get_dividers_for_id reports for that slot. get_dividers_under_point
 * scales the segments to pixels and returns the first vertical and the first horizontal id within
 * the distance threshold, with -1 where none is found.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using devDept.Geometry;

using LORRAVIA;

namespace Render
{
    public static class ViewportLayoutUIExtension
    {
        /// <summary>
        /// A distance in pixels: a point exactly 10.0 from a divider still counts.
        /// </summary>
        public const double DetectDividerDistancePixels = 10.0f;

        public static (int, int) get_dividers_under_point(this BaseViewportLayout layout, Point hovering_point)
        {
            var divider_segments_and_side = _get_segment_divider_pairs(layout);
            int vertical_divider = -1;
            int horizontal_divider = -1;
            var hovering_point2d = new Point2D(hovering_point.X, hovering_point.Y);
            foreach ((var segment, bool is_horizontal, int divider_id) in divider_segments_and_side)
            {
                // Only the first match of each orientation is kept; later segments of that kind
                // are skipped.
                if (is_horizontal && horizontal_divider != -1) continue;
                if (!is_horizontal && vertical_divider != -1) continue;

                var clone = segment.Clone() as Segment2D;
                // Segments are in 0..1 layout units; on an 800x600 control, (0.5,0)-(0.5,1)
                // becomes (400,0)-(400,600).
                clone.P0 = new Point2D(clone.P0.X * layout.Size.Width, clone.P0.Y * layout.Size.Height);
                clone.P1 = new Point2D(clone.P1.X * layout.Size.Width, clone.P1.Y * layout.Size.Height);
                // ClosestPointTo is used as a parameter along the segment; 0.25 on
                // (400,0)-(400,600) gives (400,150).
                var segment_clamp = clone.P0 + (clone.ClosestPointTo(hovering_point2d) * (clone.P1 - clone.P0));
                var vec_diff = new Vector2D(hovering_point2d, segment_clamp);
                if (vec_diff.Length > DetectDividerDistancePixels) continue;
                if (is_horizontal) horizontal_divider = divider_id;
                else vertical_divider = divider_id;
            }

            return (vertical_divider, horizontal_divider);
        }

        public static bool is_hovering_over_any_dividers(this BaseViewportLayout viewport_layout, Point point)
        {
            var (vertical_divider, horizontal_divider) = get_dividers_under_point(viewport_layout, point);
            return vertical_divider != -1 || horizontal_divider != -1;
        }

        private static IEnumerable<(Segment2D segment, bool is_horizontal, int divider_id)> _get_segment_divider_pairs(BaseViewportLayout viewport_layout)
        {
            for (int i = 0; i < viewport_layout.Viewports.Count; i++)
            {
                var (x, y, w, h) = viewport_layout.Layout.get_rect(i);
                // A collapsed viewport has no sides to test.
                if (w == 0.0f || h == 0.0f) continue;
                int side_flags = 0;
                // Bit 8 selects the edge at x, and bit 1 the edge at y; both are set when that
                // coordinate is not 0. Bit 2 selects the edge at x+w, and bit 4 the edge at y+h;
                // both are set when that far side reaches 1 within 1e-6.
                if (x != 0.0f) side_flags |= 8;
                if (y != 0.0f) side_flags |= 1;
                if ((x + w).IsEqualTo(1.0, 1e-6)) side_flags |= 2;
                if ((y + h).IsEqualTo(1.0, 1e-6)) side_flags |= 4;
                var (left, right, top, bottom) = _create_side_segments(side_flags, x, y, w, h);
                var (left_divider_id, right_divider_id, top_divider_id, bottom_divider_id) = viewport_layout.Layout.get_dividers_for_id(i);
                // A segment is yielded only if its slot has a divider id; the bool sets the
                // orientation under which get_dividers_under_point records it.
                if (left is not null && left_divider_id != -1) yield return (left, false, left_divider_id);
                if (right is not null && right_divider_id != -1) yield return (right, true, right_divider_id);
                if (top is not null && top_divider_id != -1) yield return (top, false, top_divider_id);
                if (bottom is not null && bottom_divider_id != -1) yield return (bottom, true, bottom_divider_id);
            }
        }

        /// <summary>
        /// Returns the segments in the tuple order: edge at y, edge at x+w, edge at y+h, edge at x.
        /// A side whose flag bit is clear is null. For example, flags 9 on (0.5,0.5,0.5,0.5) give
        /// (0.5,0.5)-(1,0.5) and (0.5,0.5)-(0.5,1).
        /// </summary>
        internal static (Segment2D left, Segment2D right, Segment2D top, Segment2D bottom) _create_side_segments(int side_flags, double x, double y, double w, double h)
        {
            var sides = new Segment2D[4];
            if ((side_flags & 1) == 1)
            {
                sides[0] = new Segment2D(new Point2D(x, y), new Point2D(x + w, y));
            }
            if ((side_flags & 2) == 2)
            {
                sides[1] = new Segment2D(new Point2D(x + w, y), new Point2D(x + w, y + h));
            }
            if ((side_flags & 4) == 4)
            {
                sides[2] = new Segment2D(new Point2D(x, y + h), new Point2D(x + w, y + h));
            }
            if ((side_flags & 8) == 8)
            {
                sides[3] = new Segment2D(new Point2D(x, y), new Point2D(x, y + h));
            }

            return (sides[0], sides[1], sides[2], sides[3]);
        }
    }
}
