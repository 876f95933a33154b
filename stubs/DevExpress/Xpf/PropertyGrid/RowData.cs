// Stand-in for DevExpress.Xpf.PropertyGrid.RowData (outside library not served by any registry):
// a row of a property grid and the value it edits; the grid binds Value to the property.
using System.Windows;

namespace DevExpress.Xpf.PropertyGrid
{
    public class RowData : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(RowData),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The path of the edited property from the grid's object, e.g. "Owner.Property".</summary>
        public string FullPath { get; set; }
    }
}
