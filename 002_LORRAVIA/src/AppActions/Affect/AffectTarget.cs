/*
 * Holds fixed affect targets known only by name, plus a comparer that treats any two targets with
 * equal Name strings as equal.
 */
using System.Collections.Generic;

namespace LORRAVIA.AppActions.Affect
{
    public class AffectTargetEqualityComparer : IEqualityComparer<IAffectTarget>
    {
        /// <summary>
        /// Both arguments must be non-null, since Name is read from each.
        /// </summary>
        public bool Equals(IAffectTarget x, IAffectTarget y) => x.Name.Equals(y.Name);
        public int GetHashCode(IAffectTarget obj) => obj.Name.GetHashCode();
    }

    /// <summary>
    /// Each field holds one boxed private struct with a constant Name, and the comparer matches
    /// targets by that Name even when they are different boxed instances.
    /// </summary>
    public static class AffectTargets
    {
        private struct _mesh : IAffectTarget { string IAffectTarget.Name => "_mesh"; }
        private struct _geometry : IAffectTarget { string IAffectTarget.Name => "_geometry"; }
        private struct _results : IAffectTarget { string IAffectTarget.Name => "_results"; }

        public static readonly IAffectTarget
            Mesh = new _mesh()
            ;

        public static readonly IAffectTarget
            Geometry = new _geometry()
            ;

        public static readonly IAffectTarget
            Results = new _results()
            ;
    }
}
