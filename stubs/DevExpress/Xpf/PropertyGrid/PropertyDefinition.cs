// Stand-in for DevExpress.Xpf.PropertyGrid.PropertyDefinition (outside library not served by any
// registry): names by Path the property of the grid's object that a row edits, and may give the
// template of the row's editor, whose DataContext is the row's RowData.
using System.Windows;

namespace DevExpress.Xpf.PropertyGrid
{
    public class PropertyDefinition : FrameworkElement
    {
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            nameof(Path), typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public DataTemplate CellTemplate { get; set; }
    }
}
