/*
 * Plain holders for project settings and stage values.
 */
namespace Examine3
{
    public class ProjectSettingsTransport
    {
        public LORRAVIA.Units units;
        public AnalysisSettings analysis_settings;

        public ProjectSettingsTransport()
        {
            units = new LORRAVIA.Units();
            // The analysis settings are built from this object's own Units instance, so both
            // fields start with the same units.
            analysis_settings = new AnalysisSettings(units);
        }
    }

    public class StageTransport
    {
        public string Name;
        public double time;

        /// <summary>
        /// A new stage is named "Stage" with time 0.
        /// </summary>
        public StageTransport()
        {
            Name = "Stage";
            time = 0;
        }
    }
}
