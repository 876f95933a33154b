using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Globalization;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// TextBox that attaches a DefaultRule to its Text binding, formats the bound value in general
    /// form, and selects all text when it gains keyboard focus.
    /// </summary>
    public class ValidatedTextBox : TextBox, IBindingSettingControl, ITextControl
    {
        protected bool _bindingCreated = false;

        #region Constructor and Dependency Properties
        
        #region Custom Dependency Properties
        
        /// <summary>
        /// Defaults to Numeric, so a box declared without a ValidationMode still rejects
        /// non-numeric text.
        /// </summary>
        public static readonly DependencyProperty ValidationModeProperty =
            DependencyProperty.Register("ValidationMode",
                typeof(TextBoxValidationMode), typeof(ValidatedTextBox),
            new FrameworkPropertyMetadata(TextBoxValidationMode.Numeric));
        
        public TextBoxValidationMode ValidationMode 
        { 
            get 
            {
                return (TextBoxValidationMode)GetValue(ValidationModeProperty);
            }
            // This setter runs only when the property is set from code; XAML and bindings call
            // SetValue directly and skip the rule replacement.
            set
            {
                SetValue(ValidationModeProperty, value);
                Binding old_binding = BindingOperations.GetBinding(this, TextProperty);
                // The DefaultRule for the old mode is replaced by one for the new mode; other rules stay.
                if(old_binding!=null)
                {
                    for (int i = old_binding.ValidationRules.Count - 1; i >= 0; i--)
                        if (old_binding.ValidationRules[i] is DefaultRule) old_binding.ValidationRules.RemoveAt(i);
                    old_binding.ValidationRules.Insert(0, new DefaultRule(value));
                }
            }
        }

        #endregion

        public ValidatedTextBox()
        {
            // No binding exists yet while the constructor runs, so this stores null.
            expression = GetBindingExpression(TextProperty);
            Loaded += ValidatedTextBox_Loaded;
            GotKeyboardFocus += ValidatedTextBox_Focused;
        }
     
        #endregion
        private Style style_;
        public Style Style_
        {
            get
            {
                if (style_ == null)
                {
                    rd_ = new ResourceDictionary();
                    Uri url = new Uri(
                    "/ScientificComputing;component/view/controlsstyling.xaml", UriKind.Relative);
                    rd_.Source = url;

                    style_ = rd_["LORRAVIAValidatedTextBox"] as Style;
                }
                return style_;
            }
            set
            {
                style_= value;
            }

        }
        private ResourceDictionary rd_;
        private BindingExpression expression_;
        private BindingExpression expression
        {
            get { return expression_; }
            set { expression_ = value; }
        }
        private void ValidatedTextBox_Loaded(object sender, EventArgs 
            args)
        {
            // Loaded can fire again after the control is unloaded and reloaded, and rebuilding
            // each time would stack extra rules.
            if (_bindingCreated) return; // make sure that we only do this once
            _bindingCreated = true;
            // recreate the TextBox's binding with the explicit StringFormat
            Binding oldBinding = BindingOperations.GetBinding(this, TextProperty);
            if (oldBinding == null) return; // no binding on the table contents
            
            /* There's no copy constructor for BindingBase, so you
             * you have to recreate the binding from scratch copying
             * all the parameters* */
            Binding newBinding = new Binding(oldBinding.Path.Path);
            // "g" shows the value in general form without limiting it to six significant digits,
            // so 1234567 shows as 1234567.
            newBinding.StringFormat = "{0:g}";
            // Only one source kind is copied, in this priority order, because a Binding may carry
            // only one of RelativeSource, Source or ElementName.
            if (oldBinding.RelativeSource != null)
                newBinding.RelativeSource = oldBinding.RelativeSource;
            else if (oldBinding.Source != null)
                newBinding.Source = oldBinding.Source;
            else if (oldBinding.ElementName != null)
                newBinding.ElementName = oldBinding.ElementName;
            newBinding.ConverterCulture = oldBinding.ConverterCulture;
            newBinding.ConverterParameter = oldBinding.ConverterParameter;
            newBinding.Converter = oldBinding.Converter;
            newBinding.Mode = oldBinding.Mode;
            newBinding.IsAsync = oldBinding.IsAsync;
            newBinding.UpdateSourceTrigger = oldBinding.UpdateSourceTrigger;
            newBinding.ValidatesOnDataErrors = oldBinding.ValidatesOnDataErrors;
            newBinding.ValidatesOnExceptions = oldBinding.ValidatesOnExceptions;
            foreach (ValidationRule rule in oldBinding.ValidationRules)
                newBinding.ValidationRules.Add(rule);

            SetBinding(TextProperty, newBinding);

            // The rule is added after SetBinding has already taken the binding into use; position
            // 0 makes it run ahead of any other rules.
            newBinding.ValidationRules.Insert(0, new DefaultRule(ValidationMode));
           

        }

        private void ValidatedTextBox_Focused(object sender, EventArgs e)
        {
            SelectAll();
        }
        /// <param name="Path"></param>
        /// <param name="Converter"></param>
        /// <param name="ConverterCulture"></param>
        /// <param name="ConverterParameter"></param>
        /// <param name="ELementName"></param>
        /// <param name="RelativeSource"></param>
        /// <param name="Source"></param>
        /// <param name="ValidatesOnDataErrors"></param>
        /// <param name="ValidatesOnExceptions"></param>
        /// <param name="StringFormat"></param>
        /// <param name="Mode"></param>
        /// <param name="UpdateSourceTrigger"></param>
        /// <param name="IsAsync"></param>
        /// <returns></returns>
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
            // Setting the flag stops the Loaded handler from rebuilding this binding later.
            _bindingCreated = true;
            Binding binding = new Binding(Path.Path);
            // The StringFormat argument is ignored and g is always used.
            binding.StringFormat = "{0:g}";
            /* This approach to making a binding explictly names all
             * independent parameters so as to allow more control over
             * those that I decide to use and those that someone else wants to use*/
            if (RelativeSource != null)
                binding.RelativeSource = RelativeSource;
            else if (Source != null)
                binding.Source = Source;
            else if (ELementName != null)
                binding.ElementName = ELementName;
            binding.ConverterCulture = ConverterCulture;
            binding.ConverterParameter = ConverterParameter;
            binding.Converter = Converter;
            binding.Mode = Mode;
            binding.UpdateSourceTrigger = UpdateSourceTrigger;
            binding.IsAsync = IsAsync;
            binding.ValidatesOnDataErrors = ValidatesOnDataErrors;
            binding.ValidatesOnExceptions = ValidatesOnExceptions;
            
            binding.ValidationRules.Insert(0, new DefaultRule(ValidationMode));

            
            return binding;
        }

        string ITextControl.Text => Text;
    }

}
