using System.IO;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// A dimension whose values are taken from and given to the block model one block at a time:
	/// GetDimGen supplies the value of a block being written, SetDimGen receives the value of a
	/// block being read.
	/// </summary>
	public abstract class DimHandlerSimpleImpl<T> : DimHandler
	{
		protected DimHandlerSimpleImpl(string dataName, string valueType) : base(dataName, valueType)
		{
		}

		public abstract bool GetDimGen(Index ind, out T dataOut);
		public abstract void SetDimGen(Index ind, T data);

		protected abstract void Write(BinaryWriter writer, T data);
		protected abstract T Read(BinaryReader reader);

		public override void WriteValue(Index ind, BinaryWriter writer)
		{
			bool present = GetDimGen(ind, out T data);
			writer.Write(present);
			if (present)
			{
				Write(writer, data);
			}
		}

		public override void ReadValue(Index ind, BinaryReader reader)
		{
			if (reader.ReadBoolean())
			{
				SetDimGen(ind, Read(reader));
			}
		}
	}
}
