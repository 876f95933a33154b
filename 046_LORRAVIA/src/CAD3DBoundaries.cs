/*
 * Defines two enums for boundaries: whether one applies a force or a displacement, and the kinds
 * of groundwater boundary condition, each with display text.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Whether a boundary applies a force or a displacement.
    /// </summary>
    public enum ForceType
    {
        [System.ComponentModel.Description("Force")]
        FORCE = 0,
        [System.ComponentModel.Description("Displacement")]
        DISPLACEMENT = 1
    }

    /// <summary>
    /// Groundwater boundary condition types.
    /// </summary>
    public enum GWBCType
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("Total Head (H)")]
        TotalHead = 1,
        [System.ComponentModel.Description("Zero Pressure (P=0)")]
        ZeroPressure = 2,
        [System.ComponentModel.Description("Nodal Flow Rate (Q)")]
        NodalFlowRate = 3,
        [System.ComponentModel.Description("Normal Infiltration (q)")]
        NormalInfiltration = 4,
        [System.ComponentModel.Description("Vertical Infiltration (q)")]
        VerticalInfiltration = 5,
        /// <summary>
        /// This text ends in underscores, which sets it apart from UnknownElementFormulation (10),
        /// whose text is otherwise the same.
        /// </summary>
        [System.ComponentModel.Description("Unknown (P=0 or Q=0) ___")]
        Unknown = 6,
        [System.ComponentModel.Description("Pressure Head (PH)")]
        PressureHead = 7,
        [System.ComponentModel.Description("Pore Pressure (u)")]
        PorePressure = 8,
        [System.ComponentModel.Description("Transient Condition")]
        Transient = 9,
        [System.ComponentModel.Description("Unknown (P=0 or Q=0)")]
        UnknownElementFormulation = 10,
        /// <summary>
        /// Carries no description and equals 11, the count of the kinds before it, so an array
        /// sized by it has one slot for each kind.
        /// </summary>
        GWBCTypeSize = 11
    }
}
