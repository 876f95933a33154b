/*
 * Draws an on-screen ruler along one edge of a viewport as an immediate-mode OpenGL overlay, with
 * ticks at regular screen spacing labelled with world values. Ruler holds the shared state and
 * tick algorithm, while subclasses such as VerticalRuler supply the orientation-specific geometry
 * through abstract hooks. Each frame, SetDrawParametersByViewport must run first: it computes the
 * viewport edges, fills _locations with (screen, world) pairs and clears pending labels. Draw then
 * paints the backing box, axis and ticks, recording major ticks for labelling, and DrawTexts draws
 * those labels with a view-dependent global offset added. Sizes and tick spacing come from
 * RulerSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.UserInterface;
using System.Drawing;
using System.Windows.Forms;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Graphics;

namespace Eyeshot3DView
{
	public abstract class Ruler
    {
        /// <summary>
        /// Pairs of (screen coordinate along the ruler, world value). The origin comes first at
        /// world 0, followed by the ticks on the negative side, then those on the positive side.
        /// </summary>
        protected List<Tuple<double, double>> _locations;

        /// <summary>
        /// Viewport edges in layout pixels, with y flipped so it grows upward from the layout's
        /// bottom edge as the OpenGL overlay drawing uses it.
        /// </summary>
        protected double _xLeft;
        protected double _xRight;
        protected double _yUpper;
        protected double _yLower;

        /// <summary>
        /// Inclusive range along the ruler in which ticks are drawn. Each subclass sets it after
        /// the edges are known.
        /// </summary>
        protected double _boundary_min; // boundary is graduation
        protected double _boundary_max;

        /// <summary>
        /// Passed to draw_text to orient label text. Subclasses replace this default, as
        /// VerticalRuler does with a 90-degree rotation.
        /// </summary>
        protected RotateFlipType _flip_type;

        #region for text
        /// <summary>
        /// Major-tick locations recorded during Draw and consumed by DrawTexts. The list is cleared
        /// on every SetDrawParametersByViewport call, so labels come from the latest Draw only.
        /// </summary>
        protected List<Tuple<double, double>> _text_locations_list;
        protected double _text_pos;
        #endregion

        public Ruler()
        {
            _locations = new List<Tuple<double, double>>();

            _flip_type = RotateFlipType.Rotate180FlipX;
            _text_locations_list = new List<Tuple<double, double>>();
        }

        /// <summary>
        /// Returns the origin entry, (start, 0), or null before any locations exist.
        /// </summary>
        public Tuple<double, double> GetFirstLocation()
        {
            if (!_locations.Any())
                return null;

            return _locations.First();
        }

        public virtual void SetDrawParametersByViewport(Viewport viewport, Point2D orgin_screen, int view_layout_height, double world_step, double screen_step)
        {
            // A null viewport or origin returns early and leaves the previous frame's locations
            // and labels untouched.
            if (viewport == null || orgin_screen == null)
                return;

            _xLeft = viewport.Location.X;
            _xRight = viewport.Location.X + viewport.Size.Width;
            // Example: a layout 600 high and a viewport at y 100 with height 200 give _yUpper 500
            // and _yLower 300.
            _yUpper = view_layout_height - viewport.Location.Y;
            _yLower = view_layout_height - (viewport.Location.Y + viewport.Size.Height);

            // point and value's screen origin must be matched
            SetScreenWorldLocations(orgin_screen, world_step, screen_step);

            _text_locations_list.Clear();
        }

        protected abstract void SetScreenWorldLocations(Point2D origin_screen, double world_step, double screen_step);

        /// <summary>
        /// Rebuilds _locations as the origin, then the steps going down, then the steps going up. A
        /// zero step or an empty range leaves the list empty, which makes Draw skip the ruler. The
        /// origin is added even when it falls outside the range; DrawTicks filters it by boundary.
        /// </summary>
        protected void SetScreenWorldLocations(double start, double screen_min, double screen_max, double world_step, double screen_step)
        {
            _locations.Clear(); // reset

            if (Math.Abs(screen_step) <= 0 || screen_min == screen_max)
                return;

            _locations.Add(new Tuple<double, double>(start, 0));

            List<Tuple<double, double>> minus_locations = GetLocations(start, -screen_step, screen_min, screen_max, -world_step);
            if (minus_locations != null)
                _locations.AddRange(minus_locations);

            List<Tuple<double, double>> plus_locations = GetLocations(start, screen_step, screen_min, screen_max, world_step);
            if (plus_locations != null)
                _locations.AddRange(plus_locations);
        }

        /// <summary>
        /// Walks from start in steps of screen_step while strictly inside (screen_min, screen_max),
        /// pairing each screen value with the matching multiple of world_step. Returns null for a
        /// zero step or an empty range.
        /// </summary>
        protected static List<Tuple<double, double>> GetLocations(double start, double screen_step, double screen_min, double screen_max, double world_step)
        {
            List<Tuple<double, double>> locations = null;

            if (Math.Abs(screen_step) <= 0 || screen_min >= screen_max)
                return locations;

            locations = new List<Tuple<double, double>>();
            double standard = 0;
            if (start > screen_max)
                standard = screen_max;
            else if (start < screen_min)
                standard = screen_min;

            // When start lies beyond an edge with a positive coordinate, this jumps whole steps to
            // reach the range. Example: start 50, range 100–300, step 20 gives times 3, so the
            // first tick is at 110 with world value 3×world_step, then 130 and so on up to 290.
            // With step −20 the first value is −10 and nothing is added.
            double times = standard > 0 ? Math.Floor(Math.Abs((start - standard)/ screen_step)) + 1 : 1;
            double screen_value = start + times * screen_step;
            // World values count from 0 at start, so each entry's world value is its step count
            // times world_step.
            double world_value = 0 + times * world_step;

            while (screen_value > screen_min && screen_value < screen_max)
            {
                locations.Add(new Tuple<double, double>(screen_value, world_value));

                screen_value += screen_step;
                world_value += world_step;
            }

            return locations;
        }

        /// <summary>
        /// Returns the screen coordinate across the ruler where the main axis line sits.
        /// </summary>
        protected abstract double GetPosition(Viewport viewport, int view_layout_height);

        /// <summary>
        /// Needs SetDrawParametersByViewport earlier in the same frame. When cross_pos is given,
        /// its first item becomes the axis position of an extra crosshair line that gets centred
        /// ticks and no labels.
        /// </summary>
        public void Draw(Viewport viewport, LORRAVIAViewportLayout vl, Tuple<double, double> cross_pos)
        {
            if (_locations == null || !_locations.Any())
                return;

            double pos = GetPosition(viewport, vl.Height);

            DrawBox(pos);

            // An alignment of 1 puts each tick entirely on the minus side of the axis.
            DrawAxis(viewport, vl, pos, 1, true, false);

            if (cross_pos != null)
            {
                DrawAxis(viewport, vl, cross_pos.Item1, 0.5, false, true);
            }
        }

        protected abstract void DrawAxis(Viewport viewport, LORRAVIAViewportLayout vl, double pos, double alignment, bool draw_text, bool is_cross_line);
        protected abstract void DrawBox(double pos);

        /// <summary>
        /// Both ends are inclusive, so a tick exactly on the boundary is drawn.
        /// </summary>
        protected bool IsLocationInsideBoundary(double location)
        {
            return (location >= _boundary_min) && (location <= _boundary_max);
        }

        protected void DrawTicks(double pos, double alignment, bool draw_text)
        {
            // ticks_cnt counts list entries in order, including those outside the boundary. Major
            // ticks therefore fall on every TicksBetweenMajors-th entry. With the default 5, the
            // origin is entry 1 and entry 5 is the fourth tick on the negative side, if it exists.
            int ticks_cnt = 0;
            foreach (var location in _locations)
            {
                ++ticks_cnt;

                if (IsLocationInsideBoundary(location.Item1))
                {
                    double tick_size = GetTickOffset(ticks_cnt);
                    // Splits the tick length around the axis. A 20-pixel major tick with alignment
                    // 0.5 extends 10 each way; with alignment 1 it extends 20 on the minus side
                    // and 0 on the plus side.
                    double minus = tick_size * alignment;
                    double plus = tick_size * (1-alignment);

                    DrawTick(location, pos, minus, plus);

                    if (draw_text && ticks_cnt % RulerSettings.TicksBetweenMajors == 0)
                    {
                        _text_locations_list.Add(location);
                        // Overwritten on each major tick, so labels use a single axis position:
                        // the last one drawn with draw_text set.
                        _text_pos = pos;
                    }
                }
            }
        }

        /// <summary>
        /// Major spacing is checked before minor spacing, so a tick that fits both gets the major
        /// size. With the default minor spacing of 1, every non-major tick gets the minor size and
        /// TickSize is not reached.
        /// </summary>
        protected double GetTickOffset(int ticks_cnt)
        {
            double size = 0;
            if (ticks_cnt % RulerSettings.TicksBetweenMajors == 0)
                size = RulerSettings.MajorTickSize;
            else if (ticks_cnt % RulerSettings.TicksBetweenMinors == 0)
                size = RulerSettings.MinorTickSize;
            else
                size = RulerSettings.TickSize;

            return size;
        }

        protected abstract void DrawTick(Tuple<double, double> location, double pos, double minus, double plus);
        protected abstract Tuple<int, int> GetTextPos(Tuple<double, double> location, double pos, double offset);



        /// <summary>
        /// A null font falls back to the layout's font. The value is formatted with
        /// RulerSettings.NUMBER_FORMAT and drawn in gray on a transparent background, oriented by
        /// _flip_type.
        /// </summary>
        protected void DrawText(Render.BaseViewportLayout vl, Tuple<int, int> pos, double value, Font font = null)
        {
            if (font == null)
                font = vl.Font;
            vl.draw_text(pos.Item1, pos.Item2, string.Format(RulerSettings.NUMBER_FORMAT, value), font, Color.Gray, Color.Transparent, ContentAlignment.TopLeft, _flip_type);
        }

        /// <summary>
        /// Draws labels only for ticks recorded by the latest Draw with draw_text set. Each label
        /// shows the tick's world value plus the offset component the subclass picks for this view
        /// type.
        /// </summary>
        public void DrawTexts(LORRAVIAViewportLayout vl, viewType type, Vector3D global_offset, Font RulerFont)
        {
            double offset = GetTextOffset();

            foreach (var location in _text_locations_list)
                DrawText(vl, GetTextPos(location, _text_pos, offset), location.Item2 + GetGlobalOffsetValue(type, global_offset), RulerFont);
        }

        protected abstract double GetTextOffset();

        /// <summary>
        /// pos runs across the ruler: a y position for bottom/top arrows, checked against the
        /// vertical viewport edges, and an x position for left/right arrows, checked against the
        /// horizontal ones. The caller passes those edges as min_bound and max_bound.
        /// </summary>
        protected void DrawArrow(Viewport vp, LORRAVIAViewportLayout vl, double pos, double min_bound, double max_bound)
        {
            if (vp == null)
                return;

            OverlayGridDisplay.ViewportBoundary boundary = OverlayGridDisplay.ViewportBoundary.NONE;

            // Positions exactly on a bound count as inside, so no arrow is drawn for them.
            if (pos < min_bound)
            {
                boundary = GetLessThanMinBoundary();
            }
            else if (pos > max_bound)
            {
                boundary = GetGreaterThanMaxBoundary();
            }

            // Each arrow is two lines meeting at a tip (x, y) at the middle of the edge that was
            // passed, with arms ARROW_LENGTH long on both axes.
            double x, y;
            switch (boundary)
            {
                case OverlayGridDisplay.ViewportBoundary.TOP:
                    x = vp.Location.X + vp.Size.Width / 2;
                    y = vl.Height - vp.Location.Y;

                    GLUtility.DrawLine(x - RulerSettings.ARROW_LENGTH, y - RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    GLUtility.DrawLine(x + RulerSettings.ARROW_LENGTH, y - RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    break;
                case OverlayGridDisplay.ViewportBoundary.BOTTOM:
                    x = vp.Location.X + vp.Size.Width / 2;
                    // The bottom tip sits RulerSettings.Size above the viewport's bottom edge, the
                    // same inset used for the ruler band.
                    y = vl.Height - (vp.Location.Y + vp.Size.Height) + RulerSettings.Size;

                    GLUtility.DrawLine(x - RulerSettings.ARROW_LENGTH, y + RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    GLUtility.DrawLine(x + RulerSettings.ARROW_LENGTH, y + RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    break;
                case OverlayGridDisplay.ViewportBoundary.LEFT:
                    // The left tip is inset by RulerSettings.Size from the viewport's left edge,
                    // and its arms extend to the right so the arrow points left.
                    x = vp.Location.X + RulerSettings.Size;
                    y = vl.Height - (vp.Location.Y + vp.Size.Height / 2);

                    GLUtility.DrawLine(x + RulerSettings.ARROW_LENGTH, y - RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    GLUtility.DrawLine(x + RulerSettings.ARROW_LENGTH, y + RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    break;
                case OverlayGridDisplay.ViewportBoundary.RIGHT:
                    // The right tip sits on the viewport's right edge, and its arms extend to the
                    // left so the arrow points right.
                    x = vp.Location.X + vp.Size.Width;
                    y = vl.Height - (vp.Location.Y + vp.Size.Height / 2);

                    GLUtility.DrawLine(x - RulerSettings.ARROW_LENGTH, y - RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    GLUtility.DrawLine(x - RulerSettings.ARROW_LENGTH, y + RulerSettings.ARROW_LENGTH, x, y, RulerSettings.ARROW_WIDTH);
                    break;
                default:
                    break;
            }
        }

        protected abstract OverlayGridDisplay.ViewportBoundary GetLessThanMinBoundary();
        protected abstract OverlayGridDisplay.ViewportBoundary GetGreaterThanMaxBoundary();

        protected static double GetGlobalOffsetX(Vector3D offset)
        {
            return offset.X;
        }

        protected static double GetGlobalOffsetY(Vector3D offset)
        {
            return offset.Y;
        }

        protected static double GetGlobalOffsetZ(Vector3D offset)
        {
            return offset.Z;
        }

        /// <summary>
        /// Returns the component of the global offset that matches this ruler's world axis in the
        /// given view.
        /// </summary>
        protected abstract double GetGlobalOffsetValue(viewType view_type, Vector3D global_offset);
    }

    /// <summary>
    /// A ruler standing along the left edge of the viewport. Its ticks are placed by screen y, and
    /// its band spans RulerSettings.Size pixels to the right of the viewport's left edge.
    /// </summary>
    public class VerticalRuler : Ruler
    {
        public VerticalRuler()
            : base()
        {
            _flip_type = RotateFlipType.Rotate90FlipX;
        }

        public override void SetDrawParametersByViewport(Viewport viewport, Point2D orgin_screen, int view_layout_height, double world_step, double screen_step)
        {
            base.SetDrawParametersByViewport(viewport, orgin_screen, view_layout_height, world_step, screen_step);

            // The tick range starts Size above the bottom edge, matching the lower end of the box
            // and axis drawn below.
            _boundary_min = _yLower + RulerSettings.Size;
            _boundary_max = _yUpper;
        }

        protected override void SetScreenWorldLocations(Point2D origin_screen, double world_step, double screen_step)
        {
            // Uses the origin's screen y as the start and the same vertical range as the boundary.
            SetScreenWorldLocations(origin_screen.Y, _yLower + RulerSettings.Size, _yUpper, world_step, screen_step);
        }

        protected override double GetPosition(Viewport viewport, int view_layout_height)
        {
            // The axis sits on the right side of the band, since DrawBox spans from pos − Size to
            // pos.
            return viewport.Location.X + RulerSettings.Size;
        }

        protected override void DrawAxis(Viewport viewport, LORRAVIAViewportLayout vl, double pos, double alignment, bool draw_text, bool is_cross_line)
        {
            double start = pos;
            double end1 = _yLower + RulerSettings.Size;
            double end2= _yUpper;

            // The axis and ticks are drawn only when pos lies strictly between the viewport's left
            // and right edges. Otherwise an arrow points toward the side where the position went,
            // which can happen for a crosshair position.
            if(start > _xLeft && start < _xRight)
            {
                GLUtility.DrawLine(start, end1, start, end2, RulerSettings.TICK_WIDTH);
                DrawTicks(start, alignment, draw_text);
            }
            else
            {
                DrawArrow(viewport, vl, start, _xLeft, _xRight);
            }
        }

        protected override void DrawBox(double pos)
        {
            GLUtility.DrawBox(new Point2D(pos - RulerSettings.Size, _yLower + RulerSettings.Size), new Point2D(pos, _yUpper));
        }

        protected override void DrawTick(Tuple<double, double> location, double pos, double minus, double plus)
        {
            // Each tick is horizontal at the location's screen y. With alignment 1 it extends left
            // from the axis into the band.
            GLUtility.DrawLine(pos - minus, location.Item1, pos + plus, location.Item1, RulerSettings.TICK_WIDTH);
        }

        protected override Tuple<int, int> GetTextPos(Tuple<double, double> location, double pos, double offset)
        {
            // Labels start at pos + offset, which is the band's left side, at the tick's screen y
            // truncated to whole pixels.
            return new Tuple<int, int>((int)(pos + offset), (int)(location.Item1));
        }

        protected override double GetTextOffset()
        {
            // A negative offset moves labels Size pixels left of the axis.
            return -RulerSettings.Size;
        }

        protected override OverlayGridDisplay.ViewportBoundary GetLessThanMinBoundary()
        {
            return OverlayGridDisplay.ViewportBoundary.LEFT;
        }

        protected override OverlayGridDisplay.ViewportBoundary GetGreaterThanMaxBoundary()
        {
            return OverlayGridDisplay.ViewportBoundary.RIGHT;
        }

        protected override double GetGlobalOffsetValue(viewType view_type, Vector3D global_offset)
        {
            if(global_offset == null)
                return 0;

            // The vertical ruler shows world Z in the front, back and side views, and world Y in
            // the top and bottom views. A null offset or any other view adds 0.
            switch (view_type)
            {
                case viewType.Front:
                case viewType.Left:
                case viewType.Right:
                case viewType.Back:
                    return GetGlobalOffsetZ(global_offset);
                case viewType.Top:
                case viewType.Bottom:
                    return GetGlobalOffsetY(global_offset);
                default:
                    return 0;
            }
        }
    }
}
