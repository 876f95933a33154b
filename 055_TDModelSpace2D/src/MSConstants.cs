using System.Linq;

using LORRAVIA;
using System.ComponentModel;

namespace TDModelSpace2D
{
    /// <summary>
    /// A state machine. assuming hot keys, pull down and tool button. 
    /// Also consider provide event for least action.
    /// </summary>
    public enum ToolContext
    {
        /// <summary>
        /// Each Description is shown as the state label. POINT is labelled Other, so label and name
        /// differ.
        /// </summary>
        [Description("Idle")]
        IDLE,


        [Description("Draw Outer")]
        DRAW_OUTER,

        [Description("Profile")]
        PROFILE,

        [Description("Draw Path Pt")]
        DRAW_PATH_PT,

        [Description("Draw Path")]
        DRAW_PATH,

        [Description("Edit Path")]
        EDIT_PATH,


        [Description("Path")]
        PATH,


        [Description("Other")]
        POINT,


        [Description("Material")]
        MATERIAL,


        [Description("BCS View")]
        BCS_VIEW,

        [Description("Do BCS Side")]
        DO_BCS_SIDE,

        [Description("Do BCS Face")]
        DO_BCS_FACE,

        /// <summary>
        /// OFFSET1 picks the region and OFFSET2 the point, following the Description text.
        /// </summary>
        [Description("Do BCS Face Offset Region")]
        DO_BCS_FACE_OFFSET1,

        [Description("Do BCS Face Offset Point")]
        DO_BCS_FACE_OFFSET2
    }


    /// <summary>
    /// An action
    /// </summary>
    public enum MSAction
    {
        /// <summary>
        /// Result of a workspace action; NONE sits in the middle, so its numeric value is not zero.
        /// </summary>
        DONE,
        CANCEL,
        DELETE,
        DELETE_ALL,
        NONE,
        ACTIVE,
        EDIT,
        IMPORT
    }

    /// <summary>
    /// Label Operation
    /// </summary>
    public enum LabelAction
    {
        ADD,
        REMOVE,
        REPLACE,
        CLEAR,
        NONE
    }


    /// <summary>
    /// Entity Operation
    /// </summary>
    public enum EntityAction
    {
        /// <summary>
        /// The kind of change raised for scene entities; listeners branch on it to decide what to
        /// update.
        /// </summary>
        ADD,

        /// <summary>
        /// RFC v4.0. Entity will NOT be disposed
        /// </summary>
        REMOVE,

        RESET,              /// coincident with a Reset() call

        REPLACE,

        REPLACE_LAYERS,     /// Layer has been modified (updated, added, removed, loaded)

        REMOVE_LAYERS,      /// Layer has been removed, but reassigned to DisplayLayer

        MOVE,

        /// <summary>
        /// Temporary entities belong to the view only and are never written into the model.
        /// </summary>
        TEMP,               // Entity added to TemporaryEntities. Not to be modified in Model

        CLEAR_TEMP,         // Entities from TemporaryEntities removed.

        /// <summary>
        /// Unlike REMOVE, entities cleared this way are disposed, so they must not be reused
        /// afterwards.
        /// </summary>
        CLEAR,              // Entities removed. Dispose. 

        NONE                // Reset operation
    }
}
