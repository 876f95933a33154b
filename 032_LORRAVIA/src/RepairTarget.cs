/*
 * Repair scope choices, each tagged with a display description and a file label.
 */
using LORRAVIA;

namespace LORRAVIA
{
    public enum RepairTarget
    {
        [DescriptionWithFileLabel("Repair All", "All")]
        ALL,

        [DescriptionWithFileLabel("Repair Selected", "Selected")]
        SELECTED
    }
}
