namespace OperationFrameworkWPF.Common
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base class for view models, implementing INotifyPropertyChanged.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed (automatically populated).</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Sets the specified field to the new value if it differs, and raises PropertyChanged.
        /// </summary>
        /// <typeparam name="T">Type of the field.</typeparam>
        /// <param name="field">Reference to the backing field.</param>
        /// <param name="value">New value to set.</param>
        /// <param name="property">Property name (automatically populated).</param>
        protected void _set_field_and_notify_if_changed<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            // Skips the notification when the value is equal according to the default comparer.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            this.NotifyPropertyChanged(property);
        }

        /// <summary>
        /// Sets the specified backing field to the given value and notifies of property change.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="valueToUse">Value to set.</param>
        /// <param name="backingField">Reference to the backing field.</param>
        /// <param name="propertyName">Property name (automatically populated).</param>
        protected void SetAndNotifyPropertyChanged<T>(T valueToUse, ref T backingField, [CallerMemberName] string propertyName = null)
        {
            // Unlike the helper above, this always assigns and notifies, even when the value is
            // unchanged.
            backingField = valueToUse;
            this.NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Event raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for all properties.
        /// </summary>
        protected void NotifyAllPropertiesChanged() => this.NotifyPropertyChanged(string.Empty);
    }
}
