/*
 * A dimension handler that serializes string values as 16-bit codes using two tables passed in by
 * the caller. Reads fetch the string from the query and translate it through stringToIndex. Writes
 * translate the code back through indexToString and hand the string to the creator. As in the
 * other handlers, the constructor used decides whether bm or creator is set.
 */
using BlockModelSerializerManaged;
using System;
using System.Collections.Generic;

namespace BlockModel
{
	public class dimensionInt16StringRemapped : DimHandlerSimpleImplInt16WithStringMap
	{
		IValueHavingBlockModelQuery<string> bm;
		Dictionary<string, short> materialIDToInd;
		List<string> intToMaterialID;

		BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric creator;
		/// <summary>
		/// The tables are kept by reference and are the same objects passed to the base, so later
		/// changes to them affect both.
		/// </summary>
		public dimensionInt16StringRemapped(IValueHavingBlockModelQuery<string> bm, List<string> indexToString, Dictionary<string, short> stringToIndex, String dataName) : base(indexToString, stringToIndex, dataName)
		{
			this.bm = bm;
			this.materialIDToInd = stringToIndex;
			this.intToMaterialID = indexToString;
		}

		public dimensionInt16StringRemapped(BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric creator, List<string> indexToString, Dictionary<string, short> stringToIndex, String dataName) : base(indexToString, stringToIndex, dataName)
		{
			this.creator = creator;
			this.intToMaterialID = indexToString;
			this.materialIDToInd = stringToIndex;
		}

		public override bool GetDimGen(Index ind, out short dataOut)
		{
			var retValue = bm.TryGetValue((ind.i, ind.j, ind.k), out var resGetDim);
			// A string that is absent from the table throws KeyNotFoundException. When no value is
			// stored, the result is 0 and false.
			dataOut = retValue ? this.materialIDToInd[resGetDim] : default;
			return retValue;
		}

		public override void SetDimGen(Index ind, short data)
		{
			// The code is used as a list index; a negative or too-large code throws
			// ArgumentOutOfRangeException.
			creator.AddDataGeneric(this.intToMaterialID[data], (ind.i, ind.j, ind.k));
		}
	}
}
