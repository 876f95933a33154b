/*
 * WPF value converter between a model collection and its view-model wrapper. Convert builds the
 * wrapper through the factory passed to the constructor. ConvertBack returns the wrapper's
 * underlying Model list. Any other value gives Binding.DoNothing, so the binding leaves the other
 * side unchanged.
 */
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace LORRAVIA
{
    public class ObservableCollectionViewModelConverter<ModelType, ViewModelType> : IValueConverter
    {
        /// <summary>
        /// A null factory throws at construction, not at the first conversion.
        /// </summary>
        public ObservableCollectionViewModelConverter(Func<ObservableCollection<ModelType>, ObservableCollectionViewModel<ModelType, ViewModelType>> modelToViewModel)
        {
            if (modelToViewModel == null)
            {
                throw new ArgumentNullException("modelToViewModel");
            }
            _modelToViewModel = modelToViewModel;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = Binding.DoNothing;
            // A new wrapper is built on each call, so the view models are created again from the
            // model each time.
            if (value is ObservableCollection<ModelType> model)
            {
                result = _modelToViewModel(model);
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = Binding.DoNothing;
            // Returns the wrapper's IList model, not a new ObservableCollection.
            if (value is ObservableCollectionViewModel<ModelType, ViewModelType> viewModel)
            {
                result = viewModel.Model;
            }
            return result;
        }

        /// <summary>
        /// Factory that wraps a model collection in a view-model collection.
        /// </summary>
        private readonly Func<ObservableCollection<ModelType>, ObservableCollectionViewModel<ModelType, ViewModelType>> _modelToViewModel;
    }
}
