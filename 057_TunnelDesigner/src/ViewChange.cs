/*
 * Kinds of view update: none, a clear, temporary 2D or 3D entities, clearing temporary entities,
 * and profile curves or orientation, each with a Description text.
 */
namespace TunnelDesigner
{
    enum ViewChange
    {
        [System.ComponentModel.Description("None")]
        NONE,

        [System.ComponentModel.Description("Clear")]
        CLEAR,

        [System.ComponentModel.Description("Temp2D")]
        TEMP2D,

        [System.ComponentModel.Description("Temp3D")]
        TEMP3D,

        /// <summary>
        /// This Description text differs from the member name.
        /// </summary>
        [System.ComponentModel.Description("TempClear")]
        TEMP_ENTITIES_CLEAR,

        [System.ComponentModel.Description("Profile Curve")]
        PROFILE_CURVES,

        [System.ComponentModel.Description("Profile Orientation")]
        PROFILE_ORIENTATION
    }
}
