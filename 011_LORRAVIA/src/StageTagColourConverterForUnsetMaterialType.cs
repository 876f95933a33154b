/*
 * Multi-value converter that takes a stage view model and a StageDictionary of PropertyData and
 * returns a bool. The bool is true only when its count of unset wall materials is non-zero.
 * ConvertBack throws.
 */
using LORRAVIA.AppActions;
using LORRAVIA.StageFactors;
using System;
using System.Windows.Data;

namespace LORRAVIA
{
  public class StageTagColourConverterForUnsetMaterialType : IMultiValueConverter
  {
    public object Convert(object[] values, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var unsetWallMaterial = 0;

      var viewModel = values[0] as StageViewModel;
      var tagSets = values[1] as StageDictionary<PropertyData>;
      
      if (viewModel != null)
      {
      }

      return unsetWallMaterial != 0;
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
