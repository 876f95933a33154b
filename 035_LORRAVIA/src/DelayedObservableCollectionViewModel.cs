/*
 * Keeps a list of view models, one per element of a model list, and copies later edits of that
 * list back into the model list. The constructor checks its arguments, fills the collection from
 * Model through ViewModelCreator, and then attaches an ObservableCollectionViewModelChangeHandler
 * that writes each later change into Model through ModelExtractor. The handler is attached after
 * the fill, so filling the collection does not write back into Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class DelayedObservableCollectionViewModel<ModelType, ViewModelType> : DelayedObservableCollection<ViewModelType>
    {
        /// <summary>
        /// The delay time goes unchanged to the base collection. A null list or null function
        /// throws ArgumentNullException before anything is stored.
        /// </summary>
        public DelayedObservableCollectionViewModel(IList<ModelType> model, Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor, double _defaultDelayTime = 0.01) : base(_defaultDelayTime)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (viewModelCreator == null) throw new ArgumentNullException("viewModelCreator");
            if (modelExtractor == null) throw new ArgumentNullException("modelExtractor");

            Model = model;
            ViewModelCreator = viewModelCreator;
            ModelExtractor = modelExtractor;

            populateFromModel();
            _collectionChangeHandler = new ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType>(this, Model, ModelExtractor);
        }

        /// <summary>
        /// Starts from a new empty List, so the collection begins empty and Model is that list.
        /// </summary>
        public DelayedObservableCollectionViewModel(Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor)
            : this(new List<ModelType>(), viewModelCreator, modelExtractor) { }


        public Func<ModelType, ViewModelType> ViewModelCreator { get; private set; }
        public Func<ViewModelType, ModelType> ModelExtractor { get; private set; }

        private void populateFromModel()
        {
            // Creates one view model per model element, in Model's order, and replaces the current
            // contents in one ClearAndAddRange call.
            ClearAndAddRange(Model.Select(elementModel => { return ViewModelCreator(elementModel); }));
        }
        public IList<ModelType> Model { get; private set; }

        /// <summary>
        /// Holds the handler that copies this collection's changes into Model.
        /// </summary>
        private ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType> _collectionChangeHandler;
    }
}
