/*
 * Undoable action that swaps the project's seismic loading settings. The first Do saves a copy of
 * the current settings, and Do and Undo then copy the new or saved values into the existing
 * SeismicLoad object rather than replacing it.
 */
using LORRAVIA;

namespace RS3
{
    public class DefineSeismicLoadingAction : LORRAVIA.UndoableAction
    {
        RS3Project _proj;
        RS3SeismicLoading _newSeismicLoading;
        RS3SeismicLoading _oldSeismicLoading;
        public DefineSeismicLoadingAction(RS3Project proj, RS3SeismicLoading newSeismicLoading) : base("Define seismic loading")
        {
            _proj = proj;
            _newSeismicLoading = newSeismicLoading;
            _oldSeismicLoading = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }
        public override bool Do()
        {
            Log = "";

            // Only the first Do takes the snapshot, so a redo still restores the values from
            // before the first change.
            if (_oldSeismicLoading == null)
                _oldSeismicLoading = new RS3SeismicLoading(_proj.SeismicLoad);

            _proj.SeismicLoad.copyFrom(_newSeismicLoading);
            return true;
        }

        public override bool Undo()
        {
            Log = "";
            _proj.SeismicLoad.copyFrom(_oldSeismicLoading);
            return true;
        }

    }
}
