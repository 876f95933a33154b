/*
 * Keeps an ObservableCollection of view models, one per element of a model list, and copies later
 * edits of the collection back into that list. The constructor checks its arguments, rebuilds the
 * collection from Model through ViewModelCreator, and then attaches a change handler that writes
 * later changes into Model through ModelExtractor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    public class ObservableCollectionViewModel<ModelType, ViewModelType> : ObservableCollection<ViewModelType>
    {
        public ObservableCollectionViewModel(IList<ModelType> model, Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (viewModelCreator == null) throw new ArgumentNullException("viewModelCreator");
            if (modelExtractor == null) throw new ArgumentNullException("modelExtractor");

            Model = model;
            ViewModelCreator = viewModelCreator;
            ModelExtractor = modelExtractor;

            // The fill runs before the handler is attached, so its Clear and Add events do not
            // write back into Model.
            populateFromModel();
            _collectionChangeHandler = new ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType>(this, Model, ModelExtractor);
        }

        /// <summary>
        /// Starts from a new empty List, so Model is that list and the collection starts empty.
        /// </summary>
        public ObservableCollectionViewModel(Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor)
            : this(new List<ModelType>(), viewModelCreator, modelExtractor) { }


        public Func<ModelType, ViewModelType> ViewModelCreator { get; private set; }
        public Func<ViewModelType, ModelType> ModelExtractor { get; private set; }


        private void populateFromModel()
        {
            // Clears first, so any existing items are dropped and the result matches Model in
            // order and count.
            this.Clear();
            foreach (ModelType elementModel in Model)
            {
                ViewModelType elementViewModel = ViewModelCreator(elementModel);
                this.Add(elementViewModel);
            }
        }

        public IList<ModelType> Model { get; private set; }
        private ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType> _collectionChangeHandler;
    }
}
