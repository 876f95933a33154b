using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Deswik.Duf;
using System.ComponentModel;

namespace LORRAVIA.IO.DUF
{
	/// <summary>
	/// Value 8 is skipped, so the values are not contiguous. Don't treat them as array indices.
	/// </summary>
	public enum Category
	{
		ModelEntities = 0,
		Document = 1,
		Layers = 2,	            // they are specific entities in the duf file
		Lights = 3,
		HatchPatterns = 4,
		Blocks = 5,
		DimStyles = 6,
		TextStyles = 7,
		Images = 9,
		LineTypes = 10
	}
}
