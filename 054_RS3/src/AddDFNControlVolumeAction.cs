/*
 * Adds a DFN control volume node to the model graph as an undoable step. The first successful Do
 * builds the node from the entity and name and keeps it. Each redo puts that same node back
 * instead of building a new one, and Undo removes its subtree. Any failure writes a message to Log
 * and returns false.
 */
using System.Windows;

namespace RS3
{
    /// <summary>
    /// This class defines the command corresponding to adding a Control volume for a DFN
    /// </summary>
    public partial class AddDFNControlVolumeAction : LORRAVIA.UndoableAction
    {
        private RS3ModelGraph _graph;
        private string _Name;
        private devDept.Eyeshot.Entities.Entity _Entity;
        private DFNControlVolumeNode _DFNCtrlVolNode;

        public AddDFNControlVolumeAction(RS3ModelGraph graph, string name, devDept.Eyeshot.Entities.Entity ent) : base("Add DFN Control Volume")
        {
            _graph = graph;
            _Name = name;
            _Entity = ent;
            _DFNCtrlVolNode = null;

            // Add affect target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", false);
        }

        public override bool Do()
        {
            base.Log = "";

            // The node stays null until creation succeeds. If addDFNControlVolume returns null,
            // the next Do tries creation again rather than re-adding.
            if (_DFNCtrlVolNode == null)
            {
                _DFNCtrlVolNode = _graph.addDFNControlVolume(_Entity, _Name, _graph);
                if (_DFNCtrlVolNode != null)
                    return true;
            }
            else if (_graph.addExistingNode(_DFNCtrlVolNode))
            {
                return true;
            }

            base.Log = "Failed to add " + _Name;
            return false;
        }

        public override bool Undo()
        {
            base.Log = "";
            if (_graph.removeSubTreeFromGraph(_DFNCtrlVolNode))
                return true;

            base.Log = "Failed to remove " + _Name;
            return false;
        }
    }
}
