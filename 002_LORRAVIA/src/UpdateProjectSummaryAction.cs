namespace LORRAVIA
{
    /// <summary>
    /// Replaces the project's summary (its description settings: title, analysis, author,
    /// company, comments) with new values; undo puts the old ones back. The programs flag it as
    /// touching neither the mesh nor the results.
    /// </summary>
    public class UpdateProjectSummaryAction : UndoableAction
    {
        private readonly Project _project;
        private readonly DescriptionSettings _oldSettings;
        private readonly DescriptionSettings _newSettings;

        /// <summary>
        /// Both settings are copied, so later edits to the one passed in or to the project's own do
        /// not change what Do and Undo apply.
        /// </summary>
        public UpdateProjectSummaryAction(Project project, DescriptionSettings newSettings) : base("Update Project Summary")
        {
            _project = project;
            _oldSettings = new DescriptionSettings(project.DescriptionSetting);
            _newSettings = new DescriptionSettings(newSettings);
        }

        public override bool Do()
        {
            _project.DescriptionSetting.copyFrom(_newSettings);
            return true;
        }

        public override bool Undo()
        {
            _project.DescriptionSetting.copyFrom(_oldSettings);
            return true;
        }
    }
}
