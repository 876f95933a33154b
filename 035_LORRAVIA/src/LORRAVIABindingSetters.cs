/*
 * Converts text with units into doubles for WPF bindings and checks each result against a range.
 * UnitConverterWrapperWithRange pairs a UnitConverter with a LORRAVIADoubleValidation, and the
 * value converter and the validation rule each wrap their own instance. Once loaded,
 * UnitConvertingRangedValidatedTextBox replaces its own Text binding with a copy that uses both.
 * It rebuilds that binding whenever code sets its unit, unit type, range or backing class.
 * Pressing Enter moves focus off the box.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Controls;
using LORRAVIA.Unit;
using UnitParsingConverter;

namespace LORRAVIA
{
    /// <summary>
    /// This class allows the user to define a range of valid values for a
    /// control. By default a double has a range of (-infinity, infinity)
    /// </summary>
    public class UnitConverterWrapperWithRange
    {
        private string _outputUnit;
        private UnitType _expectedUnitType;
        private LORRAVIADoubleValidation _validator;
        private UnitConverter _converter;

        public UnitConverterWrapperWithRange(string outputUnit, UnitType expectedUnitType, string rangeString, object backingClass)
        {
            _outputUnit = outputUnit;
            _expectedUnitType = expectedUnitType;
            // The range string is parsed by LORRAVIADoubleValidation against the backing class; the
            // default "(-inf,inf)" accepts any double.
            _validator = new LORRAVIADoubleValidation(rangeString, backingClass);
            _converter = new UnitConverter(null);
        }

        /// <summary>
        /// Returns the converted number only when conversion succeeds and the range check passes;
        /// either failure returns 0.0, the same value as a typed zero.
        /// </summary>
        public double Convert(string input, int decimals = -1)
        {
            ConversionResult result = _converter.Convert(input, _outputUnit, _expectedUnitType, decimals);
            if (result.error.Type == ErrorTypes.NONE)
            {
                string dummy = "";
                // The range check sees the converted value rendered back to text with ToString,
                // not what the user typed.
                if (!_validator.ParseInput(result.value.ToString(), out dummy) )
                {
                    return 0.0;
                }
                return result.value;
            }
            return 0.0;
        }

        /// <summary>
        /// Failures are reported in order: blank input first, then the converter's own error
        /// message, then the range validator's message; success carries an empty message.
        /// </summary>
        public ValidationResult Validate(string input, int decimals = -1)
        {
            if (String.IsNullOrWhiteSpace(input))
            {
                return new ValidationResult(false, "Input cannot be empty");
            }
            ConversionResult result = _converter.Convert(input, _outputUnit, _expectedUnitType, decimals);
            if (result.error.Type == ErrorTypes.NONE)
            {
                string outMessage = "";
                if (!_validator.ParseInput(result.value.ToString(), out outMessage))
                {
                    return new ValidationResult(false, outMessage);
                }
                return new ValidationResult(true, "");
            }
            return new ValidationResult(false, result.error.Message);
        }
    }

    public class UnitConverterValueConverter : IValueConverter
    {
        private readonly UnitConverterWrapperWithRange _converter;

        /// <summary>
        /// Each converter builds its own wrapper, so the rule in the same binding holds a separate
        /// UnitConverter and validator made from the same four values.
        /// </summary>
        public UnitConverterValueConverter(string outputUnit, UnitType expectedUnitType, string rangeString, object backingClass)
        {
            this._converter = new UnitConverterWrapperWithRange(outputUnit, expectedUnitType, rangeString, backingClass);
        }

        #region IValueConverter Members

        /// <summary>
        /// Source to target: the bound value is shown with plain ToString, so no unit text is added
        /// and the current culture's number format applies.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();

        }

        /// <summary>
        /// Target to source: the typed text is parsed by the wrapper. The
        /// UnitConverterValidationRule on the same binding runs on the raw text first, at the
        /// default RawProposedValue step, so failing text stops before it reaches here.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _converter.Convert(value.ToString());
        }

        #endregion
    }


    public class UnitConverterValidationRule : ValidationRule
    {
        private readonly UnitConverterWrapperWithRange _converter;

        public UnitConverterValidationRule(string outputUnit, UnitType expectedUnitType, string rangeString, object backingClass)
        {
            this._converter = new UnitConverterWrapperWithRange(outputUnit, expectedUnitType, rangeString, backingClass);
        }

        /// <summary>
        /// Goes through the wrapper's Validate, so blank text is rejected here, while the converter
        /// alone would turn it into 0.0.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return _converter.Validate(value.ToString());
        }
    }


    public class UnitConvertingRangedValidatedTextBox : TextBox, IBindingSettingControl
    {
        #region Range Dependency Property
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(string),
            typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata("(-inf,inf)"));

        public string Range
        {
            get { return (string)GetValue(RangeProperty); }
            // XAML and bindings set dependency properties through SetValue directly and skip this
            // CLR setter, so the rebuild below runs only when code assigns the property.
            set
            {
                // Clearing the rules drops the old validator. Once the wrapping binding exists,
                // the converter and rule are rebuilt with the new value.
                SetValue(RangeProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextBox.TextProperty);
                if (binding != null)
                {
                    binding.ValidationRules.Clear();
                    // RebuildBinding does nothing until _bindingCreated is set, so before the
                    // first Loaded only the value is stored, and Loaded then builds with it.
                    RebuildBinding(binding);
                }
            }
        }
        #endregion

        #region BackingClass Dependency Property
        public static readonly DependencyProperty BackingClassProperty =
            DependencyProperty.Register("BackingClass", typeof(Object),
            typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata(null));

        public object BackingClass
        {
            get { return (object)GetValue(BackingClassProperty); }
            set
            {
                SetValue(BackingClassProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextBox.TextProperty);
                if (binding != null)
                {
                    binding.ValidationRules.Clear();
                    RebuildBinding(binding);
                }
            }
        }
        #endregion

        #region UnitConvertingValidatedTextbox Proeprties 
        public static readonly DependencyProperty OutputUnitProperty =
            DependencyProperty.Register("OutputUnit", typeof(string),
            typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata(""));

        public string OutputUnit
        {
            get { return (string)GetValue(OutputUnitProperty); }
            set
            {
                {
                    SetValue(OutputUnitProperty, value);
                    Binding binding = BindingOperations.GetBinding(this, TextBox.TextProperty);
                    if (binding != null)
                    {
                        binding.ValidationRules.Clear();
                        RebuildBinding(binding);
                    }
                }
            }
        }

        public static readonly DependencyProperty ExpectedUnitTypeProperty =
            DependencyProperty.Register("ExpectedUnitType", typeof(UnitType),
            typeof(UnitConvertingRangedValidatedTextBox), new FrameworkPropertyMetadata(null));

        public UnitType ExpectedUnitType
        {
            get { return (UnitType)GetValue(ExpectedUnitTypeProperty); }
            set
            {
                SetValue(ExpectedUnitTypeProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextBox.TextProperty);
                if (binding != null)
                {
                    binding.ValidationRules.Clear();
                    RebuildBinding(binding);
                }
            }
        }
        #endregion

        public UnitConvertingRangedValidatedTextBox()
        {
            // Read once at construction; neither RebuildBinding nor CreateBindingForControl
            // updates it.
            Expression = this.GetBindingExpression(TextBox.TextProperty);

            // Loaded wraps the binding, keyboard focus selects all text, and Enter gives focus up.
            this.Loaded += TextBox_Loaded;
            this.GotKeyboardFocus += TextBox_Focused;
            this.KeyDown += ClearFocusOnEnter;
        }

        private void ClearFocusOnEnter(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Return || e.Key == Key.Enter))
            {
                // Climbs the logical parents to the nearest focusable one, or to null past the top
                // of the tree.
                var parent = (FrameworkElement)this.Parent;
                while (parent != null && parent is IInputElement && !((IInputElement)parent).Focusable)
                {
                    parent = (FrameworkElement)parent.Parent;
                }

                // Logical focus in the scope moves to that ancestor and keyboard focus is cleared.
                // TextBox.Text updates its source on LostFocus by default, so with a Default
                // trigger this is what commits the typed text.
                DependencyObject scope = FocusManager.GetFocusScope(this);
                FocusManager.SetFocusedElement(scope, parent);
                Keyboard.ClearFocus();
            }
        }

        private void TextBox_Loaded(object sender, EventArgs args)
        {
            // Loaded can fire again when the control re-enters the tree, and the flag limits the
            // wrap to one. The flag is set before the null check, so a box with no Text binding at
            // its first Loaded is never wrapped by Loaded.
            if (_bindingCreated)
                return;

            // Only need to do the following once

            _bindingCreated = true;

            // Fetch this TextBox's own binding

            Binding sourceBinding = BindingOperations.GetBinding(this, TextBox.TextProperty);
            if (sourceBinding == null)
                return;

            RebuildBinding(sourceBinding);
        }

        private void RebuildBinding(Binding sourceBinding)
        {
            // Guards the property setters: nothing is rebuilt until Loaded or
            // CreateBindingForControl has set the flag.
            if (!_bindingCreated)
                return;

            // Create a new wrapping binding

            Binding newBinding = new Binding(sourceBinding.Path.Path);

            // Let the new binding inherit the appropriate sub-properties of
            // the original binding

            if (sourceBinding.RelativeSource != null)
                newBinding.RelativeSource = sourceBinding.RelativeSource;
            else if (sourceBinding.Source != null)
                newBinding.Source = sourceBinding.Source;
            else if (sourceBinding.ElementName != null)
                newBinding.ElementName = sourceBinding.ElementName;
            // The chain above copies one binding source only: RelativeSource first, then Source,
            // then ElementName; with none set, the new binding resolves against the DataContext.
            // The original converter, StringFormat, validation flags and rules are not carried
            // over.
            newBinding.ConverterCulture = sourceBinding.ConverterCulture;
            newBinding.ConverterParameter = sourceBinding.ConverterParameter;


            // Unit, type, range and backing class are read at this moment; later changes through
            // the property setters rebuild the binding.
            newBinding.Converter = new UnitConverterValueConverter(OutputUnit, ExpectedUnitType, Range, BackingClass);


            newBinding.Mode = sourceBinding.Mode;
            newBinding.IsAsync = sourceBinding.IsAsync;
            newBinding.UpdateSourceTrigger = sourceBinding.UpdateSourceTrigger;

            // Apply the new binding to this TextBox

            SetBinding(TextProperty, newBinding);


            // The new binding starts with no rules, so this is its only rule; the property setters
            // clear it before each rebuild.
            newBinding.ValidationRules.Insert(0,
                   new UnitConverterValidationRule(OutputUnit, ExpectedUnitType, Range, BackingClass));
        }

        private void TextBox_Focused(object sender, EventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// Set by the first Loaded or by CreateBindingForControl and never reset; both the Loaded
        /// wrap and the setter rebuilds read it.
        /// </summary>
        protected bool _bindingCreated = false;
        private System.Windows.Data.BindingExpression _expression;

        public System.Windows.Data.BindingExpression Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                _expression = value;
            }
        }

        /// <summary>
        /// Builds, but does not apply, a binding like the one RebuildBinding makes; the Converter,
        /// StringFormat and ValidatesOn arguments are ignored, and the unit converter is used
        /// instead.
        /// </summary>
        public Binding CreateBindingForControl(PropertyPath Path, IValueConverter Converter, CultureInfo ConverterCulture,
            object ConverterParameter, string ELementName, RelativeSource RelativeSource, object Source,
            bool ValidatesOnDataErrors, bool ValidatesOnExceptions, String StringFormat, BindingMode Mode, UpdateSourceTrigger UpdateSourceTrigger, bool IsAsync)
        {
            // Setting the flag keeps Loaded from wrapping the binding the caller applies, and lets
            // later setter calls rebuild it.
            _bindingCreated = true;

            Binding newBinding = new Binding(Path.Path);

            if (RelativeSource != null)
                newBinding.RelativeSource = RelativeSource;
            else if (Source != null)
                newBinding.Source = Source;
            else if (ELementName != null)
                newBinding.ElementName = ELementName;
            newBinding.ConverterCulture = ConverterCulture;
            newBinding.ConverterParameter = ConverterParameter;

            newBinding.Converter = new UnitConverterValueConverter(OutputUnit, ExpectedUnitType, Range, BackingClass);

            newBinding.Mode = Mode;
            newBinding.UpdateSourceTrigger = UpdateSourceTrigger;
            newBinding.IsAsync = IsAsync;

            newBinding.ValidationRules.Insert(0,
                new UnitConverterValidationRule(OutputUnit, ExpectedUnitType, Range, BackingClass));

            return newBinding;
        }
    }
}
