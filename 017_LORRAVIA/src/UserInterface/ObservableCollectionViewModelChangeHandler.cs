using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// This provides a utility method that can be used to have an observable collection of models keep its corresponding observable collection of view models in sync with one another.
    /// </summary>
    /// <typeparam name="ModelType">The object type that is being viewed</typeparam>
    /// <typeparam name="ViewModelType">The object type that is visualizing the model type</typeparam>
    public class ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType>
    {
        #region Private Member Variables
        /// <summary>
        /// Re-entry guard. Editing the target makes it raise its own CollectionChanged, which would
        /// call this handler again and mirror the edit back onto the source. While this is true,
        /// that echo is ignored.
        /// </summary>
        private bool _isResponding;
        #endregion //Private Member Variables

        #region Constructor(s)
        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="viewModel">The observable collection of view models that is associated with the model.  This observable collection is the target of the handler.</param>
        /// <param name="model">The model whose collection is reacting to changes</param>
        /// <param name="modelExtractor">Function used to obtain the model from a view model object.</param>
        /// <param name="viewModelRetriever">Function used to obtain the view model from a model object.</param>
        public ObservableCollectionViewModelChangeHandler ( ObservableCollection<ViewModelType> viewModel, IList<ModelType> model, Func<ViewModelType,ModelType> modelExtractor, ViewModelItemRetriever<ModelType,ViewModelType> viewModelRetriever )
        {
            ViewModel = viewModel;
            Model = model;
            ModelExtractor = modelExtractor;
            ViewModelRetriever = viewModelRetriever;

            // The view model side is always watched. The model side is watched only when it is an
            // ObservableCollection, so a plain IList model only receives changes and never pushes
            // them.
            ViewModel.CollectionChanged += viewModelCollectionChanged;

            ObservableCollection<ModelType> observableCollection = ( Model as ObservableCollection<ModelType> );
            if ( observableCollection != null )
            {
                observableCollection.CollectionChanged += modelCollectionChanged;
            }
        }
        #endregion //Constructor(s)

        #region Public Properties
        /// <summary>
        /// The ObservableCollection view model corresponding to the wrapped model.
        /// </summary>
        public ObservableCollection<ViewModelType> ViewModel { get; protected set; }

        /// <summary>
        /// The model who is being viewed by the corresponding view model.
        /// </summary>
        public IList<ModelType> Model { get; protected set; }

        /// <summary>
        /// Function used to obtain the model object from a view model object.
        /// </summary>
        public Func<ViewModelType,ModelType> ModelExtractor { get; protected set; }

        /// <summary>
        /// Function used to obtain the view model object from a model object.
        /// </summary>
        public ViewModelItemRetriever<ModelType, ViewModelType> ViewModelRetriever { get; protected set; }
        #endregion //Public Properties

        #region Public Functions
        /// <summary>
        /// Change handler that responds to changes in the view model.
        /// </summary>
        /// <param name="sender">The observable collection of views that has sent this call.</param>
        /// <param name="args">The event argument describing the change in the collection.</param>
        public void viewModelCollectionChanged ( object sender, NotifyCollectionChangedEventArgs args )
        {
            this.collectionChanged ( this.ViewModel, this.Model, args, ModelExtractor );
        }

        /// <summary>
        /// Change handler that responds to changes in the model.
        /// </summary>
        /// <param name="sender">The object that has sent this call.</param>
        /// <param name="args">Event argument describing the change in the model.</param>
        public void modelCollectionChanged ( object sender, NotifyCollectionChangedEventArgs args )
        {
            // Model-to-view-model mapping goes through the retriever cache. The same model then
            // yields the same view model instance, which the Remove-by-value path below depends
            // on.
            this.collectionChanged ( Model, this.ViewModel, args, ViewModelRetriever.getViewModelItem );
        }
        #endregion //Public Functions

        #region Private Functions
        /// <summary>
        /// Common collection change handler to handle any changes to a source collection.
        /// </summary>
        /// <typeparam name="SourceType">The object type whose collection is reacting to changes.</typeparam>
        /// <typeparam name="TargetType">The object type of the corresponding collection that responds to changes in the source collection.</typeparam>
        /// <param name="source">The collection of source objects that has a change to inform the target.</param>
        /// <param name="target">The collection of target object that responds to changes in the source collection.</param>
        /// <param name="args">Event argument describing the change within the source collection.</param>
        /// <param name="sourceToTarget">Function which converts a source object to the corresponding target object.</param>
        private void collectionChanged<SourceType,TargetType> ( IList<SourceType> source, IList<TargetType> target, NotifyCollectionChangedEventArgs args, Func<SourceType,TargetType> sourceToTarget )
        {
            // Does nothing when called re-entrantly or when either list is null.
            if ( !_isResponding && source != null && target != null )
            {
                _isResponding = true;

                // Any change whose args lack either item list, and every Reset, rebuilds the whole
                // target from the source in source order.
                if ( args.OldItems == null || args.NewItems == null || args.Action == NotifyCollectionChangedAction.Reset )
                {
                    //If we don't have any information on old versus new values, too hard to update each item.  Just clear it and repopulate instead.
                    target.Clear ();
                    foreach ( SourceType item in source )
                    {
                        target.Add ( sourceToTarget ( item ) );
                    }
                }
                else
                {
                    switch ( args.Action )
                    {
                        //If we have just added (or inserted) new items, we can add them iteratively in the order we received them (which hopefully would be the correct order for now).
                        case NotifyCollectionChangedAction.Add:
                            for ( int i = 0; i < args.NewItems.Count; ++i )
                            {
                                // Items go in at NewStartingIndex plus their offset. For example,
                                // three items starting at 2 land at 2, 3 and 4.
                                target.Insert ( i + args.NewStartingIndex, sourceToTarget ( ( SourceType )args.NewItems[ i ] ) );
                            }
                            break;
                        //If we are just removing old items, we can simply remove those items in the same order we are requested.
                        case NotifyCollectionChangedAction.Remove:
                            foreach ( object fi in args.OldItems )
                            {
                                //Don't actually need the old item, just the index (to make sure we don't accidently remove a different one at a different index).
                                SourceType item = ( SourceType )fi;
                                // Each RemoveAt shifts later items down, so removing at the same
                                // index once per old item clears a contiguous block. For example,
                                // two items from index 4 means removing target[4] twice.
                                target.RemoveAt ( args.OldStartingIndex );
                            }
                            break;
                        //We are planning to replace items, so we need the first simple operation - grab the corresponding target object and replace it.
                        //Move is a more complex version of the same thing - we need to remove it from the current position and then insert it in the correct index (for the model).
                        case NotifyCollectionChangedAction.Replace:
                        case NotifyCollectionChangedAction.Move:
                            //Special case for the single move/replace operation.
                            if ( args.OldItems?.Count == 1 && args.NewItems?.Count == 1 )
                            {
                                // Remove first, then insert. For a Move from 1 to 3 the target
                                // ends up with the item at 3, as in the source. For a Replace both
                                // indexes are the same.
                                target.RemoveAt ( args.OldStartingIndex );
                                target.Insert ( args.NewStartingIndex, sourceToTarget ( ( SourceType )args.NewItems[ 0 ] ) );
                            }
                            else
                            {
                                //Performing a whole swap of the items, so remove each of the old items from the target first.
                                foreach ( SourceType item in args.OldItems )
                                {
                                    // Remove by value only finds the item if this returns an
                                    // object equal to the one already in the target. Otherwise
                                    // nothing is removed.
                                    TargetType targetItem = sourceToTarget ( item );
                                    target.Remove ( targetItem );
                                }

                                //We can then iterate through the list of items and add them in the specific order they are being requested to be in.
                                List<(int,TargetType)> convertedList = new List<(int,TargetType)> (args.NewItems.Count);
                                foreach ( SourceType newItem in args.NewItems )
                                {
                                    // Uses the item's current position in the source. Each new
                                    // item must be present there, because an index of -1 makes
                                    // Insert throw.
                                    int index = source.IndexOf ( newItem );
                                    TargetType convertedItem = sourceToTarget ( newItem );
                                    convertedList.Add ( (index, convertedItem) );
                                }

                                // Inserting in ascending index order keeps the earlier positions
                                // fixed. For example, with indexes 5 and 2, inserting 2 first
                                // leaves 5 pointing at the right slot.
                                foreach ( var insertionGroup in convertedList.OrderBy ( item => item.Item1 ) )
                                {
                                    target.Insert ( insertionGroup.Item1, insertionGroup.Item2 );
                                }
                            }
                            break;
                        default:
                            throw ( new NotImplementedException () );
                    }
                }
                // Cleared only after all target edits, so that the change events they raise are
                // ignored.
                _isResponding = false;

            }
        }
        #endregion //Private Functions
    }
}
