/*
 * Undoable action that writes snapped bolt lists into their nodes and restores the pre-snapping
 * lists on undo. Both directions replace each node's whole list, so repeating Do or Undo gives the
 * same state. It marks Results as affected and Mesh as not.
 */
using System.Collections.Generic;

namespace LORRAVIA.Bolts
{
    public class SnapBoltsAction : UndoableAction
    {
        private readonly IEnumerable<UndoableSnappedBoltResults> _targetsForSnapping;

        public SnapBoltsAction( IEnumerable<UndoableSnappedBoltResults> targetsForSnapping, string name) : base(name)
        {
            _targetsForSnapping = targetsForSnapping;
            Affects.Add("Results", true);
            Affects.Add("Mesh", false);
        }

        public override bool Do()
        {
            foreach (var r in _targetsForSnapping)
            {
                r.ApplySnappedBolts();
            }
            return true;
        }

        public override bool Undo()
        {
            foreach (var r in _targetsForSnapping)
            {
                r.ApplyBoltsBeforeSnapping();
            }
            return true;
        }
    }
}
