/*
 * A text box that takes over its own Text binding. It copies the binding it was given, adds a
 * converter that turns text with units into OutputUnit and a validation rule that also checks
 * Range, and applies the copy. The copy is made once on Loaded. It is made again whenever Range,
 * BackingClass, OutputUnit or ExpectedUnitType is set through its property wrapper, because the
 * converter and rule capture those values when built. CreateBindingForControl builds such a
 * binding from parts for callers that set bindings in code. Pressing Enter moves focus away from
 * the box.
 */
using LORRAVIA.Unit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LORRAVIA.UserInterface
{
    public class UnitConvertingRangedValidatedTextBox : TextBox, IBindingSettingControl
    {
        public string Range
        {
            get { return (string)GetValue(RangeProperty); }
            // Only assignments through this wrapper rebuild the Text binding; XAML and bindings
            // set the dependency property directly and skip this code.
            set
            {
                SetValue(RangeProperty, value);
                // Rebuilds only when a Text binding exists; before Loaded the rebuild is skipped
                // by the _bindingCreated check.
                Binding binding = BindingOperations.GetBinding(this, TextProperty);
                if (binding != null)
                {
                    RebuildBinding(binding);
                }
            }
        }
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(string), typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata("(-inf,inf)"));

        public object BackingClass
        {
            get { return GetValue(BackingClassProperty); }
            set
            {
                SetValue(BackingClassProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextProperty);
                if (binding != null)
                {
                    RebuildBinding(binding);
                }
            }
        }
        public static readonly DependencyProperty BackingClassProperty =
            DependencyProperty.Register("BackingClass", typeof(object), typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata(null));

        public string OutputUnit
        {
            get { return (string)GetValue(OutputUnitProperty); }
            set
            {
                SetValue(OutputUnitProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextProperty);
                if (binding != null)
                {
                    RebuildBinding(binding);
                }
            }
        }
        public static readonly DependencyProperty OutputUnitProperty =
            DependencyProperty.Register("OutputUnit", typeof(string), typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata(""));

        public UnitType ExpectedUnitType
        {
            get { return (UnitType)GetValue(ExpectedUnitTypeProperty); }
            set
            {
                SetValue(ExpectedUnitTypeProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextProperty);
                if (binding != null)
                {
                    RebuildBinding(binding);
                }
            }
        }
        public static readonly DependencyProperty ExpectedUnitTypeProperty =
            DependencyProperty.Register("ExpectedUnitType", typeof(UnitType), typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// False until Loaded or CreateBindingForControl runs. RebuildBinding does nothing while it
        /// is false, so property sets made before loading are picked up by the single rebuild in
        /// Loaded instead.
        /// </summary>
        protected bool _bindingCreated = false;

        BindingExpression _Expression;
        /// <summary>
        /// Read once in the constructor and not updated when RebuildBinding or SetBinding later
        /// replaces the Text binding.
        /// </summary>
        public BindingExpression Expression
        {
            get { return _Expression; }
            set { _Expression = value; }
        }

        public UnitConvertingRangedValidatedTextBox()
        {
            Expression = this.GetBindingExpression(TextProperty);
            Loaded += new RoutedEventHandler(TextBox_Loaded);
            GotKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_Focused);

            KeyDown += ClearFocusOnEnter;
        }

        /// <summary>
        /// Walks the logical parents to the nearest focusable FrameworkElement, gives it logical
        /// focus in this box's focus scope and drops keyboard focus. Leaving the box also pushes
        /// the text to the source when the binding updates on LostFocus, which is the TextBox
        /// default. With no focusable ancestor, the scope's focused element is cleared.
        /// </summary>
        private void ClearFocusOnEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                FrameworkElement parent = (FrameworkElement)Parent;
                while (parent != null && parent != null && parent.Focusable == false)
                {
                    parent = (FrameworkElement)parent.Parent;
                }
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), parent);
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Runs at most once per instance. Only the path, the source and the settings RebuildBinding lists
        /// are copied. The XAML binding's own converter, StringFormat and validation rules are
        /// dropped.
        /// </summary>
        private void TextBox_Loaded(object sender, System.EventArgs args)
        {
            if (_bindingCreated)
            {
                return;
            }

            // Set before the null check so that an unbound box is not examined again on later
            // Loaded events, which fire each time the control is re-added to the tree.
            _bindingCreated = true;

            Binding oldBinding = BindingOperations.GetBinding(this, TextProperty);

            if (oldBinding == null)
            {
                return;
            }

            RebuildBinding(oldBinding);
        }

        /// <summary>
        /// Called from the property wrappers with the current binding, which after Loaded is an
        /// earlier rebuilt one; its converter is replaced by a fresh one built from the current
        /// property values. Only one source is copied, chosen in the order RelativeSource, Source,
        /// ElementName. With none of them set, the binding resolves against DataContext.
        /// </summary>
        protected void RebuildBinding(Binding oldBinding)
        {
            if (!_bindingCreated)
            {
                return;
            }

            Binding newBinding = new Binding(oldBinding.Path.Path);
            if (oldBinding.RelativeSource != null)
            {
                newBinding.RelativeSource = oldBinding.RelativeSource;
            }
            else if (oldBinding.Source != null)
            {
                newBinding.Source = oldBinding.Source;
            }
            else if (oldBinding.ElementName != null)
            {
                newBinding.ElementName = oldBinding.ElementName;
            }
            // ValidatesOnDataErrors and ValidatesOnExceptions are not copied, so they fall back to
            // the Binding defaults.
            newBinding.ConverterCulture = oldBinding.ConverterCulture;
            newBinding.ConverterParameter = oldBinding.ConverterParameter;
            newBinding.Converter = this.MakeValueConverter();
            newBinding.Mode = oldBinding.Mode;
            newBinding.IsAsync = oldBinding.IsAsync;
            newBinding.UpdateSourceTrigger = oldBinding.UpdateSourceTrigger;
            newBinding.Delay = oldBinding.Delay;
            // The new binding's rule list starts empty, so this rule is its only one.
            newBinding.ValidationRules.Insert(0, MakeValidationRule());
            this.SetBinding(TextProperty, newBinding);
        }

        private void TextBox_Focused(object sender, System.EventArgs e)
        {
	      this.SelectAll();
        }

        /// <summary>
        /// Sets _bindingCreated so the later Loaded handler leaves this binding alone and the
        /// property wrappers rebuild it. The Converter and StringFormat arguments are not used and
        /// Delay is not set. The caller must apply the returned binding itself.
        /// </summary>
        public Binding CreateBindingForControl(PropertyPath Path, IValueConverter Converter, System.Globalization.CultureInfo ConverterCulture, object ConverterParameter, string ELementName, RelativeSource RelativeSource, object Source, bool ValidatesOnDataErrors, bool ValidatesOnExceptions, string StringFormat, BindingMode Mode, UpdateSourceTrigger UpdateSourceTrigger, bool IsAsync)
        {
            _bindingCreated = true;

            Binding newBinding = new Binding(Path.Path);

            if (RelativeSource != null)
            {
                newBinding.RelativeSource = RelativeSource;
            }
            else if (Source != null)
            {
                newBinding.Source = Source;
            }
            else if (ELementName != null)
            {
                newBinding.ElementName = ELementName;
            }
            newBinding.ConverterCulture = ConverterCulture;
            newBinding.ConverterParameter = ConverterParameter;
            newBinding.Converter = MakeValueConverter();
            newBinding.Mode = Mode;
            newBinding.UpdateSourceTrigger = UpdateSourceTrigger;
            newBinding.IsAsync = IsAsync;
            newBinding.ValidatesOnDataErrors = ValidatesOnDataErrors;
            newBinding.ValidatesOnExceptions = ValidatesOnExceptions;
            newBinding.ValidationRules.Insert(0, MakeValidationRule());

            return newBinding;
        }

        /// <summary>
        /// Virtual so subclasses supply their own converter and rule. Both read the properties when
        /// called, so property changes made after the binding is built reach them only through the
        /// property wrappers, which rebuild the binding.
        /// </summary>
        protected virtual IValueConverter MakeValueConverter()
        {
            return new UnitConverterValueConverter(this.OutputUnit, this.ExpectedUnitType, this.Range, this.BackingClass);
        }

        protected virtual ValidationRule MakeValidationRule()
        {
            return new UnitConverterValidationRule(this.OutputUnit, this.ExpectedUnitType, this.Range, this.BackingClass);
        }
    }
}
