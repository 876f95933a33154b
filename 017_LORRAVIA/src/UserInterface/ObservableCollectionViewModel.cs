using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// This is an ObservableCollection which represents a view model of a collection of models.  This is intended to be used in conjunction with a converter
    /// which has access to the model collection and allows the View Models to update accordingly as the collection changes.
    /// </summary>
    /// <typeparam name="ModelType">The object type whose collection is reacting to changes.</typeparam>
    /// <typeparam name="ViewModelType">The object type of the corresponding collection that responds to changes in the source collection.</typeparam>
    public class ObservableCollectionViewModel<ModelType,ViewModelType> : ObservableCollection<ViewModelType>
    {
        #region Private Member Variables
        private ObservableCollectionViewModelChangeHandler<ModelType,ViewModelType> _collectionChangeHandler;
        #endregion //Private Member Variables

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model whose collection this ObservableCollection represents.</param>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        /// <param name="modelExtractor">Function which retrieves a model from a provided view model.</param>
        public ObservableCollectionViewModel ( IList<ModelType> model, Func<ModelType,ViewModelType> viewModelCreator, Func<ViewModelType,ModelType> modelExtractor )
        {
            // All three arguments are required. The handler calls both delegates without checking
            // them.
            if ( model == null )
            {
                throw ( new ArgumentNullException ( "model" ) );
            }

            if ( viewModelCreator == null )
            {
                throw ( new ArgumentNullException ( "viewModelCreator" ) );
            }

            if ( modelExtractor == null )
            {
                throw ( new ArgumentNullException ( "modelExtractor" ) );
            }

            this.Model = model;
            this.ViewModelCreator = viewModelCreator;
            this.ModelExtractor = modelExtractor;

            // Populate before the handler exists. Otherwise the Clear and Adds here would raise
            // change events that get mirrored back into Model.
            populateFromModel ();

            //Setup the change handler that will respond to additions or subtractions to either collection.
            _collectionChangeHandler = new ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType> (this, Model, ModelExtractor, new ViewModelItemRetriever<ModelType, ViewModelType>(ViewModelCreator));
        }

        /// <summary>
        /// Convenience Constructor.  Here, the collection is provided by the caller, and a collection is dynamically created based on the contents of that collection.
        /// </summary>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        /// <param name="modelExtractor">Function which retrieves a model from a provided view model.</param>
        public ObservableCollectionViewModel ( Func<ModelType,ViewModelType> viewModelCreator, Func<ViewModelType,ModelType> modelExtractor ) : this ( new List<ModelType> (), viewModelCreator, modelExtractor )
        {
        }
        #endregion //Constructor(s)

        #region Public Properties
        /// <summary>
        /// This is the collection of models (otherwise known as the "wrapped" object).
        /// </summary>
        public IList<ModelType> Model { get; private set; }

        /// <summary>
        /// Function used to convert a model into its corresponding view model presentation.
        /// </summary>
        public Func<ModelType, ViewModelType> ViewModelCreator { get; private set; }

        /// <summary>
        /// Function used to convert a view model into its corresponding model representation.
        /// </summary>
        public Func<ViewModelType,ModelType> ModelExtractor { get; private set; }
        #endregion //Public Properties

        #region Private Functions
        /// <summary>
        /// Private function to populate the ObservableCollection from the model collection.
        /// </summary>
        private void populateFromModel ()
        {
            // Clearing first means a repeated call rebuilds the list rather than appending
            // duplicates.
            this.Clear ();

            foreach ( ModelType elementModel in Model )
            {
                ViewModelType viewModel = ViewModelCreator ( elementModel );
                this.Add ( viewModel );
            }
        }
        #endregion //Private Functions
    }

    /// <summary>
    /// This is an ObservableCollection which represents a view model of a collection of models.  This is intended to be used in conjunction with a converter
    /// which has access to the model collection and allows the View Models to update accordingly as the collection changes.  As the name implies, this collection adds additional
    /// DelayedObservableCollection features, to help with concerns about asynchronous updates to the collection versus binding failures.
    /// </summary>
    /// <typeparam name="ModelType">The object type whose collection is reacting to changes.</typeparam>
    /// <typeparam name="ViewModelType">The object type of the corresponding collection that responds to changes in the source collection.</typeparam>
    public class DelayedObservableCollectionViewModel<ModelType, ViewModelType> : DelayedObservableCollection<ViewModelType>
    {
        #region Private Member Variables
        private ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType> _collectionChangeHandler;
        #endregion //Private Member Variables
        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model whose collection this ObservableCollection represents.</param>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        /// <param name="modelExtractor">Function which retrieves a model from a provided view model.</param>
        /// <param name="_defaultDelayTime">Optional parameter to set the delay time for the delayed version of the observable collection.  Defaults to 0.01.</param>
        public DelayedObservableCollectionViewModel ( IList<ModelType> model, Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor, double _defaultDelayTime = 0.01 ) : base (_defaultDelayTime)
        {
            // The base constructor has already run with the delay by the time these checks run.
            if (model == null)
            {
                throw (new ArgumentNullException("model"));
            }

            if (viewModelCreator == null)
            {
                throw (new ArgumentNullException("viewModelCreator"));
            }

            if (modelExtractor == null)
            {
                throw (new ArgumentNullException("modelExtractor"));
            }

            this.Model = model;
            this.ViewModelCreator = viewModelCreator;
            this.ModelExtractor = modelExtractor;

            // As in the plain version, populate before the handler is attached so the initial fill
            // is not pushed back into Model.
            populateFromModel();

            //Setup the change handler that will respond to additions or subtractions to either collection.
            _collectionChangeHandler = new ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType>(this, Model, ModelExtractor, new ViewModelItemRetriever<ModelType, ViewModelType>(ViewModelCreator));
        }

        /// <summary>
        /// Convenience Constructor.  Here, the collection is provided by the caller, and a collection is dynamically created based on the contents of that collection.
        /// </summary>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        /// <param name="modelExtractor">Function which retrieves a model from a provided view model.</param>
        public DelayedObservableCollectionViewModel(Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor) : this(new List<ModelType>(), viewModelCreator, modelExtractor)
        {
        }
        #endregion //Constructor(s)

        #region Public Properties
        /// <summary>
        /// This is the collection of models (otherwise known as the "wrapped" object).
        /// </summary>
        public IList<ModelType> Model { get; private set; }

        /// <summary>
        /// Function used to convert a model into its corresponding view model presentation.
        /// </summary>
        public Func<ModelType, ViewModelType> ViewModelCreator { get; private set; }

        /// <summary>
        /// Function used to convert a view model into its corresponding model representation.
        /// </summary>
        public Func<ViewModelType, ModelType> ModelExtractor { get; private set; }
        #endregion //Public Properties
        #region Private Functions
        /// <summary>
        /// Private function to populate the ObservableCollection from the model collection.
        /// </summary>
        private void populateFromModel ()
        {
            // Select is lazy, so ViewModelCreator runs only as ClearAndAddRange consumes the
            // sequence.
            this.ClearAndAddRange ( Model.Select ( elementModel => ViewModelCreator ( elementModel ) ) );
        }
        #endregion //Private Functions
    }

    /// <summary>
    /// This is an ObservableCollection which represents a view model of a collection of models.  This is intended to be used in conjunction with a converter
    /// which has access to the model collection and allows the View Models to update accordingly as the collection changes.  As the name implies, this collection adds additional
    /// SuppressablePreviewableObservableCollection features, which help to mitigate some concerns about asynchronous updates to the collection versus binding failures.
    /// </summary>
    /// <typeparam name="ModelType">The object type whose collection is reacting to changes.</typeparam>
    /// <typeparam name="ViewModelType">The object type of the corresponding collection that responds to changes in the source collection.</typeparam>
    public class SuppressablePreviewableObservableCollectionViewModel<ModelType, ViewModelType> : SuppressablePreviewableObservableCollection<ViewModelType>
    {
        #region Private Member Variables
        private ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType> _collectionChangeHandler;
        #endregion //Private Member Variables
        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model whose collection this ObservableCollection represents.</param>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        /// <param name="modelExtractor">Function which retrieves a model from a provided view model.</param>
        public SuppressablePreviewableObservableCollectionViewModel(IList<ModelType> model, Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor) : base ()
        {
            if (model == null)
            {
                throw (new ArgumentNullException("model"));
            }

            if (viewModelCreator == null)
            {
                throw (new ArgumentNullException("viewModelCreator"));
            }

            if (modelExtractor == null)
            {
                throw (new ArgumentNullException("modelExtractor"));
            }

            this.Model = model;
            this.ViewModelCreator = viewModelCreator;
            this.ModelExtractor = modelExtractor;

            // Populate before the handler is attached so the initial fill is not mirrored back
            // into Model.
            populateFromModel();

            //Setup the change handler that will respond to additions or subtractions to either collection.
            _collectionChangeHandler = new ObservableCollectionViewModelChangeHandler<ModelType, ViewModelType>(this, Model, ModelExtractor, new ViewModelItemRetriever<ModelType, ViewModelType>(ViewModelCreator));
        }

        /// <summary>
        /// Convenience Constructor.  Here, the collection is provided by the caller, and a collection is dynamically created based on the contents of that collection.
        /// </summary>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        /// <param name="modelExtractor">Function which retrieves a model from a provided view model.</param>
        public SuppressablePreviewableObservableCollectionViewModel(Func<ModelType, ViewModelType> viewModelCreator, Func<ViewModelType, ModelType> modelExtractor) : this(new List<ModelType>(), viewModelCreator, modelExtractor)
        {
        }
        #endregion //Constructor(s)

        #region Public Properties
        /// <summary>
        /// This is the collection of models (otherwise known as the "wrapped" object).
        /// </summary>
        public IList<ModelType> Model { get; private set; }

        /// <summary>
        /// Function used to convert a model into its corresponding view model presentation.
        /// </summary>
        public Func<ModelType, ViewModelType> ViewModelCreator { get; private set; }

        /// <summary>
        /// Function used to convert a view model into its corresponding model representation.
        /// </summary>
        public Func<ViewModelType, ModelType> ModelExtractor { get; private set; }
        #endregion //Public Properties

        #region Private Functions
        /// <summary>
        /// Private function to populate the ObservableCollection from the model collection.
        /// </summary>
        private void populateFromModel()
        {
            this.ClearAndAddRange(Model.Select(elementModel => ViewModelCreator(elementModel)), suppress: true);
        }
        #endregion //Private Functions
    }
}
