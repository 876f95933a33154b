/*
 * Validation for WPF text boxes. DefaultRule checks a string against a TextBoxValidationMode
 * (non-empty, numeric, sign or integer limits, alphanumeric or none) and reports the mode's enum
 * description as its error. At its first Loaded, ValidatedTextBox swaps its Text binding for a
 * copy that has the general number format and a DefaultRule ahead of the copied rules. Changing
 * ValidationMode afterwards replaces that rule. IBindingSettingControl lets a caller get such a
 * binding up front instead of relying on Loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

using System.Windows.Controls.Primitives;
using System.Globalization;

namespace LORRAVIA
{
    /// <summary>
    /// Implemented by both text boxes: each returns an unapplied Binding built from the given parts
    /// and marks itself so that its Loaded handler does not wrap again. The two implementations
    /// honour different arguments.
    /// </summary>
    public interface IBindingSettingControl {
        Binding CreateBindingForControl(PropertyPath Path, IValueConverter Converter, CultureInfo ConverterCulture,
            object ConverterParameter, string ELementName, RelativeSource RelativeSource, object Source,
            bool ValidatesOnDataErrors, bool ValidatesOnExceptions, String StringFormat, BindingMode Mode, UpdateSourceTrigger UpdateSourceTrigger, bool IsAsync);
    }

    public class DefaultRule: ValidationRule

    {
        /// <summary>
        /// The mode is fixed for the life of the rule; ValidatedTextBox swaps in a new rule rather
        /// than changing this one.
        /// </summary>
        public DefaultRule(TextBoxValidationMode mode_)
        {
            validation_mode = mode_;
        }
        public String Name { get; set;}

        TextBoxValidationMode validation_mode;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The mode's enum description doubles as the error text, so every failure within one
            // mode shows the same message.
            String error_message = EnumViewConverter.GetEnumDescription(validation_mode);
            Boolean valid = true;


            // A non-string value becomes null, which fails Non_Empty and every parsing mode.
            // Double.TryParse and int.TryParse use the current culture here; the cultureInfo
            // argument is not consulted.
            String string_value = value as String;
            Double double_value = 0.0;
            int integer_value = 0;

            switch (validation_mode)
            {
                case TextBoxValidationMode.Non_Empty:
                    valid = !String.IsNullOrWhiteSpace(string_value);
                    break;
                case TextBoxValidationMode.Numeric:
                    valid = Double.TryParse(string_value, out double_value);
                    break;
                // The sign checks traced for "0": Positive and Negative reject it, NonNegative and
                // NonPositive accept it, and NonZero rejects it. "-0" parses to negative zero,
                // which compares equal to 0 and is treated the same way.
                case TextBoxValidationMode.Positive:
                    valid = Double.TryParse(string_value, out double_value);
                    if (valid && double_value <= 0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.NonZero:
                    valid = Double.TryParse(string_value, out double_value);
                    if (valid && double_value == 0.0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.NonNegative:
                    valid = Double.TryParse(string_value, out double_value);
                    if (valid && double_value < 0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.Negative:
                    valid = Double.TryParse(string_value, out double_value);
                    if (valid && double_value >= 0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.NonPositive:
                    valid = Double.TryParse(string_value, out double_value);
                    if (valid && double_value > 0)
                    {
                        valid = false;
                    }
                    break;
                // The integer modes use int.TryParse, so "1.5", "1e3" and values past the int
                // range, such as "3000000000", fail even though the numeric modes accept them.
                case TextBoxValidationMode.Integer:
                    valid = int.TryParse(string_value, out integer_value);
                    break;
                case TextBoxValidationMode.Positive_Integer:
                    valid = int.TryParse(string_value, out integer_value);
                    if (valid && integer_value <= 0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.NonNegative_Integer:
                    valid = int.TryParse(string_value, out integer_value);
                    if (valid && integer_value < 0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.Negative_Integer:
                    valid = int.TryParse(string_value, out integer_value);
                    if (valid && integer_value >= 0)
                    {
                        valid = false;
                    }
                    break;
                case TextBoxValidationMode.NonPositive_Integer:
                    valid = int.TryParse(string_value, out integer_value);
                    if (valid && integer_value > 0)
                    {
                        valid = false;
                    }
                    break;
                // An empty string passes, since All is true when there are no characters; spaces
                // and punctuation fail.
                case TextBoxValidationMode.AlphaNumeric:
                    valid = string_value.All(char.IsLetterOrDigit);
                    break;
                case TextBoxValidationMode.No_Validation:
                    valid = true;
                    break;
            }
            // A mode with no case leaves valid at true. The inner switch has only a default
            // branch, so every mode reuses the description read above.
            if (!valid)
            {
                switch (validation_mode)
                {
                    default:
                        error_message = EnumViewConverter.GetEnumDescription(validation_mode);
                        break;
                }
                return new ValidationResult(false, error_message);
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }
    }

    public class ValidatedTextBox : TextBox,IBindingSettingControl
    {        
        #region Properties 

        /// <summary>
        /// Numeric is the default, so a box with no ValidationMode set rejects non-numeric text.
        /// </summary>
        public static readonly DependencyProperty ValidationModeProperty =
            DependencyProperty.Register("ValidationMode", typeof(TextBoxValidationMode),
            typeof(ValidatedTextBox), new FrameworkPropertyMetadata(TextBoxValidationMode.Numeric));

        public TextBoxValidationMode ValidationMode
        {
            get { return (TextBoxValidationMode)GetValue(ValidationModeProperty); }
            set
            {
                // The old DefaultRule is dropped; once the binding has been built, a rule with this
                // mode takes its place.
                SetValue(ValidationModeProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextBox.TextProperty);
                if (binding != null)
                {
                    // Walks backwards so RemoveAt does not shift entries not yet visited; every
                    // DefaultRule is removed whatever its mode, and other rules stay.
                    for (int i = binding.ValidationRules.Count - 1; i >= 0; i--)
                    {
                        if (binding.ValidationRules[i] is DefaultRule)
                            binding.ValidationRules.RemoveAt(i);
                    }
                    // Before the first Loaded no rule is inserted; Loaded adds one built from the
                    // current ValidationMode.
                    if (_bindingCreated)
                        binding.ValidationRules.Insert(0, new DefaultRule(value));
                }                
            }
        }       
       
       

        private System.Windows.Style style_;
        private ResourceDictionary rd_;
        /// <summary>
        /// Loads the resource dictionary on first read and caches the style found under the key. If
        /// the key is missing or does not hold a Style, the result is null and the load repeats on
        /// the next read. This class only exposes the style and does not assign it to Style.
        /// </summary>
        public System.Windows.Style Style_
        {
            get
            {
                if (style_ == null)
                {
                    rd_ = new System.Windows.ResourceDictionary();
                    var myResourceDictionaryUri = new Uri("/ScientificComputing;component/view/controlsstyling.xaml", UriKind.Relative);
                    rd_.Source = myResourceDictionaryUri;
                    style_ = rd_["LORRAVIAValidatedTextBox"] as System.Windows.Style;
                }
                return style_;
            }
            set
            {
                style_ = value;
            }
        }

        #endregion

        #region Methods

        public ValidatedTextBox()
        {
            // Read once at construction and not refreshed by the Loaded wrap.
            expression = this.GetBindingExpression(TextBox.TextProperty);

            this.Loaded += ValidatedTextBox_Loaded;
            this.GotKeyboardFocus += ValidatedTextBox_Focused;
        }


        private BindingExpression expression_;
        private System.Windows.Data.BindingExpression expression
        {
            get
            {
                return expression_;
            }
            set
            { expression_ = value;
            }
        }

        private void ValidatedTextBox_Loaded(object sender, EventArgs args)
        {
            // The same once-only guard as the unit box: the flag is set before the null check, and
            // a prior CreateBindingForControl call makes Loaded leave that binding alone.
            if (_bindingCreated)
                return;

            // Only need to do the following once

            _bindingCreated = true;

            // Fetch this TextBox's own binding

            Binding sourceBinding = BindingOperations.GetBinding(this, TextBox.TextProperty);
            if (sourceBinding == null)
                return;

            // Create a new wrapping binding

            Binding newBinding = new Binding(sourceBinding.Path.Path);
            // "g" shows the value in general form without limiting it to six significant digits.
            newBinding.StringFormat = "{0:g}";

            // Let the new binding inherit the appropriate sub-properties of
            // the original binding

            if (sourceBinding.RelativeSource != null)
                newBinding.RelativeSource = sourceBinding.RelativeSource;
            else if (sourceBinding.Source != null)
                newBinding.Source = sourceBinding.Source;
            else if (sourceBinding.ElementName != null)
                newBinding.ElementName = sourceBinding.ElementName;

            newBinding.ConverterCulture = sourceBinding.ConverterCulture;
            newBinding.ConverterParameter = sourceBinding.ConverterParameter;
            // Unlike the unit box, this copy keeps the original converter, the ValidatesOn flags
            // and the existing rules.
            newBinding.Converter = sourceBinding.Converter;

           
            newBinding.Mode = sourceBinding.Mode;
            newBinding.IsAsync = sourceBinding.IsAsync;
            newBinding.UpdateSourceTrigger = sourceBinding.UpdateSourceTrigger;
            newBinding.ValidatesOnDataErrors = sourceBinding.ValidatesOnDataErrors;
            newBinding.ValidatesOnExceptions = sourceBinding.ValidatesOnExceptions;
            // The same rule objects are added to the new binding, so both bindings share them.
            foreach (ValidationRule rule in sourceBinding.ValidationRules)
                newBinding.ValidationRules.Add(rule);

            // Apply the new binding to this TextBox

            SetBinding(TextProperty, newBinding);
            // Inserted at index 0 so DefaultRule comes before the copied rules, which WPF runs in
            // collection order within a validation step.
            newBinding.ValidationRules.Insert(0, new DefaultRule(ValidationMode));
        }

        private void ValidatedTextBox_Focused(object sender, EventArgs e)
        {
            SelectAll();
        }

        protected bool _bindingCreated = false;

        /// <summary>
        /// Forces "g" as well and ignores the StringFormat passed in, along with the ValidatesOn
        /// flags.
        /// </summary>
        public Binding CreateBindingForControl(PropertyPath Path, IValueConverter Converter, CultureInfo ConverterCulture,
            object ConverterParameter, string ELementName, RelativeSource RelativeSource, object Source,
            bool ValidatesOnDataErrors, bool ValidatesOnExceptions, String StringFormat, BindingMode Mode, UpdateSourceTrigger UpdateSourceTrigger, bool IsAsync)
        {
            // Marks the box so Loaded does not wrap the binding the caller applies, and so
            // ValidationMode changes can insert a replacement rule.
            _bindingCreated = true;

            Binding newBinding = new Binding(Path.Path);
            newBinding.StringFormat = "{0:g}";

            if (RelativeSource != null)
                newBinding.RelativeSource = RelativeSource;
            else if (Source != null)
                newBinding.Source = Source;
            else if (ELementName != null)
                newBinding.ElementName = ELementName;
            newBinding.ConverterCulture = ConverterCulture;
            newBinding.ConverterParameter = ConverterParameter;
            // The caller's converter is kept here, while the unit box substitutes its own.
            newBinding.Converter = Converter;
            newBinding.Mode = Mode;
            newBinding.UpdateSourceTrigger = UpdateSourceTrigger;
            newBinding.IsAsync = IsAsync;

            // The only rule on the new binding; the caller applies the binding.
            newBinding.ValidationRules.Insert(0, new DefaultRule(ValidationMode));

            return newBinding;
        }
        #endregion
    }
}
