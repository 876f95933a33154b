using System;
using System.Collections.Generic;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the actions that change the nodes of a 2D project's database. Only Do is defined by
    /// each action: undo and redo restore the database state the action manager saved under the
    /// action's UID, so no callback is given here. Before such an action is added, the project
    /// checks its geometry rules on AffectedNodes and collects the failures in RuleErrorMessages.
    /// </summary>
    public abstract class CAD2DDatabaseAction : IAppAction, IAffects
    {
        protected readonly ICAD2DStagedProject _project;
        protected readonly HashSet<IAffectTarget> _affects = new HashSet<IAffectTarget>(new AffectTargetEqualityComparer());

        protected CAD2DDatabaseAction(ICAD2DStagedProject project)
        {
            _project = project;
        }

        public Guid UID { get; } = Guid.NewGuid();

        public abstract string Name { get; }

        public IReadOnlyCollection<IAffectTarget> Affects => _affects;

        /// <summary>
        /// The nodes the geometry rules are checked on; none unless the action names them.
        /// </summary>
        public virtual IList<CADNode> AffectedNodes => new CADNode[0];

        /// <summary>
        /// Filled by the project's rule check when the action breaks a rule.
        /// </summary>
        public List<RuleErrorMessage> RuleErrorMessages { get; } = new List<RuleErrorMessage>();

        public abstract bool Do();
    }
}
