/*
 * Undoable rename of a CAD3DNode that marks neither Mesh nor Results as affected.
 */
namespace LORRAVIA
{
    public class DefineCADNodeNameAction : UndoableAction
    {
        private CAD3DNode _node;
        private string _newName, _oldName;
        
        public DefineCADNodeNameAction(CAD3DNode node, string name): base("Name node \"" + name + "\"")
        {
            _node = node;
            _newName = name;
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            Log = "";
            // The old name is captured only on the first Do, so a redo after Undo still keeps the
            // true original.
            if(_oldName == null)
            {
                _oldName = _node.Name;
            }
            _node.Name = _newName;
            return true;
        }

        public override bool Undo()
        {
            Log = "";
            _node.Name = _oldName;
            return true;
        }
    }
}
