/*
 * Multi-value converter that shows an element only for stages that have an entry in the given
 * StageDictionary of PropertyData.
 */
using LORRAVIA.AppActions;
using LORRAVIA.StageFactors;
using System;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA
{
  public class StageTagVisibilityConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Hidden rather than Collapsed, so for an untagged stage the element still keeps its layout
      // space.
      var vis = Visibility.Hidden;
      var viewModel = values[0] as StageViewModel;
      var tagSets = values[1] as StageDictionary<PropertyData>;
      if ((viewModel != null) && (tagSets != null) && (tagSets[viewModel.Stage] != null))
      {
        vis = Visibility.Visible;
      }
      return vis;
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
