/*
 * Draws two kinds of annotation whose shape comes from the first two points of a polyline, taken
 * as opposite corners of a box: an ellipse inscribed in that box, and a frame of axis lines on
 * whichever sides the settings enable. Both classes convert the corners to device points through
 * the transform for drawing. For hit testing they work on the world points and append their own
 * intersection context to whatever the base class reports. The axes entity reads its font and its
 * four side flags from axes display settings, and both DrawEntity and Crosses consult those flags.
 * The constructor applies the settings so they are in place before the first draw.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace LORRAVIA
{
	/*
	 ************************************************************************************
	 * Circle Entity
     ************************************************************************************
	 */
	public class AnnotationCircleEntity : AnnotationPolyEntity
	{
		public AnnotationCircleEntity(
		Polyline2D polyline,
		AnnotationPolylineNode node,
		CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
			// Runs the virtual settings update at once, so any state it sets is ready before
			// DrawEntity or Crosses is first called.
			this.DisplaySettingsUpdated(entDisplaySettings);
		}

		/// <summary>
		/// Only the first two points are used; with fewer than two, nothing is drawn.
		/// </summary>
		public override void DrawEntity(System.Windows.Media.DrawingContext context, DBTransform transform)
		{
			IList<LORRAVIA2DPoint> points = _polyline.PointsForDrawing;

			if (points.Count > 1)
			{
				System.Windows.Point from = transform.to_device_point(points[0]);
				System.Windows.Point to = transform.to_device_point(points[1]);

				// The centre is the midpoint of the two device corners and the radii are half the
				// box sides; for corners (10,20) and (50,40) the centre is (30,30) with radii 20
				// and 10.
				System.Windows.Point orig = new System.Windows.Point((from.X + to.X) / 2, (from.Y + to.Y) / 2);
				double width = System.Math.Abs(from.X - to.X);
				double height = System.Math.Abs(from.Y - to.Y);

				Pen linePen = this.GetLinePen();

				// The ellipse is filled with the inherited backgroundBrush and outlined with the
				// current line pen.
				context.DrawEllipse(backgroundBrush, linePen, orig, width / 2, height / 2);
			}
		}


		/// <summary>
		/// Returns the base results, plus one extra context for this entity when the rectangle
		/// meets the ellipse.
		/// </summary>
		public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
		{
			// A polyline with fewer than two points has no ellipse, so only the base results apply.
			if (_polyline.PointsForDrawing.Count < 2)
				return base.Crosses(rect, insideOnly);
			LORRAVIA2DRect boundingRect = new LORRAVIA2DRect(_polyline.PointsForDrawing[0], _polyline.PointsForDrawing[1]);
			LORRAVIACrossingBox crosser = new LORRAVIACrossingBox(rect, insideOnly);

			List<EntityIntersectionContext> list = new List<EntityIntersectionContext>();
			list.AddRange(base.Crosses(rect, insideOnly));

			var pts = _polyline.PointsForDrawing;
			if (pts.Count > 1)
			{
				var p0 = pts[0];
				var p1 = pts[1];

				//calculate major/minor axis/origin and select rectangle with bouding box
				double rx = System.Math.Abs(p1.X - p0.X) / 2;
				double ry = System.Math.Abs(p1.Y - p0.Y) / 2;
				double cx = (p0.X + p1.X) / 2;
				double cy = (p0.Y + p1.Y) / 2;

				bool innerCross = false;
				// The helper returns its crossing result and also writes innerCross through the
				// ref argument; both values are used below.
				bool crosses = BCGeometry.DoesRectangleEllipseIntersect(rect, ry, rx, cx, cy, ref innerCross);

				// An unfilled ellipse counts as hit only when innerCross is set, while a filled
				// one counts whenever the helper returns true.
				if (!isFilled && innerCross)
					list.Add(new EntityIntersectionContext(this));
				else if (isFilled && crosses)
					list.Add(new EntityIntersectionContext(this));
			}

			return list;

		}

	}


	/*******************************************************************
	 * Axes Entity
	 *******************************************************************/
	public class AnnotationAxesEntity : AnnotationPolyEntity
	{
		/// <summary>
		/// Arial is only the starting face; settings replace it with AxesFont, while the tick label
		/// size stays fixed at 10.
		/// </summary>
		private Typeface _typeFace = new Typeface("Arial");
		private readonly int _typeSize = 10;

		public AnnotationAxesEntity(
		Polyline2D polyline,
		AnnotationPolylineNode node,
		CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
			this.DisplaySettingsUpdated(entDisplaySettings);
		}

		/// <summary>
		/// Base settings are applied first. The pen, font and side flags change only when the
		/// settings are axes display settings; any other type leaves the previous values.
		/// </summary>
		public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
		{
			base.DisplaySettingsUpdated(entDisplaySettings);

			if (entDisplaySettings != null)
			{
				AnnotationAxesDisplaySettings s = entDisplaySettings as AnnotationAxesDisplaySettings;
				if (s != null)
				{
					set_drawingPen(s.lineColor, s.lineThickness);
					_typeFace = new Typeface(s.AxesFont);
					this.AxesLeft = s.AxesLeft;
					this.AxesRight = s.AxesRight;
					this.AxesTop = s.AxesTop;
					this.AxesBottom = s.AxesBottom;
				}
			}
		}

		/// <summary>
		/// The side flags default to false, so until axes settings are applied no side is drawn and
		/// Crosses adds nothing of its own.
		/// </summary>
		protected bool AxesLeft { get; set; }
		protected bool AxesTop { get; set; }
		protected bool AxesRight { get; set; }
		protected bool AxesBottom { get; set; }

		public override void DrawEntity(System.Windows.Media.DrawingContext context, DBTransform transform)
		{
			IList<LORRAVIA2DPoint> points = _polyline.PointsForDrawing;

			if (points.Count > 1)
			{
				// Despite the names, either diagonal order works, because the Rect built from two
				// points below normalises them to left/top/right/bottom.
				LORRAVIA2DPoint pTopLeft = points[0];
				LORRAVIA2DPoint pBottomRight = points[1];

				var from = pTopLeft.GetDevicePoint(transform);
				var to = pBottomRight.GetDevicePoint(transform);

				double width = System.Math.Abs(from.X - to.X);
				double height = System.Math.Abs(from.Y - to.Y);

				Pen linePen = this.GetLinePen();

				double maxVerticalWidth = 0.0;

				System.Windows.Rect rect = new System.Windows.Rect(from, to);
				if (this.AxesLeft)
				{
					// Each enabled side is drawn as one straight line along that edge of the
					// normalised device rectangle.
					context.DrawLine(linePen, new System.Windows.Point(rect.Left, rect.Bottom), new System.Windows.Point(rect.Left, rect.Top));
				}
				if (this.AxesRight)
				{
					context.DrawLine(linePen, new System.Windows.Point(rect.Right, rect.Bottom), new System.Windows.Point(rect.Right, rect.Top));
				}
				if (this.AxesBottom)
				{
					context.DrawLine(linePen, new System.Windows.Point(rect.Left, rect.Bottom), new System.Windows.Point(rect.Right, rect.Bottom));
				}
				if (this.AxesTop)
				{
					context.DrawLine(linePen, new System.Windows.Point(rect.Left, rect.Top), new System.Windows.Point(rect.Right, rect.Top));
				}
				// Tick marks and labels are drawn by the static AxesEntity helper, using the same
				// pen, font and side flags as the frame lines.
				AxesEntity.DrawTicks(context, transform, true, false, rect, width, height, maxVerticalWidth, _typeFace, _typeSize, linePen, this.AxesLeft, this.AxesBottom, this.AxesRight, this.AxesTop);
			}
		}

		/// <summary>
		/// Each enabled side is tested as a world-space segment of the box, so this entity can add
		/// up to four contexts on top of the base results.
		/// </summary>
		public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
		{
			// Like the circle, needs at least two points; otherwise only the base results apply.
			if (_polyline.PointsForDrawing.Count < 2)
				return base.Crosses(rect, insideOnly);
			LORRAVIA2DRect boundingRect = new LORRAVIA2DRect(_polyline.PointsForDrawing[0], _polyline.PointsForDrawing[1]);
			LORRAVIACrossingBox crosser = new LORRAVIACrossingBox(rect, insideOnly);

			List<EntityIntersectionContext> list = new List<EntityIntersectionContext>();
			list.AddRange(base.Crosses(rect, insideOnly));

			// For example, with AxesLeft and AxesBottom on and a selection box over the lower-left
			// corner, both tests pass and two entries are added.
			if (this.AxesLeft && crosser.LineCrosses(boundingRect.BottomLeft(), boundingRect.TopLeft()))
			{
				list.Add(new EntityIntersectionContext(this));
			}
			if (this.AxesTop && crosser.LineCrosses(boundingRect.TopLeft(), boundingRect.TopRight()))
			{
				list.Add(new EntityIntersectionContext(this));
			}
			if (this.AxesRight && crosser.LineCrosses(boundingRect.BottomRight(), boundingRect.TopRight()))
			{
				list.Add(new EntityIntersectionContext(this));
			}
			if (this.AxesBottom && crosser.LineCrosses(boundingRect.BottomLeft(), boundingRect.BottomRight()))
			{
				list.Add(new EntityIntersectionContext(this));
			}

			return list;
		}


	}

}
