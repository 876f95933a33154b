/*
 * Callback that receives the flags removed and the flags added in one change.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public delegate void FlagsChanged<T>(IEnumerable<T> removedFlags, IEnumerable<T> addedFlags);
}
