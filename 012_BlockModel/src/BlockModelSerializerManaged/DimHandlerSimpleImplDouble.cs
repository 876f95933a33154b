/*
 * Sets the encoding of a double dimension: the base class writes and reads the presence flag, and
 * these overrides handle only the eight-byte double value after it.
 */
using System.IO;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// A dimension of doubles.
	/// </summary>
	public abstract class DimHandlerSimpleImplDouble : DimHandlerSimpleImpl<double>
	{
		protected DimHandlerSimpleImplDouble(string dataName) : base(dataName, DOUBLE_VALUES)
		{
		}

		protected override void Write(BinaryWriter writer, double data)
		{
			writer.Write(data);
		}

		protected override double Read(BinaryReader reader)
		{
			return reader.ReadDouble();
		}
	}
}
