using System.IO;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// One dimension (column) of a block model file: the values of one data type, one per block.
	/// Each value is stored as a presence flag followed, when present, by the value itself.
	/// </summary>
	public abstract class DimHandler
	{
		public const string INT32_VALUES = "int32";
		public const string DOUBLE_VALUES = "double";
		public const string INT16_VALUES = "int16";
		public const string STRING_VALUES = "string";

		protected DimHandler(string dataName, string valueType)
		{
			DataName = dataName;
			ValueType = valueType;
		}

		/// <summary>
		/// Name of the data type, stored as the dimension's data type name.
		/// </summary>
		public string DataName { get; private set; }

		/// <summary>
		/// How a value is encoded, so a reader can skip a dimension it has no handler for.
		/// </summary>
		public string ValueType { get; private set; }

		/// <summary>
		/// Free JSON text stored with the dimension; the text "null" when there is none.
		/// </summary>
		public virtual string Arbitrary
		{
			get { return "null"; }
		}

		/// <summary>
		/// Writes the value of the block at ind, or only an absent flag when it has none.
		/// </summary>
		public abstract void WriteValue(Index ind, BinaryWriter writer);

		/// <summary>
		/// Reads the value of the block at ind and hands it on when present.
		/// </summary>
		public abstract void ReadValue(Index ind, BinaryReader reader);

		/// <summary>
		/// Reads past one value of the given encoding.
		/// </summary>
		public static void SkipValue(string valueType, BinaryReader reader)
		{
			if (!reader.ReadBoolean())
			{
				return;
			}
			switch (valueType)
			{
				case INT32_VALUES: reader.ReadInt32(); break;
				case DOUBLE_VALUES: reader.ReadDouble(); break;
				case INT16_VALUES: reader.ReadInt16(); break;
				case STRING_VALUES: reader.ReadString(); break;
				default: throw new InvalidDataException("Unknown block model value type: " + valueType);
			}
		}
	}
}
