// Stand-in for DevExpress.Xpf.PropertyGrid.PropertyGridControl (outside library not served by any
// registry): a row for each item of PropertyDefinitionsSource, made from the PropertyDefinition of
// the template PropertyDefinitionTemplateSelector picks for the item (the item is the
// definition's DataContext). A row shows the DisplayName of the SelectedObject property the
// definition's Path names and an editor bound to it: the definition's CellTemplate over the row's
// RowData, else a text for a read-only property, a check box for bool, a list of the values for
// an enum and a text box for the rest, which shows the object's IDataErrorInfo error. The rows
// are made again when the object, the definitions or their list change.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevExpress.Xpf.PropertyGrid
{
    public class PropertyGridControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = Register(nameof(SelectedObject), typeof(object));

        public static readonly DependencyProperty PropertyDefinitionsSourceProperty = Register(nameof(PropertyDefinitionsSource), typeof(IEnumerable));

        public static readonly DependencyProperty PropertyDefinitionTemplateSelectorProperty = Register(nameof(PropertyDefinitionTemplateSelector), typeof(DataTemplateSelector));

        private INotifyCollectionChanged _observed;

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public IEnumerable PropertyDefinitionsSource
        {
            get { return (IEnumerable)GetValue(PropertyDefinitionsSourceProperty); }
            set { SetValue(PropertyDefinitionsSourceProperty, value); }
        }

        public DataTemplateSelector PropertyDefinitionTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(PropertyDefinitionTemplateSelectorProperty); }
            set { SetValue(PropertyDefinitionTemplateSelectorProperty, value); }
        }

        private static DependencyProperty Register(string name, Type type)
        {
            return DependencyProperty.Register(name, type, typeof(PropertyGridControl),
                new PropertyMetadata(null, (d, e) => ((PropertyGridControl)d).OnSourceChanged()));
        }

        private void OnSourceChanged()
        {
            if (_observed != null)
                _observed.CollectionChanged -= OnDefinitionsChanged;
            _observed = PropertyDefinitionsSource as INotifyCollectionChanged;
            if (_observed != null)
                _observed.CollectionChanged += OnDefinitionsChanged;
            ShowRows();
        }

        private void OnDefinitionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowRows();
        }

        private void ShowRows()
        {
            Items.Clear();
            if (SelectedObject == null || PropertyDefinitionsSource == null)
                return;
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(SelectedObject);
            foreach (object item in PropertyDefinitionsSource)
            {
                var definition = PropertyDefinitionTemplateSelector?.SelectTemplate(item, this)?.LoadContent() as PropertyDefinition;
                if (definition == null)
                    continue;
                definition.DataContext = item;
                // WPF attaches the template's {Binding} of a definition with no parent only at its
                // later data-binding pass, so Path is still null here: its binding is set again
                // with the item as Source, which WPF evaluates at once.
                Binding pathBinding = BindingOperations.GetBinding(definition, PropertyDefinition.PathProperty);
                if (pathBinding != null)
                    BindingOperations.SetBinding(definition, PropertyDefinition.PathProperty, new Binding { Path = pathBinding.Path, Source = item });
                PropertyDescriptor property = definition.Path == null ? null : properties[definition.Path];
                if (property != null)
                    Items.Add(MakeRow(definition, property));
            }
        }

        private UIElement MakeRow(PropertyDefinition definition, PropertyDescriptor property)
        {
            var label = new TextBlock { Text = property.DisplayName, Width = 150, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(label, Dock.Left);
            var row = new DockPanel();
            row.Children.Add(label);
            row.Children.Add(MakeEditor(definition, property));
            return row;
        }

        private FrameworkElement MakeEditor(PropertyDefinition definition, PropertyDescriptor property)
        {
            var binding = new Binding(property.Name)
            {
                Source = SelectedObject,
                Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnDataErrors = true
            };
            if (definition.CellTemplate != null)
            {
                var data = new RowData { FullPath = property.Name };
                BindingOperations.SetBinding(data, RowData.ValueProperty, binding);
                return new ContentPresenter { Content = data, ContentTemplate = definition.CellTemplate };
            }

            FrameworkElement editor;
            DependencyProperty target;
            Type type = property.PropertyType;
            if (property.IsReadOnly)
            {
                editor = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                target = TextBlock.TextProperty;
            }
            else if (type == typeof(bool))
            {
                editor = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                target = ToggleButton.IsCheckedProperty;
            }
            else if (type.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(type) };
                target = Selector.SelectedItemProperty;
            }
            else
            {
                editor = new TextBox();
                target = TextBox.TextProperty;
            }
            editor.Margin = new Thickness(2);
            editor.SetBinding(target, binding);
            return editor;
        }
    }
}
