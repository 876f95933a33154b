/*
 * Turns flat x,y,z float arrays or point lists into a point cloud entity, optionally coloured per
 * point from a byte array. Positions are kept in draw_pts and a private copy of the colours in
 * draw_colour_pts. Whenever positions, colours or the colour mode change, UpdateEntityColour
 * rebuilds the base Vertices from these two and calls Regen. getPointRGBList works out the colour
 * layout from the byte count, and LineWeight doubles as the point size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
	public class RFCFastPointCloud : PointCloud
	{
		public float PointSizeMultiplier
		{
			get
			{
				return LineWeight;
			}
			set
			{
				LineWeight = value;
			}
		}

		/// <summary>
		/// Floats past the last whole triple are ignored, so a 7-float array gives two points.
		/// </summary>
		public RFCFastPointCloud(float[] point_array) : this(getPointList(point_array))
		{
		}

		/// <summary>
		/// Field initializers run before the base constructor, so this list exists when
		/// SetupDrawPoints fills it.
		/// </summary>
		private List<Point3D> draw_pts = new List<Point3D>();

		private byte[] draw_colour_pts;

		protected bool _useMultiColour;

		protected System.Windows.Media.Color _cubeColor = System.Windows.Media.Colors.Black;

		public RFCFastPointCloud(IList<Point3D> point_list) : base(point_list)
		{
			// Setting UseMultiColour rebuilds Vertices from draw_pts, so the copy must be made
			// first; with false the vertices become uncoloured points.
			SetupDrawPoints();
			UseMultiColour = false;
			LineWeight = 2.8f;
			LineWeightMethod = colorMethodType.byEntity;
			ColorMethod = colorMethodType.byEntity;
		}

		/// <summary>
		/// The length of rgbArray chooses the colouring, and one byte per point is scaled against
		/// white.
		/// </summary>
		public RFCFastPointCloud(float[] point_array, byte[] rgbArray) : this(getPointRGBList(point_array, rgbArray), rgbArray)
		{
		}

		public RFCFastPointCloud(IList<Point3D> point_list, byte[] rgbArray) : base(point_list)
		{
			SetupDrawPoints();
			// Both stores are filled before UseMultiColour triggers the rebuild; multi-colour is
			// on only for a non-empty array.
			UpdateDrawColourPtsArrays(rgbArray);
			UseMultiColour = rgbArray != null && rgbArray.Length != 0;
			LineWeight = 2.8f;
			LineWeightMethod = colorMethodType.byEntity;
			ColorMethod = colorMethodType.byEntity;
		}

		/// <summary>
		/// Each point is shifted, narrowed to float and flattened; with offset (10,0,0), point
		/// (1,2,3) becomes 11,2,3.
		/// </summary>
		public RFCFastPointCloud(IEnumerable<Point3D> pointList, Vector3D offset) : this(pointList
			.SelectMany((Point3D pt) => (pt + offset).ToArray())
			.Select((double d) => (float)d)
			.ToArray())
		{
		}

		public RFCFastPointCloud(IEnumerable<Point3D> pointList) : this(pointList, new Vector3D(0.0, 0.0, 0.0))
		{
		}

		public RFCFastPointCloud(RFCFastPointCloud other) : base(other)
		{
			// Points and colour bytes are copied one by one, so the clone shares no list or array
			// with the original; null entries stay null.
			if (other.draw_pts != null)
			{
				draw_pts = new List<Point3D>(other.draw_pts.Count);
				foreach (Point3D draw_pt in other.draw_pts)
				{
					draw_pts.Add((draw_pt == null) ? null : ((Point3D)((Point2D)draw_pt).Clone()));
				}
			}
			if (other.draw_colour_pts != null)
			{
				draw_colour_pts = new byte[other.draw_colour_pts.Length];
				for (int i = 0; i < other.draw_colour_pts.Length; i++)
				{
					draw_colour_pts[i] = other.draw_colour_pts[i];
				}
			}
			_useMultiColour = other._useMultiColour;
			_cubeColor = other._cubeColor;
		}

		private void SetupDrawPoints()
		{
			draw_pts.Capacity = base.Vertices.Length;
			for (int i = 0; i < base.Vertices.Length; i++)
			{
				draw_pts.Add(new Point3D(base.Vertices[i].X, base.Vertices[i].Y, base.Vertices[i].Z));
			}
		}

		/// <summary>
		/// With null or empty input the mode is left alone and no rebuild runs, so the new colours
		/// show only after the next position or mode change.
		/// </summary>
		public void UpdateColours(byte[] colour_array)
		{
			UpdateDrawColourPtsArrays(colour_array);
			if (colour_array != null && colour_array.Length != 0)
			{
				UseMultiColour = true;
			}
		}

		private void UpdateDrawColourPtsArrays(byte[] colour_array)
		{
			if (colour_array == null)
			{
				draw_colour_pts = new byte[0];
				return;
			}
			draw_colour_pts = new byte[colour_array.Length];
			for (int i = 0; i < colour_array.Length; i++)
			{
				draw_colour_pts[i] = colour_array[i];
			}
		}

		public float[] PointArray
		{
			set
			{
				// New positions replace draw_pts and are redrawn in the current colour mode.
				draw_pts = getPointList(value);
				UpdateEntityColour(value, UseMultiColour);
			}
		}

		private void UpdateEntityColour(bool multiColour)
		{
			UpdateEntityColour(getFlatPointArray(draw_pts), multiColour);
		}

		private void UpdateEntityColour(float[] point_array, bool multiColour)
		{
			// Colours apply only when there are 1, 3 or 4 bytes per point; any other length falls
			// back to plain points.
			byte[] cArray = multiColour ? draw_colour_pts : null;
			base.Vertices = getPointRGBList(point_array, cArray, Color).ToArray();
			Regen(0.0);
		}

		public bool UseMultiColour
		{
			get
			{
				return _useMultiColour;
			}
			set
			{
				_useMultiColour = value;
				UpdateEntityColour(_useMultiColour);
			}
		}

		public System.Windows.Media.Color cubeColor
		{
			get
			{
				return _cubeColor;
			}
			set
			{
				_cubeColor = value;
				// Vertices are not rebuilt here; the new Color feeds the one-byte intensity
				// colours at the next rebuild.
				Color = System.Drawing.Color.FromArgb(_cubeColor.A, _cubeColor.R, _cubeColor.G, _cubeColor.B);
			}
		}

		public byte[] ColorArray
		{
			set
			{
				UpdateColours(value);
			}
		}

		public override object Clone()
		{
			return new RFCFastPointCloud(this);
		}

		public static List<Point3D> getPointList(float[] flatPointArray)
		{
			List<Point3D> list = new List<Point3D>();
			if (flatPointArray != null)
			{
				int pointCount = flatPointArray.Length / 3;
				list.Capacity = pointCount;
				for (int i = 0; i < pointCount; i++)
				{
					Point3D item = new Point3D(flatPointArray[3 * i], flatPointArray[3 * i + 1], flatPointArray[3 * i + 2]);
					list.Add(item);
				}
			}
			return list;
		}

		public static List<Point3D> getPointRGBList(float[] flatPointArray, byte[] rgbArray)
		{
			return getPointRGBList(flatPointArray, rgbArray, System.Drawing.Color.White);
		}

		public static List<Point3D> getPointRGBList(float[] flatPointArray, byte[] rgbArray, System.Drawing.Color colour)
		{
			List<Point3D> list = new List<Point3D>();
			if (flatPointArray != null)
			{
				int pointCount = flatPointArray.Length / 3;
				// Minus one means no colour. The checks run in order, so for 10 points, 10 bytes
				// give intensity, 30 give RGB, and 40 give RGB with the fourth byte unused.
				int bytesPerPoint = -1;
				if (rgbArray != null)
				{
					if (pointCount == rgbArray.Length)
					{
						bytesPerPoint = 1;
					}
					else if (3 * pointCount == rgbArray.Length)
					{
						bytesPerPoint = 3;
					}
					else if (4 * pointCount == rgbArray.Length)
					{
						bytesPerPoint = 4;
					}
				}
				list.Capacity = pointCount;
				for (int i = 0; i < pointCount; i++)
				{
					Point3D item;
					switch (bytesPerPoint)
					{
					case 4:
						item = new PointRGB(flatPointArray[3 * i], flatPointArray[3 * i + 1], flatPointArray[3 * i + 2], rgbArray[4 * i], rgbArray[4 * i + 1], rgbArray[4 * i + 2]);
						break;
					case 3:
						item = new PointRGB(flatPointArray[3 * i], flatPointArray[3 * i + 1], flatPointArray[3 * i + 2], rgbArray[3 * i], rgbArray[3 * i + 1], rgbArray[3 * i + 2]);
						break;
					case 1:
					{
						// Each byte scales the base colour; byte 51 on red (255,0,0) gives 0.2 and
						// so the colour (51,0,0).
						double intensity = rgbArray[i] / 255.0;
						item = new PointRGB(flatPointArray[3 * i], flatPointArray[3 * i + 1], flatPointArray[3 * i + 2], Convert.ToByte(intensity * colour.R), Convert.ToByte(intensity * colour.G), Convert.ToByte(intensity * colour.B));
						break;
					}
					default:
						item = new Point3D(flatPointArray[3 * i], flatPointArray[3 * i + 1], flatPointArray[3 * i + 2]);
						break;
					}
					list.Add(item);
				}
			}
			return list;
		}

		public static float[] getFlatPointArray(IEnumerable<Point3D> points)
		{
			float[] result;
			if (points == null)
			{
				result = new float[0];
			}
			else
			{
				// Counting enumerates the points once, and the loop enumerates them a second time.
				result = new float[3 * points.Count<Point3D>()];
				int pointIndex = 0;
				foreach (Point3D point in points)
				{
					result[3 * pointIndex] = Convert.ToSingle(point.X);
					result[3 * pointIndex + 1] = Convert.ToSingle(point.Y);
					result[3 * pointIndex + 2] = Convert.ToSingle(point.Z);
					pointIndex++;
				}
			}
			return result;
		}
	}
}
