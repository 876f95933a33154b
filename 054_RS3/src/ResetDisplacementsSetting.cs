using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// user defines which stages they want to reset displacements for
    /// </summary>
    public class ResetDisplacementsSetting
    {
        public ResetDisplacementsSetting() { }

        /// <summary>
        /// if true then user set a setting to indicate they want displacements to the reset
        /// </summary>
        public bool ResetDisplacementAfterStages { get; set; }

        /// <summary>
        /// stages to reset displacement of
        /// </summary>
        public HashSet<Stage> StagesToReset { get; set; } = new HashSet<Stage>();
    }
}
