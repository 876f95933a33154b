using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// NONE is a bit of its own, 1 &lt;&lt; 9, not 0, so masking with NONE tests a real flag. Bits
    /// 4 and 5 are unused.
    /// </summary>
    [Flags]
    public enum EntityLevel
    {
        NONE = 1 << 9,
        ENTITY = 1 << 0,
        FACE = 1 << 1,
        EDGE = 1 << 2,
        VERTEX = 1 << 3,
        AUTO_EDGE = 1 << 6,
        AUTO_VERTEX = 1 << 7,
        /// <summary>
        /// ANY is a separate bit, 1 &lt;&lt; 8, and not the union of the other levels. Combined
        /// tests must check it explicitly.
        /// </summary>
        ANY = 1 << 8,
        /// <summary>
        /// Set in a selection filter that hides model nodes; the entity schedule, whose rows are
        /// model nodes, then offers no selection.
        /// </summary>
        HideModelNode = 1 << 10,
        /// <summary>
        /// Set in a selection filter while labels are picked; the 3D document view then does no
        /// hit testing of geometry under the cursor.
        /// </summary>
        Label = 1 << 11,
    }
    /// <summary>
    /// This delegate is used to allow external assemblies see the changes that are occuring within the graph.
    /// </summary>
    /// <param name="changedNodes">IEnumerable of the GeometryNodes that have been removed</param>
    public delegate void GroupingChangedEventHandler(IEnumerable<GeometryNode> changedNodes);
    /// <summary>
    /// Values are distinct bits so guide kinds can be combined.
    /// </summary>
    [Flags]
    public enum GuideType
    {
        AUTO = 1 << 0,    // SNAP:  Everything
        FLOAT = 1 << 1,   // HOVER: Everything
        MANUAL = 1 << 2,  // IDLE:  Everything
        FACE = 1 << 3,
        EDGE = 1 << 4,
        VERTEX = 1 << 5,
        ALIGN = 1 << 6,
        NORMAL = 1 << 7,
        AXIS = 1 << 8,
        CTRL = 1 << 9,
        SHAPE = 1 << 10,
        /// <summary>
        /// ALL leaves out GRID and LOGICAL, so those must be added explicitly when wanted.
        /// </summary>
        ALL = AUTO | FLOAT | MANUAL | FACE | EDGE | VERTEX | ALIGN | NORMAL | AXIS | CTRL | SHAPE,
        GRID = 1 << 11,
        LOGICAL = 1 << 12,
    }
}
