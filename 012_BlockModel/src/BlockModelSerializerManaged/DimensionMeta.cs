namespace BlockModelSerializerManaged.JSONParsable
{
	/// <summary>
	/// What a dimension of a block model file holds: the data type name and the value encoding.
	/// </summary>
	public class DimensionMeta
	{
		public string dataTypeName;
		public string valueType;
	}
}
