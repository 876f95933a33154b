/*
 * Assigns a group to a set of nodes for one stage as a reversible action. Do copies each node's
 * whole grouping table before updating it, and Undo copies those tables back by position. Do must
 * run before Undo can restore anything.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.AppActions;

namespace LORRAVIA
{
    public class CAD2DAssignGroupsAction : CAD2DNonDatabaseAction
    {
        private readonly Stage _stageAssigned;
        private readonly IList<CADNode> _nodesToChange;
        private readonly GroupModel _assignedGroup;
        private readonly Project _proj;
        private List<ReferencedStageDictionary<GroupModel>> _oldGroups;

        public override string Name
        {
            get { return "Changed Node Grouping"; }
        }

        public CAD2DAssignGroupsAction(Stage currentStage, IList<CADNode> selectedNodes, GroupModel assignedGroup, Project proj)
        {
            _stageAssigned = currentStage;
            _nodesToChange = selectedNodes;
            _assignedGroup = assignedGroup;
            _proj = proj;
        }

        public override bool Do()
        {
            // With no selected nodes or no stage, Do changes nothing and returns false, and
            // _oldGroups stays unset.
            if (_nodesToChange.Count > 0 && _stageAssigned != null)
            {
                _oldGroups = new List<ReferencedStageDictionary<GroupModel>>(_nodesToChange.Count);
                foreach (CADNode n in _nodesToChange)
                {
                    // The copy is taken before the update so Undo can restore the node's full
                    // stage-to-group table, whatever UpdateAndPropagate changes.
                    this._oldGroups.Add(new ReferencedStageDictionary<GroupModel>(n.NodeGrouping));
                    // Group the node.
                    n.NodeGrouping.UpdateAndPropagate(_stageAssigned, _assignedGroup);
                }

                return true;
            }
            return false;
        }

        public override bool Undo()
        {
            // Restoring happens only when Do built one snapshot per node. Otherwise Undo does
            // nothing but still reports success.
            if (_nodesToChange.Count > 0 && _stageAssigned != null && this._oldGroups != null && this._oldGroups.Count == _nodesToChange.Count)
            {
                for (int i = 0; i < _oldGroups.Count; i++)
                {
                    // Nodes and snapshots are matched by index, so the node list must not be
                    // reordered after Do.
                    _nodesToChange[i].NodeGrouping.copyFrom(this._oldGroups[i]);
                }
            }
            return true;
        }
    }
}
