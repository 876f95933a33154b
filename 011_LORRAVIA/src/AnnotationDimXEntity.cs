using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
	/// <summary>
	/// Creates an annotation dimension X component.
	/// </summary>
	/// <seealso cref="LORRAVIA.AnnotationDimLengthEntity" />
	public class AnnotationDimXEntity : AnnotationDimLengthEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationDimXEntity"/> class.
		/// </summary>
		/// <param name="polyline">The polyline.</param>
		/// <param name="node">The node.</param>
		/// <param name="context">The context.</param>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		public AnnotationDimXEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
		}

		/// <summary>
		/// Gets the normal vector.
		/// </summary>
		/// <param name="firstPoint">The first point.</param>
		/// <param name="secondPoint">The second point.</param>
		/// <returns></returns>
		protected override LORRAVIA2DVector get_normal_vector(LORRAVIA2DPoint firstPoint, LORRAVIA2DPoint secondPoint)
		{
			// The offset always runs straight along Y, so this dimension measures horizontal
			// distance.
			return new LORRAVIA2DVector(0, 1);
		}

		/// <summary>
		/// Gets the dimension offset.
		/// </summary>
		/// <param name="pt1">The pt1.</param>
		/// <param name="pt2">The pt2.</param>
		/// <param name="pt3">The pt3.</param>
		/// <param name="on_line_vector">The on_line_vector.</param>
		/// <returns></returns>
		protected override double get_dim_offset(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2, LORRAVIA2DPoint pt3, LORRAVIA2DVector on_line_vector)
		{
			// The signed vertical distance from the first point to the third point; its sign picks
			// the side of the dimension line.
			return pt3.Y - pt1.Y;
		}

		/// <summary>
		/// Sets the actual offset points for drawing.
		/// </summary>
		/// <param name="offStart">The off start.</param>
		/// <param name="offEnd">The off end.</param>
		/// <param name="normalVec">The normal vector.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="firstPoint">The first point.</param>
		protected override void set_actual_offset_points(LORRAVIA2DPoint offStart, LORRAVIA2DPoint offEnd, LORRAVIA2DVector normalVec, double offset, LORRAVIA2DPoint firstPoint)
		{
			// With X at 0 and Y set to the offset, the normal becomes (0, ±1) once normalized;
			// multiplying by the offset and its sign gives a move of the offset itself, e.g. -4
			// becomes (0, -1) * -4 * -1 = (0, -4)... applied as (0,-1)*4.
			normalVec.Y = offset;
			double length = normalVec.Length();
			if (length > 0)
			{
				normalVec.X /= length;
				normalVec.Y /= length;
			}

			// The end takes the first point's Y, so the dimension line stays horizontal even when
			// the two measured points sit at different heights.
			offEnd.Y = firstPoint.Y;
			offEnd.X += normalVec.X * offset * (offset < 0 ? -1 : 1);
			offEnd.Y += normalVec.Y * offset * (offset < 0 ? -1 : 1);

			offStart.X += normalVec.X * offset * (offset < 0 ? -1 : 1);
			offStart.Y += normalVec.Y * offset * (offset < 0 ? -1 : 1);
		}

		/// <summary>
		/// Gets the dimension value.
		/// </summary>
		/// <param name="firstPoint">The first point.</param>
		/// <param name="secondPoint">The second point.</param>
		/// <returns></returns>
		protected override double get_dimension_value(LORRAVIA2DPoint firstPoint, LORRAVIA2DPoint secondPoint)
		{
			// Only the horizontal distance is shown, whatever the slope.
			return System.Math.Abs(firstPoint.X - secondPoint.X);
		}

		/// <summary>
		/// Draws the arrow heads.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="transform">The transform.</param>
		/// <param name="pt1">The pt1.</param>
		/// <param name="pt2">The pt2.</param>
		/// <param name="sg1">The sg1.</param>
		/// <param name="sg2">The sg2.</param>
		protected override void DrawArrowHeads(DrawingContext context, DBTransform transform, LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2, StreamGeometry sg1 = null, StreamGeometry sg2 = null)
		{
			// With no third point no arrows are drawn, unlike the base class, which draws them on
			// the bare segment.
			if (_polyline.PointsForDrawing.Count < 3)
				return;

			base.DrawArrowHeads(context, transform, pt1, pt2, sg1, sg2);
		}
	}
}
