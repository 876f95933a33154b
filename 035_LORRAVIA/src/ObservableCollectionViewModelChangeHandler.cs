/*
 * Keeps a model list in step with an ObservableCollection of view models. On each
 * CollectionChanged event it either rebuilds the model list from the whole collection or applies
 * the same positional change, and it maps each view model to its model through ModelExtractor. The
 * model list is only written, never read back into the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    public class ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType>
    {
        public ObservableCollectionViewModelChangeHandler(ObservableCollection<ViewModelType> viewModel,
            IList<ModelType> model,
            Func<ViewModelType, ModelType> modelExtractor)
        {
            ViewModel = viewModel;
            Model = model;
            ModelExtractor = modelExtractor;

            // From this point on, every change to the view-model collection is copied into Model.
            ViewModel.CollectionChanged += new NotifyCollectionChangedEventHandler(viewModelCollectionChanged);
        }


        public ObservableCollection<ViewModelType> ViewModel { get; protected set; }
        public IList<ModelType> Model { get; protected set; }
        public Func<ViewModelType, ModelType> ModelExtractor { get; protected set; }

        public void viewModelCollectionChanged(Object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any event without both OldItems and NewItems, and any Reset, rebuilds Model from the
            // whole collection. Clearing first means Model ends with the same count and order as
            // ViewModel.
            if (args.OldItems == null || args.NewItems == null || args.Action == NotifyCollectionChangedAction.Reset)
            {
                Model.Clear();
                foreach (ViewModelType newElementViewModel in ViewModel)
                {
                    Model.Add(ModelExtractor(newElementViewModel));
                }
            }
            else
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < args.NewItems.Count; i++)
                            Model.Insert(i + args.NewStartingIndex, ModelExtractor((ViewModelType)args.NewItems[i]));
                        return;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (ViewModelType oldElementViewModel in args.OldItems)
                            Model.RemoveAt(args.OldStartingIndex);
                        return;

                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                        // Single-item path: remove at the old index, then insert at the new index.
                        // For a Move from 1 to 3, the element is removed at 1 and inserted at 3,
                        // the same order ObservableCollection.Move uses. For a Replace the two
                        // indexes are equal.
                        if ((args.OldItems?.Count == 1) & (args.NewItems?.Count == 1))
                        {
                            Model.RemoveAt(args.OldStartingIndex);
                            Model.Insert(args.NewStartingIndex, ModelExtractor((ViewModelType)args.NewItems[0]));
                            return;
                        }

                        // Multi-item path: old models are removed by equality of the extracted
                        // model, not by position.
                        foreach (ViewModelType oldElementViewModel in args.OldItems)
                            Model.Remove(ModelExtractor(oldElementViewModel));

                        var itemsToInsert = new List<(int, ModelType)>(args.NewItems.Count);
                        foreach (ViewModelType newElementViewModel in args.NewItems)
                        {
                            // Each new item's position is taken from the already-updated
                            // ViewModel.
                            int index = ViewModel.IndexOf(newElementViewModel);
                            ModelType modelToInsert = ModelExtractor(newElementViewModel);
                            itemsToInsert.Add((index, modelToInsert));
                        }

                        // Inserting in ascending index order places each item at its final
                        // position. For example, items at 2 and 5 are inserted at 2 first, so the
                        // insert at 5 lands after it.
                        foreach ((int index, ModelType modelElementToInsert) in itemsToInsert.OrderBy(item => item.Item1))
                            Model.Insert(index, modelElementToInsert);
                        return;
                }
            }
        }
    }
}
