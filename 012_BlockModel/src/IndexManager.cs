/*
 * Walks a query's indices one at a time for the serializer. TestNextIndex advances the enumerator
 * and sets a flag. Once the flag is set, GetNextIndex only reads Current and never advances, so
 * callers must alternate Test then Get. Because the flag is never cleared, each advance after the
 * first TestNextIndex comes from TestNextIndex alone.
 */
using BlockModelSerializerManaged;
using System;
using System.Collections.Generic;
using index3 = System.ValueTuple<System.Int32, System.Int32, System.Int32>;

namespace BlockModel
{
	public class IndexManager : BlockModelGlobalIndexSetMan
	{
		public IndexManager(IBlockModelQuery queryToUse)
		{
			this.enumerator = queryToUse.IndicesInQuery().GetEnumerator();
		}
		IEnumerator<index3> enumerator;
		public override Index GetNextIndex()
		{
			if (!HasTestMovedIterator)
			{
				enumerator.MoveNext();
			}
			var val = enumerator.Current;
			return new Index(val.Item1, val.Item2, val.Item3);
		}
		bool HasTestMovedIterator = false;
		public override bool TestNextIndex()
		{
			HasTestMovedIterator = true;
			return enumerator.MoveNext();
		}
	}
}
