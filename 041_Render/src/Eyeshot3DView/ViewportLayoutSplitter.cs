using EyeshotExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Geometry;
using Render;

namespace Eyeshot3DView
{
    /// <summary>
    /// Right-click handler on the viewport layout: a click on a single divider offers a join, a
    /// click inside a viewport offers a split when some viewport is not placed in the grid.
    /// </summary>
    public class ViewportLayoutSplitter : ViewportLayoutAction
    {
        public ViewportLayoutSplitter(ViewportLayoutActionList action_list) : base(action_list)
        {

        }

        /// <summary>
        /// True only when the point lies on exactly one divider and exactly two viewport edges
        /// within 10 pixels of it coincide.
        /// </summary>
        public bool can_join_viewports(System.Drawing.Point location)
        {
            return _get_adjacent_viewports(location, out _);
        }

        protected override void _on_enabled()
        {
            // Paired with the removal in _on_disabled, so enabling twice without disabling would
            // attach the handler twice and show two menus.
            viewport_layout.InputEvent += _split_viewport_layout;
        }

        protected override void _on_disabled()
        {
            viewport_layout.InputEvent -= _split_viewport_layout;
        }

        void _split_viewport_layout(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            if (!enabled)
                return;

            // Only button events carry a pressed flag; plain moves and other mouse events are
            // ignored.
            if (args is not MouseButtonEventArgs button_event_args)
                return;

            if (!button_event_args.pressed)
                return;

            if (!button_event_args.Button.HasFlag(System.Windows.Forms.MouseButtons.Right))
                return;

            (int, int) divider_nums = viewport_layout.get_dividers_under_point(args.Location);

            int horizontal_divider_num = divider_nums.Item1;
            int vertical_divider_num = divider_nums.Item2;

            // -1 means no divider of that kind is under the cursor, so any divider hit takes the
            // join path and never the split path.
            if (horizontal_divider_num != -1 || vertical_divider_num != -1)
            {
                _handle_join_options(args.Location);
            }
            else if (get_excluded_items(viewport_layout.Layout, Enumerable.Range(0, viewport_layout.Viewports.Count)).Any())
            {
                _handle_split_options(args.Location);
            }
        }

        void _handle_join_options(System.Drawing.Point location)
        {
            // Menu appears only when exactly two viewports share the edge under the cursor.
            if (!_get_adjacent_viewports(location, out (int view1, int view2, bool is_horizontal) cells))
                return;

            MenuItem join_menu_item = new()
            {
                Text = cells.is_horizontal ? "Join Left to Right" : "Join Top to Bottom",
            };

            join_menu_item.Click += (sender, args) =>
            {
                // The layout is read when the item is clicked, not when the menu opens, so the
                // cells are looked up again at that point.
                GridLayout layout = viewport_layout.Layout;
                (int row, int col, int width, int height) view_1 = layout.get_cell(cells.view1);
                (int row, int col, int width, int height) view_2 = layout.get_cell(cells.view2);

                // A vertical divider between left and right neighbours merges them along columns,
                // but the merged size is added to height, so the tuple's height field is the
                // column span here.
                if (cells.is_horizontal)
                {
                    int join_view_num = cells.view1;
                    // After the swap view_1 is the left cell and keeps its viewport number; the
                    // right cell is removed.
                    if (view_1.col > view_2.col)
                    {
                        // Swap so the smaller one is first.
                        (view_1, view_2) = (view_2, view_1);

                        join_view_num = cells.view2;
                    }

                    // Remove the view being used for joining so the joined view has a number count minimized
                    // as viewport layouts remove the viewports not use in the layout at the end,
                    layout.remove_item_at_location(view_2.row, view_2.col);
                    // Example: two cells each 2 columns wide at col 0 and col 2 give one cell 4
                    // wide starting at col 0.
                    view_1.height += view_2.height;
                    layout.set_item(join_view_num, view_1.row, view_1.col, view_1.width, view_1.height);
                }
                else
                {
                    int join_view_num = cells.view1;
                    // After the swap view_1 is the upper cell and keeps its number; the lower one
                    // is removed.
                    if (view_1.row > view_2.row)
                    {
                        // Swap so the smaller one is first.
                        (view_1, view_2) = (view_2, view_1);

                        join_view_num = cells.view2;
                    }

                    // Remove the view being used for joining so the joined view has a number count minimized
                    // as viewport layouts remove the viewports not use in the layout at the end,
                    layout.remove_item_at_location(view_2.row, view_2.col);
                    // Here width is the row span, the counterpart of the swapped use in the
                    // horizontal branch.
                    view_1.width += view_2.width;
                    layout.set_item(join_view_num, view_1.row, view_1.col, view_1.width, view_1.height);
                }
            };

            // The menu is shown at the click point relative to the layout control.
            ContextMenu ctx_menu = new(new[] { join_menu_item });
            ctx_menu.Show(viewport_layout, location);
        }

