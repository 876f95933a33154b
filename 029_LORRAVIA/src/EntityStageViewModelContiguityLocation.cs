/*
 * Flags enum marking which end of a contiguous stage run an item sits at.
 */
using System;
using System.ComponentModel;

namespace LORRAVIA
{
    [Flags]
    public enum EntityStageViewModelContiguityLocation
    {
        [Description("Default")]
        Default = 0,
        [Description("Start")]
        Start = 1,
        [Description("End")]
        End = 2,
        /// <summary>
        /// Equals Start | End.
        /// </summary>
        [Description("StartAndEnd")]
        StartAndEnd = 3,
    }
}
