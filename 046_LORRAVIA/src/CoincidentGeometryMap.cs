/*
 * Holds, per integer key, a collection of (string, int) entries, and removes entries by their
 * string across every key or drops a whole key. RemoveByUID leaves a key in place even when all of
 * its entries are removed.
 */
using System.Collections.Generic;

using EntityOperators.Map;

namespace LORRAVIA
{
    public class CoincidentGeometryMap : KeyedHashset<int, (string, int)>
    {
        public void RemoveByUID(string uid)
        {
            foreach (var mt in this.Keys)
            {
                // Matches are gathered first and removed afterwards, so members is not changed
                // while it is being enumerated.
                List<(string, int)> removers = new List<(string, int)>();
                var members = this[mt];

                foreach (var item in members)
                {
                    if(item.Item1 == uid)
                    {
                        removers.Add(item);
                    }
                }

                foreach (var item in removers)
                {
                    members.Remove(item);
                }
            }
        }

        public void RemoveByMT(int mt)
        {
            if (this.ContainsKey(mt)) { this.Remove(mt); }
        }
    }
}
