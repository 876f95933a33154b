// Stand-in for DevExpress.Mvvm.UI.LayoutTreeHelper (outside library not served by any registry):
// walks the visual tree upward from an element.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        /// <summary>
        /// The element itself, then each visual (or, for content elements, logical) parent up to the
        /// root, stopping before <paramref name="stopAt"/> when it is met.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child, DependencyObject stopAt = null)
        {
            for (DependencyObject current = child; current != null && current != stopAt; current = GetParent(current))
            {
                yield return current;
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element);
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
