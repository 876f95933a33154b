using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace LORRAVIA.IO.Shapefiles
{
	/// <summary>
	/// Builds a single entity from an open shapefile handle.
	/// </summary>
	public interface IEntityMaker
	{
		// takes a handle of the current shapefile and make an entity
		Entity MakeEntity(System.IntPtr hShp, int entities_num);
	}
}
