/*
 * Undoable action that replaces the project's GWBC library with a new collection. The first Do
 * builds a saved list of GWBCData from the current GWBCLibrary. After that, Do applies the new
 * collection and Undo applies the saved list, both through the same update routine. That routine
 * adds, copies and removes entries to match the list, then sets the view order.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class DefineGWBCsAction : LORRAVIA.UndoableAction
    {
        RS3Project _proj;
        System.Collections.ObjectModel.ObservableCollection<GWBCData> _newGWBCs;
        List<GWBCData> _oldGWBCs;
        public DefineGWBCsAction(RS3Project proj, System.Collections.ObjectModel.ObservableCollection<GWBCData> newGWBCs) : base("Define GWBC")
        {
            _proj = proj;
            _newGWBCs = newGWBCs;
            _oldGWBCs = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }
        public override bool Do()
        {
            Log = "";
            // The list is saved only on the first Do, so a redo keeps the state from before the
            // first change.
            if (_oldGWBCs == null)
            {
                var data = _proj.GWBCLibrary.Cast<GWBCData>();
                _oldGWBCs = new List<GWBCData>(data.Count());

                foreach (var bc in data)
                {
                    _oldGWBCs.Add(new GWBCData(bc, _proj));
                }
            }

            return updateProjectWith(_newGWBCs);
        }

        public override bool Undo()
        {
            Log = "";
            return updateProjectWith(_oldGWBCs);
        }

        /// <summary>
        /// An incoming item whose ID matches exactly one GWBCData in PropertyLibrary is copied into
        /// that entry in place; any other item is added. Library entries whose IDs are absent from
        /// the list are then removed. For example, incoming IDs {A,B} against a library {A,C}: A is
        /// copied, B is added and C is removed.
        /// </summary>
        bool updateProjectWith(IEnumerable<GWBCData> liners)
        {
            foreach (var item in liners)
            {
                List<PropertyData> exists = _proj.PropertyLibrary.Where(i => item.ID == i.ID).ToList();

                // If several entries share the ID, or the single match is another property type,
                // the item is added rather than copied.
                if (exists != null && exists.Count == 1 && exists[0] as GWBCData != null)
                {
                    (exists[0] as GWBCData).copyFrom(item);
                }
                else
                {
                    _proj.AddPropertyData(item);
                }
            }

            //remove new and restore old
            var to_remove = new List<GWBCData>();
            foreach (GWBCData testliner in _proj.GWBCLibrary)
            {
                if (!liners.Any(m => m.ID == testliner.ID))
                {
                    to_remove.Add(testliner);
                }
            }

            foreach (var tr in to_remove)
            {
                _proj.RemovePropertyData(tr);
            }

            // The view order is set last, after the adds and removals.
            _proj.UpdatePropertyDataViewOrder(liners);

            return true;
        }
    }
}
