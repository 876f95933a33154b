/*
 * Orders SRFValue items by the integer each maps to in a supplied dictionary.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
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
            // Both values must be keys, or the indexer throws KeyNotFoundException.
            int i0 = _srfValueToIndex[s0];
            int i1 = _srfValueToIndex[s1];
            return i0 - i1; 
        }
    }
}
