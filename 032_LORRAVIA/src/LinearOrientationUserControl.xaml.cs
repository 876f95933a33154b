/*
 * A WPF user control for entering a linear direction, whose own grid binds to its LinearDir,
 * AllowedOrientationTypes and UpdateSourceTriggerType dependency properties. When the trigger is
 * not LostFocus, each validated text box's binding is rebuilt as it loads. The rebuilt binding
 * uses the chosen trigger and a six-significant-digit format, and it keeps the source, converter,
 * mode and validation rules, with a new DefaultRule placed first. MandatoryRule rejects empty
 * text. For fields named Plunge or Dip it also rejects text that is not a number and values
 * outside 0 to 180 after reduction modulo 360.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Media3D;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for LinearOrientationUserControl.xaml
    /// </summary>
    public partial class LinearOrientationUserControl : UserControl
    {
        /// <summary>
        /// Registered with no default value, so LinearDir reads null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty LinearDirProperty
            = DependencyProperty.Register("LinearDir", typeof(LinearDirection), typeof(LinearOrientationUserControl), new FrameworkPropertyMetadata());

        public LinearDirection LinearDir
        {
            // The as cast gives null instead of throwing when the stored value is not a
            // LinearDirection.
            get { return GetValue(LinearDirProperty) as LinearDirection; }
            set { SetValue(LinearDirProperty, value); }
        }

        public static readonly DependencyProperty AllowedOrientationTypesProperty
            = DependencyProperty.Register("AllowedOrientationTypes", typeof(Array), typeof(LinearOrientationUserControl), new FrameworkPropertyMetadata());

        public Array AllowedOrientationTypes
        {
            get { return GetValue(AllowedOrientationTypesProperty) as Array; }
            set { SetValue(AllowedOrientationTypesProperty, value); }
        }

        // UpdateSourceTriggerType
        public static readonly DependencyProperty UpdateSourceTriggerTypeProperty
            = DependencyProperty.Register("UpdateSourceTriggerType", typeof(UpdateSourceTrigger), typeof(LinearOrientationUserControl), new FrameworkPropertyMetadata(UpdateSourceTrigger.LostFocus));
        /// <summary>
        /// Read by ValidatedTextBox_OnLoaded; with the default LostFocus the bindings written in
        /// XAML are kept unchanged.
        /// </summary>
        public UpdateSourceTrigger UpdateSourceTriggerType
        {
            get { return (UpdateSourceTrigger)GetValue(UpdateSourceTriggerTypeProperty); }
            set { SetValue(UpdateSourceTriggerTypeProperty, value); }
        }

        public LinearOrientationUserControl()
        {
            InitializeComponent();
            // Bindings inside MainGrid with no explicit source resolve against this control, so
            // the XAML can bind straight to LinearDir.
            MainGrid.DataContext = this;//another way to do the same as used in SliderFieldControl
        }


        private void ValidatedTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A Binding cannot be changed once it is in use, so a different trigger needs a whole
            // new binding; LostFocus is already the TextBox default.
            if (this.UpdateSourceTriggerType == UpdateSourceTrigger.LostFocus)
                return;

            UserInterface.ValidatedTextBox tb = sender as UserInterface.ValidatedTextBox;
            if (tb == null)
                return;

            // GetBinding returns null for a MultiBinding or PriorityBinding, so such boxes keep
            // their binding.
            Binding b = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (b == null)
                return;

            Binding new_b = new Binding(b.Path.Path)
            {
                StringFormat = "{0:g6}",//validations is not working cuz the string put into textboxes are in logarithmic form
            };

            // The source is taken from RelativeSource, Source or ElementName, in that order; with
            // none set the new binding falls back to the DataContext, here this control.
            if (b.RelativeSource != null)
                new_b.RelativeSource = b.RelativeSource;
            else if (b.Source != null)
                new_b.Source = b.Source;
            else if (b.ElementName != null)
                new_b.ElementName = b.ElementName;
            new_b.ConverterCulture = b.ConverterCulture;
            new_b.ConverterParameter = b.ConverterParameter;
            new_b.Converter = b.Converter;
            new_b.Mode = b.Mode;
            new_b.IsAsync = b.IsAsync;
            new_b.UpdateSourceTrigger = this.UpdateSourceTriggerType;

            // The validation rules from the XAML binding are copied, MandatoryRule included. The
            // DefaultRule is left out, as one is added below.
            foreach (ValidationRule rule in b.ValidationRules)
                if (!(rule is UserInterface.DefaultRule))
                    new_b.ValidationRules.Add(rule);

            // Added before SetBinding, while the binding is not yet in use.
            new_b.ValidationRules.Insert(0, new UserInterface.DefaultRule(tb.ValidationMode));
            // SetBinding replaces the XAML binding; with "{0:g6}" a value of 1234.5678 is shown as
            // 1234.57.
            tb.SetBinding(TextBox.TextProperty, new_b);
        }

        public void HideHeader()
        {
            GroupBox_header.Header = "";
        }
    }


    /// <summary>
    /// Name decides the extra numeric check, which applies only to the names Plunge and Dip.
    /// </summary>
    public class MandatoryRule : ValidationRule
    {
        public string Name { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (String.IsNullOrEmpty((String)value))
            {
                if (Name == null || Name.Length == 0)
                    Name = "Field";
                return new ValidationResult(false, "Value is mandatory.");
            }
            else if (Name == "Plunge" || Name == "Dip")
            {
                // Text that is not a number in cultureInfo gives a failed result.
                Double plng;
                if (!Double.TryParse((String)value, System.Globalization.NumberStyles.Float, cultureInfo, out plng))
                    return new ValidationResult(false, "Value must be a number.");
                //normalize plunge
                plng = plng % 360;
                // Example: 370 becomes 10 and passes, 200 fails, and -30 stays -30 because C#
                // remainder keeps the sign, so it fails too.
                if (plng < 0 || plng > 180)
                    return new ValidationResult(false, "Plunge must be in range [0:90] deg.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
