using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
	/// <summary>
	/// Represents an entity (drawable item) for an annotation line of unspecified
	/// orientation - a dimension line denoting has unspecified slope.
	/// </summary>
	public class AnnotationDimLengthEntity : AnnotationLabeledEntity
	{
		/// <summary>
		/// These three flags start false and only change when the settings passed in are
		/// AnnotationDimLengthDisplaySettings, so with any other settings type no object, extension
		/// or dimension lines are drawn.
		/// </summary>
		private bool drawObjectLines;
		private bool drawExtensionLines;
		private bool drawDimensionLines;

		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationDimLengthEntity"/> class.
		/// </summary>
		/// <param name="polyline">The polyline.</param>
		/// <param name="node">The node.</param>
		/// <param name="context">The context.</param>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		public AnnotationDimLengthEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
			// Called again here after the base constructor, so the flags above take their values
			// from the initial settings before the first draw.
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
				// A settings object of another type leaves the pen and all three flags as they
				// were.
				if ((entDisplaySettings as AnnotationDimLengthDisplaySettings) is AnnotationDimLengthDisplaySettings axisSettings)
				{
					set_drawingPen(axisSettings.lineColor, axisSettings.lineThickness);

					drawObjectLines = axisSettings.ObjectLines;
					drawExtensionLines = axisSettings.ExtensionLines;
					drawDimensionLines = axisSettings.DimensionLines;
				}
			}
		}

		/// <summary>
		/// Returns any intersection contexts that cross a region of interest.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <param name="insideOnly">if set to <c>true</c> if only checking intersections within the rectangle.</param>
		/// <returns>Returns any intersection contexts that cross a region of interest.</returns>
		public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
		{
			// A polyline with fewer than two points has no measured segment, so only the base results apply.
			if (_polyline.Points.Count < 2)
				return base.Crosses(rect, insideOnly);
			LORRAVIA2DPoint offStart = null;
			LORRAVIA2DPoint offEnd = null;
			// With fewer than three drawing points both offset points stay null, so the hit shape
			// is just the measured segment.
			GetOffsetPoints(ref offStart, ref offEnd, _polyline.PointsForDrawing);

			//  These are the vertices of the shape that needs to be checked
			IList<LORRAVIA2DPoint> vertices = new List<LORRAVIA2DPoint>();
			// The hit test uses Points while the offsets come from PointsForDrawing; the two lists
			// are expected to agree in their first points.
			vertices.Add(_polyline.Points[0]);
			vertices.Add(_polyline.Points[1]);
			if (offEnd != null && offStart != null)
			{
				// Order matters: first, second, offset end, offset start, then first again traces
				// the extension and dimension lines as one open path.
				vertices.Add(offEnd);
				vertices.Add(offStart);
				vertices.Add(_polyline.Points[0]);
			}

			// This shape should not be closed
			return LORRAVIA2DPolylineEntity.Crosses(vertices, vertices, rect, insideOnly, this);
		}

		/// <summary>
		/// Sets the actual offset points for drawing.
		/// </summary>
		/// <param name="offStart">The off start.</param>
		/// <param name="offEnd">The off end.</param>
		/// <param name="normalVec">The normal vector.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="firstPoint">The first point.</param>
		protected virtual void set_actual_offset_points(LORRAVIA2DPoint offStart, LORRAVIA2DPoint offEnd, LORRAVIA2DVector normalVec, double offset, LORRAVIA2DPoint firstPoint)
		{
			// Both ends move by the same amount along the normal, so the dimension line stays
			// parallel to the measured segment; for example, a normal of (0, 1) and an offset of 5
			// lift both ends by 5 in Y.
			offEnd.X += normalVec.X * offset;
			offEnd.Y += normalVec.Y * offset;

			offStart.X += normalVec.X * offset;
			offStart.Y += normalVec.Y * offset;
		}

		/// <summary>
		/// Gets the offset points.
		/// </summary>
		/// <param name="offStart">The off start.</param>
		/// <param name="offEnd">The off end.</param>
		/// <param name="pointsForDrawing">The points for drawing.</param>
		protected virtual void GetOffsetPoints(ref LORRAVIA2DPoint offStart, ref LORRAVIA2DPoint offEnd, IList<LORRAVIA2DPoint> pointsForDrawing)
		{
			// Offset points need the third point, which sets the distance; callers must check for
			// null or a count above two before using them.
			if (pointsForDrawing.Count < 3)
			{
				return;
			}
			offStart = new LORRAVIA2DPoint();
			offEnd = new LORRAVIA2DPoint();

			// Get the second point and offset start and end accordingly
			LORRAVIA2DPoint firstPoint = pointsForDrawing[0];
			LORRAVIA2DPoint secondPoint = pointsForDrawing[1];
			LORRAVIA2DPoint thirdPoint = pointsForDrawing[2];

			// The offset points are fresh copies, so the moves below never change the polyline's
			// own points.
			offStart.X = firstPoint.X;
			offStart.Y = firstPoint.Y;
			offEnd.X = secondPoint.X;
			offEnd.Y = secondPoint.Y;

			LORRAVIA2DVector onLineVector = new LORRAVIA2DVector(firstPoint, secondPoint);
			LORRAVIA2DVector normalVec = get_normal_vector(firstPoint, secondPoint);

			// The derived classes decide how the third point turns into a signed distance along
			// the normal.
			double offset = get_dim_offset(firstPoint, secondPoint, thirdPoint, onLineVector);

			set_actual_offset_points(offStart, offEnd, normalVec, offset, firstPoint);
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
			// This needs at least two points; fewer throws an index error.
			LORRAVIA2DPoint firstPoint = points[0];
			LORRAVIA2DPoint secondPoint = points[1];

			double value = get_dimension_value(firstPoint, secondPoint);
			// The units suffix is left out when there is no active project or it has no units.
			strings.Add(string.Format("{0}{1}", FormattedVal(value), showUnits ? Workspace.This.ActiveProject?.Units?.length(Units.LabelLength.SHORT) : ""));

			return strings.Count;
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
				// Without a third point the label sits at the middle of the measured segment; with
				// one it moves to the middle of the dimension line below.
				Point text_pt = new Point((pFirst.X + pSecond.X) / 2.0, (pFirst.Y + pSecond.Y) / 2.0);

				Pen pen = GetLinePen();
				Pen secondaryPen = IsSelected ? _viewContext.GetHighlightPenForEntity(this) : GetSecondaryPen();

				LORRAVIA2DPoint offStart = null;
				LORRAVIA2DPoint offEnd = null;

				// A third point is what switches drawing from a plain segment to a full dimension
				// with extension lines.
				if (pointsForDrawing.Count > 2)
				{
					GetOffsetPoints(ref offStart, ref offEnd, pointsForDrawing);

					Point pOffStart = offStart.GetDevicePoint(transform);
					Point pOffEnd = offEnd.GetDevicePoint(transform);

					if (drawDimensionLines)
					{
						context.DrawLine(pen, pOffStart, pOffEnd);
					}
					if (drawExtensionLines)
					{
						context.DrawLine(secondaryPen, pFirst, pOffStart);
						context.DrawLine(secondaryPen, pSecond, pOffEnd);
					}
					text_pt.X = (pOffStart.X + pOffEnd.X) / 2.0;
					text_pt.Y = (pOffStart.Y + pOffEnd.Y) / 2.0;

					if (drawObjectLines)
					{
						context.DrawLine(pen, pFirst, pSecond);
					}
					// Arrows go on the offset dimension line, not on the measured points.
					DrawArrowHeads(context, transform, offStart, offEnd, arrowHead1SG, arrowHead2SG);
				}
				else
				{
					context.DrawLine(pen, pFirst, pSecond);
					DrawArrowHeads(context, transform, firstPoint, secondPoint, arrowHead1SG, arrowHead2SG);
				}
				// The label is drawn only when exactly one string comes back.
				if (get_text_strings(out IList<string> strings, pointsForDrawing) == 1)
				{
					DrawTextWithBackground(strings[0], text_pt, labelBorderPen, labelTextBrush, labelBackgroundPen?.Brush, typeFace, fontSize, context, transform, 3.0);
				}
				if (IsSelected)
				{
					DrawVertices(context, transform);
				}
			}
		}

		/// <summary>
		/// Draws the vertices.
		/// </summary>
		/// <param name="vertices">The vertices.</param>
		/// <param name="context">The context.</param>
		/// <param name="transform">The transform.</param>
		protected override void DrawVertices(IList<LORRAVIA2DPoint> vertices, DrawingContext context, DBTransform transform)
		{
			// Only the two measured endpoints get selection handles; the third point, which only
			// sets the offset, gets none.
			for (int i = 0; i < vertices.Count && i < 2; ++i)
			{
				Point p = vertices[i].GetDevicePoint(transform);
				DrawVertex(context, p.X, p.Y, i, GetVertexPen(i), GetVertexBrush());
			}
		}

		/// <summary>
		/// Returns the entity's extents.
		/// </summary>
		/// <returns></returns>
		public override LORRAVIA2DRect Extents()
		{
			LORRAVIA2DRect extents = base.Extents();

			List<LORRAVIA2DPoint> points = _polyline.PointsForDrawing;
			if (points.Count > 2)
			{
				LORRAVIA2DPoint offStart = null;
				LORRAVIA2DPoint offEnd = null;

				// The offset line can lie outside the polyline's bounds, so the extents grow to
				// include both of its ends.
				GetOffsetPoints(ref offStart, ref offEnd, points);

				extents.ExpandToContain(offStart);
				extents.ExpandToContain(offEnd);
			}

			return extents;
		}
	}
}
