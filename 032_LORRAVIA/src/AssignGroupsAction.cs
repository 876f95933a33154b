/*
 * Assigns one group to a set of CAD nodes for a single stage, as an undoable action. Do snapshots
 * each node's NodeGrouping into a ReferencedStageDictionary before calling UpdateAndPropagate,
 * then has the view context reprocess the GeometryNode instances among them. Undo copies the
 * snapshots back by position. Undo needs Do to have run first, because the snapshot list is built
 * only there and must hold exactly one entry per node.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public class AssignGroupsAction : UndoableAction
    {
        readonly Stage _stageAssigned;
        readonly IList<CAD3DNode> _nodesToChange;
        readonly GroupModel _assignedGroup;
        readonly CADProjectViewContext _cadViewContext;

        /// <summary>
        /// One snapshot per node, in the enumeration order of _nodesToChange; Undo pairs them by
        /// index.
        /// </summary>
        List<ReferencedStageDictionary<GroupModel>> _oldGroups;

        public AssignGroupsAction(Stage currentStage, IList<CAD3DNode> selectedNodes, GroupModel assignedGroup, CADProjectViewContext cadViewContext) : base("Changed node grouping")
        {
            _stageAssigned = currentStage;
            _nodesToChange = selectedNodes;
            _assignedGroup = assignedGroup;
            _cadViewContext = cadViewContext;

            // Grouping changes are flagged as affecting neither Mesh nor Results.
            Affects["Mesh"] = false;
            Affects["Results"] = false;
        }

        public override bool Do()
        {
            Log = "";
            if (_nodesToChange.Count > 0 && _stageAssigned != null)
            {
                _oldGroups = new List<ReferencedStageDictionary<GroupModel>>(_nodesToChange.Count);
                foreach (var nodes in _nodesToChange)
                {
                    // The snapshot has to be taken before UpdateAndPropagate, or Undo would
                    // restore the new grouping.
                    _oldGroups.Add(new ReferencedStageDictionary<GroupModel>(nodes.NodeGrouping));

                    nodes.NodeGrouping.UpdateAndPropagate(_stageAssigned, _assignedGroup);
                }
                // Only nodes that are GeometryNode are passed to the view; other CAD3DNode kinds
                // are filtered out.
                _cadViewContext.ProcessChangesToNodeGroups(_nodesToChange.Where(n => n is GeometryNode).Cast<GeometryNode>());

                return true;
            }

            Log = "Apply grouping action is ill-formed";
            return false;
        }

        public override bool Undo()
        {
            Log = "";
            // The count check keeps the positional pairing below in range when Do never ran or the
            // node list changed size.
            if (_nodesToChange.Count > 0 && _stageAssigned != null && _oldGroups != null && _oldGroups.Count == _nodesToChange.Count)
            {
                var i = 0;
                foreach (var nodes in _nodesToChange)
                {
                    // This relies on _nodesToChange enumerating in the same order it did during
                    // Do.
                    nodes.NodeGrouping.CopyFrom(_oldGroups[i++]);
                }
                _cadViewContext.ProcessChangesToNodeGroups(_nodesToChange.Where(n => n is GeometryNode).Cast<GeometryNode>());

                return true;
            }

            Log = "Apply grouping action is ill-formed or became ill-formed during its execution";
            return false;
        }
    }
}
