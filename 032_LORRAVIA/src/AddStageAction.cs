using System;
using System.Collections.Specialized; 
using System.Collections.Generic;

namespace LORRAVIA
{  

    /// <summary>
    /// Adds one stage to the project; the stage's name becomes part of this action's label, so the
    /// stage must not be null when constructed.
    /// </summary>
    public class AddStageAction : UndoableAction
    {
        private IStagedProject _project;
        private Stage _newStage;
        public AddStageAction(IStagedProject proj, Stage s) : this(proj, s, proj.Stages.Count)
        {
        }

        internal AddStageAction(IStagedProject proj, Stage s, int index) : base("Add Stage (" + s.Name + ")" )
        {

            _project = proj;
            _newStage = s;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            // The index is the given insertion position (by default the stage count at construction time),
            // which matches where addStage appends only if the stage list is as expected when Do runs.
            NotifyCollectionChangedEventArgs args =
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _newStage,index);
            // Ideally we would have it so that 'any' of our project stages had an indirect dependence on the stages for the precached data of 
            // the 'project', ie if we then remove that stage we would need to discard the precached data.
            // But we can't really guerentee that as things stand currently, so we make some extra code paths for 'precached' actions that will
            // do cache partial updates as you would expect.
            foreach (var preActionGenerator in _project.getPreviewStageCollectionChangeActionGenerators())
            {
                // Each generator sees this action and the same args, so pre-actions can update
                // cached project data for the stage about to be inserted.
                UndoableAction  preAction= preActionGenerator(this, args);

                PreActions.Add(preAction);
            }
            foreach (var postActionGenerator in _project.getPostStageCollectionChangeActionGenerators())
            {
                UndoableAction  postAction= postActionGenerator(this, args);
                PostActions.Add(postAction);
            }
        }

        /// <summary>
        /// Do always reports success; only Undo can fail and set a Log message.
        /// </summary>
        public override bool Do()
        {
            Log = "";
            _project.addStage(_newStage);
            return true;
        }
        public override bool Undo()
        {
            Log =""; 
            // A false result from removeStage is passed on unchanged, so a failed removal is
            // reported rather than ignored.
            bool retVal = _project.removeStage(_newStage);
            if (!retVal)
            {
                Log = "Failed to remove "+_newStage.Name;          
            }
            return retVal;
        }
    }

    /// <summary>
    /// Does no work itself; each stage is added by its own AddStageAction queued as a pre-action,
    /// in list order, and an empty list adds nothing.
    /// </summary>
    public class AddMultipleStagesAction : UndoableAction
    {
        public AddMultipleStagesAction(IStagedProject proj, List<Stage> stages) : base("Add Multiple Stages")
        {
            int index = proj.Stages.Count;
            foreach (var s in stages)
            {
                UndoableAction ua = new AddStageAction(proj, s, index++);
                PreActions.Add(ua);
            }
        }

        public override bool Do()
        {
            return true;
        }

        public override bool Undo()
        {
            return true;
        }
    }
}
