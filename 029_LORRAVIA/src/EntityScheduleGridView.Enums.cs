/*
 * Declares the delegate signatures for grid, entity and entity-stage click events, plus a flags
 * enum of click kinds whose combined members are bitwise unions of the single-bit ones.
 */
using System;

namespace LORRAVIA
{
    public delegate void DataGridClickHandler(object sender, EntityScheduleGridViewDataGridClickArgs e);

    public delegate void EntityRangeClickHandler(object sender, EntityRangeClickArgs e);

    public delegate void EntitySingleClickHandler(object sender, EntitySingleClickArgs e);

    public delegate void EntityStageRangeClickHandler(object sender, EntityStageRangeClickArgs e);

    public delegate void EntityStageSingleClickHandler(object sender, EntityStageSingleClickArgs e);

    [Flags]
    public enum EntityScheduleGridViewClickKind
    {
        None = 0,
        SetSingle = 1,
        SetRange = 2,
        Toggle = 4,
        Modify = 8,
        /// <summary>
        /// 12 is Toggle | Modify.
        /// </summary>
        ToggleModify = 12,
        /// <summary>
        /// 13 is SetSingle | Toggle | Modify, and 14 below is SetRange | Toggle | Modify.
        /// </summary>
        ModifySingle = 13,
        ModifyRange = 14,
    }

    /// <summary>
    /// The true argument makes any use of this enum a compile error.
    /// </summary>
    [Obsolete("Use CADModel.NodeStageSelectionChangedAction instead.", true)]
    public enum EntityScheduleSelectionChangedAction
    {
        Add = 1,
        Remove = 2,
        Reset = 4,
        Refresh = 5,
    }
}
