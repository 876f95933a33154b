/*
 * Base class that raises PropertyChanged for derived view models. NotifyPropertyChanged and
 * OnPropertyChanged behave alike, taking the caller's member name when no name is passed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORRAVIA.GenericViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Skips both the assignment and the notification when the new value equals the current one
        /// under the default equality comparer, so setting 5 over 5 raises nothing.
        /// </summary>
        protected void _set_field_and_notify_if_changed<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            this.NotifyPropertyChanged(property);
        }


        /// <summary>
        /// Unlike the method above, this always assigns and notifies, even when the value is
        /// unchanged.
        /// </summary>
        protected void SetAndNotifyPropertyChanged<T>(T valueToUse, ref T backingField, [CallerMemberName] string propertyName = null)
        {
            backingField = valueToUse;
            NotifyPropertyChanged(propertyName);
        }

        protected ViewModelBase()
        {
           
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // call this method when all the properties may have changed
        protected void NotifyAllPropertiesChanged()
        {
            // An empty property name tells WPF bindings to refresh every property of this object.
            NotifyPropertyChanged(string.Empty);
        }
    }
}
