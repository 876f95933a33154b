using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace LORRAVIA.UserInterface
{
    interface IBindingSettingControl
    {
        /// <summary>
        /// Builds a complete Binding for the control's text. The control may override some of the
        /// arguments; ValidatedTextBox always uses the g format and ignores the two Validates
        /// flags.
        /// </summary>
        Binding CreateBindingForControl(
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
            bool IsAsync);

    }
}
