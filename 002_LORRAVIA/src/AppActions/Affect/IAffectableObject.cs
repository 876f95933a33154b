/*
 * Interfaces pairing an object with a read-only collection of the named targets it affects.
 */
using System.Collections.Generic;

namespace LORRAVIA.AppActions.Affect
{
    public interface IAffects
    {
        IReadOnlyCollection<IAffectTarget> Affects { get; }
    }

    public interface IAffectTarget
    {
        string Name { get; }
    }
}
