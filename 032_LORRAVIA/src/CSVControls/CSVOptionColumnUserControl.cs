/*
 * Builds the view of the CSV option step in code: a wrapped prompt, a file box with a browse
 * button, and a list of options. Every binding names a property of the DataContext, so the outer
 * controls read a CSVOptionColumnVM. Each option row reads its CSVImportOption item, and each
 * nested column box reads a CSVImportOptionColumn item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// The view of a CSVOptionColumnVM: the prompt, the file with a browse button, and a tick box
    /// for each option with tick boxes for its columns below it.
    /// </summary>
    public class CSVOptionColumnUserControl : UserControl
    {
        public CSVOptionColumnUserControl()
        {
            var prompt = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2) };
            prompt.SetBinding(TextBlock.TextProperty, new Binding(nameof(CSVOptionColumnVM.Prompt)));

            var fileBox = new TextBox { MinWidth = 300, Margin = new Thickness(2) };
            fileBox.SetBinding(TextBox.TextProperty, new Binding(nameof(CSVOptionColumnVM.SelectedFilename)));
            var browseButton = new Button { Content = "Browse...", Margin = new Thickness(2) };
            browseButton.SetBinding(Button.CommandProperty, new Binding(nameof(CSVOptionColumnVM.BrowseCommand)));
            var filePanel = new DockPanel();
            // A DockPanel fills its remaining space with the last child added, so the button is
            // added first and docked right, and the text box added after it takes the rest of the
            // width.
            DockPanel.SetDock(browseButton, Dock.Right);
            filePanel.Children.Add(browseButton);
            filePanel.Children.Add(fileBox);

            var options = new ItemsControl { ItemTemplate = CreateOptionTemplate(), Margin = new Thickness(2) };
            options.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(CSVOptionColumnVM.Options)));

            var panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(prompt);
            panel.Children.Add(filePanel);
            panel.Children.Add(options);
            Content = panel;
        }

        private static DataTemplate CreateOptionTemplate()
        {
            var optionBox = new FrameworkElementFactory(typeof(CheckBox));
            optionBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(CSVImportOption.Name)));
            // ToggleButton.IsChecked binds two-way by default, so ticking an option writes
            // IsSelected back to the item.
            optionBox.SetBinding(ToggleButtonIsCheckedProperty, new Binding(nameof(CSVImportOption.IsSelected)));
            // When IsSelectable is false the option's box is greyed out and cannot be ticked.
            optionBox.SetBinding(IsEnabledProperty, new Binding(nameof(CSVImportOption.IsSelectable)));

            var columnBox = new FrameworkElementFactory(typeof(CheckBox));
            columnBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(CSVImportOptionColumn.OptionName)));
            columnBox.SetBinding(ToggleButtonIsCheckedProperty, new Binding(nameof(CSVImportOptionColumn.IsSelected)));
            columnBox.SetBinding(IsEnabledProperty, new Binding(nameof(CSVImportOptionColumn.IsEnabled)));
            var columns = new FrameworkElementFactory(typeof(ItemsControl));
            // The left margin of 20 indents the column boxes under their option's box.
            columns.SetValue(MarginProperty, new Thickness(20, 0, 0, 4));
            // The inner template gives each column of the option its own check box.
            columns.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = columnBox });
            columns.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(CSVImportOption.Columns)));

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.AppendChild(optionBox);
            panel.AppendChild(columns);
            return new DataTemplate { VisualTree = panel };
        }

        /// <summary>
        /// CheckBox inherits this property from ToggleButton, so it carries the tick state of both
        /// kinds of box.
        /// </summary>
        private static DependencyProperty ToggleButtonIsCheckedProperty => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
    }
}
