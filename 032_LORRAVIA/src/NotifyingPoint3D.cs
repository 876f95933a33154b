/*
 * Every constructor goes through Set, whether given coordinates, another instance or a Point3D,
 * and ToPoint3D returns a Point3D with the same X, Y and Z.
 */
using devDept.Geometry;
using System.Windows;

namespace LORRAVIA
{
	public class NotifyingPoint3D : NotifyingPoint
	{
		#region Constructors

		public NotifyingPoint3D(double x, double y, double z)
		{
			Set(x, y, z);
		}

		public NotifyingPoint3D(NotifyingPoint3D other)
		{
			Set(other.X, other.Y, other.Z);
		}

		public NotifyingPoint3D(Point3D pt)
		{
			Set(pt.X, pt.Y, pt.Z);
		}

		#endregion

		#region Helper Methods

		public Point3D ToPoint3D()
		{
			return new Point3D(X, Y, Z);
		}

		#endregion
	}
}
