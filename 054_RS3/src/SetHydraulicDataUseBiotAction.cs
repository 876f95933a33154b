/*
 * Undoable action that turns on the Biot coefficient option for every material that has hydraulic
 * data. It remembers each material's previous setting by ID so that Undo can restore it.
 */
using System.Collections.Generic;

namespace RS3
{
    public class SetHydraulicDataUseBiotAction : LORRAVIA.UndoableAction
    {
        RS3Project _proj;
        Dictionary<string, bool> _prevUseBiot = new Dictionary<string, bool>();

        public SetHydraulicDataUseBiotAction(RS3Project proj) : base("Set Use Biot for Calculating Effective Stress")
        {
            _proj = proj;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }
        public override bool Do()
        {
            // Returns false without changing anything when there is no project or no materials
            // library.
            if (_proj?.MaterialsLibrary == null) return false;

            // Cleared so that each Do, including a redo, records the state just before it runs.
            _prevUseBiot.Clear();
            foreach (var p in _proj.MaterialsLibrary)
            {
                var mat = p as MaterialData;
                if (mat == null || mat.Hydraulic == null) continue;
                // Indexer assignment means a duplicate ID keeps the last value seen instead of
                // throwing.
                _prevUseBiot[mat.ID] = mat.Hydraulic.UseBiotCoefficient;
            }

            // The flag is set in a second pass, only after every old value has been saved.
            foreach (var p in _proj.MaterialsLibrary)
            {
                var mat = p as MaterialData;
                if (mat == null || mat.Hydraulic == null) continue;
                mat.Hydraulic.SetUseBiotCoefficient(true);
            }

            return true;
        }
        public override bool Undo()
        {
            if (_proj?.MaterialsLibrary == null) return false;

            foreach (var p in _proj.MaterialsLibrary)
            {
                var mat = p as MaterialData;
                if (mat == null || mat.Hydraulic == null) continue;
                // Materials without a saved entry, such as ones added after Do, are left
                // unchanged.
                if (_prevUseBiot.ContainsKey(mat.ID))
                    mat.Hydraulic.SetUseBiotCoefficient(_prevUseBiot[mat.ID]);
            }

            return true;
        }
    }
}
