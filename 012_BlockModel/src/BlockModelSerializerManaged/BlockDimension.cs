using BlockModelSerializerManaged.JSONParsable;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// A dimension as listed in a block model file header. arbitraty holds the dimension's free JSON
	/// text (for example a code table), or the text "null".
	/// </summary>
	public class BlockDimension
	{
		public DimensionMeta dimensionMeta;
		public string arbitraty;
	}
}