        void _handle_split_options(System.Drawing.Point location)
        {
            // -1 means the cursor is over no viewport, so there is nothing to split.
            int item_index = viewport_layout.mouse_viewport_index;
            if (item_index == -1)
                return;

            MenuItem vertical_split_menu_item = new("Split Vertically");
            MenuItem horizontal_split_menu_item = new("Split Horizontally");

            horizontal_split_menu_item.Click += (o, event_args) =>
            {
                // Works on a copy so the live layout is replaced in one step by copy_from once the
                // split is complete.
                GridLayout layout = viewport_layout.Layout.duplicate();

                (int row, int col, int width, int height) cell = layout.get_cell(item_index);

                // Ensure we can fit two viewports evenly, otherwise adds a vertical padding viewport
                if (cell.height % 2 != 0)
                    layout.add_vertical_divider(cell.col);

                // Re-obtain cell as it a divider was added, therefore position has changed
                cell = layout.get_cell(item_index);

                // Split the viewport
                layout.set_item(item_index, cell.row, cell.col, cell.width, cell.height / 2);

                // Can assume there is at least one split option as the menu is only shown when one is available,
                // so it is safe to get the first.
                int split_viewport_num = get_excluded_items(layout, Enumerable.Range(0, viewport_layout.Viewports.Count)).First();

                // Add a new viewport in the other half, creating the split.
                layout.set_item(
                    split_viewport_num,
                    cell.row, cell.col + cell.height / 2,
                    cell.width, cell.height / 2
                );

                // Copying into the existing layout object keeps the viewport layout's reference,
                // so listeners on it see the change.
                viewport_layout.Layout.copy_from(layout);
            };

            // Mirror of the horizontal split: width is halved and the new viewport goes below, at
            // row plus half the width. Example: width 4 at row 0 gives two cells of width 2 at
            // rows 0 and 2.
            vertical_split_menu_item.Click += (o, event_args) =>
            {
                GridLayout layout = viewport_layout.Layout.duplicate();

                (int row, int col, int width, int height) cell = layout.get_cell(item_index);

                // Ensure we can fit two viewports evenly, otherwise adds a horizontal padding viewport
                if (cell.width % 2 != 0)
                    layout.add_horizontal_divider(cell.row);

                // Re-obtain cell as it a divider was added, therefore position has changed
                cell = layout.get_cell(item_index);

                // Split the viewport
                layout.set_item(item_index, cell.row, cell.col, cell.width / 2, cell.height);

                // Can assume there is at least one split option as the menu is only shown when one is available,
                // so it is safe to get the first.
                int split_viewport_num = get_excluded_items(layout, Enumerable.Range(0, viewport_layout.Viewports.Count)).First();

                // Add a new viewport in the other half, creating the split.
                layout.set_item(
                    split_viewport_num,
                    cell.row + cell.width / 2, cell.col,
                    cell.width / 2, cell.height
                );

                viewport_layout.Layout.copy_from(layout);
            };

            ContextMenu ctx_menu = new(new[] { vertical_split_menu_item, horizontal_split_menu_item });
            ctx_menu.Show(viewport_layout, location);
        }

