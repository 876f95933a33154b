/*
 * Undoable action that replaces the project's field stress and its materials library with a new
 * set. The first Do saves a copy of the current field stress and builds a new MaterialData from
 * each library entry. Later redos keep that first snapshot and do not capture the state they
 * already applied. Do and Undo both copy a field stress into the existing FldStress object, then
 * run the shared material sync with the new list or the saved list.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class DefineFieldStressAction : LORRAVIA.UndoableAction
    {
        RS3Project _proj;
        FieldStress _newFieldStress;
        FieldStress _oldFieldStress;
        List<MaterialData> _oldMats;
        System.Collections.ObjectModel.ObservableCollection<MaterialData> _newMats;
        public DefineFieldStressAction(RS3Project proj, FieldStress newFieldStress, System.Collections.ObjectModel.ObservableCollection<MaterialData> newMats) : base("Define field stress")
        {
            _proj = proj;
            _newFieldStress = newFieldStress;
            _newMats = newMats;
            _oldFieldStress = null;
            _oldMats = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }
        public override bool Do()
        {
            Log = "";

            // The snapshot is taken only once, so a redo does not overwrite it with the values it
            // already applied.
            if (_oldFieldStress == null)
                _oldFieldStress = new FieldStress(_proj.FldStress);
            if (_oldMats == null)
            {
                var data = _proj.MaterialsLibrary.Cast<MaterialData>();
                _oldMats = new List<MaterialData>(data.Count());

                foreach (var mat in data)
                {
                    _oldMats.Add(new MaterialData(mat, _proj));
                }
            }

            _proj.FldStress.copyFrom(_newFieldStress);
            updateProjectMaterialsWith(_newMats);

            return true;
        }

        public override bool Undo()
        {
            Log = "";

            _proj.FldStress.copyFrom(_oldFieldStress);
            updateProjectMaterialsWith(_oldMats);

            return true;
        }

        bool updateProjectMaterialsWith(IEnumerable<MaterialData> mats)
        {
            // Updates each listed material in the project, then removes every library material
            // whose ID is absent from the list. For example, if the new set added a material with
            // ID X, undoing drops X because the saved list lacks it. Returns true in every case.
            foreach (MaterialData mat in mats)
            {
                _proj.UpdatePropertyData(mat);
            }

            //remove new and restore old
            var to_remove = new List<MaterialData>();
            foreach (MaterialData testMat in _proj.MaterialsLibrary)
            {
                // The match is by ID only, so a library entry whose ID appears in the list is kept
                // whatever its other fields hold.
                if (!mats.Any(m => m.ID == testMat.ID))
                {
                    to_remove.Add(testMat);
                }
            }

            // Removal runs from a separate list because the loop above is enumerating
            // MaterialsLibrary and must not change it while doing so.
            foreach (var tr in to_remove)
            {
                _proj.RemovePropertyData(tr);
            }
            return true;
        }
    }
}
