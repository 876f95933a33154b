// Stand-in for Milarex.Libraries.BindingSupport.AutoNotifyPropertyChangeAttribute (licence vendor's
// binding library, not served by any registry): marks a property whose changes its class reports
// through INotifyPropertyChanged.
using System;

namespace Milarex.Libraries.BindingSupport
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class AutoNotifyPropertyChangeAttribute : Attribute
    {
    }
}
