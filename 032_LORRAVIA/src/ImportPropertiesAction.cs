using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Imports properties, asking the user which duplicates should replace existing ones;
    /// subclasses hook in through PostDo and PostUndo.
    /// </summary>
    public abstract class ImportPropertiesAction : UndoableAction
    {
        protected IList<IPropertyForImport> _added;
        protected IList<IPropertyForImport> _replaced;
        protected IList<IPropertyForImport> _to_override;
        protected IList<IPropertyForImport> _props;

        protected ImportPropertiesAction(string filename, IList<IPropertyForImport> props) : base($"Import Properties from {filename}")
        {
            _props = props ?? throw new ArgumentNullException("props cannot be null");
        }

        public sealed override bool Do()
        {
            // This is a lazy query over _props, so it must be used before _props is reassigned
            // below or it would filter the new list.
            IEnumerable<IPropertyForImport> duplicated_props = _props.WhereInstanced().Where(prop => prop.IsPropertyDuplicated);
            if (duplicated_props.Any())
            {
                IEnumerable<IPropertyForImport> props;
                // If the dialog is cancelled, nothing is added or replaced and PostDo is not run.
                if (!find_props_to_override(out props))
                {
                    return false; // cancelled from duplication info window, don't continue with limit state import
                }
                _to_override = props.ToList();
            }

            if (_to_override != null && _to_override.Any())
            {
                // Only overrides that report success are kept, so Undo restores just those.
                _replaced = _to_override.Where(prop => prop.OverrideExisting()).ToArray();
            }

            // Duplicates are excluded from plain adding whether or not the user chose to override
            // them, so a skipped duplicate is never added twice.
            _props = _props.Except(duplicated_props).ToList();

            _added = _props.Where(prop => prop.AddThisProperty()).ToArray();

            PostDo();
            return true;
        }

        public sealed override bool Undo()
        {
            // Null entries count as failures, and an import that never ran counts as nothing to
            // undo.
            bool removed = (_added ?? Enumerable.Empty<IPropertyForImport>()).All(prop =>  prop?.RemoveThisProperty() == true);
            bool restored = (_replaced ?? Enumerable.Empty<IPropertyForImport>()).All(prop =>  prop?.RestoreToOld() == true);
            PostUndo();
            return removed && restored;
        }

        protected bool find_props_to_override(out IEnumerable<IPropertyForImport> props)
        {
            List<IPropertyForImport> duplicated_props = _props.Where(prop => prop.IsPropertyDuplicated).ToList();

            ImportDuplicatePropertiesInfoViewModel vm = new ImportDuplicatePropertiesInfoViewModel(duplicated_props);

            ImportDuplicatePropertiesInfoWindow diag = new ImportDuplicatePropertiesInfoWindow(vm);

            props = Enumerable.Empty<IPropertyForImport>();

            diag.ShowDialog();
            if (diag.ModelessResult)
            {
                List<IPropertyForImport> dup_props_to_override = new List<IPropertyForImport>();
                foreach (var prop in vm.OverrideTreeItems)
                {
                    foreach (var item in prop.OverrideItems.Where(m => m.Override).ToList())
                    {
                        // one comparison statement to look for the prop to add is not enough, as for prop on different type, it might have a same Item ID
                        var matched = duplicated_props.FirstOrDefault(p =>  // untill very last moment the program can't locate the limt state, thus call the getIntemID()
                            p.GetPropertyID() == item.ID &&
                            p.GetPropertyDisplayNameOfType() == prop.PropertyName);

                        if (matched != null) // just to make sure
                        {
                            dup_props_to_override.Add(matched);
                        }
                    }
                }

                props = dup_props_to_override;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Do something after the main "Do" has been done
        /// </summary>
        protected virtual void PostDo()
        {
        }

        /// <summary>
        /// Do something after the main "Undo" has been done
        /// </summary>
        protected virtual void PostUndo()
        {
        }
    }
}
