/*
 * Stores a string material per voxel by interning each distinct string as a small integer and
 * keeping it as a byte. Voxels are grouped into 2×2×2 cells keyed by their floor-halved index, and
 * each cell holds eight byte slots, where 255 means empty. Every lookup finds the cell with
 * properFloorDiv2 and the slot with mod2 on each coordinate. Remap rewrites the interned strings
 * in place, so every voxel sharing a code changes at once. The bounds are computed lazily and
 * cached.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using index3 = System.ValueTuple<System.Int32, System.Int32, System.Int32>;
namespace BlockModel
{
	public class MaterialExample : BlockModelDataType<String>, IDiscreteValueHavingBlockModelQuery<String>, IRemapableDiscreteValueHavingBlockModelQuery<String>
	{
		//this class is implemented in a new way to demonstrate that valuetypes can be used to make datatypes with a "nonobvious" backend.
		//this class works by packing 8 voxels into every voxel in the bounding block, meaning that true voxels are stored at half the base
		//detail. This class is privately implemented as nested blocks
		Tuple<index3, index3> minMax;
		/// <summary>
		/// Keyed by the halved (cell) index; each InternalBlock holds up to eight voxels of that
		/// cell.
		/// </summary>
		Dictionary<index3, InternalBlock> dataStore;

		/// <summary>
		/// Next code to hand out; it always equals strings.Count.
		/// </summary>
		int largestIndexInStringSet;
		/// <summary>
		/// Maps a string to its code, while strings maps a code back by list position.
		/// </summary>
		Dictionary<String, int> stringsInSet;
		List<String> strings;
		protected MaterialExample(DataTypeNameSet.DataTypeName DataTypeName) : base(DataTypeName)
		{
			this.stringsInSet = new Dictionary<string, int>();
			this.strings = new List<string>();
			largestIndexInStringSet = 0;
			dataStore = new();
		}
		/// <summary>
		/// C# division truncates toward zero, so odd negative values are adjusted down by one. For
		/// example, -3/2 gives -1 in C# and -2 here, -4 gives -2, and 3 gives 1. Voxels -4 and -3
		/// therefore share cell -2.
		/// </summary>
		int properFloorDiv2(int a)
		{
			//take the floor of a / 2
			if (a < 0 && a % 2 != 0)
			{
				return (a / 2) - 1;
			}
			return a / 2;
		}

		public override Tuple<index3, index3> GetBoundingMinMax()
		{
			if (minMax is null)
			{
				int mI = int.MaxValue;
				int mJ = int.MaxValue;
				int mK = int.MaxValue;
				int MI = int.MinValue;
				int MJ = int.MinValue;
				int MK = int.MinValue;
				// Each cell is expanded into its occupied voxels, so the bounds are in voxel
				// units, not cell units.
				foreach (var ind in dataStore.Keys.SelectMany(x => dataStore[x].indsFromSquashedInd(x)))
				{
					mI = Math.Min(mI, ind.Item1);
					mJ = Math.Min(mJ, ind.Item2);
					mK = Math.Min(mK, ind.Item3);
					MI = Math.Max(MI, ind.Item1);
					MJ = Math.Max(MJ, ind.Item2);
					MK = Math.Max(MK, ind.Item3);
				}
				minMax = new Tuple<index3, index3>(
					(mI, mJ, mK),
					(MI, MJ, MK)
					);
			}
			return minMax;
		}

		public override String GetValue(in index3 index)
		{
			index3 squashedIndex = (properFloorDiv2(index.Item1), properFloorDiv2(index.Item2), properFloorDiv2(index.Item3));
			if (dataStore.TryGetValue(squashedIndex, out var blocker) && blocker.Get(index, out byte ret))
			{
				return GetStringFromInt(ret);
			}
			// Reached when the cell is missing or the slot is empty.
			throw new InvalidOperationException();
		}

		public override IEnumerable<index3> IndicesInQuery()
		{
			return dataStore.Keys.SelectMany(x => dataStore[x].indsFromSquashedInd(x));
		}
		public override bool IsIndexInQuery(in index3 index)
		{
			index3 squashedIndex = (properFloorDiv2(index.Item1), properFloorDiv2(index.Item2), properFloorDiv2(index.Item3));
			return dataStore.TryGetValue(squashedIndex, out var blocker) && 
				blocker.Get(index, out byte ret);
		}
		public override bool TryGetValue(in index3 index, out String ret)
		{
			index3 squashedIndex = (properFloorDiv2(index.Item1), properFloorDiv2(index.Item2), properFloorDiv2(index.Item3));
			if (dataStore.TryGetValue(squashedIndex, out var blocker) && blocker.Get(index, out byte retInt))
			{
				ret = GetStringFromInt(retInt);
				return true;
			}
			ret = null;
			return false;
		}

		protected override void AddData(in index3 index, in String dataIn)
		{
			// The cast keeps only the low 8 bits of the code. Codes must stay within 0–254 to be
			// stored distinctly, since 255 marks an empty slot.
			byte toStore = (byte)GetIntFromString(dataIn);
			index3 squashedIndex = (properFloorDiv2(index.Item1), properFloorDiv2(index.Item2), properFloorDiv2(index.Item3));
			// InternalBlock is a class, so updating the fetched instance in place changes the
			// stored cell without writing it back.
			if (dataStore.TryGetValue(squashedIndex, out var old))
			{
				old.Set(index, toStore);
			}
			else
			{
				InternalBlock ret = new();
				ret.Set(index, toStore);
				dataStore[squashedIndex] = ret;
			}
		}
		/// <summary>
		/// Hands out codes in first-seen order. For example, "rock" gets 0, then "ore" gets 1, and
		/// a later "rock" returns 0 again.
		/// </summary>
		protected int GetIntFromString(string inputName)
		{
			if (stringsInSet.TryGetValue(inputName, out int ret))
			{
				return ret;
			}
			stringsInSet.Add(inputName, largestIndexInStringSet);
			strings.Add(inputName);
			this.largestIndexInStringSet++;
			return largestIndexInStringSet - 1;
		}
		protected String GetStringFromInt(int inputIndex)
		{
			// An unknown code throws ArgumentOutOfRangeException from the list indexer.
			return strings[inputIndex];
		}

		public IEnumerable<string> GetAllValueOptions()
		{
			return this.strings.AsReadOnly();
		}

		/// <summary>
		/// Only the code-to-string list changes; stringsInSet keeps the old keys, so adding a new
		/// name through GetIntFromString appends a new code. Two codes mapped to the same string
		/// stay as separate codes.
		/// </summary>
		public void Remap(Func<string, string> mappingFunction)
		{
			for (int i = 0; i < strings.Count; i++)
			{
				strings[i] = mappingFunction(strings[i]);
			}
		}

		public class creator : BlockModelDataTypeCreatorGeneric
		{
			public creator(DataTypeNameSet.DataTypeName DataTypeName) : base(DataTypeName)
			{
				this.DataTypeToBuild = new MaterialExample(DataName);
			}

		}

		/// <summary>
		/// One 2×2×2 cell. Each field's i/j/k digit is the voxel's offset (0 or 1) on that axis
		/// within the cell.
		/// </summary>
		private class InternalBlock
		{
			const byte NoDataData = 255;
			/// <summary>
			/// Rebuilds full voxel indices by doubling the cell index and adding the slot's
			/// offsets. Only non-empty slots are yielded, in a fixed order with k varying fastest.
			/// </summary>
			public IEnumerable<index3> indsFromSquashedInd(index3 squashedInd)
			{
				index3 unsquashed = (squashedInd.Item1 * 2, squashedInd.Item2 * 2, squashedInd.Item3 * 2);
				if (i0j0k0 != NoDataData)
					yield return (unsquashed.Item1, unsquashed.Item2, unsquashed.Item3);
				if (i0j0k1 != NoDataData)
					yield return (unsquashed.Item1, unsquashed.Item2, unsquashed.Item3 + 1);
				if (i0j1k0 != NoDataData)
					yield return (unsquashed.Item1, unsquashed.Item2 + 1, unsquashed.Item3);
				if (i0j1k1 != NoDataData)
					yield return (unsquashed.Item1, unsquashed.Item2 + 1, unsquashed.Item3 + 1);
				if (i1j0k0 != NoDataData)
					yield return (unsquashed.Item1 + 1, unsquashed.Item2, unsquashed.Item3);
				if (i1j0k1 != NoDataData)
					yield return (unsquashed.Item1 + 1, unsquashed.Item2, unsquashed.Item3 + 1);
				if (i1j1k0 != NoDataData)
					yield return (unsquashed.Item1 + 1, unsquashed.Item2 + 1, unsquashed.Item3);
				if (i1j1k1 != NoDataData)
					yield return (unsquashed.Item1 + 1, unsquashed.Item2 + 1, unsquashed.Item3 + 1);
			}

			/// <summary>
			/// For example, with -3: -3 % 2 is -1, +2 gives 1, and % 2 gives 1. The result is
			/// always 0 or 1, so the switches below always hit a case.
			/// </summary>
			private int mod2(int x)
			{
				//overload of mod 2 that is defined for negative numbers unlike
				//%
				return ((x % 2) + 2) % 2;
			}
			//support for storing data inside block
			public byte i0j0k0 = NoDataData;
			public byte i0j0k1 = NoDataData;
			public byte i0j1k0 = NoDataData;
			public byte i0j1k1 = NoDataData;
			public byte i1j0k0 = NoDataData;
			public byte i1j0k1 = NoDataData;
			public byte i1j1k0 = NoDataData;
			public byte i1j1k1 = NoDataData;

			/// <summary>
			/// Selects the slot by the three parities. It returns false, with data set to 255, when
			/// that slot is empty.
			/// </summary>
			public bool Get(in index3 ind, out byte data)
			{
				int modII = mod2(ind.Item1);
				int modJJ = mod2(ind.Item2);
				int modKK = mod2(ind.Item3);
				switch (modII)
				{
					case 0:
						switch (modJJ)
						{
							case 0:
								switch (modKK)
								{
									case 0:
										data = this.i0j0k0;
										return data != NoDataData;
									case 1:
										data = this.i0j0k1;
										return data != NoDataData;
								}
								break;
							case 1:
								switch (modKK)
								{
									case 0:
										data = this.i0j1k0;
										return data != NoDataData;
									case 1:
										data = this.i0j1k1;
										return data != NoDataData;
								}
								break;
						}
						break;
					case 1:
						switch (modJJ)
						{
							case 0:
								switch (modKK)
								{
									case 0:
										data = this.i1j0k0;
										return data != NoDataData;
									case 1:
										data = this.i1j0k1;
										return data != NoDataData;
								}
								break;
							case 1:
								switch (modKK)
								{
									case 0:
										data = this.i1j1k0;
										return data != NoDataData;
									case 1:
										data = this.i1j1k1;
										return data != NoDataData;
								}
								break;
						}
						break;
				}
				throw new InvalidOperationException("how did none of the passed inputs hit a return by now?");
			}
			/// <summary>
			/// Writes the byte into the slot selected by the parities; writing 255 makes the slot
			/// read as empty again.
			/// </summary>
			public void Set(in index3 ind, in byte data)
			{
				int modII = mod2(ind.Item1);
				int modJJ = mod2(ind.Item2);
				int modKK = mod2(ind.Item3);
				switch (modII)
				{
					case 0:
						switch (modJJ)
						{
							case 0:
								switch (modKK)
								{
									case 0:
										this.i0j0k0 = data;
										return;
									case 1:
										this.i0j0k1 = data;
										return;
								}
								break;
							case 1:
								switch (modKK)
								{
									case 0:
										this.i0j1k0 = data;
										return;
									case 1:
										this.i0j1k1 = data;
										return;
								}
								break;
						}
						break;
					case 1:
						switch (modJJ)
						{
							case 0:
								switch (modKK)
								{
									case 0:
										this.i1j0k0 = data;
										return;
									case 1:
										this.i1j0k1 = data;
										return;
								}
								break;
							case 1:
								switch (modKK)
								{
									case 0:
										this.i1j1k0 = data;
										return;
									case 1:
										this.i1j1k1 = data;
										return;
								}
								break;
						}
						break;
				}
				throw new InvalidOperationException();
			}
		}
	}
}
