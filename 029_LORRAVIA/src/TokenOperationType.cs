/*
 * Names the two token operations, creation and destruction.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public enum TokenOperationType
    {
        [Description("Create")]
        Create = 0,
        [Description("Destroy")]
        Destroy = 1,
    }
}
