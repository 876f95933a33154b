using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// NotSet is 0, so a default ExitState reads as not set.
    /// </summary>
    public enum ExitState
    {
        NotSet = 0,
        NotRun = 1,
        Cancelled = 2,
        Error = 3,
        Completed = 4,
        InvalidInput = 5
    }

    public enum GWMethod
    {
        /// <summary>
        /// Description attributes hold the display text.
        /// </summary>
        [Description("None")]
        GW_NONE = 0,
        [Description("Phreatic Surfaces")]
        GW_SURFACES = 1,
        [Description("Steady State")]
        GW_STEADYSTATE = 2,
        [Description("Transient")]
        GW_TRANSIENT = 3,
        // The 2D stages' steady-state pore pressure computed at each stage's time (011's stage
        // editor offers it beside the time-independent steady state).
        [Description("Steady State (Time Dependent)")]
        GW_STEADYSTATE_TIME_DEPENDENT = 4
    }

    public enum LengthUnit
    {
        MM = 0,
        CM = 1,
        M = 2,
        IN = 3,
        FT = 4
    }

    public enum MassUnit
    {
        KG = 0,
        TON = 1,
        POUND = 2,
        KPOUND = 3
    }
}
