/*
 * Undoable action that applies one mesh-refinement settings object on Do and another on Undo
 * through the project, and swaps a refinement node's name between two values. Do and Undo have the
 * same shape, so each call flips the node between the two names while applying the matching
 * settings.
 */
using LORRAVIA;

namespace Examine3
{
    public class EditMeshRefinementAction : UndoableAction
    {
        private Examine3Project _project;
        private MeshRefinementNode _node;
        private string _name;

        private MeshRefinementSettings _newSettings;
        private MeshRefinementSettings _oldSettings;

        /// <summary>
        /// The caller supplies both settings objects; this action keeps them as given and does not
        /// copy or compare them.
        /// </summary>
        public EditMeshRefinementAction(Examine3Project proj, MeshRefinementSettings newSettings,
                MeshRefinementSettings oldSettings, string name,
                bool meshAfterRefinementChange, MeshRefinementNode node)
            : base("Add Mesh Refinement " + name)
        {
            _project = proj;
            _node = node;
            _newSettings = newSettings;
            _oldSettings = oldSettings;

            _name = name;
            // The mesh counts as affected only when the caller asks for remeshing after the
            // change; results are never marked.
            Affects.Add("Mesh", meshAfterRefinementChange);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            Log = "";
            // this updates the node name in the graph and 
            //  possibly the data that defines the refinement for custom refinements,
            bool success = _project.UpdatePropertyData(_newSettings);
            // Swaps the node name with _name. Example: node "A" and _name "B" become node "B" and
            // _name "A" after Do, and go back to node "A" and _name "B" after Undo.
            if (_node != null)
            {
                string tempStr = _node.Name;
                _node.Name = this._name;
                _name = tempStr;
            }
            // A failed update sets Log and returns false, but the name swap above has already
            // happened.
            if (!success)
            {
                Log = "Failed to update " + _name;
            }
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            // this updates the node name in the graph and 
            //  possibly the data that defines the refinement for custom refinements,
            bool success = _project.UpdatePropertyData(_oldSettings);
            if (_node != null)
            {
                string tempStr = _node.Name;
                _node.Name = this._name;
                _name = tempStr;
            }
            if (!success)
            {
                Log = "Failed to update " + _name;
            }
            return success;
        }
    }
}
