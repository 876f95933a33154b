/*
 * Wraps adding a DFN control volume to the model graph as an undoable action. The first successful
 * Do creates the node from the entity and name and keeps it, later Do calls re-insert that same
 * node, and Undo removes its subtree. Log is cleared on each call and holds a failure message when
 * the graph call fails.
 */
using System.Security.AccessControl;
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public partial class AddDFNControlVolumeAction : UndoableAction
    {
        public AddDFNControlVolumeAction(RS3ModelGraph graph, string name, Entity ent) : base("Add DFN Control Volume")
        {
            _graph = graph;
            _Name = name;
            _Entity = ent;

            // Null means Do has not yet created the node, which sends the first Do down the create
            // branch instead of re-adding a stored node.
            _DFNCtrlVolNode = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        #region IUndoable Members

        public override bool Do()
        {
            Log = "";

            if (_DFNCtrlVolNode == null)
            {
                _DFNCtrlVolNode = _graph.addDFNControlVolume(_Entity, _Name, _graph);

                if (_DFNCtrlVolNode != null)
                {
                    return true;
                }
            }
            else if(_graph.addExistingNode(_DFNCtrlVolNode))
            {
                return true;
            }

            Log = "Failed to add " + _Name;
            return false;
        }

        public override bool Undo()
        {
            Log = "";

            if(_graph.removeSubTreeFromGraph(_DFNCtrlVolNode, null))
            {
                return true;
            }

            Log = "Failed to remove " + _Name;
            return false;
        }
        #endregion
    }

}
