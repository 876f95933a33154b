using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// The grid a property generator fills (LORRAVIAPropertyGenerator.GenerateDataGrid): one row
    /// for each displayed property, its name and its value, the value edited as text. The rows are
    /// the control's data context.
    /// </summary>
    public class LORRAVIAGeneratingPropertyGrid : UserControl
    {
        private readonly DataGrid _grid;

        public LORRAVIAGeneratingPropertyGrid()
        {
            _grid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionMode = DataGridSelectionMode.Single,
            };
            _grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            _grid.Columns.Add(new DataGridTextColumn
            {
                Header = "Property",
                Binding = new Binding(nameof(DataGridDisplayProperty.Name)) { Mode = BindingMode.OneWay },
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            });
            _grid.Columns.Add(new DataGridTextColumn
            {
                Header = "Value",
                Binding = new Binding(nameof(DataGridDisplayProperty.Value)) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            });
            // Rows of read-only properties cannot be edited.
            var rowStyle = new Style(typeof(DataGridRow));
            rowStyle.Setters.Add(new Setter(UIElement.IsEnabledProperty, new Binding(nameof(DataGridDisplayProperty.IsReadOnly)) { Converter = new InverseBooleanConverter() }));
            _grid.RowStyle = rowStyle;
            Content = _grid;
        }

        /// <summary>
        /// Whether the column headers show.
        /// </summary>
        public bool HeadersVisibility
        {
            get { return _grid.HeadersVisibility != DataGridHeadersVisibility.None; }
            set { _grid.HeadersVisibility = value ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None; }
        }

        private class InverseBooleanConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return !(value is bool b && b);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return !(value is bool b && b);
            }
        }
    }
}
