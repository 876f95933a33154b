using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
	/// <summary>
	/// Creates an annotation dimension Y component.
	/// </summary>
	/// <seealso cref="LORRAVIA.AnnotationDimLengthEntity" />
	public class AnnotationDimYEntity : AnnotationDimLengthEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationDimYEntity"/> class.
		/// </summary>
		/// <param name="polyline">The polyline.</param>
		/// <param name="node">The node.</param>
		/// <param name="context">The context.</param>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		public AnnotationDimYEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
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
			// The offset always runs straight along X, so this dimension measures vertical
			// distance.
			return new LORRAVIA2DVector(1, 0);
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
			// The signed horizontal distance from the first to the third point; its sign picks the
			// side.
			return pt3.X - pt1.X;
		}

		/// <summary>
		/// Gets the dimension value.
		/// </summary>
		/// <param name="firstPoint">The first point.</param>
		/// <param name="secondPoint">The second point.</param>
		/// <returns></returns>
		protected override double get_dimension_value(LORRAVIA2DPoint firstPoint, LORRAVIA2DPoint secondPoint)
		{
			// Only the vertical distance is shown, whatever the slope.
			return System.Math.Abs(firstPoint.Y - secondPoint.Y);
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
			// The normal becomes (±1, 0) once normalized; with an offset of 0 its length is 0, the
			// division is skipped and the points do not move.
			normalVec.X = offset;
			double _length = normalVec.Length();
			if (_length > 0)
			{
				normalVec.X /= _length;
				normalVec.Y /= _length;
			}

			// The end takes the first point's X, so the dimension line stays vertical.
			offEnd.X = firstPoint.X;
			offEnd.X += normalVec.X * offset * (offset < 0 ? -1 : 1);
			offEnd.Y += normalVec.Y * offset * (offset < 0 ? -1 : 1);

			offStart.X += normalVec.X * offset * (offset < 0 ? -1 : 1);
			offStart.Y += normalVec.Y * offset * (offset < 0 ? -1 : 1);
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
			// With no third point no arrows are drawn.
			if (_polyline.PointsForDrawing.Count < 3)
				return;

			base.DrawArrowHeads(context, transform, pt1, pt2, sg1, sg2);
		}
	}
}
