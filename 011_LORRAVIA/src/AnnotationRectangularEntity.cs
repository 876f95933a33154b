using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
	/// <summary>
	/// This is a polygon that has 4 equal sides.
	/// </summary>
	/// <seealso cref="LORRAVIA.AnnotationPolyEntity" />
	public abstract class AnnotationRectangularEntity : AnnotationPolyEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationRectangularEntity"/> class.
		/// </summary>
		/// <param name="polyline">The polyline.</param>
		/// <param name="node">The node.</param>
		/// <param name="context">The context.</param>
		/// <param name="entDisplaySettings">The ent display settings.</param>
		protected AnnotationRectangularEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
		}

		/// <summary>
		/// Returns any intersection contexts that cross a region of interest.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <param name="insideOnly">if set to <c>true</c> if only checking intersections within the rectangle.</param>
		/// <returns>Returns any intersection contexts that cross a region of interest.</returns>
		public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
		{
			List<EntityIntersectionContext> ics = new List<EntityIntersectionContext>();
			ics.AddRange(base.Crosses(rect, insideOnly));

			// A filled rectangle counts as hit whenever its extents overlap the rectangle; an
			// outline is hit only where its edges cross.
			if (isFilled && rect.DoesRectOverlap(Extents()))
			{
				ics.Add(new EntityIntersectionContext(this));
			}
			else if (!isFilled && _polyline.PointsForDrawing.Count >= 2)
			{
				// This needs two drawing points; with fewer only the base results apply.
				IList<LORRAVIA2DPoint> vertices = GetCrossPointsAsRectangle(_polyline.PointsForDrawing[0], _polyline.PointsForDrawing[1]);
				ics.AddRange(LORRAVIA2DPolylineEntity.Crosses(vertices, vertices, rect, insideOnly, this));
			}
			return ics;
		}
	}
}
