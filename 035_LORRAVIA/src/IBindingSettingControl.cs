/*
 * Declares a contract for controls that build a WPF Binding from the full set of binding options
 * passed in, such as path, converter, source, validation flags, mode and update trigger.
 */
using System;
using System.IO;
using System.Windows;

namespace LORRAVIA
{
    internal interface IBindingSettingControl
    {
        System.Windows.Data.Binding CreateBindingForControl(System.Windows.PropertyPath Path,
    System.Windows.Data.IValueConverter Converter, System.Globalization.CultureInfo ConverterCulture,
    object ConverterParameter, string ELementName, System.Windows.Data.RelativeSource RelativeSource,
    object Source, bool ValidatesOnDataErrors, bool ValidatesOnExceptions, string StringFormat,
    System.Windows.Data.BindingMode Mode, System.Windows.Data.UpdateSourceTrigger UpdateSourceTrigger,
    bool IsAsync);
    }
}
