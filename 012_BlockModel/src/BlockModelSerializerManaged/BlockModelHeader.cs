using System.Collections.Generic;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// The dimensions of a block model file, in the order their values follow each block.
	/// </summary>
	public class BlockModelHeader
	{
		public List<BlockDimension> dimensions = new List<BlockDimension>();
	}
}
