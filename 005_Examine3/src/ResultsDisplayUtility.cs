/*
 * Sorts SRFValue items by each one's index in a caller-supplied map, so the set enumerates them in
 * index order.
 */
using System.Collections.Generic;
using LORRAVIA;
using CM2Interop;


namespace Examine3
{
	public class SRFValueComparer : IComparer<SRFValue>
	{
		private IReadOnlyDictionary<SRFValue, int> _srfValueToIndex;

		public SRFValueComparer(IReadOnlyDictionary<SRFValue, int> srfValueToIndex)
		{
			_srfValueToIndex = srfValueToIndex;
		}

		public int Compare(SRFValue s0, SRFValue s1)
		{
			// A value missing from the map throws here, and values that share an index compare
			// equal, so the set keeps only one of them.
			int i0 = _srfValueToIndex[s0];
			int i1 = _srfValueToIndex[s1];
			return i0 - i1;
		}
	}

	/// <summary>
	/// Sorted set
	/// </summary>
	public class SortedSRFValueSet : SortedSet<SRFValue>
	{
		public SortedSRFValueSet(IReadOnlyDictionary<SRFValue, int> srfValueToIndex)
			: base(new SRFValueComparer(srfValueToIndex))
		{ }
	}
}