        /// <summary>
        /// Returns the items whose cell row is -1, meaning they have no place in the layout; order
        /// follows the input sequence.
        /// </summary>
        public int[] get_excluded_items(GridLayout layout, IEnumerable<int> items)
        {
            List<int> excluded_items = new();
            foreach (int item in items)
            {
                if (layout.get_cell(item).Item1 != -1)
                    continue;
                
                excluded_items.Add(item);
            }

            return excluded_items.ToArray();
        }

        /// <summary>
        /// Finds the two viewports whose borders meet along the single divider under the point.
        /// Output is (-1, -1, false) on failure.
        /// </summary>
        bool _get_adjacent_viewports(System.Drawing.Point point, out (int adjacent_view1, int adjacent_view2, bool is_horizontal) cells)
        {
            cells = new(-1, -1, false);

            (int hor_divider, int vert_divider) divider_nums = viewport_layout.get_dividers_under_point(point);

            // Neither divider hit means the click is not on a boundary.
            if (divider_nums.hor_divider < 0 && divider_nums.vert_divider < 0)
                return false;

            // A hit on both dividers is a crossing point, where the neighbour to join is
            // ambiguous.
            if (divider_nums.hor_divider >= 0 && divider_nums.vert_divider >= 0)
                return false;

            List<(int view_number, Segment2D segment)> matching_segments_views = new();
            Point2D point2d = new(point.X, point.Y);
            for (int i = 0; i < viewport_layout.Viewports.Count; i++)
            {
                (double col, double row, double width, double height) = viewport_layout.Layout.get_rect(i);
                // get_rect gives fractions of the control size; scaling turns them into pixels to
                // compare with the mouse point. Example: 0.5 of an 800 pixel width is 400.
                col *= viewport_layout.Size.Width;
                row *= viewport_layout.Size.Height;
                width *= viewport_layout.Size.Width;
                height *= viewport_layout.Size.Height;

                // Edges go clockwise, so two neighbours share an edge with opposite direction,
                // which the reversed comparison below allows.
                Segment2D[] viewport_segments =
                {
                    new Segment2D(col, row, col + width, row),
                    new Segment2D(col + width, row, col + width, row + height),
                    new Segment2D(col + width, row + height, col, row + height),
                    new Segment2D(col, row + height, col, row),
                };

                // Any edge within 10 pixels of the click counts, so one viewport may add several
                // edges near a corner.
                matching_segments_views.AddRange(
                    viewport_segments.Select(
                        segment => new
                        {
                            segment = segment,
                            distance = new Vector2D(segment.PointAt(segment.ClosestPointTo(point2d)), point2d).Length,
                        }
                    ).Where(
                        e => e.distance <= 10
                    ).Select(
                        e => (i, e.segment)
                    )
                );
            }

            // Exactly one edge from each of two viewports is needed; more means a corner or
            // several neighbours.
            if (matching_segments_views.Count != 2)
                return false;

            Segment2D segment_1 = matching_segments_views[0].segment;
            Segment2D segment_2 = matching_segments_views[1].segment;
            // The edges must match end to end; neighbours of different sizes have only partly
            // overlapping edges and cannot be joined.
            if (
                !segment_1.P0.IsEqualTo(segment_2.P0)
                || !segment_1.P1.IsEqualTo(segment_2.P1)
            )
            {
                // Try again as the segments could match the other direction
                if (
                    !segment_1.P1.IsEqualTo(segment_2.P0)
                    || !segment_1.P0.IsEqualTo(segment_2.P1)
                )
                {
                    return false;
                }
            }

            cells.adjacent_view1 = matching_segments_views[0].view_number;
            cells.adjacent_view2 = matching_segments_views[1].view_number;
            // A vertical divider separates left and right cells, which the join menu calls
            // horizontal.
            cells.is_horizontal = divider_nums.vert_divider >= 0;

            return true;
        }
    }
}
