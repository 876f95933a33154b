// Stand-in for DevExpress.Mvvm.Native.EnumerableExtensions (outside library not served by any
// registry): runs an action on each item of a sequence; copies a sequence into an observable collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DevExpress.Mvvm.Native
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>A new observable collection holding the items of the sequence, in order.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
