/*
 * Wraps one imported function so it can be added to, or swapped into, a shared observable
 * collection, matching entries by UUID. The constructor looks up a same-UUID entry once, and that
 * result decides whether add, override and restore act. Overriding keeps a clone of the replaced
 * entry, so RestoreToOld can put it back at the imported function's position; it needs
 * OverrideExisting to run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace LORRAVIA
{
    public class FunctionDataImportableProperty<T> : IPropertyForImport where T : FunctionData
    {
        private ObservableCollection<T> _col;
        private T _function;
        private T _original_function;
        private T _existing;

        public FunctionDataImportableProperty(T func, ObservableCollection<T> col)
        {
            _function = func;
            // Duplicate status is fixed here, so items added to the collection later do not change
            // it.
            _existing = col.FirstOrDefault(p => p.UUID == _function.UUID);
            _col = col;
        }

        public bool IsPropertyDuplicated
        {
            get { return _existing != default(T); }

        }

        public bool AddThisProperty()
        {
            if (!IsPropertyDuplicated)
            {
                _col.Add(_function);
            }
            return !IsPropertyDuplicated;
        }

        public bool OverrideExisting()
        {
            if (IsPropertyDuplicated)
            {
                _original_function = (T)_existing.clone();
                var idx = _col.IndexOf(_existing);
                // Replacing by index keeps the entry's position in the collection.
                _col[idx] = _function;
            }
            return IsPropertyDuplicated;
        }

        public bool RemoveThisProperty()
        {
            // After an override, the entry found here is the imported function itself.
            var i = _col.FirstOrDefault(f => f.UUID == _function.UUID);
            if (i != null)
            {
                _col.Remove(i);
            }
            return i != null;
        }

        public bool RestoreToOld()
        {
            if (IsPropertyDuplicated)
            {
                var idx = _col.OfType<T>().ToList().IndexOf(_function);
                _col[idx] = _original_function;
            }
            return IsPropertyDuplicated;
        }

        public string GetPropertyDisplayNameOfType()
        {
            return (_function as IImportableProperty)?.DisplayNameOfType;
        }

        public string GetPropertyID()
        {
            return _function.UUID;
        }

        public string GetPropertyName()
        {
            return _function.Name;
        }
    }
}
