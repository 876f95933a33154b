using System;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// The view context of a staged project: the stage the view shows and the reference stage
    /// results are compared with.
    /// </summary>
    public abstract class StagedProjectViewContext : ProjectViewContext
    {
        protected StagedProjectViewContext(IStagedProject stagedProject)
        {
            StagedProject = stagedProject;
            _currentStage = stagedProject?.Stages.FirstOrDefault();
        }

        /// <summary>
        /// The project whose stages are shown.
        /// </summary>
        public IStagedProject StagedProject { get; private set; }

        private Stage _currentStage;
        /// <summary>
        /// The stage the view shows.
        /// </summary>
        public Stage CurrentStage
        {
            get { return _currentStage; }
            set
            {
                if (_currentStage != value)
                {
                    var old = _currentStage;
                    _currentStage = value;
                    RaisePropertyChanged(nameof(CurrentStage), old, value);
                    RaisePostProcessEntitiesAndLabels();
                }
            }
        }

        /// <summary>
        /// The index of the current stage in the project's stages; -1 when there is none.
        /// </summary>
        public int CurrentStageIndex
        {
            get { return _currentStage == null ? -1 : StagedProject.getIndex(_currentStage); }
            set { CurrentStage = StagedProject.Stages.ElementAt(value); }
        }

        private Stage _referenceStage;
        /// <summary>
        /// The stage results are compared with; null for none.
        /// </summary>
        public Stage ReferenceStage
        {
            get { return _referenceStage; }
            set
            {
                if (_referenceStage != value)
                {
                    var old = _referenceStage;
                    _referenceStage = value;
                    RaisePropertyChanged("ReferenceStageOrReferenceSRFValue", old, value);
                    RaisePropertyChanged("OnReferenceStageChanged", old, value);
                }
            }
        }

        /// <summary>
        /// Whether stage pickers hide the stages before the reference stage.
        /// </summary>
        public virtual bool hideStagesBeforeReferenceStage()
        {
            return false;
        }

        /// <summary>
        /// Whether stage names get an " (r)" mark while a reference stage is set.
        /// </summary>
        public virtual bool showRAfterStageName()
        {
            return false;
        }

        /// <summary>
        /// The number format (as used in "{0:format}") of a query value: the decimals the project
        /// keeps for query values, or up to three when it keeps none. The same format serves every
        /// value up to maxValue.
        /// </summary>
        public string getStringFormat(double maxValue, double value)
        {
            string format = (StagedProject as Project)?.GetFormatString("d_queryValue");
            // The project keeps the format as "{0:0.###}"; only the part after the colon is used.
            int colon = format?.IndexOf(':') ?? -1;
            if (colon < 0)
            {
                return "0.###";
            }
            return format.Substring(colon + 1).TrimEnd('}');
        }

        /// <summary>
        /// Adds a stage after the last one, as one undoable step.
        /// </summary>
        public virtual void addStageButtonClick()
        {
            var project = StagedProject as Project;
            if (project == null)
            {
                return;
            }
            // Default name numbers from the current count, e.g. 3 stages gives "Stage 4".
            var action = new AddStageAction(StagedProject, new Stage("Stage " + (StagedProject.NumStages + 1).ToString()));
            if (!project.UndoRedoManager.DoAction(action))
            {
                System.Windows.MessageBox.Show("Failed to add stage\n\n");
            }
        }
    }
}
