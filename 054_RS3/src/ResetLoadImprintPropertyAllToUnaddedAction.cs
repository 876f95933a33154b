/*
 * Undoable action that marks every load imprint property in the project as not added. It saves
 * each property's previous IsAdded value by UID so Undo can restore it.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using RS3;

namespace RS3
{
    public class ResetLoadImprintPropertyAllToUnaddedAction : LORRAVIA.UndoableAction
    {
        readonly RS3Project _proj;
        readonly Dictionary<string, bool> _prevAddConditions = new Dictionary<string, bool>();

        public ResetLoadImprintPropertyAllToUnaddedAction(IStagedProject project)
            : base("Reset all to un-added")
        {
            var rs3project = project as RS3Project;
            // An unsuitable project fails here at construction rather than in Do: either it is not
            // an RS3Project or it has no load imprint properties list.
            if (rs3project == null || rs3project.PropertyFunctions?.LoadImprintProperties == null)
            {
                throw new Exception("Project is not a valid RS3Project for resetting all to un-added");
            }

            _proj = rs3project;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            // Cleared first so that each Do, including a redo, records the state at that moment.
            // Add throws if two items share a UID.
            _prevAddConditions.Clear();
            foreach (var item in _proj.PropertyFunctions.LoadImprintProperties)
            {
                _prevAddConditions.Add(item.UID, item.IsAdded);
                item.IsAdded = false;
            }
            return true;
        }

        public override bool Undo()
        {
            foreach (var item in _proj.PropertyFunctions.LoadImprintProperties)
            {
                bool isadded;
                // Items that were not present when Do ran have no saved entry and keep their
                // current value.
                if (_prevAddConditions.TryGetValue(item.UID, out isadded))
                {
                    item.IsAdded = isadded;
                }
            }
            return true;
        }
    }
}
