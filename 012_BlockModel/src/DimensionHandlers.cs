/*
 * Adapts block-model int and double data to serializer dimension handlers. Reads go through the
 * query's TryGetValue and writes go through the creator's AddDataGeneric, with the serializer's
 * Index i, j, k turned into a triple. Each constructor sets only one of bm or creator, so a
 * handler built for reading supports only GetDimGen and one built for writing supports only
 * SetDimGen.
 */
using BlockModelSerializerManaged;
using EntityOperators.Map;
using System;
using index3 = System.ValueTuple<System.Int32, System.Int32, System.Int32>;

namespace BlockModel
{
	public class dimensionInt : DimHandlerSimpleImplInt
	{
		IValueHavingBlockModelQuery<int> bm;
		BlockModelDataType<int>.BlockModelDataTypeCreatorGeneric creator;
		public dimensionInt(IValueHavingBlockModelQuery<int> bm, String dataName) : base(dataName)
		{
			this.bm = bm;
		}

		public dimensionInt(BlockModelDataType<int>.BlockModelDataTypeCreatorGeneric creator, String dataName) : base(dataName)
		{
			this.creator = creator;
		}

		/// <summary>
		/// Returns false when the query holds no value at this index; dataOut is whatever the
		/// query's TryGetValue supplied.
		/// </summary>
		public override bool GetDimGen(Index ind, out int dataOut)
		{
			return bm.TryGetValue((ind.i, ind.j, ind.k), out dataOut);
		}

		public override void SetDimGen(Index ind, int data)
		{
			creator.AddDataGeneric(data, (ind.i, ind.j, ind.k));
		}
	}


	public class dimensionDouble : DimHandlerSimpleImplDouble
	{
		IValueHavingBlockModelQuery<double> bm;
		BlockModelDataType<double>.BlockModelDataTypeCreatorGeneric creator;
		public dimensionDouble(IValueHavingBlockModelQuery<double> bm, String dataName) : base(dataName)
		{
			this.bm = bm;
		}

		public dimensionDouble(BlockModelDataType<double>.BlockModelDataTypeCreatorGeneric creator, String dataName) : base(dataName)
		{
			this.creator = creator;
		}

		public override bool GetDimGen(Index ind, out double dataOut)
		{
			return bm.TryGetValue((ind.i, ind.j, ind.k), out dataOut);
		}
		public override void SetDimGen(Index ind, double data)
		{
			creator.AddDataGeneric(data, (ind.i, ind.j, ind.k));
		}
	}
}
