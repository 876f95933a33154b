/*
 * Wraps one point as a point-cloud entity. It keeps the Point3D and the cloud's float array in
 * step, and stores its display size in LineWeight.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EyeshotExtensions;

namespace LORRAVIA
{
	public class DisplayPoint : FastPointCloud
	{
		private Point3D _point;

		public DisplayPoint(Point3D point) : base(PointExtension.ToFloatArray(point))
		{
			Size = 9f;
			LineWeightMethod = colorMethodType.byEntity;
			ColorMethod = colorMethodType.byEntity;
			_point = point;
		}

		public DisplayPoint(PointRGB point) : this((Point3D)point)
		{
			Color = Point3DColourExtension.GetDrawingColor(point);
		}

		public Point3D Point
		{
			get
			{
				return _point;
			}
			// Both the drawn array and the cached point are updated, so Point returns what is
			// drawn.
			set
			{
				PointArray = PointExtension.ToFloatArray(value);
				_point = value;
			}
		}

		public float Size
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
	}
}
