using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Reflection;
using System.ComponentModel;
using System.Windows;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// This converter can be used to convert any enum to string.
    /// In this conversion, it utilized the Description attribute of the enumerator values to convert to string.
    /// Enumerator values without a Description attribute will use the literal string name of the enum.
    /// </summary>
    public class GeneralEnumStringConverter<T> : IValueConverter where T : Enum
    {
        /// <summary>
        /// Returns the Description of the member of T that matches value, or the member name when
        /// it has no Description. A null value shows as an empty string.
        /// </summary>
        public object Convert ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            if ( value == null )
            {
                return ( "" );
            }

            // The lookup goes by the text of value, so value must print as the name of a single
            // member of T.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])( typeof(T).GetField ( value.ToString () ) ).GetCustomAttributes ( typeof ( DescriptionAttribute ), false );
            if ( attributes != null && attributes.Length > 0 )
            {
                // Only the first DescriptionAttribute is used, and attributes inherited from
                // elsewhere are not searched.
                return attributes[ 0 ].Description;
            }
            else
            {
                return value.ToString ();
            }
        }
        
        /// <summary>
        /// Reverse lookup. A member that has a Description is matched only by that text and never
        /// by its name. A member without one is matched by its name. The first field that matches
        /// wins.
        /// </summary>
        public object ConvertBack ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            foreach ( System.Reflection.FieldInfo fi in typeof(T).GetFields () )
            {
                DescriptionAttribute attribute = Attribute.GetCustomAttribute ( fi, typeof ( DescriptionAttribute ) ) as DescriptionAttribute;
                if ( attribute != null )
                {
                    // Equals compares a string with the incoming object, so a value that is not a
                    // string never matches and the loop falls through to the exception.
                    if ( attribute.Description.Equals ( value ) )
                    {
                        return fi.GetValue ( null );
                    };
                }
                else
                {
                    if ( fi.Name.Equals ( value ) )
                    {
                        return fi.GetValue ( null );
                    };
                }
            }
            // Any text that matches no Description and no plain member name ends here.
            throw new ArgumentException ( "Not found.", "description" );
        }
    }

    /// <summary>
    /// This class defines a converter which can be used to convert an ObservableCollection of models into an ObservableCollection of View Models.
    /// </summary>
    /// <typeparam name="ModelType">Type containing the data to be displayed, otherwise known as the model.</typeparam>
    /// <typeparam name="ViewModelType">Type containing additional information necessary for display (e.g. whether the items are selected, any commands to be used against the models, etc.)</typeparam>
    public class ObservableCollectionViewModelConverter<ModelType,ViewModelType> : IValueConverter
    {
        #region Private Member Variables
        /// <summary>
        /// Supplied by the owner. Each Convert call runs it, so whether a new wrapper is built each
        /// time depends on this delegate.
        /// </summary>
        private readonly Func<ObservableCollection<ModelType>,ObservableCollectionViewModel<ModelType,ViewModelType>> _modelToViewModel;
        #endregion //Private Member Variables

        #region Construtor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="modelToViewModel">Delegate which can convert the collection of model objects into an ObservableCollectionViewModel object.</param>
        public ObservableCollectionViewModelConverter ( Func<ObservableCollection<ModelType>,ObservableCollectionViewModel<ModelType,ViewModelType>> modelToViewModel )
        {
            if ( modelToViewModel == null )
            {
                throw ( new ArgumentNullException ( "modelToViewModel" ) );
            }

            _modelToViewModel = modelToViewModel;
        }
        #endregion //Constructor(s)

        #region Convert/ConvertBack
        /// <summary>
        /// This function converts an ObservableCollection of models into a corresponding ObservableCollection View Model.
        /// </summary>
        /// <param name="value">ObservableCollection of model objects to be converted to an ObservableCollectionViewModel</param>
        /// <param name="targetType">Type of value.  Ignored here.</param>
        /// <param name="parameter">Parameter to customize the conversion.  Ignored here.</param>
        /// <param name="culture">Culture to use in the conversion.  Ignored here.</param>
        /// <returns>An ObservableCollectionViewModel containing the given ObservableCollection of models.</returns>
        public object Convert ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Binding.DoNothing leaves the binding target unchanged when value is null or not an
            // ObservableCollection of ModelType.
            object returnValue = Binding.DoNothing;

            ObservableCollection<ModelType> modelCollection = ( value as ObservableCollection<ModelType> );
            if ( modelCollection != null )
            {
                returnValue = _modelToViewModel ( modelCollection );
            }

            return ( returnValue );
        }

        /// <summary>
        /// This function converts an ObservableCollection View Model into its corresponding observable collection of models
        /// </summary>
        /// <param name="value">ObservableCollectionViewModel to be converted to an ObservableCollection of models.</param>
        /// <param name="targetType">Type of value.  Ignored here.</param>
        /// <param name="parameter">Parameter to customize the conversion process.  Ignored here.</param>
        /// <param name="culture">Culture to use in the conversion process.  Ignored here.</param>
        /// <returns>ObservableCollection of models contained within the corresponding ObservableCollectionViewModel.</returns>
        public object ConvertBack ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            object returnValue = Binding.DoNothing;

            ObservableCollectionViewModel<ModelType, ViewModelType> viewModel = ( value as ObservableCollectionViewModel<ModelType,ViewModelType> );
            if ( viewModel != null )
            {
                // Hands back the wrapped list as it stands. It is typed IList, so it may not be an
                // ObservableCollection.
                returnValue = viewModel.Model;
            }

            return ( returnValue );
        }
        #endregion //Convert/ConvertBack
    }
}
