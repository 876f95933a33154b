/*
 * Keeps SRFValue items ordered by their dictionary index; two values sharing an index count as one
 * element.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class SortedSRFValueSet : SortedSet<SRFValue>
    {
        public SortedSRFValueSet(IReadOnlyDictionary<SRFValue, int> srfValueToIndex) 
            : base(new SRFValueComparer(srfValueToIndex))
        {
        }
    }
}
