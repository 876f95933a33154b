/*
 * Undo manager for preview geometry, where undoing must also redraw. UndoAction pops the latest
 * action, undoes it and moves it to the redo stack. It then re-runs the action now on top, so the
 * preview shows the previous state.
 */
using Geometry_Backend_Interop;

namespace LORRAVIA
{
    public class PreviewUndoRedoManager : UndoRedoManager
    {
        public PreviewUndoRedoManager(TemporaryGeometry container, CAD3DGraph graph) : base(container)
        {
            _tempGeometry = container;
            Graph = graph;
        }
        
        public CAD3DGraph Graph { get; private set; }

        private TemporaryGeometry _tempGeometry;

        public bool Enabled = true;

        public override bool UndoAction()
        {
            bool res = false;

            // While disabled, undo is refused and both stacks stay as they are.
            if (Enabled == false)
            {
                return res;
            }

            var z = UndoStackWritable.Count - 1;
            var toBeUndone = UndoStackWritable[z];
            if(toBeUndone != null)
                res = toBeUndone.Undo();
            // The action moves to the redo stack even when it is null or its Undo failed.
            RedoStackWritable.Add(toBeUndone);
            UndoStackWritable.RemoveAt(z);

            z = UndoStackWritable.Count - 1;
            // When the stack is now empty, a blank preview action over the shared pool clears the
            // display instead.
            var next = z >= 0 ? UndoStackWritable[z] : new PreviewTemporaryGeometryAction(_tempGeometry, new System.Collections.Generic.List<System.Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(), _tempGeometry.GeometryPool, null, false, null, false, false, 0.15, false, 2.0); //If no undo commands left, leaves preview geometry empty 
            // The return value comes from this Do alone; the Undo result above is overwritten.
            res = next.Do();

            if(res)
                updateContainerModified();

            RaisePropertyChanged("UndoAction", null, next, null);
            return res;
        }
    }
}
