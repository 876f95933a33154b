/*
 * Choice between all and any; values start at 1, so 0 names no member.
 */
using System.ComponentModel;

namespace GeneralLib
{
    public enum BooleanCombininatorType
    {
        [Description("All")]
        All = 1,
        [Description("Any")]
        Any = 2,
    }
}
