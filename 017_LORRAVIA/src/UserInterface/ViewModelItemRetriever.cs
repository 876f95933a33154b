using System;
using System.Collections.Generic;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// This class provides a helper feature to retrieve a view model from a model, and cache the view model if it is not yet created.
    /// </summary>
    /// <typeparam name="ModelType">The object type of the model.</typeparam>
    /// <typeparam name="ViewModelType">The object type of the corresponding view model.</typeparam>
    public class ViewModelItemRetriever<ModelType, ViewModelType>
    {
        #region Private Variables
        /// <summary>
        /// Keyed by model with default equality. Entries are never removed, so every model seen
        /// stays referenced for the life of the retriever.
        /// </summary>
        private Dictionary<ModelType, ViewModelType> _modelToViewModel;
        #endregion Private Variables
        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewModelCreator">Function which creates view models for the provided model.</param>
        public ViewModelItemRetriever(Func<ModelType, ViewModelType> viewModelCreator)
        {
            if (viewModelCreator == null)
            {
                throw (new ArgumentNullException("viewModelCreator"));
            }

            ViewModelCreator = viewModelCreator;

            _modelToViewModel = new Dictionary<ModelType, ViewModelType>();
        }
        #endregion //Constructor(s)
        #region Public Functions
        /// <summary>
        /// Retrieve the associated view model item from the given model item.
        /// </summary>
        /// <param name="modelItem">The model item associated with a view model</param>
        /// <returns>The corresponding view model for the model</returns>
        public ViewModelType getViewModelItem (ModelType modelItem)
        {
            ViewModelType viewModelItem;
            // A null key makes Dictionary throw ArgumentNullException, so a null model item cannot
            // be looked up.
            if ( _modelToViewModel.TryGetValue ( modelItem, out viewModelItem ) == false )
            {
                // The creator runs once per distinct model. Models that compare equal share one
                // view model.
                viewModelItem = ViewModelCreator ( modelItem );
                _modelToViewModel.Add ( modelItem, viewModelItem );
            }
            return ( viewModelItem );
        }
        #endregion //Public Functions
        #region Public Properties
        /// <summary>
        /// Function used to convert a model into its corresponding view model presentation.
        /// </summary>
        public Func<ModelType, ViewModelType> ViewModelCreator { get; private set; }
        #endregion
    }
}
