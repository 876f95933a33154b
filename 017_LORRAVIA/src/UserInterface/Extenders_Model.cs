/*
 * WPF control helpers. The combo box and text box subclasses apply a style loaded from a shared
 * resource dictionary and, each time their template is applied, fix their width from a popup
 * template part. ComboBoxExtensions replaces a combo box's items source without losing its
 * SelectedItem binding. DelayBindingExtension builds a binding from XAML settings and hands it to
 * DelayBinding so that updates run after a delay.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace LORRAVIA.UserInterface
{
    public class AutoSizeComboBox : ComboBox
    {
        /// <summary>
        /// Cached style: the getter loads it on first read, and any non-null value assigned through
        /// the setter is returned as-is.
        /// </summary>
        private Style style_;
        private ResourceDictionary rd_;
        public Style Style_
        {
            get
            {
                // The dictionary is built only while style_ is null; if the key is absent or is
                // not a Style, `as` leaves it null and the next read loads the dictionary again.
                if (style_ == null)
                {
                    rd_ = new ResourceDictionary();
                    Uri uri = new Uri("pack://application:,,,/ScientificComputing;component/View/ControlsStyling.xaml");
                    rd_.Source = uri;
                    style_ = rd_["LORRAVIAComboBoxStyle"] as Style;
                }
                return style_;
            }
            set
            {
                style_ = value;
            }
        }
        public AutoSizeComboBox()
        {
            // Applied in the constructor, so a Style set later in markup replaces it.
            this.Style = Style_;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The width fix is called directly here rather than from a Loaded event, which is why
            // sender and args are passed as null.
            ComboBoxEx_Loaded(null, null);
        }
        private void ComboBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.DependencyObject toggleButton =
                this.GetTemplateChild("PART_Popup");
            // Acts only when the template has a Popup named PART_Popup; otherwise the width is
            // left unchanged.
            if (toggleButton is System.Windows.Controls.Primitives.Popup popup)
            {
                FrameworkElement container = popup.Child as FrameworkElement;

                // setting the size to infinity and measuring the combox 
                // will resize the combo to the expected size
                container.Measure(
                    new Size(
                            double.PositiveInfinity,
                            double.PositiveInfinity));

                // store that size on the ComboBox.            
                this.MinWidth = container.DesiredSize.Width + 20; //The width is too small and centering it disturbs hover
                // Setting MaxWidth to the same value fixes the width; for example, a desired width
                // of 120 gives both MinWidth and MaxWidth 140.
                this.MaxWidth = this.MinWidth;
            }
        }
    }

    internal class AutoSizeTextBox : TextBox
    {
        private Style style_;
        private ResourceDictionary rd_;
        public Style Style_
        {
            get
            {
                if (style_ == null)
                {
                    rd_ = new ResourceDictionary();
                    Uri uri = new Uri("pack://application:,,,/ScientificComputing;component/view/controlsstyling.xaml");
                    rd_.Source = uri;
                    style_ = rd_["LORRAVIAValidatedTextBox"] as Style;
                }
                return style_;
            }
            set
            {
                style_ = value;
            }
        }
        public AutoSizeTextBox()
        {
            this.Style = Style_;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBoxEx_Loaded(null, null);
        }
        private void TextBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.DependencyObject toggleButton =
                this.GetTemplateChild("PART_Popup");
            if(toggleButton is System.Windows.Controls.Primitives.Popup popup)
            {
                FrameworkElement container = popup.Child as FrameworkElement;

                container.Measure(
                    new Size(
                            double.PositiveInfinity,
                            double.PositiveInfinity));

                // The width is pinned to the text box's current ActualWidth, with MinWidth and
                // MaxWidth equal so that it neither grows nor shrinks afterwards.
                this.MinWidth = this.ActualWidth;
                this.MaxWidth = this.MinWidth;
            }
        }
    }

    public class ComboBoxExtensions
    {
        /// <summary>
        /// Attached property that is set in place of ItemsSource; its change callback performs the
        /// actual assignment.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached("ItemsSource", typeof(object), typeof(ComboBoxExtensions),
                                                new PropertyMetadata(null, OnItemsSourceChanged));

        public static object GetItemsSource(DependencyObject obj)
        {
            return obj.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject obj, object value)
        {
            obj.SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// The SelectedItem binding is detached while ItemsSource is replaced and then re-created
        /// from the same Binding, so selection changes caused by the swap are not written to the
        /// bound source.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is ComboBox comboBox)
            {
                var selectedItemBinding = comboBox.GetBindingExpression(Selector.SelectedItemProperty);

                BindingOperations.ClearBinding(comboBox, Selector.SelectedItemProperty);
                // A null new value clears the items; a non-null value that is not IEnumerable
                // throws InvalidCastException.
                comboBox.ItemsSource = (System.Collections.IEnumerable)args.NewValue;
                if (selectedItemBinding != null)
                {
                    // Re-applying ParentBinding makes the combo box read the selection from the
                    // source again, against the new items.
                    BindingOperations.SetBinding(comboBox, Selector.SelectedItemProperty, selectedItemBinding.ParentBinding);
                }
            }
        }
    }

    [MarkupExtensionReturnType(typeof(object))]
    public class DelayBindingExtension : MarkupExtension
    {
        public DelayBindingExtension() : this(null) { }

        public DelayBindingExtension(PropertyPath path)
        {
            this.Path = path;
            // Without an explicit Delay in markup, updates wait half a second.
            this.Delay = 0.5d;
        }

        [ConstructorArgument("path")]
        public PropertyPath Path { get; set; }

        // Properties forwarded to Binding

        public IValueConverter Converter { get; set; }
        [TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))]
        public System.Globalization.CultureInfo ConverterCulture { get; set; }
        public object ConverterParameter { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public object Source { get; set; }
        public bool ValidatesOnDataErrors { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        public string StringFormat { get; set; }
        /// <summary>
        /// Given in seconds and converted with TimeSpan.FromSeconds, so 0.25 means 250 ms.
        /// </summary>
        public double Delay { get; set; }

        public EventHandler PostProcessEventHandler { get; set; }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (provideValueTarget != null)
            {
                DependencyObject dependencyObject = provideValueTarget.TargetObject as DependencyObject;
                DependencyProperty dependencyProperty = provideValueTarget.TargetProperty as DependencyProperty;

                // A target that is a plain CLR property rather than a DependencyProperty cannot
                // hold the binding, so markup used there fails when it loads.
                if(dependencyProperty == null)
                {
                    //This method only supports setting it to a dependency property on 
                    //a dependency property
                    throw new NotSupportedException(String.Format("The property '{0}' on target '{1}' is not valid for a DelayBinding. The DelayBinding target must be a DependencyObject, and the target property must be a DependencyProperty.", provideValueTarget.TargetProperty, provideValueTarget.TargetObject));
                }
                // When the target object is not a DependencyObject yet, for example while inside a
                // template, returning the extension itself lets WPF evaluate it again later for
                // the real target.
                if (dependencyObject == null)
                {
                    return this;
                }

                Binding binding = null;
                // Controls implementing IBindingSettingControl build their own binding, always in
                // TwoWay mode with an Explicit update trigger, so the source is written only when
                // the delay logic pushes it.
                if (dependencyObject is IBindingSettingControl bindingSettingControl)
                {
                    binding = bindingSettingControl.CreateBindingForControl(Path, Converter, ConverterCulture, ConverterParameter,
                                                            ElementName, RelativeSource, Source, false, false,
                                                            StringFormat, BindingMode.TwoWay,
                                                            UpdateSourceTrigger.Explicit, false);
                }
                else
                {
                    // In this path, mode and update trigger keep the Binding defaults; only the
                    // forwarded settings are copied.
                    binding = new Binding();

                    binding.Path = Path;
                    binding.Converter = Converter;
                    binding.ConverterCulture = ConverterCulture;
                    binding.ConverterParameter = ConverterParameter;

                    // ElementName, RelativeSource and Source are each assigned only when set,
                    // because WPF allows one source kind per binding and throws when a second is
                    // set.
                    if (ElementName != null)
                    {
                        binding.ElementName = ElementName;
                    }
                    if (RelativeSource != null)
                    {
                        binding.RelativeSource = RelativeSource;
                    }
                    if (Source != null)
                    {
                        binding.Source = Source;
                    }
                    binding.ValidatesOnDataErrors = ValidatesOnDataErrors;
                    binding.ValidatesOnExceptions = ValidatesOnExceptions;
                    binding.StringFormat = StringFormat;
                }

                // Whatever DelayBinding.SetBinding returns becomes the value this markup gives the
                // property.
                return DelayBinding.SetBinding(dependencyObject, dependencyProperty, TimeSpan.FromSeconds(Delay), binding, PostProcessEventHandler);
            }
            return null;
        }
    }

}
