namespace LORRAVIA
{
    /// <summary>
    /// Header of one stage column of the entity schedule grid: the stage at StageIndex of the
    /// schedule's stages, shown by its name.
    /// </summary>
    public class EntityScheduleColumnHeaderViewModel
    {
        public EntityScheduleColumnHeaderViewModel(EntityScheduleControlViewModel entitySchedule, int stageIndex)
        {
            EntitySchedule = entitySchedule;
            StageIndex = stageIndex;
        }

        public EntityScheduleControlViewModel EntitySchedule { get; }

        public int StageIndex { get; }

        /// <summary>
        /// Read from the schedule each time, so it follows the current project's stages.
        /// </summary>
        public Stage Stage
        {
            get
            {
                var stages = EntitySchedule.Stages;
                return stages != null && StageIndex < stages.Count ? stages[StageIndex] : null;
            }
        }

        public override string ToString()
        {
            return Stage?.Name ?? string.Empty;
        }
    }
}
