namespace BlockModelSerializerManaged.JSONParsable
{
	/// <summary>
	/// Version and kind of a part of a block model file, stored as JSON.
	/// </summary>
	public class BlockTypeMeta
	{
		public int version;
		public string type;
	}
}
