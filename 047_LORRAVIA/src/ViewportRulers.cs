using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace LORRAVIA
{

	/// <summary>
	/// This class provides static functions to help in _origin/axes calculation.
	/// </summary>
	public abstract class AxesEntity : RFC2DNonIntersectableEntity

    {
        protected AxesEntity(CAD2DViewContext viewContext)
        {
            _viewContext = viewContext;
        }

        /// <summary>
        /// There are ten subticks for each labelled interval. The longest mark is at the label,
        /// with a middle mark of 4 at the halfway point.
        /// </summary>
        protected static readonly System.Collections.Generic.List<int> _metric_tick_array_x = new System.Collections.Generic.List<int>() { 5, 2, 2, 2, 2, 4, 2, 2, 2, 2 };
		protected static readonly System.Collections.Generic.List<int> _metric_tick_array_y = new System.Collections.Generic.List<int>() { 5, 2, 2, 2, 2, 4, 2, 2, 2, 2 };
		//Y ticks, from min to max in world coords, drawn from left to right or right to left depending on placement.
		protected static void drawYTicks(double y_indent, DrawingContext context, DBTransform transform, Point origin, Point terminus, double width, double height, double ruler_size, Typeface typeface, int typeSize, Pen tickPen, Point num_ticks, Point min, Point max, Point delta,bool ticks_left,bool text_left)
		{
			Point SmallRect = new(ruler_size, ruler_size);
			Point LargeRect = new(width, height);
			long NumExtraTicks = _metric_tick_array_y.Count;
			// The bounds are taken from whichever corner is lower, so a rect given in either
			// vertical order clips the same way.
			bool lower_floor = terminus.Y < origin.Y;
			double upper = lower_floor ? (terminus.Y + LargeRect.Y - SmallRect.Y) : (origin.Y + LargeRect.Y - SmallRect.Y);
			double lower = lower_floor ? terminus.Y : origin.Y;
			double tick_direction = ticks_left ? 1 : -1;

			double text_indent = 0;
			// Text placed outside is pushed 15 units further out to make room for the rotated
			// label, plus a fifth of the ruler size when the ticks point the same way.
			if (text_left) { text_indent += 15; }
			if (ticks_left) {  text_indent += ruler_size/5; }

			RotateTransform yticktransform = new RotateTransform();
			yticktransform.Angle = 90;
			//For each specified Y tick...
			for (int i = (int)num_ticks.Y - 1; i >= 0; --i)
			{
				double val = (min.Y + i * delta.Y);
				Point dev_tick = transform.to_device_point(0, val, false);
				Point dev_tick_next = transform.to_device_point(0, min.Y + ((i + 1) * delta.Y), false);

				//Draw the tick label and the notches
				if (dev_tick.Y < upper && dev_tick.Y > lower)
					{ 
						double text_x = y_indent - text_indent;
						double text_y = dev_tick.Y;

					//Goes from Left to Right for text
					FormattedText text = new FormattedText(string.Format("{0}", val), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, typeSize, ThemeControl.CurrentModeColorDictionary["ProgramTextColor"], null, TextFormattingMode.Display, transform.GetDPI());
					// The label is moved down by half its width so that, once rotated by -90
					// degrees, it is centred on the tick.
					text_y += text.Width / 2;

					//Use rotation to directly perform the edit in one graphics call, rather then being three.
					context.PushTransform(new RotateTransform(-90, text_x, text_y));
						context.DrawText(text, new Point(text_x, text_y));
						context.Pop();
				}
				for (int j = 0; j < NumExtraTicks; j++)
                {
					// This is linear interpolation in device space. With 10 subticks and major
					// ticks 50 units apart, subtick j sits 5*j units along.
					double off = dev_tick.Y + (dev_tick_next.Y - dev_tick.Y) * j / NumExtraTicks;
					if (off < upper && off > lower)
					{
						context.DrawLine(tickPen, new Point(y_indent, off), new Point(y_indent - _metric_tick_array_y[j] * tick_direction, off));
					}
                }
			}
			
		}
		//X ticks, from min to max in world coords, drawn from left to right
		protected static void drawXTicks(double y_offset, DrawingContext context, DBTransform transform, Point origin, Point terminus, double width, double height, double ruler_size, Typeface typeface, int typeSize, Pen tickPen, Point num_ticks, Point min, Point max, Point delta,bool ticks_top,bool text_top)
		{
			Point SmallRect = new(ruler_size, ruler_size);
			Point LargeRect = new(width, height);
			long NumExtraTicks = _metric_tick_array_x.Count;

			double right = LargeRect.X + origin.X;
			double left = origin.X + SmallRect.X;

			// Text at the bottom sits 1 + ruler_size/4 below the axis, which is 6 for a ruler of
			// 20. Text at the top is pushed up by a further 14 for the glyph height.
			double text_offset = 1 + ruler_size / 4;
			if (text_top)
			{
				text_offset += 14;
				text_offset *= -1;
			}
			double tick_direction = ticks_top ? -1 : 1;
			for (int i = 0; i < num_ticks.X; ++i)
			{
				double val = (min.X + i * delta.X);
				Point dev_tick = transform.to_device_point(val, 0, false);
				Point dev_tick_next = transform.to_device_point((min.X + ((i + 1) * delta.X)), 0, false);

				// Labels and ticks inside the corner square are left out, so the two rulers do not
				// overlap there.
				if (dev_tick.X > left && dev_tick.X < right)
				{
					//Goes from Left to Right for text
					FormattedText text = new FormattedText(string.Format("{0}", val), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, typeSize, ThemeControl.CurrentModeColorDictionary["ProgramTextColor"], null, TextFormattingMode.Display, transform.GetDPI());
					context.DrawText(text, new Point(dev_tick.X - text.Width / 2, y_offset + text_offset));
				}
				for (int j = 0; j < NumExtraTicks; j++)
				{
					double off = dev_tick.X + (dev_tick_next.X - dev_tick.X) * j / NumExtraTicks;
					if (off > left && off < right)
					{
						context.DrawLine(tickPen, new Point(off, y_offset), new Point(off, y_offset + _metric_tick_array_x[j] * tick_direction));
					}
				}
			}
		}
		/// <summary>
		/// Draws standard page, chart, geometry, or UI ruler axes with tick marks and tick labels.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="transform"></param>
		/// <param name="ticks_inside">Should the tick marks be drawn in towards the picture?</param>
		/// <param name="text_inside">Should the tick text be drawn in towards the picture?</param>
		/// <param name="rect">The rectangle defining the view extents.</param>
		/// <param name="width">The width we will be drawing into.</param>
		/// <param name="height">The height we will be drawing into.</param>
		/// <param name="ruler_size">The ruler_size in device coordinates to draw.</param>
		/// <param name="typeface">The typeface to use to draw labels.</param>
		/// <param name="typeSize">The font size of the labels.</param>
		/// <param name="tickPen">The pen used to draw the tick marks.</param>
		/// <param name="draw_left">Whether to draw the y-ticks on the left.</param>
		/// <param name="draw_bottom">Whether to draw the x-ticks on the bottom.</param>
		/// <param name="draw_right">Whether to draw the y-ticks on the right.</param>
		/// <param name="draw_top">Whether to draw the x-ticks on the top.</param>
		public static void DrawTicks(DrawingContext context, DBTransform transform, bool ticks_inside, bool text_inside, Rect rect, double width, double height, double ruler_size, Typeface typeface, int typeSize, Pen tickPen, bool draw_left = true, bool draw_bottom = true, bool draw_right = false, bool draw_top = false)
		{
			if (transform is null)
				return;
			Point min = new(), max = new(), delta = new(), num_ticks = new();
			// Both axes share one tick count and range computation, made once per draw.
			DetermineSmoothRange(transform, ref min, ref max, ref delta, ref num_ticks);

			Point orig = rect.BottomLeft;
			Point term = rect.TopRight;
			Point SmallRect = new(ruler_size, ruler_size);
			double lower = orig.Y - SmallRect.Y;//position of bottom in device coordinates, adjusted by ruler_size
			double upper = term.Y + SmallRect.Y;//position of top in device coordinates, adjusted by ruler_size
			double left = orig.X + SmallRect.X;//position of left in device coordinates, adjuster by ruler_size
			double right = term.X + SmallRect.X;//position of right in device coordinates, adjuster by ruler_size

			if (draw_left)
			{
				// The left and top rulers get the inside flags inverted, so that "inside" always
				// points toward the drawing on every edge.
				drawYTicks(left, context, transform, orig, term, width, height, ruler_size, typeface, typeSize, tickPen, num_ticks, min, max, delta, !ticks_inside, !text_inside);
			}
			if (draw_right)
			{
				drawYTicks(right, context, transform, orig, term, width, height, ruler_size, typeface, typeSize, tickPen, num_ticks, min, max, delta, ticks_inside, text_inside);
			}
			if (draw_bottom)
			{
				drawXTicks(lower, context, transform, orig, term, width, height, ruler_size, typeface, typeSize, tickPen, num_ticks, min, max, delta, ticks_inside, text_inside);
			}
			if (draw_top)
			{
				drawXTicks(upper, context, transform, orig, term, width, height, ruler_size, typeface, typeSize, tickPen, num_ticks, min, max, delta, !ticks_inside, !text_inside);
			}
		}
		#region Tick Helper Functions
		/// <summary>
		/// A comparatively crude function to determine the bounds of world coordinates shown, and also provide what tick intervals will be drawn.
		/// These intervals may also have extra ticks inserted after.
		/// </summary>
		/// <param name="transform">The current transform to navigate between device and world space.</param>
		/// <param name="min">The minimum point that will get a smooth tick.</param>
		/// <param name="max">The maximum point that will get a smooth tick.</param>
		/// <param name="delta">The smooth space in between ticks.</param>
		/// <param name="num_ticks">How many smooth ticks there will be.</param>
		protected static void DetermineSmoothRange(DBTransform transform, ref Point min, ref Point max, ref Point delta, ref Point num_ticks)
		{
            Point dim = transform.get_view_extent();
			Point orig = transform.get_view_origin();

			//1.4 is TICK_SPACE, 96 is px to inches
			Point approx_bounds_nticks = new Point(dim.X * 1.4 / 96, dim.Y * 1.4 / 96);
			Point actual_bounds_nticks = new Point(approx_bounds_nticks.X, approx_bounds_nticks.Y);

			if (actual_bounds_nticks.X < 1) actual_bounds_nticks.X = 1;
			if (actual_bounds_nticks.Y < 1) actual_bounds_nticks.Y = 1;

			Point one, two;
			// The world corners come from device bottom-left and top-right, because the device Y
			// axis points down.
			one = transform.to_world_point(orig.X, orig.Y + dim.Y);
			two = transform.to_world_point(orig.X + dim.X, orig.Y); ;

			double minX = one.X;
			double minY = one.Y;
			double maxX = two.X;
			double maxY = two.Y;
			double dX = new();
			double dY = new();
			Nice_Interval2(ref minX, ref maxX, ref dX, (int)actual_bounds_nticks.X);
			Nice_Interval2(ref minY, ref maxY, ref dY, (int)actual_bounds_nticks.Y);
			min.X = minX;
			min.Y = minY;

			max.X = maxX;
			max.Y = maxY;

			delta.X = dX;
			delta.Y = dY;

			// num_ticks keeps the fractional count, and the loops compare against it directly.
			num_ticks = actual_bounds_nticks;

			bool force_range = false;
			double range = 1;

			if (force_range)
			{
				delta.X = delta.Y = range;

				Point new_min = new Point((int)(min.X / delta.X), (int)(min.Y / delta.Y));
				min.X = delta.X * new_min.X;
				min.Y = delta.Y * new_min.Y;

				num_ticks.X = 1 + (long)((max.X - min.X) / delta.X);
				num_ticks.Y = 1 + (long)((max.Y - min.Y) / delta.Y);
			}
		}

		/// <summary>
		/// This is the relative tolerance for treating a range as empty. It also sets the floor for
		/// r when the values are near zero.
		/// </summary>
		const double my_epsilon = 1e-9;
		/// <summary>
		/// Algorithm for finding "nice" intervals between smooth ticks given a range and the number of intervals.
		/// </summary>
		/// <param name="minv">Adjusted to be less than or equal to the real minimum (in tick space).  This is the primary output.</param>
		/// <param name="maxv">Adjusted to be greater than or equal to the real maximum (in tick space).  This is the primary output.</param>
		/// <param name="dz">Trustworthy output value for space between ticks.</param>
		/// <param name="numint">The number of intervals which should attempt to be encapsulated within the range (minv, maxv)</param>
		public static void Nice_Interval2(ref double minv, ref double maxv, ref double dz, int numint)
		{
			List<double> great_factors = new List<double>() { 1, 2, 2.5, 5 };
			List<double> factors = new List<double>(4);
			for (int i = 0; i < 4; i++) { factors.Add(0); }

			//Makes the smallest and largest integer values possible so that a tick at max exist.
			double r = my_epsilon * (Math.Abs(maxv) + Math.Abs(minv));
			// r scales with the size of the values, so a zero-width range at 1e6 is caught as well
			// as one at 0.
			if (r < my_epsilon) r = my_epsilon;

			double l = (maxv - minv) / (numint * 1.0);// num_ticks=numint, so space between ticks.
			// A degenerate range is widened by r each way and returned without rounding, which
			// avoids taking the log of zero below.
			if (Math.Abs(l) < r)
			{
				maxv = maxv + r;
				minv = minv - r;
				l = (maxv - minv) / (numint * 1.0);

				dz = l;
				return;
			}
			dz = l;

			//Find the most significant digit and order of magnitude
			double p;
			if (l < 1)
			{
				// For l below 1, the 0.99999 shift makes the cast round toward more negative
				// exponents: l = 0.03 gives log -1.52, then int(-2.52) = -2, so p = 0.01.
				p = Math.Pow(10.0, (int)(Math.Log10(l) - 0.99999));
			}
			else
			{
				p = Math.Pow(10.0, (int)Math.Log10(l));
			}
			bool done = false;

			// factors represents what the dz should be in terms someMagnitude*factor=0.0125
			for (int j = 0; !done && j <= 1; j++)
			{
				for (int i = 0; !done && i < 4; i++)
				{
					// This picks the first candidate from 1, 2, 2.5 and 5 times p, or ten times p,
					// that is at least l. For l = 0.03 that is 0.05. The next three larger values
					// are kept as fallbacks.
					if (great_factors[i] * p * Math.Pow(10.0, j) >= l)
					{
						for (int k = 0; k < 4; k++)
						{
							if (i + k >= 4)
							{
								factors[k] = great_factors[(i + k) % 4] * p * Math.Pow(10, j + 1);
							}
							else
							{
								factors[k] = great_factors[(i + k) % 4] * p * Math.Pow(10.0, j);
							}
							done = true;
						}
					}
				}
			}

			// Find the first multiple of the replacement interval that 
			// is below the *original* minv. 
			for (int j = 0; j < 4; j++)
			{
				double x;
				double t;
				//If the minimum is positive, divide it by the factor then take an integer to find the closest factor to the left of zero, which we will multiply times the factor back to find the interval value.
				//e.g. minv=5.612 and factors includes -1.5. Then 5.612/1.5=3.7 which is truncated to 3 by default in C# (-3.7 --> -3).  3*1.5=4.5.  
				//If min is negative, we do the same and also subtract r which is going to be very small (e.g. 1e-9)
				//If min was 5.612 and factors stores [-1.5,-1,-0.5,2], to find the below minv we would use 3, -5 (2*3-1), -11 (2*5-1) and -3 (2*2-1) to multiply times the factor.
				if (minv > 0)
				{
					t = factors[j] * (int)(minv / factors[j]);
				}
				else
				{
					// For a minimum that is not positive, the value is moved down before the cast,
					// which truncates toward zero, so this gives a floor. For minv = -3.2 and
					// factor 1 it gives -4.
					t = factors[j] * (int)((minv / factors[j]) - (0.9999999));
				}

				//the interval from which we can see minv will be
				x = t + numint * factors[j];

				//if the interval contains maxv too, then we are done.
				if (x > maxv)
				{
					minv = t;
					maxv = x;
					dz = factors[j];
					return;
				}
			}
		}
		#endregion
	}
    /// <summary>
    /// This entity represents the x and y-axes drawn at the top and left of the viewport.
    /// </summary>
    public class ViewportRulersEntity : AxesEntity
    {
        public const double RULER_SIZE = 20.0; // 20 device pixesl
        private const int typeSize = 10;
        public ViewportRulersEntity(CAD2DViewContext viewContext) : base(viewContext)
        {
        }
		/// <summary>
		/// Get whether this entity is actually visible based on options.
		/// </summary>
		public new bool IsVisible
		{
			get
			{
				if(_viewContext?.DisplaySettings != null)
					return _viewContext.DisplaySettings.DrawRuler;
				else
					return base.IsVisible;
			}
		}
		/// <summary>
		/// A standard drawing function for the current viewport ruler.
		/// </summary>
		/// <param name="context">The current thread's DrawingContext, provided by LORRAVIA2DEntity function in (currently) CADOverlay.</param>
		/// <param name="transform">The current DBTransform, from world-->device, provided by LORRAVIA2DEntity function in (currently) CADOverlay.</param>
		public override void DrawEntity(DrawingContext? context, DBTransform? transform = null)
        {
			if (context is null || transform is null)
				return;
			// An explicit DrawRuler of false hides the rulers even if the base visibility says
			// otherwise.
			if (_viewContext?.DisplaySettings?.DrawRuler == false)
				return;
			double device_extent_y, device_extent_x;
			Rect device_rect;
			double device_ruler_boundary_y;
			Pen ruler_pen;

			device_extent_y = transform.get_view_extent().Y;
			device_extent_x = transform.get_view_extent().X;
			device_rect = new Rect(new Point(0, 0), new Point(device_extent_x, device_extent_y));

			// The horizontal ruler is a band along the bottom, and the vertical ruler is a band
			// along the left.
			device_ruler_boundary_y = device_extent_y - RULER_SIZE;

			// A view shorter than the ruler would give a negative height for the rectangle, so
			// nothing is drawn.
			if (device_ruler_boundary_y < 0 || device_extent_x < 0)
			{
				//don't attempt to draw in an invalid device space.
				return;
			}

			ruler_pen = ThemeControl.CurrentModePenDictionary["ViewportRulers"];

			context.DrawRectangle(ThemeControl.CurrentModeColorDictionary["ViewportRulers"], null, new Rect(0, 0, RULER_SIZE, device_ruler_boundary_y));
			context.DrawRectangle(ThemeControl.CurrentModeColorDictionary["ViewportRulers"], null, new Rect(0, device_ruler_boundary_y, device_extent_x, RULER_SIZE));

			context.DrawLine(ruler_pen, new Point(RULER_SIZE, 0), new Point(RULER_SIZE, device_ruler_boundary_y));
			context.DrawLine(ruler_pen, new Point(RULER_SIZE, device_ruler_boundary_y), new Point(device_extent_x, device_ruler_boundary_y));

			//Plonk in our function.
			DrawTicks(context, transform, false, false, device_rect, device_extent_x, device_extent_y, RULER_SIZE, DrawingOverlay.OverlayTypeface, typeSize, ruler_pen, true, true);
		}
    }
}
