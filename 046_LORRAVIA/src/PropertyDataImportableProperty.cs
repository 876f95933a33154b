/*
 * Wraps one PropertyData being imported into a project and carries out the chosen action: add it,
 * overwrite a property with the same ID, undo that overwrite, or remove it. Whether a duplicate
 * exists is decided once, at construction, by searching the collection view for a matching ID.
 */
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public class PropertyDataImportableProperty : IPropertyForImport
    {
        public PropertyDataImportableProperty(CAD3DProject proj, PropertyData prop, ICollectionView col)
        {
            _proj = proj;
            _prop = prop;
            _existing = col.OfType<PropertyData>().FirstOrDefault(p => p.ID == _prop.ID);
            _col = col;
        }

        public bool IsPropertyDuplicated { get { return _existing != null; } }
        public bool AddThisProperty()
        {
            if (!IsPropertyDuplicated)
            {
                _proj.AddPropertyData(_prop);
            }
            return !IsPropertyDuplicated;
        }
        /// <summary>
        /// Clones the existing property before overwriting it, so RestoreToOld can put it back
        /// later. RestoreToOld relies on this method having run first, because _original_prop is
        /// set only here.
        /// </summary>
        public bool OverrideExisting()
        {
            if (IsPropertyDuplicated)
            {
                _original_prop =(PropertyData) _existing.Clone();
                _proj.UpdatePropertyData(_prop);
            }
            return IsPropertyDuplicated;
        }
        /// <summary>
        /// Searches the collection again instead of using _existing, so it also finds a property
        /// that AddThisProperty added after construction.
        /// </summary>
        public bool RemoveThisProperty()
        {
            PropertyData existing = _col.OfType<PropertyData>().FirstOrDefault(p => p.ID == _prop.ID);
            if (existing != null)
            {
                _proj.RemovePropertyData(existing);
            }
            return existing != null;
        }
        public bool RestoreToOld()
        {
            if (IsPropertyDuplicated)
            {
                _proj.UpdatePropertyData(_original_prop);
                return true;
            }
            return false;
        }

        public string GetPropertyDisplayNameOfType()
        {
            IImportableProperty imp = _prop as IImportableProperty;
            if(imp != null)
            {
                return imp.DisplayNameOfType;
            }
            return null;
        }
        public string GetPropertyID()
        {
            return _prop.ID;
        }
        public string GetPropertyName()
        {
            return _prop.Name;
        }
        public PropertyData GetPropertyToImport()
        {
            return _prop;
        }

        private ICollectionView _col;
        private PropertyData _prop;
        private PropertyData _original_prop;
        private CAD3DProject _proj;
        private PropertyData _existing;
    }
}
