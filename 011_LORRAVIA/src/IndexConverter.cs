/*
 * Converter that shows a list item's 1-based position. It takes the ListViewItem container itself,
 * finds the ListView that owns it and asks that list's generator for the index, so the third row
 * shows "3". ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace LORRAVIA
{
  public class IndexConverter : IValueConverter
  {
    public object Convert(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
    {
      ListViewItem item = (ListViewItem)value;
      ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
      return (listView.ItemContainerGenerator.IndexFromContainer(item) + 1).ToString();
    }
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
