using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
	/// <summary>
	/// Represents an entity (drawable item) for a rectangle.
	/// Points 1 & 2 of the polyline are the two opposite corners of our rectangle.
	/// </summary>
	public class AnnotationRectangleEntity : AnnotationRectangularEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationRectangleEntity"/> class.
		/// </summary>
		/// <param name="polyline">The polyline.</param>
		/// <param name="node">The node.</param>
		/// <param name="context">The context.</param>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		public AnnotationRectangleEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
			// Called again here so the settings apply before the first draw.
			DisplaySettingsUpdated(entDisplaySettings);
		}

		/// <summary>
		/// Draws the entity.
		/// </summary>
		/// <param name="context">The graphics drawing context.</param>
		/// <param name="transform">The view transformation.</param>
		public override void DrawEntity(DrawingContext context, DBTransform transform)
		{
			System.Collections.Generic.IList<LORRAVIA2DPoint> pointsForDrawing = _polyline.PointsForDrawing;
			if (pointsForDrawing.Count > 1)
			{
				Point pFirst = transform.to_device_point(pointsForDrawing[0]);
				Point pSecond = transform.to_device_point(pointsForDrawing[1]);

				Pen pen = GetLinePen();
				// Rect accepts any two opposite corners, so the order and direction of the two
				// points make no difference.
				context.DrawRectangle(backgroundBrush, pen, new Rect(pFirst, pSecond));
			}
		}
	}
}
