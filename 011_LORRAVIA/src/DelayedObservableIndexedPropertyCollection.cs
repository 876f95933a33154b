/*
 * Combines the delayed observable property collection base with the indexed item collection
 * interface, adding no members of its own.
 */
using System.Diagnostics.Contracts;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows.Threading;

namespace LORRAVIA
{
    public class DelayedObservableIndexedPropertyCollection<T> : DelayedObservablePropertyCollection<T>, IObservableIndexedItemCollection where T : INotifyPropertyChanged
    {
    }
}
