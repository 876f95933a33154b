using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace LORRAVIA.IO.Shapefiles
{
	/// <summary>
	/// Reads points from an open shapefile handle as Point4D values.
	/// </summary>
	internal interface IPointCloudMaker
	{
		// takes a handle of the current shapefile and makes a list of points
		List<Point4D> MakePointCloud(IntPtr shp_handle, int entities_num);
	}
}
