/*
 * A dimension handler for string data that reads through the query's TryGetValue and writes
 * through the creator's AddDataGeneric. The constructor used decides which of the two is set, and
 * so which direction the handler supports.
 */
using BlockModelSerializerManaged;
using System;

namespace BlockModel
{
	public class dimensionString : DimHandlerSimpleImplString
	{
		IValueHavingBlockModelQuery<string> bm;
		BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric creator;
		public dimensionString(IValueHavingBlockModelQuery<string> bm, String dataName) : base(dataName)
		{
			this.bm = bm;
		}

		public dimensionString(BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric creator, String dataName) : base(dataName)
		{
			this.creator = creator;
		}

		public override bool GetDimGen(Index ind, out string dataOut)
		{
			return bm.TryGetValue((ind.i, ind.j, ind.k), out dataOut);
		}

		public override void SetDimGen(Index ind, string data)
		{
			creator.AddDataGeneric(data, (ind.i, ind.j, ind.k));
		}
	}
}
