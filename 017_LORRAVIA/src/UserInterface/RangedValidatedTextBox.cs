/*
 * A numeric text box whose Text binding is rebuilt with a number format and a range validation
 * rule. On its first Loaded, a binding set in XAML is replaced by a copy that adds the format and
 * an int or double rule built from Range and BackingClass. CreateBindingForControl builds the same
 * kind of binding in code and sets the flag, so Loaded leaves it alone. The IsFloat, IsLargeNumber
 * and Range setters clear the binding's rules, while a new BackingClass clears them and inserts a
 * rule matching IsFloat.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Checks integer text against a range string by delegating to LORRAVIAIntValidation; the
    /// validator's message becomes the error content.
    /// </summary>
    public class IntRangedValidationRule : ValidationRule
    {
        readonly LORRAVIAIntValidation _validator;
        public IntRangedValidationRule(string rangeString, object backingClass)
        {
            _validator = new LORRAVIAIntValidation(rangeString, backingClass);
        }

        /// <summary>
        /// Empty or whitespace input fails with a fixed message, as does a non-string value,
        /// because the cast gives null. Otherwise ParseInput decides, and its out message is
        /// reported on failure.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            string s = "";
            bool success = true;
            if (string.IsNullOrWhiteSpace(str))
            {
                success = false;
                s = "Input cannot be empty";
            }
            else
            {
                success = _validator.ParseInput(str, out s);
            }

            if (!success)
            {
                return new ValidationResult(false, s);
            }

            return ValidationResult.ValidResult;

        }
    }
    /// <summary>
    /// Double version of IntRangedValidationRule, with the same empty-input handling, delegating to
    /// LORRAVIADoubleValidation.
    /// </summary>
    public class DoubleRangedValidationRule : ValidationRule
    {
        readonly LORRAVIADoubleValidation _validator;
        public DoubleRangedValidationRule(string rangeString, object backingClass)
        {
            _validator = new LORRAVIADoubleValidation(rangeString, backingClass);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            string s = "";
            bool success = true;
            if (string.IsNullOrWhiteSpace(str))
            {
                success = false;
                s = "Input cannot be empty";
            }
            else
            {
                success = _validator.ParseInput(str, out s);
            }

            if (!success)
            {
                return new ValidationResult(false, s);
            }

            return ValidationResult.ValidResult;
        }
    }

    public class RangedValidatedTextBox : TextBox, IBindingSettingControl, ITextControl
    {
        /// <summary>
        /// Defaults to true, so the control formats and validates as a double unless set otherwise.
        /// </summary>
        public static readonly DependencyProperty IsFloatProperty = DependencyProperty.Register("IsFloat", typeof(bool), typeof(RangedValidatedTextBox), new FrameworkPropertyMetadata(true));
        public bool IsFloat
        {
            get { return (bool)GetValue(IsFloatProperty); }
            set
            {
                SetValue(IsFloatProperty, value);
                // Clearing drops the rule built from the old setting; no new rule is inserted
                // here. One reappears when BackingClass changes or a binding is built.
                var b = BindingOperations.GetBinding(this, TextBox.TextProperty);
                b?.ValidationRules.Clear();
            }
        }

        /// <summary>
        /// Picks the g15 format instead of g6 for doubles; it has no effect when IsFloat is false.
        /// </summary>
        public static readonly DependencyProperty IsLargeNumberProperty = DependencyProperty.Register("IsLargeNumber", typeof(bool), typeof(RangedValidatedTextBox), new FrameworkPropertyMetadata(false));
        public bool IsLargeNumber
        {
            get { return (bool)GetValue(IsLargeNumberProperty); }
            set
            {
                SetValue(IsLargeNumberProperty, value);
                var b = BindingOperations.GetBinding(this, TextBox.TextProperty);
                b?.ValidationRules.Clear();
            }
        }

        /// <summary>
        /// Range text passed to the validators; the default covers every value.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range", typeof(string), typeof(RangedValidatedTextBox), new FrameworkPropertyMetadata("(-inf,inf)"));
        public string Range
        {
            get { return (string)GetValue(RangeProperty); }
            set
            {
                SetValue(RangeProperty, value);
                var b = BindingOperations.GetBinding(this, TextBox.TextProperty);
                b?.ValidationRules.Clear();
            }
        }

        /// <summary>
        /// Registered with a change callback that rebuilds the validation rule whenever the backing
        /// object changes.
        /// </summary>
        public static readonly DependencyProperty BackingClassProperty = DependencyProperty.Register("BackingClass", typeof(object), typeof(RangedValidatedTextBox), new FrameworkPropertyMetadata(null, BackingClassValueUpdatedCallBack));
        public object BackingClass
        {
            get { return GetValue(BackingClassProperty); }
            set
            {
                SetValue(BackingClassProperty, value);
            }
        }

        //RangedValidatedTextBox.BackingClass can only be set when there is some binding expression in XAML that requires validation.  No hope
        //for RangedValidatedComboBox.BackingClass, since there the user never needs to even look at the textbox.
        private static void BackingClassValueUpdatedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Acts only on an existing Text binding. A null new value leaves the rules cleared
            // with no replacement. The new rule takes IsFloat and Range as they are at that
            // moment, and index 0 puts the range check ahead of any other rules.
            var b = BindingOperations.GetBinding(d, TextBox.TextProperty);
            if (b != null)
            {
                b.ValidationRules.Clear();
                if (d is RangedValidatedTextBox r && e.NewValue != null)
                {
                    if (r.IsFloat)
                    {
                        b.ValidationRules.Insert(0, new DoubleRangedValidationRule(r.Range, e.NewValue));
                    }
                    else
                    {
                        b.ValidationRules.Insert(0, new IntRangedValidationRule(r.Range, e.NewValue));
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure TextBox_Loaded replaces the binding only once. It is set on the first Loaded
        /// and also by CreateBindingForControl.
        /// </summary>
        protected bool _bindingCreated = false;
        public RangedValidatedTextBox()
        {
            Expression = GetBindingExpression(TextBox.TextProperty);
            Loaded += TextBox_Loaded;
            GotKeyboardFocus += TextBox_Focused;
        }

        BindingExpression _expression;
        public BindingExpression Expression { get { return _expression; } set { _expression = value; } }

        /// <summary>
        /// Loaded can fire again when the control re-enters the tree, hence the early return.
        /// Copies the path, one source kind and the converter, mode, async and trigger settings of
        /// the existing binding into a new Binding. That binding is then applied with a format and
        /// a range rule.
        /// </summary>
        private void TextBox_Loaded(object sender, EventArgs args)
        {
            if (_bindingCreated)
            {
                return;
            }
            _bindingCreated = true;
            var oldBinding = BindingOperations.GetBinding(this, TextBox.TextProperty);
            if (oldBinding == null)
            {
                return;
            }

            Binding binding = new Binding(oldBinding.Path.Path);
            // Example: 1234.5678 shows as 1234.57 under g6 and as 1234.5678 under g15, while
            // integers use d, so 42 shows as 42.
            binding.StringFormat = IsFloat ? (IsLargeNumber ? "{0:g15}" : "{0:g6}") : "{0:d}";
            // Only one source kind is carried over, tried in the order RelativeSource, Source,
            // ElementName. With none set, the new binding resolves against the DataContext.
            if (oldBinding.RelativeSource != null)
            {
                binding.RelativeSource = oldBinding.RelativeSource;
            }
            else if (oldBinding.Source != null)
            {
                binding.Source = oldBinding.Source;
            }
            else if (oldBinding.ElementName != null)
            {
                binding.ElementName = oldBinding.ElementName;
            }
            binding.ConverterCulture = oldBinding.ConverterCulture;
            binding.ConverterParameter = oldBinding.ConverterParameter;
            binding.Converter = oldBinding.Converter;
            binding.Mode = oldBinding.Mode;
            binding.IsAsync = oldBinding.IsAsync;
            binding.UpdateSourceTrigger = oldBinding.UpdateSourceTrigger;

            SetBinding(TextBox.TextProperty, binding);
            // The rule is added at index 0, ahead of any other rules, using Range and BackingClass
            // as they are at load time.
            if (IsFloat)
            {
                binding.ValidationRules.Insert(0, new DoubleRangedValidationRule(Range, BackingClass));
            }
            else
            {
                binding.ValidationRules.Insert(0, new IntRangedValidationRule(Range, BackingClass));
            }
        }
        /// <summary>
        /// Selecting all text on keyboard focus lets a typed number replace the old one outright.
        /// </summary>
        private void TextBox_Focused(object sender, EventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// Returns a new binding without applying it, built like the one in TextBox_Loaded but also
        /// carrying the two ValidatesOn flags. Setting _bindingCreated stops a later Loaded from
        /// replacing whatever binding is applied.
        /// </summary>
        public Binding CreateBindingForControl(
            PropertyPath Path,
            IValueConverter Converter,
            CultureInfo ConverterCulture,
            object ConverterParameter,
            string ELementName,
            RelativeSource RelativeSource,
            object Source,
            bool ValidatesOnDataErrors,
            bool ValidatesOnExceptions,
            string StringFormat,
            BindingMode Mode,
            UpdateSourceTrigger UpdateSourceTrigger,
            bool IsAsync)
        {
            _bindingCreated = true;
            Binding binding = new Binding(Path.Path);
            binding.StringFormat = IsFloat ? (IsLargeNumber ? "{0:g15}" : "{0:g6}") : "{0:d}";
            if (RelativeSource != null)
            {
                binding.RelativeSource = RelativeSource;
            }
            else if (Source != null)
            {
                binding.Source = Source;
            }
            else if (ELementName != null)
            {
                binding.ElementName = ELementName;
            }
            binding.ConverterCulture = ConverterCulture;
            binding.ConverterParameter = ConverterParameter;
            binding.Converter = Converter;
            binding.Mode = Mode;
            binding.UpdateSourceTrigger = UpdateSourceTrigger;
            binding.IsAsync = IsAsync;
            binding.ValidatesOnDataErrors = ValidatesOnDataErrors;
            binding.ValidatesOnExceptions = ValidatesOnExceptions;

            if (IsFloat)
            {
                binding.ValidationRules.Insert(0, new DoubleRangedValidationRule(Range, BackingClass));
            }
            else
            {
                binding.ValidationRules.Insert(0, new IntRangedValidationRule(Range, BackingClass));
            }
            return binding;
        }

        //need to implement ITextControl
        string ITextControl.Text { get { return Text; } }
    }
}
