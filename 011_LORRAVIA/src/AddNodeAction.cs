/*
 * Records adding one node to a CAD2DDatabase as an action. The constructor tags the action as
 * touching geometry, AffectedNodes reports only that node, and Do passes the node to the
 * database's AddNode and returns that call's result.
 */
using System.Collections.Generic;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    public class CAD2DAddNodeAction : CAD2DDatabaseAction
    {
        private readonly CADNode _newNode;
        private readonly CAD2DDatabase _database;

        public override string Name
        {
            get { return "Added " + _newNode.Name; }
        }

        #region NodeModification

        public CAD2DAddNodeAction(ICAD2DStagedProject project, CADNode newNode, CAD2DDatabase database) : base(project)
        {
            _newNode = newNode;
            _database = database;
            _affects.Add(AffectTargets.Geometry);
        }

        /// <summary>
        /// A new one-element array is built on every read, so each caller gets its own list holding
        /// just this node.
        /// </summary>
        public override IList<CADNode> AffectedNodes => new CADNode[] { _newNode };

        public override bool Do()
        {
            return _database.AddNode(_newNode, false);
        }
        #endregion

    }
}
