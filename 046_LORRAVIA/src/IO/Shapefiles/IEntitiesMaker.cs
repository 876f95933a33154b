using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace LORRAVIA.IO.Shapefiles
{
	/// <summary>
	/// Builds entities from an open shapefile handle. The handle must stay valid for the duration
	/// of the call.
	/// </summary>
	public interface IEntitiesMaker
	{
		// takes a handle of the current shapefile and make a list of defined entities
		List<Entity> MakeEntities(IntPtr hShp, int entities_num);
	}
}
