/*
 * Multi-value converter that returns the colour of the tag stored for a stage view model's Stage
 * in a StageDictionary of PropertyData. It returns fully transparent black when either input is
 * missing or the stage has no tag.
 */
using LORRAVIA.AppActions;
using LORRAVIA.StageFactors;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace LORRAVIA
{
  public class StageTagColourConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Alpha is 0, so an untagged stage shows no colour.
      var colour = Color.FromArgb(0, 0, 0, 0);
      var viewModel = values[0] as StageViewModel;
      var tagSets = values[1] as StageDictionary<PropertyData>;
      if((viewModel != null) && (tagSets != null))
      {
        var tag = tagSets[viewModel.Stage];
        if (tag != null)
        {
          colour = tag.Colour;
        }
      }
      return colour;
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
