/*
 * Lists view model kinds, each carrying a display name in a Description attribute.
 */
using LORRAVIA;
using System.ComponentModel;

namespace TDModelSpace2D
{
    /// <summary>
    /// To be refine as more downstream applicaitons are integrated.
    /// </summary>
    public enum VMType
    {
        [Description("Tunnel Design")]
        TUNNEL_DESIGN,

        [Description("Profile")]
        PROFILE,

        /// <summary>
        /// PATH, GWBC, DYNAMIC, DISPLACEMENTS and AUX use the same descriptions as the same-named
        /// LayerType members.
        /// </summary>
        [Description("Path")]
        PATH,

        [Description("Materials")]
        MATERIALS,

        [Description("BCS Face")]
        BCS_FACE,

        [Description("BCS Side")]
        BCS_SIDE,

        [Description("Groundwater")]
        GWBC,

        [Description("Dynamic")]
        DYNAMIC,

        [Description("Displacements")]
        DISPLACEMENTS,

        [Description("Aux")]
        AUX

    }
}
