/*
 * Stage view model collection that can load many items under one notification. AddRange adds to
 * the inner list directly and then raises Count, Item[] and a Reset. Reset clears the collection
 * first and then does the same.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace LORRAVIA
{
  public class StageObservableCollection : ObservableCollection<StageViewModel>
  {
    public StageObservableCollection() : base() { }
    public StageObservableCollection(IEnumerable<StageViewModel> collection) : base(collection) { }
    public StageObservableCollection(List<StageViewModel> list) : base(list) { }

    public void AddRange(IEnumerable<StageViewModel> range)
    {
      foreach (var item in range)
        Items.Add(item);

      // Adding through Items raises no per-item events, so these three notifications are what tell
      // bindings the contents changed.
      this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
      this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
      this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public void Reset(IEnumerable<StageViewModel> range)
    {
      ClearItems();
      AddRange(range);
    }
  }
}
