using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace LORRAVIA
{
    /// <summary>
    /// One row of a generated property grid: a property (marked with DisplayProperty) of an object
    /// of a property tree, shown under its display name and edited as text. Each change of value
    /// calls the generator's regeneration action, so rows that depend on it are rebuilt.
    /// </summary>
    public class DataGridDisplayProperty : INotifyPropertyChanged
    {
        /// <summary>
        /// The property of PropertyClass the row shows.
        /// </summary>
        protected PropertyInfo _property;

        /// <summary>
        /// Called after the value has changed.
        /// </summary>
        protected Action _regenerationAction;

        public DataGridDisplayProperty(IRFCProperty propertyClass, string name, PropertyInfo pi, Action regenerationAction)
        {
            PropertyClass = propertyClass;
            Name = name;
            _property = pi;
            _regenerationAction = regenerationAction;
        }

        /// <summary>
        /// The object whose property the row shows.
        /// </summary>
        public IRFCProperty PropertyClass { get; private set; }

        /// <summary>
        /// The display name of the property.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Whether the value can be edited.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _property == null || !_property.CanWrite; }
        }

        /// <summary>
        /// The value as text, as the grid shows and edits it.
        /// </summary>
        public string Value
        {
            get { return GetString(); }
            set { SetString(value); }
        }

        /// <summary>
        /// The value as shown in grids: empty for none, enumerations by their description,
        /// numbers with up to 6 significant digits.
        /// </summary>
        public virtual string GetString()
        {
            return LORRAVIAPropertyGenerator.GetValueStringForNode(_property, PropertyClass);
        }

        /// <summary>
        /// Sets the value from text through the converter of the property's type; text that does
        /// not convert, or a read-only property, leaves the value as it was.
        /// </summary>
        public virtual void SetString(string newValue)
        {
            if (IsReadOnly)
            {
                return;
            }
            object value;
            try
            {
                value = TypeDescriptor.GetConverter(_property.PropertyType).ConvertFromString(null, CultureInfo.CurrentCulture, newValue);
            }
            catch (Exception)
            {
                return;
            }
            _property.SetValue(PropertyClass, value);
            CommonPostProcessValueChanged();
        }

        /// <summary>
        /// Tells the grid that the shown value has changed.
        /// </summary>
        public virtual void NotifyChange()
        {
            NotifyPropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Run after every change of value: the row shows the new value and the generator's
        /// regeneration action is called.
        /// </summary>
        protected void CommonPostProcessValueChanged()
        {
            NotifyChange();
            _regenerationAction?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
