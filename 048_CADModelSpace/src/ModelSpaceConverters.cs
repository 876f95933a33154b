/*
 * Two DevExpress event-to-command argument converters. One passes tree-list selection-changed
 * arguments through unchanged. The other pairs a PropertyChanged event's sender, cast to
 * TreeListControl and null if it is not one, with its arguments in a Tuple.
 */
using System;
using System.ComponentModel;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm.UI;

namespace CADModelSpace
{
    public class TreeListControlSelectionChangedEventArgsConverter : EventArgsConverterBase<TreeListSelectionChangedEventArgs>
    {
        protected override object Convert(object sender, TreeListSelectionChangedEventArgs args)
        {
            return args;
        }
    }

    public class TreeListControlPropertyEventArgsConverter : EventArgsConverterBase<PropertyChangedEventArgs>
    {
        protected override object Convert(object sender, PropertyChangedEventArgs args)
        {
            return Tuple.Create((sender as TreeListControl), args);
        }
    }
}
