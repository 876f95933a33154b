/*
 * Turns a StatsDistributionType value into an icon image for a WPF binding. Each known type is
 * mapped to a key, and GetIconFromDictionary on ThemeControl.iconControl looks that key up.
 * IconControl.getBitmapDecoder decodes the result, and the narrowest frame is returned. Only
 * one-way conversion is supported.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    //converts StatsDistribution distribution type to an icon
    public class StatsDistributionIconConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // This path is the key used when the value matches none of the cases below.
            var output = "/ScientificComputing;component/Icons/null.ico";
            // The value must be a boxed StatsDistributionType: unboxing null throws
            // NullReferenceException, and unboxing another type throws InvalidCastException.
            switch ((StatsDistribution.StatsDistributionType)value)
            {
                case StatsDistribution.StatsDistributionType.STATISTICS_BETA:
                    output = "distBeta";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_EXPONENTIAL:
                    output = "distExponential";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_GAMMA:
                    output = "distGamma";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM:
                    output = "distUniform";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_TRIANGULAR:
                    output = "distTriangular";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_NONE:
                    output = "distNone";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_NORMAL:
                    output = "distNormal";
                    break;
                case StatsDistribution.StatsDistributionType.STATISTICS_LOGNORMAL:
                    output = "distLognormal";
                    break;

            }

            // Frames are ordered by width so the smallest image in the decoded icon is returned.
            // First throws if the decoder yields no frames.
            return IconControl.getBitmapDecoder(ThemeControl.iconControl.GetIconFromDictionary(output)).Frames.OrderBy(f => f.Width).First();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that writes back to its source would throw here.
            throw new NotImplementedException();
        }
    }
}
