using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
	/// <summary>
	/// Class Point3DColourExtension.
	/// </summary>
	public static class Point3DColourExtension
	{

		/// <summary>
		/// Gets the drawing color.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>System.Drawing.Color.</returns>
		public static System.Drawing.Color GetDrawingColor(this PointRGB point)
		{
			// Alpha is always 255, so the colour is fully opaque.
			return System.Drawing.Color.FromArgb(255, point.R, point.G, point.B);
		}

		/// <summary>
		/// Gets the media color.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>System.Windows.Media.Color.</returns>
		public static System.Windows.Media.Color GetMediaColor(this PointRGB point)
		{
			// Alpha is forced to 255, as in GetDrawingColor.
			return System.Windows.Media.Color.FromArgb(255, point.R, point.G, point.B);
		}


		/// <summary>
		/// Gets a mergeable RGB Point.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="color">The color.</param>
		/// <returns>PointRGB.</returns>
		public static PointRGB GetPointRGB(this Point3D point, System.Drawing.Color color)
		{
			return new PointRGB(point.X, point.Y, point.Z, color);
		}

		/// <summary>
		/// Gets the average color.
		/// </summary>
		/// <param name="points">The points.</param>
		/// <returns>System.Drawing.Color.</returns>
		public static System.Drawing.Color GetAverageColor(this List<PointRGB> points)
		{
			// Each point is first turned into an opaque System.Drawing.Color before averaging.
			return ColourManagement.GetAverageColor(points.Select(point => point.GetDrawingColor()));
		}

		/// <summary>
		/// Gets the RMS average color.
		/// </summary>
		/// <param name="points">The points.</param>
		/// <returns>System.Drawing.Color.</returns>
		public static System.Drawing.Color GetRMSAverageColor(this List<PointRGB> points)
		{
			return ColourManagement.GetRMSAverageColor(points.Select(point => point.GetDrawingColor()));
		}

		/// <summary>
		/// To the color array.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>System.Byte[].</returns>
		public static byte[] ToColorArray(this PointRGB point)
		{
			// The order is R, G, B, and no alpha byte is included.
			return new byte[] { point.R, point.G, point.B };
		}
	}
}
