using BlockModelSerializerManaged.JSONParsable;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// The coordinate system stored in a block model file: rotation about the vertical (radians),
	/// block size and origin offset.
	/// </summary>
	public class BlockModelCoordinateSystem
	{
		public BlockTypeMeta coordSystemMeta;

		public double rotation;

		public double xScale = 1;
		public double yScale = 1;
		public double zScale = 1;

		public double xOffset;
		public double yOffset;
		public double zOffset;
	}
}
