using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// The view of a CSVImporterConstructor: its delimiter, start row and column editor above the
    /// preview grid, with OK and Cancel when shown as a dialog.
    /// </summary>
    public class CSVImporterUserControl : UserControl
    {
        private readonly StackPanel _buttons;

        public CSVImporterUserControl()
        {
            var parserHost = new ContentControl();
            parserHost.SetBinding(ContentProperty, new Binding(nameof(CSVImporterConstructor.ParserControl)));

            var gridHost = new ContentControl { Height = 300, Margin = new Thickness(0, 5, 0, 5) };
            gridHost.SetBinding(ContentProperty, new Binding(nameof(CSVImporterConstructor.GridControl)));

            var okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(2) };
            okButton.SetBinding(Button.CommandProperty, new Binding(nameof(CSVImporterConstructor.OkayCommand)));
            var cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(2) };
            cancelButton.SetBinding(Button.CommandProperty, new Binding(nameof(CSVImporterConstructor.CancelCommand)));
            _buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            _buttons.Children.Add(okButton);
            _buttons.Children.Add(cancelButton);

            var panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(parserHost);
            panel.Children.Add(gridHost);
            panel.Children.Add(_buttons);
            Content = panel;

            // The controls are built the first time the importer is shown.
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is CSVImporterConstructor importer && importer.ParserControl == null)
                {
                    importer.RecreateWindow();
                }
            };
        }

        /// <summary>
        /// False inside a wizard page, which has its own buttons.
        /// </summary>
        public bool ShowDialogButtons
        {
            get => _buttons.Visibility == Visibility.Visible;
            set => _buttons.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
