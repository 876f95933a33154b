/*
 * Extension methods for a WPF DrawingContext. DrawCircle draws an ellipse with equal radii.
 * DrawArrowHead draws a filled triangular arrowhead whose tip sits at p2 and points away from p1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
	public static class DrawingContextExtensions
	{
		public static void DrawCircle(this DrawingContext context, Brush fillBrush, Pen borderPen, Point center, double radius)
		{
			context.DrawEllipse(fillBrush, borderPen, center, radius, radius);
		}

		public static void DrawArrowHead(this DrawingContext context, Point p1, Point p2, Brush brush, Pen pen, StreamGeometry streamGeometry = null)
		{
			if (streamGeometry == null)
				streamGeometry = new StreamGeometry();
			// The angle points from p2 back toward p1. p3 and p4 lie 10 units back along it and 6
			// units to either side. For example, p1=(0,0) and p2=(10,0) give p3=(0,-6) and
			// p4=(0,6).
			double arrowAngle = Math.Atan2(p1.Y - p2.Y, p1.X - p2.X);
			double sinA = Math.Sin(arrowAngle);
			double cosA = Math.Cos(arrowAngle);
			Point p3 = new Point(p2.X + ((10.0) * cosA - (6.0) * sinA), p2.Y + ((10.0) * sinA + (6.0) * cosA));
			Point p4 = new Point(p2.X + ((10.0) * cosA + (6.0) * sinA), p2.Y - ((6.0) * cosA - (10.0) * sinA));
			using (StreamGeometryContext ctx = streamGeometry.Open())
			{
				ctx.BeginFigure(p2, true, true);
				ctx.PolyLineTo(new List<Point> { p2, p3, p4, p2 }, true, true);
			}
			context.DrawGeometry(brush, pen, streamGeometry);
		}
	}
}
