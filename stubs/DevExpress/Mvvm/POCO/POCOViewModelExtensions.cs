// Stand-in for DevExpress.Mvvm.POCO.POCOViewModelExtensions (outside library not served by any
// registry): keeps the parent view model of a view model.
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm.POCO
{
    public static class POCOViewModelExtensions
    {
        private static readonly ConditionalWeakTable<object, object> Parents = new ConditionalWeakTable<object, object>();

        public static void SetParentViewModel(this object viewModel, object parentViewModel)
        {
            Parents.Remove(viewModel);
            if (parentViewModel != null)
                Parents.Add(viewModel, parentViewModel);
        }

        /// <summary>The parent set with SetParentViewModel, or null when there is none of type T.</summary>
        public static T GetParentViewModel<T>(this object viewModel) where T : class
        {
            object parent;
            return Parents.TryGetValue(viewModel, out parent) ? parent as T : null;
        }
    }
}
