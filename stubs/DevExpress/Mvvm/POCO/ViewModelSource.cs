// Stand-in for DevExpress.Mvvm.POCO.ViewModelSource<T> (outside library not served by any
// registry): makes a view model of type T. The vendor's generated subclass is not made here:
// the view model is a plain instance of T.
using System;

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource<T>
    {
        public static T Create()
        {
            return Activator.CreateInstance<T>();
        }
    }
}
