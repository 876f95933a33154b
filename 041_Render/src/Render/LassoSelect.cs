/*
 * Turns a left-button drag in lasso region mode into a polygon selection. A press starts a fresh
 * point list. A move past the pixel threshold switches to selecting and disables point-click
 * selection, and later moves extend the outline. On release, the polygon's bounding rectangle is
 * box-selected with SET, or with UNSET when forced removal is on. Each selected vertex, edge and
 * face whose screen projection fails the polygon test is then deselected, so the polygon trims
 * what the rectangle caught. For other behaviours, the selection captured before the drag is then
 * passed to modifyGeometrySelectionWithHit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GeneralLib;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

using Point = System.Drawing.Point;

namespace Render
{
    public sealed class LassoSelect : SelectionAction
    {
        /// <summary>
        /// Squared comparison as in the box variant: the first move must be at least 10 pixels from
        /// the first point before the lasso starts.
        /// </summary>
        public const double distance_threshold_to_start_box_select_pixels = 10;

        private bool _is_selecting = false;
        public bool is_selecting => _is_selecting;

        /// <summary>
        /// Replaced on every left press, with the press location as its first entry; points hands
        /// out a copy, or an empty array before the first press.
        /// </summary>
        private List<Point> _points = null;

        public Point start_point =>
            _points.Count > 0
                ? _points[0]
                : default;
        public Point[] points => _points?.ToArray() ?? new Point[0];

        private bool _is_dragging = false;

        public LassoSelect(ViewportLayoutActionList action_list) : base(action_list) { }

        protected override void _on_attached()
        {
            viewport_layout.OverlayDrawerList.add<SelectPolygonDrawer>(true);
        }

        protected override void _on_enabled()
        {
            if (active_pieces is null) return;
            viewport_layout.InputEvent += _unhandled_input_event;
        }

        protected override void _on_disabled()
        {
            viewport_layout.InputEvent -= _unhandled_input_event;
            _is_selecting = false;
            _is_dragging = false;
        }

        private void _unhandled_input_event(object sender, MouseEventArgs args)
        {
            if (!enabled) return;
            if (!_common_selection_conditions(args)) return;
            if (viewport_layout.Selection.region_draw_mode != Selection.RegionDrawMode.Lasso) return;
            if (viewport_layout.ActionMode != actionType.None) return;

            switch (args)
            {
                case MouseMoveEventArgs mouse_move_args:
                {
                    if (_is_dragging && !_is_selecting)
                    {
                        // The first point is the press location, so this measures the distance
                        // from where the drag began.
                        var diff = new Point
                        (
                            mouse_move_args.Location.X - _points.First().X,
                            mouse_move_args.Location.Y - _points.First().Y
                        );
                        var length = diff.X * diff.X + diff.Y * diff.Y;

                        if (length < distance_threshold_to_start_box_select_pixels * distance_threshold_to_start_box_select_pixels) return;
                        _is_selecting = true;
                        action_list.get<PointClickSelect>()?.disable();
                    }
                    else if (_is_dragging && _is_selecting)
                    {
                        // Each move after the threshold adds one outline vertex in control pixel
                        // coordinates.
                        _points.Add(mouse_move_args.Location);
                        Console.WriteLine($"Test: {mouse_move_args.Location.X}, {mouse_move_args.Location.Y}");
                    }
                    break;
                }

                case MouseButtonEventArgs mouse_button_args:
                {
                    if (!mouse_button_args.Button.HasFlag(MouseButtons.Left)) return;

                    if (!_is_dragging && mouse_button_args.pressed)
                    {
                        _is_dragging = true;
                        _is_selecting = false;
                        _points = new();
                        _points.Add(new Point(mouse_button_args.X, mouse_button_args.Y));
                    }
                    else if (!mouse_button_args.pressed)
                    {
                        bool box_select = _is_selecting;
                        bool drag = _is_dragging;
                        _is_selecting = false;
                        _is_dragging = false;
                        // A release that never crossed the threshold is left to point-click
                        // selection.
                        if (!box_select || !drag) break;

                        var points = _points.Select(p => new Point2D(p.X, p.Y)).ToArray();
                        var polygon = new Polygon2D(points);
                        polygon.UpdateBoundingRect();

                        // The bounding rectangle is truncated to ints. For example, a polygon
                        // spanning x 10.0..50.0 and y 20.0..80.0 gives Rectangle(10,20,40,60).
                        var rectangle = new Rectangle((int) polygon.Min.X, (int) polygon.Min.Y,
                            (int) polygon.Size.X, (int) polygon.Size.Y);

                        // Captures the selection before the box select. Null lists count as empty,
                        // and the set drops duplicates. Only behaviours other than SET use this at
                        // the end.
                        var hitboxes = (active_pieces.SelectedVertices ?? new EntityPiece[0])
                            .Concat(active_pieces.SelectedEdges ?? new EntityPiece[0])
                            .Concat(active_pieces.SelectedFaces ?? new EntityPiece[0])
                            .ToHashSet();
                        Selection.BoxSelect(rectangle,
                            viewport_layout.Selection.isForceRemoveFromSelection
                                ? SelectionBehaviour.UNSET
                                : SelectionBehaviour.SET,
                            viewport_layout, active_pieces);

                        // Projected y values are flipped against the control height to match the
                        // top-down mouse points of the polygon; with height 600, a screen y of 450
                        // becomes 150.
                        int full_height = viewport_layout.Height;

                        var deselecting = new List<IViewIndependentEntityWrapper>();

                        // A vertex stays selected only if its flipped screen position lies inside
                        // the polygon.
                        active_pieces.SelectedVertices?.ForEach(iview =>
                        {
                            var point_entity = (iview.Entity as devDept.Eyeshot.Entities.Point)!;
                            var screen_point = viewport_layout.WorldToScreen(point_entity.Position);
                            var flipped = new Point2D(screen_point.X, full_height - screen_point.Y);
                            if (polygon.IsPointInside(flipped)) return;
                            deselecting.Add(iview);
                        });
                        // A path stays selected only if every line segment has an endpoint inside
                        // the polygon or crosses it; the first segment that does neither deselects
                        // the whole path.
                        active_pieces.SelectedEdges?.ForEach(iview =>
                        {
                            var edges = (iview.Entity as LinearPath)!.ConvertToLines();
                            foreach (var edge in edges)
                            {
                                var p0 = viewport_layout.WorldToScreen(edge.StartPoint);
                                var p1 = viewport_layout.WorldToScreen(edge.EndPoint);
                                var segment = new Segment2D(
                                    new Point2D(p0.X, full_height - p0.Y),
                                    new Point2D(p1.X, full_height - p1.Y)
                                );
                                if (polygon.IsPointInside(segment.P0) || polygon.IsPointInside(segment.P1) ||
                                    polygon.Intersect(segment)) continue;
                                deselecting.Add(iview);
                                break;
                            }
                        });
                        // A face stays selected as soon as one triangle is not wholly outside the
                        // polygon. The return leaves the lambda for that face only, so only faces
                        // with every triangle outside are deselected.
                        active_pieces.SelectedFaces?.ForEach(iview =>
                        {
                            var mesh = (iview.Entity as Mesh)!;
                            foreach (var triangle in mesh.Triangles)
                            {
                                var p0 = viewport_layout.WorldToScreen(mesh.Vertices[triangle.V1]);
                                var p1 = viewport_layout.WorldToScreen(mesh.Vertices[triangle.V2]);
                                var p2 = viewport_layout.WorldToScreen(mesh.Vertices[triangle.V3]);
                                p0.Y = full_height - p0.Y;
                                p1.Y = full_height - p1.Y;
                                p2.Y = full_height - p2.Y;
                                // The triangle is written as a closed outline, with the first
                                // corner repeated as the fourth point.
                                var poly_triangle = new Polygon2D(4)
                                {
                                    Points =
                                    {
                                        [0] = p0,
                                        [1] = p1,
                                        [2] = p2,
                                        [3] = p0
                                    }
                                };
                                poly_triangle.UpdateBoundingRect();
                                // The triangle's bounding-box diagonal is passed as the tolerance
                                // argument of the inside test.
                                if (polygon.IsPolygonInside(poly_triangle, poly_triangle.Size.AsVector.Length) !=
                                    polygonStatusType.Outside) return;
                            }

                            deselecting.Add(iview);
                        });

                        // The collected pieces are applied in one call, after all three passes
                        // over the selected lists have finished.
                        active_pieces.select(deselecting, false, sender);

                        if (viewport_layout.Selection.get_selection_behaviour() != SelectionBehaviour.SET)
                            active_pieces.modifyGeometrySelectionWithHit(viewport_layout.Selection.get_selection_behaviour(), hitboxes, sender);

                        viewport_layout.Invalidate();

                        // Re-enables lower-priority actions and the point-click selection that was
                        // disabled when the drag crossed the threshold.
                        action_list.enable_lower_priority<LassoSelect>();
                        action_list.get<PointClickSelect>()?.enable();

                    }
                    break;
                }
            }
        }
    }
}
