using System.ComponentModel;
using System.Drawing.Design;

using devDept.Eyeshot.Entities;

using LORRAVIA;

namespace TDModelSpace2D
{
    /// <summary>
    /// These are frozen layers. Common to both 2D and 3D ADO.NET DataTable "Layers".
    /// </summary>
    public enum LayerType
    {
        /// <summary>
        /// defined by a CompositeCurve containing closed loop (auto close).
        /// </summary>
        [Description("Outer Curves")]
        OUTER_CURVES,

        /// <summary>
        /// defined by a CompositeCurve containing closed loop (auto close).
        /// </summary>
        [Description("Top Heading Curves")]
        TOP_HEADING_CURVES,

        /// <summary>
        /// Strut
        /// </summary>
        [Description("Inner Curves")]
        INNER_CURVES,

        /// <summary>
        /// Excavation
        /// </summary>
        [Description("Excavations")]
        EXCAVATIONS,

        /// <summary>
        /// For Measurement tool.
        /// </summary>
        [Description("Path")]
        PATH,

        /// <summary>
        /// GWBC infiltration boundary condition.
        /// </summary>
        [Description("Groundwater")]
        GWBC,

        /// <summary>
        /// for temporary active entities on screen which are gone after switching views.
        /// </summary>
        [Description("Dynamic")]
        DYNAMIC,  // can't handle data


        /// <summary>
        /// for displacements entities on screen.
        /// </summary>
        [Description("Displacements")]
        DISPLACEMENTS,  // can't handle data

        /// <summary>
        /// For GWTA model generation, which include secondary linear element on groundwater dynamics,
        /// such as: CompositeCurves(edges) of FaceBCs and SideBCs
        /// </summary>
        [Description("Aux")]
        AUX,

        /// <summary>
        /// Tunnel Profile preview: this is not a association with TunnelProperties via layer."TUNNEL_PROFILE" and will not 
        /// process DataTable_LayersRowChanged
        /// </summary>
        [Description("Tunnel Preview")]
        TUNNEL_PREVIEW,     

        /// <summary>
        /// For Design Review, assessed as unreal to contribute to upstream and downstream analysis. 
        /// </summary>
        [Description("Error")]
        ERROR               
    }
}
