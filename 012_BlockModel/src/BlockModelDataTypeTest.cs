/*
 * Stores block-model values of any type in a dictionary keyed by (i, j, k) integer triples.
 * Lookups, membership tests and index or value enumeration all read that dictionary directly. The
 * bounding box is computed on its first request and cached in minMax. The derived double-valued
 * class answers min, max and mean through a StatsCacheHelper. The nested builders create instances
 * through the protected constructors and hand them to the creator base as DataTypeToBuild.
 */
using devDept.Graphics;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using index3 = System.ValueTuple<System.Int32, System.Int32, System.Int32>;
namespace BlockModel
{
	public class BlockModelDataTypeTest<T> : BlockModelDataType<T>, IValueIterableBlockModelQuery<T>
	{
		protected BlockModelDataTypeTest(DataTypeNameSet.DataTypeName name) : base(name)
		{
			dataStore = new Dictionary<index3, T>();
		}
		protected Dictionary<index3, T> dataStore;
		protected Tuple<index3, index3> minMax;

		protected override void AddData(in index3 index, in T dataIn)
		{
			// The indexer assignment overwrites a value already stored at the same index instead
			// of throwing as Add would.
			dataStore[index] = dataIn;
		}

		public override Tuple<index3, index3> GetBoundingMinMax()
		{
			if (minMax is null)
			{
				minMax = CalculateMinMax();
			}
			return minMax;
		}

		/// <summary>
		/// Scans every stored key once and keeps per-axis minima and maxima. For example, keys
		/// (1,5,2) and (3,0,4) give ((1,0,2),(3,5,4)). With no keys the result is (MaxValue…) to
		/// (MinValue…), so the minimum lies above the maximum.
		/// </summary>
		protected Tuple<index3, index3> CalculateMinMax()
		{
			int mI = int.MaxValue;
			int mJ = int.MaxValue;
			int mK = int.MaxValue;
			int MI = int.MinValue;
			int MJ = int.MinValue;
			int MK = int.MinValue;
			foreach (var ind in dataStore.Keys)
			{
				mI = Math.Min(mI, ind.Item1);
				mJ = Math.Min(mJ, ind.Item2);
				mK = Math.Min(mK, ind.Item3);
				MI = Math.Max(MI, ind.Item1);
				MJ = Math.Max(MJ, ind.Item2);
				MK = Math.Max(MK, ind.Item3);
			}
			return new Tuple<index3, index3>(
				(mI, mJ, mK),
				(MI, MJ, MK));
		}

		public override T GetValue(in index3 index)
		{
			// The dictionary indexer throws KeyNotFoundException for an index that was never
			// added; TryGetValue is the non-throwing path.
			return dataStore[index];
		}

		public override IEnumerable<index3> IndicesInQuery()
		{
			return dataStore.Keys;
		}

		public override bool IsIndexInQuery(in index3 index)
		{
			return dataStore.ContainsKey(index);
		}

		public override bool TryGetValue(in index3 index, out T ret)
		{
			return dataStore.TryGetValue(index, out ret);
		}

		public IEnumerable<T> ValuesInQuery()
		{
			return this.dataStore.Values;
		}

		public class BlockModelDataTypeTestBuilder : BlockModelDataTypeCreatorGeneric
		{
			public BlockModelDataTypeTestBuilder(DataTypeNameSet.DataTypeName name) : base(name)
			{
				DataTypeToBuild = new BlockModelDataTypeTest<T>(DataName);
			}
		}
	}

	public class StatsHavingBlockModelDataTypeTest : BlockModelDataTypeTest<double>, IContineousNumericValueHavingBlockModelQuery
	{
		protected StatsHavingBlockModelDataTypeTest(DataTypeNameSet.DataTypeName name) : base(name)
		{
			stats = new StatsCacheHelper(this, false);
		}
		StatsCacheHelper stats;


		public StatsHavingBlockModelDataTypeTest Clone()
		{
			// The entries are copied one by one into a new dictionary, so adding to the clone does
			// not touch this instance's store. The bounds are recomputed from the same keys.
			StatsHavingBlockModelDataTypeTest ret = new(DataName);
			ret.stats = this.stats.Clone();
			ret.dataStore = new();
			foreach (var x in this.dataStore)
			{
				ret.dataStore.Add(x.Key, x.Value);
			}
			ret.minMax = CalculateMinMax();
			return ret;
		}

		public double max()
		{
			return stats.max();
		}

		public double mean()
		{
			return stats.mean();
		}

		public double min()
		{
			return stats.min();
		}
		public class BlockModelDataTypeTestBuilderStats : BlockModelDataTypeCreatorGeneric
		{
			public BlockModelDataTypeTestBuilderStats(DataTypeNameSet.DataTypeName name) : base(name)
			{
				DataTypeToBuild = new StatsHavingBlockModelDataTypeTest(DataName);
			}
		}
	}
}
