/*
 * Three ways to sequence material assignment. In each member's second attribute string,
 * underscores replace the spaces, as in "Single_Backfill" beside "Single Backfill".
 */
using System;

namespace TunnelDesigner
{
    public enum MaterialAssignmentSequenceType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Sequential", "Sequential")]
        SEQUENTIAL,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Single Backfill", "Single_Backfill")]
        SINGLE_BACKFILL,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Custom Sequence", "Custom_Sequence")]
        CUSTOM_SEQUENCE,
    }
}
