using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{

	/// <summary>
	/// Creates an annotation dimension slope ratio
	/// </summary>
	/// <seealso cref="LORRAVIA.AnnotationLabeledEntity" />
	public class AnnotationDimRatioEntity : AnnotationLabeledEntity
	{
		/// <summary>
		/// The arm insets are kept between 0 and 40% of the segment length.
		/// </summary>
		private const double MIN_LINE_FRACTION = 0.0;
		private const double MAX_LINE_FRACTION = 0.4;
		private bool drawObjectLines;
		private bool drawDimensionLines;

		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationDimRatioEntity"/> class.
		/// </summary>
		/// <param name="polyline">The polyline.</param>
		/// <param name="node">The node.</param>
		/// <param name="context">The context.</param>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		public AnnotationDimRatioEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
					: base(polyline, node, context, entDisplaySettings)
		{
			DisplaySettingsUpdated(entDisplaySettings);
		}

		/// <summary>
		/// Informs the entity that its display settings have been updated.
		/// </summary>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
		{
			base.DisplaySettingsUpdated(entDisplaySettings);

			if (entDisplaySettings != null)
			{
				if ((entDisplaySettings as AnnotationDimRatioDisplaySettings) is AnnotationDimRatioDisplaySettings axisSettings)
				{
					set_drawingPen(axisSettings.lineColor, axisSettings.lineThickness);

					drawObjectLines = axisSettings.ObjectLines;
					drawDimensionLines = axisSettings.DimensionLines;
				}
			}
		}

		/// <summary>
		/// Gets the formatted text label representations.
		/// </summary>
		/// <param name="strings">An array of strings.</param>
		/// <param name="points">Points containing values to convert.</param>
		/// <returns>Returns the number of strings.</returns>
		public override int get_text_strings(out IList<string> strings, IList<LORRAVIA2DPoint> points)
		{
			strings = new List<string>();

			// A ratio needs three points; with fewer no labels are drawn.
			if (points.Count < 3)
			{
				return 0;
			}

			LORRAVIA2DVector vector = new LORRAVIA2DVector(points[0], points[1]);
			vector.Normalize();

			double y;
			double x;
			// The ratio is run to rise with the smaller part set to 1: a direction of (0.8, 0.4)
			// gives a run of 2 and a rise of 1.
			double X = System.Math.Abs(vector.X);
			double Y = System.Math.Abs(vector.Y);
			if (X > Y)
			{
				y = 1;
				if (Y != 0)
				{
					x = X / Y;
				}
				else
				{
					// An exactly horizontal or vertical segment gives 0 for the other part, to
					// avoid dividing by zero.
					x = 0;
				}
			}
			else
			{
				x = 1;
				if (X != 0)
				{
					y = Y / X;
				}
				else
				{
					y = 0;
				}
			}

			// Values within 1e-9 of a whole number are shown as integers, so 2.0000000001 shows as
			// "2".
			int int_x = (int)(x + 0.5);
			int int_y = (int)(y + 0.5);
			double diff_x = int_x;
			double diff_y = int_y;

			if (System.Math.Abs(diff_x - x) < 1e-09)
			{
				strings.Add(string.Format("{0}", int_x));
			}
			else
			{
				strings.Add(string.Format("{0}", FormattedVal(x)));
			}
			if (System.Math.Abs(diff_y - y) < 1e-09)
			{
				strings.Add(string.Format("{0}", int_y));
			}
			else
			{
				strings.Add(string.Format("{0}", FormattedVal(y)));
			}

			return strings.Count;
		}

		/// <summary>
		/// Gets the offset points.
		/// </summary>
		/// <param name="offStart">The off start.</param>
		/// <param name="offEnd">The off end.</param>
		/// <param name="offIntersection">The point that offsets all point.</param>
		/// <param name="pointsForDrawing">The points for drawing.</param>
		protected void GetOffsetPoints(ref LORRAVIA2DPoint offStart, ref LORRAVIA2DPoint offEnd, ref LORRAVIA2DPoint offIntersection, IList<LORRAVIA2DPoint> pointsForDrawing)
		{
			if (pointsForDrawing.Count < 3)
			{
				return;
			}
			offStart = new LORRAVIA2DPoint();
			offEnd = new LORRAVIA2DPoint();

			// Get the second point and offset start and end accordingly
			LORRAVIA2DPoint firstPoint = pointsForDrawing[0];
			LORRAVIA2DPoint secondPoint = pointsForDrawing[1];
			double DistBetweenPoints = firstPoint.DistanceTo(secondPoint);

			// A zero-length segment leaves both offset points at (0,0) and the intersection null,
			// so nothing is drawn.
			if (DistBetweenPoints < 1e-09 || DistBetweenPoints == 0.0)
			{
				return;
			}

			LORRAVIA2DPoint thirdPoint = pointsForDrawing[2];

			offStart.X = firstPoint.X;
			offStart.Y = firstPoint.Y;
			offEnd.X = secondPoint.X;
			offEnd.Y = secondPoint.Y;

			LORRAVIA2DVector onLineVector = new LORRAVIA2DVector(firstPoint, secondPoint);
			onLineVector.Normalize();

			LORRAVIA2DPoint midPoint = LORRAVIA2DPoint.AverageOf(offStart, offEnd);
			double DistFromMidPtToThird = thirdPoint.DistanceTo(midPoint);

			// The closer the third point is to the middle, the larger the inset: at the middle it
			// is 1 and clamps to 0.4; at half a length away or more it is 0.
			double factor = 1.0 - ((DistFromMidPtToThird / DistBetweenPoints) * 2.0);

			factor = Math.Min(factor, MAX_LINE_FRACTION);
			factor = Math.Max(factor, MIN_LINE_FRACTION);

			// The start is moved in from the first point by the inset share and the end back from
			// the second point by the same share, so the two stay symmetric.
			offStart.Set(firstPoint.X + onLineVector.X * DistBetweenPoints * factor, firstPoint.Y + onLineVector.Y * DistBetweenPoints * factor);
			offEnd.Set(firstPoint.X + onLineVector.X * DistBetweenPoints * (1.0 - factor), firstPoint.Y + onLineVector.Y * DistBetweenPoints * (1.0 - factor));

			// Now that we know where the two ends are, find an intersection with the ratio line using the offStart and offEnd
			if (onLineVector.X != 0.0 && onLineVector.Y != 0.0)
			{
				double Epsilon = BCGeometry.GetEpsilon(_polyline);
				LORRAVIA2DPoint offIntersection1, offIntersection2;
				double UInter1 = 0;
				double UInter_1 = 0;
				// Find an intersection with the given end
				BCGeometry.LineIntersection(offStart, new LORRAVIA2DPoint(offStart.X, offStart.Y + 1), offEnd, new LORRAVIA2DPoint(offEnd.X - 1, offEnd.Y), out offIntersection1, out UInter1, Epsilon, out UInter_1);
				BCGeometry.LineIntersection(offStart, new LORRAVIA2DPoint(offStart.X - 1, offStart.Y), offEnd, new LORRAVIA2DPoint(offEnd.X, offEnd.Y + 1), out offIntersection2, out UInter1, Epsilon, out UInter_1);

				// Find the one that is closest to third point
				if (offIntersection1.DistanceTo(thirdPoint) < offIntersection2.DistanceTo(thirdPoint))
				{
					offIntersection = offIntersection1;
				}
				else
				{
					offIntersection = offIntersection2;
				}
			}
			else
			{
				offIntersection = null;
			}
		}

		/// <summary>
		/// Draws the entity.
		/// </summary>
		/// <param name="context">The graphics drawing context.</param>
		/// <param name="transform">The view transformation.</param>
		public override void DrawEntity(DrawingContext context, DBTransform transform)
		{
			IList<LORRAVIA2DPoint> pointsForDrawing = _polyline.PointsForDrawing;

			if (pointsForDrawing.Count > 1)
			{
				LORRAVIA2DPoint firstPoint = pointsForDrawing[0];
				LORRAVIA2DPoint secondPoint = pointsForDrawing[1];

				Point pFirst = firstPoint.GetDevicePoint(transform);
				Point pSecond = secondPoint.GetDevicePoint(transform);

				Pen pen = GetLinePen();

				LORRAVIA2DPoint offStart = null;
				LORRAVIA2DPoint offEnd = null;
				LORRAVIA2DPoint offIntersection = null;

				if (pointsForDrawing.Count > 2)
				{
					GetOffsetPoints(ref offStart, ref offEnd, ref offIntersection, pointsForDrawing);

					if (offIntersection != null)
					{
						Point pOffStart = transform.to_device_point(offStart);
						Point pOffEnd = transform.to_device_point(offEnd);
						Point pOffIntersection = transform.to_device_point(offIntersection);

						if (drawDimensionLines)
						{
							context.DrawLine(pen, pOffStart, pOffIntersection);
							context.DrawLine(pen, pOffIntersection, pOffEnd);
						}

						Point text_pt_first = new Point((pOffStart.X + pOffIntersection.X) / 2.0, (pOffStart.Y + pOffIntersection.Y) / 2.0);
						Point text_pt_second = new Point((pOffEnd.X + pOffIntersection.X) / 2.0, (pOffEnd.Y + pOffIntersection.Y) / 2.0);
						// The run label belongs on the horizontal leg; when the start leg is vertical, swap the positions.
						if (Math.Abs(offIntersection.X - offStart.X) < Math.Abs(offIntersection.Y - offStart.Y))
						{
							Point swapPt = text_pt_first;
							text_pt_first = text_pt_second;
							text_pt_second = swapPt;
						}

						// The labels are drawn only when both the run and the rise strings come
						// back.
						if (get_text_strings(out IList<string> strings, pointsForDrawing) == 2)
						{
							DrawTextWithBackground(strings[0], text_pt_first, labelBorderPen, labelTextBrush, labelBackgroundPen?.Brush, typeFace, fontSize, context, transform, 3.0);
							DrawTextWithBackground(strings[1], text_pt_second, labelBorderPen, labelTextBrush, labelBackgroundPen?.Brush, typeFace, fontSize, context, transform, 3.0);
						}
					}
					if (drawObjectLines)
					{
						context.DrawLine(pen, pFirst, pSecond);
					}
				}
				else
				{
					context.DrawLine(pen, pFirst, pSecond);
				}

				if (IsSelected)
				{
					DrawVertices(context, transform);
				}
			}
		}
	}
}
