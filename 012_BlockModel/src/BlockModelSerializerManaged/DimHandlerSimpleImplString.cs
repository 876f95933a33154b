using System.IO;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// A dimension of strings, each stored as its text.
	/// </summary>
	public abstract class DimHandlerSimpleImplString : DimHandlerSimpleImpl<string>
	{
		protected DimHandlerSimpleImplString(string dataName) : base(dataName, STRING_VALUES)
		{
		}

		protected override void Write(BinaryWriter writer, string data)
		{
			writer.Write(data ?? string.Empty);
		}

		protected override string Read(BinaryReader reader)
		{
			return reader.ReadString();
		}
	}
}
