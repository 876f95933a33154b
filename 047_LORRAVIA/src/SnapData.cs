/*
 * Defines snap modes as bit flags that combine with bitwise OR, along with a sequentially numbered
 * list of user-interface components.
 */
using System;

namespace LORRAVIA
{
    [Flags]
    public enum eSnapType: ulong
    {
        NONE                     = 0,
        ORTHO                    = 1,
        GRID                     = 2,
        OSNAP_NEAREST            = 4,
        OSNAP_MIDPOINT           = 8,
        OSNAP_ENDPOINT           = 16,
        OSNAP_TRACKING           = 32,
        OSNAP_CENTRE             = 64,
        OSNAP_PERPENDICULAR      = 128,
        OSNAP_PARALLEL           = 256,
        OSNAP_TANGENT_TO_CIRCLE  = 512,
        OSNAP_ARC                = 1024,
        SNAPTYPE_END             = 2048,
        /// <summary>
        /// Equals 4+8+…+1024, the OR of every OSNAP_ flag, which leaves out ORTHO and GRID;
        /// SNAPTYPE_END's 2048 is the next bit above them.
        /// </summary>
        OSNAP_ALL                = 2044
    };

    public enum eUIComponent
    {
        PROMPT = 0,
        PROMPT_PREFIX,
        PROMPT_SUFFIX,
        CONTEXT_MENU,
        CURSOR,
        UNDO_REDO_TEXT,
        HELP_ID,
        COMMAND_LIST
    };
}
