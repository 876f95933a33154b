// Stand-in for DevExpress.Mvvm.Native.EnumerableExtensions (outside library not served by any
// registry): runs an action on each item of a sequence.
using System;
using System.Collections.Generic;

namespace DevExpress.Mvvm.Native
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
