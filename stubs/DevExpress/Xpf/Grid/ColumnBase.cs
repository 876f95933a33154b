// Stand-in for DevExpress.Xpf.Grid.ColumnBase (outside library not served by any registry):
// a column showing the field FieldName (or the path of Binding) of each row.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Grid
{
    public abstract class ColumnBase : FrameworkContentElement
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            nameof(Visible), typeof(bool), typeof(ColumnBase),
            new PropertyMetadata(true, (d, e) => ((ColumnBase)d).Owner?.ViewCore?.Presenter.ShowColumns()));

        public static readonly DependencyProperty IsColumnSeparatorVisibleProperty = DependencyProperty.RegisterAttached(
            "IsColumnSeparatorVisible", typeof(bool), typeof(ColumnBase), new PropertyMetadata(false));

        public string FieldName { get; set; }

        /// <summary>Binds the column to the rows instead of FieldName.</summary>
        public BindingBase Binding { get; set; }

        public object Header { get; set; }

        public DataTemplate HeaderTemplate { get; set; }

        public DataTemplate CellTemplate { get; set; }

        public DataTemplateSelector CellTemplateSelector { get; set; }

        public GridColumnWidth Width { get; set; } = GridColumnWidth.Auto;

        public bool AllowEditing { get; set; } = true;

        public bool AllowResizing { get; set; } = true;

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>The place of the column among the shown columns, or -1 when it is hidden.</summary>
        public int VisibleIndex
        {
            get
            {
                if (Owner == null || !Visible)
                    return -1;
                return Owner.ColumnsCore.Where(c => c.Visible).ToList().IndexOf(this);
            }
        }

        /// <summary>The grid or tree list the column belongs to.</summary>
        internal DataControlBase Owner { get; set; }

        public static bool GetIsColumnSeparatorVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsColumnSeparatorVisibleProperty);
        }

        public static void SetIsColumnSeparatorVisible(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnSeparatorVisibleProperty, value);
        }
    }
}
