/*
 * Deletes a set of nodes from a CAD2DDatabase as an action that touches geometry. Only the nodes'
 * UIDs are kept, so Do and AffectedNodes both work through the database by UID rather than by
 * holding the node objects.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    public class DeleteNodesAction : CAD2DDatabaseAction
    {
        private readonly string[] _nodeUids;
        private readonly CAD2DDatabase _database;

        public override string Name
        {
            get { return "Deleted " + _nodeUids.Length + " Nodes"; }
        }

        public DeleteNodesAction(ICAD2DStagedProject project, IList<CADNode> nodes, CAD2DDatabase database) : base(project)
        {
            _database = database;
            // The UIDs are captured once here, and Name counts them, so the count is the selection
            // size when the action was built.
            _nodeUids = nodes.Select(n => n.UID).ToArray();
            _affects.Add(AffectTargets.Geometry);
        }

        /// <summary>
        /// The UIDs are looked up each time this is read, so the result reflects whatever the
        /// database holds at that moment.
        /// </summary>
        public override IList<CADNode> AffectedNodes => _database.GetNodes(_nodeUids);

        public override bool Do()
        {
            return _database.RemoveNodes(_nodeUids, false);
        }
    }
}
