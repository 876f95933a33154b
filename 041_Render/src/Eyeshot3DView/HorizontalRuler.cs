/*
 * Specialises the ruler for the horizontal axis: its range runs from _xLeft to _xRight, and it
 * sits at the bottom of the viewport in a bottom-up frame. Ticks are vertical strokes at x
 * positions. The base Ruler drives drawing and calls these overrides for geometry, text placement,
 * boundary mapping and the offset picked per view type.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using Render;
using System;

namespace Eyeshot3DView
{
    public class HorizontalRuler : Ruler
    {
        public override void SetDrawParametersByViewport(
                                            Viewport viewport, Point2D orgin_screen,
                                            int view_layout_height, double world_step, double screen_step)
        {
            // The base setup runs first; the x extent then becomes the ruler's boundary range.
            base.SetDrawParametersByViewport(viewport, orgin_screen, view_layout_height, world_step, screen_step);

            _boundary_min = _xLeft;
            _boundary_max = _xRight;
        }

        protected override void SetScreenWorldLocations(Point2D origin_screen, double world_step, double screen_step)
        {
            // Tick locations start RulerSettings.Size pixels right of the left edge, leaving that
            // strip out.
            SetScreenWorldLocations(origin_screen.X, _xLeft + RulerSettings.Size, _xRight, world_step, screen_step);
        }

        protected override double GetPosition(Viewport viewport, int view_layout_height)
        {
            // Converts the viewport's top-down y to bottom-up. In a 600-high layout, a viewport at
            // Y 300 with height 300 gives 0, and one at Y 0 gives 300.
            return view_layout_height - (viewport.Location.Y + viewport.Size.Height);
        }

        protected override void DrawAxis(Viewport viewport, LORRAVIAViewportLayout vl, double pos, double alignment, bool draw_text, bool is_cross_line)
        {
            // A cross line sits at pos itself, while the ruler axis sits one ruler width above it.
            // Inside the open range (_yLower, _yUpper) the line and ticks are drawn; outside it,
            // or exactly on an edge, DrawArrow is called instead.
            double value = pos + (is_cross_line ? 0 : RulerSettings.Size);

            if (value > _yLower && value < _yUpper)
            {
                GLUtility.DrawLine(_xLeft, value, _xRight, value, 0.5f);
                DrawTicks(value, alignment, draw_text);
            }
            else
            {
                DrawArrow(viewport, vl, value, _yLower, _yUpper);
            }
        }

        protected override void DrawBox(double pos)
        {
            GLUtility.DrawBox(new Point2D(_xLeft, pos), new Point2D(_xRight, pos + RulerSettings.Size));
        }

        protected override void DrawTick(Tuple<double, double> location, double pos, double minus, double plus)
        {
            GLUtility.DrawLine(location.Item1, pos - minus, location.Item1, pos + plus, 0.5f);
        }

        protected override Tuple<int, int> GetTextPos(Tuple<double, double> location, double pos, double offset)
        {
            // Both coordinates are truncated to int, so 12.9 becomes 12.
            return new Tuple<int, int>((int)location.Item1, (int)(pos + offset));
        }

        protected override double GetTextOffset()
        {
            return 0;
        }

        protected override OverlayGridDisplay.ViewportBoundary GetLessThanMinBoundary()
        {
            return OverlayGridDisplay.ViewportBoundary.BOTTOM;
        }

        protected override OverlayGridDisplay.ViewportBoundary GetGreaterThanMaxBoundary()
        {
            return OverlayGridDisplay.ViewportBoundary.TOP;
        }

        protected override double GetGlobalOffsetValue(viewType view_type, Vector3D global_offset)
        {
            // With no offset, or for views other than the six axis-aligned ones, nothing is added.
            // Front, back and side views take the X part and top/bottom views take the Y part,
            // through the base helpers.
            if (global_offset == null)
            {
                return 0;
            }

            switch (view_type)
            {
                case viewType.Front:
                case viewType.Back:
                case viewType.Right:
                case viewType.Left:
                    return Ruler.GetGlobalOffsetX(global_offset);

                case viewType.Top:
                case viewType.Bottom:
                    return Ruler.GetGlobalOffsetY(global_offset);

                default:
                    return 0;
            }
        }
    }
}
