/*
 * Collects the union of indices across every data type of a block model. The first data type
 * serves as the main query, and the hash set keeps only those indices of the other data types that
 * the main query lacks. Enumeration is therefore the main indices followed by the extras, each
 * listed once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using index3 = System.ValueTuple<System.Int32, System.Int32, System.Int32>;
namespace BlockModel
{
	public class HashBasedIndexer : BlockModelQueryCache
	{
		HashSet<index3> indices = new HashSet<index3>();
		BlockModelDataType mainQuery;
		public override void InitializeToBlockModel(BlockModelNew ToUse)
		{
			this.mainQuery = ToUse.GetAllDataTypes().FirstOrDefault();
			// A model with no data types leaves mainQuery null and adds nothing.
			if (mainQuery == null)
			{
				return;
			}

			foreach (var query in ToUse.GetAllDataTypes())
			{
				if (query == this.mainQuery)
				{
					continue;
				}
				foreach (var ind in query.IndicesInQuery())
				{
					if (!mainQuery.IsIndexInQuery(ind))
					{
						this.indices.Add(ind);
					}
				}
			}
		}
		protected override void AddIndex(in index3 index)
		{
			this.indices.Add(index);
		}

		public override IEnumerable<index3> IndicesInQuery()
		{
			return this.mainQuery.IndicesInQuery().Concat(indices);
		}

		public override bool IsIndexInQuery(in index3 index)
		{
			if (mainQuery.IsIndexInQuery(index)) return true;
			return this.indices.Contains(index);
		}
	}
}
