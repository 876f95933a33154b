using System.Windows.Data;

namespace LORRAVIA.Core
{
    /// <summary>
    /// Shared converter instances for XAML pages, read with
    /// {x:Static converters:Converter.BooleanToVisibilityConverter}.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// True shows the element, false collapses it.
        /// </summary>
        public static readonly IValueConverter BooleanToVisibilityConverter = new System.Windows.Controls.BooleanToVisibilityConverter();
    }
}
