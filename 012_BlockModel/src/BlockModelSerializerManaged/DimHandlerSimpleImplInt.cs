/*
 * Sets the encoding of a 32-bit integer dimension: the base class handles the presence flag, and
 * these overrides write and read only the four-byte value that follows a set flag.
 */
using System.IO;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// A dimension of 32-bit integers.
	/// </summary>
	public abstract class DimHandlerSimpleImplInt : DimHandlerSimpleImpl<int>
	{
		protected DimHandlerSimpleImplInt(string dataName) : base(dataName, INT32_VALUES)
		{
		}

		protected override void Write(BinaryWriter writer, int data)
		{
			writer.Write(data);
		}

		protected override int Read(BinaryReader reader)
		{
			return reader.ReadInt32();
		}
	}
}
