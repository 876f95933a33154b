/*
 * Records adding a batch of nodes to a CAD2DDatabase as one action. The constructor marks it as
 * touching geometry, and Do hands the whole list to AddNodes in a single call and returns that
 * call's result.
 */
using System.Collections.Generic;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    public class AddNodesAction : CAD2DDatabaseAction
    {
        public override string Name
        {
            get { return "Added several nodes"; }
        }

        private readonly IList<CADNode> _newNodes;
        private readonly CAD2DDatabase _database;

        #region NodeModification

        public AddNodesAction(ICAD2DStagedProject project, IList<CADNode> newNodes, CAD2DDatabase database) : base(project)
        {
            _newNodes = newNodes;
            _database = database;
            _affects.Add(AffectTargets.Geometry);
        }

        /// <summary>
        /// This is the caller's list itself, not a copy. Later changes to that list change both
        /// what is reported here and what Do adds.
        /// </summary>
        public override IList<CADNode> AffectedNodes => _newNodes;

        public override bool Do()
        {
            return _database.AddNodes(_newNodes, false);
        }
        #endregion

    }
}
