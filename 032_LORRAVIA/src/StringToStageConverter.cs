/*
 * Converts between text and a Stage of the IStagedProject passed as the binding parameter. Convert
 * reads text that parses as an integer as a 1-based stage number, and any other text as a stage
 * name. ConvertBack returns a stage's name. Any unmatched case returns Binding.DoNothing, which
 * leaves the binding target unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA
{
    public class StringToStageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var retval = Binding.DoNothing;
            if (value is string)
            {
                var stageName = (string)value;
                if (parameter is IStagedProject)
                {
                    var stageObj = (IStagedProject)parameter;
                    int stageNumber;
                    try
                    {
                        stageNumber = System.Convert.ToInt32(stageName);
                    }
                    catch (Exception)
                    {
                        // A parse failure maps to -1, so the text "-1" also goes to the name
                        // lookup.
                        stageNumber = -1;
                    }

                    if (stageNumber == -1)
                    {
                        foreach (var s in stageObj.Stages)
                        {
                            // The first stage whose name matches exactly is taken.
                            if (stageName == s.Name) { retval = s; break; }
                        }
                    }
                    else
                    {
                        // For example, "2" selects Stages[1], while "0" or a number above the
                        // stage count returns DoNothing.
                        if (1 <= stageNumber && stageNumber <= stageObj.Stages.Count) { retval = stageObj.Stages[stageNumber - 1]; }
                    }
                }
            }
            return retval;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var retval = Binding.DoNothing;
            if (value is Stage)
            {
                retval = ((Stage)value).Name;
            }
            return retval;
        }
    }
}
