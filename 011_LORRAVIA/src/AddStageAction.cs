/*
 * Adds a Stage to a staged project as a reversible action that does not go through the node
 * database. Do adds the stage, Undo removes that same instance, and Affects reports only the
 * results target.
 */
using LORRAVIA.AppActions.Affect;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class CAD2DAddStageAction : CAD2DNonDatabaseAction, IAffects
    {
        IStagedProject _project;
        Stage _newStage;

        public override string Name
        {
            get { return "Add Stage (" + _newStage.Name + ")"; }
        }
        public IReadOnlyCollection<IAffectTarget> Affects => new IAffectTarget[] { AffectTargets.Results };

        public CAD2DAddStageAction(IStagedProject proj, Stage s)
        {
            _project = proj;
            _newStage = s;
        }

        public override bool Do()
        {
            _project.addStage(_newStage);
            // Do reports success unconditionally, while Undo passes on whatever removeStage
            // returns.
            return true;
        }
        public override bool Undo()
        {
            return _project.removeStage(_newStage);
        }
    }
}
