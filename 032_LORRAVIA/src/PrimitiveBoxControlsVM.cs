/*
 * Holds the bindable state for box primitive controls: the definition method, the role choice, two
 * corners, a center, the dimensions, the rotation angles and per-field error flags. Every property
 * setter stores the new value and raises PropertyChanged only when the value differs from the
 * stored one. isDegreesProperty and isErrorProperty classify property names by exact string match
 * against the names used here. DefinitionMethodList offers the display descriptions of only the
 * first two definition methods.
 */
using System.Linq;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class PrimitiveBoxControlsVM: GenericViewModel.ViewModelBase
    {
        /// <summary>
        /// Each value has an attribute giving a display description and a file label.
        /// DEFINED_BY_DIMENSIONS is 0, so it is the default selection, because
        /// _SelectedDefinitionMethod is never initialized.
        /// </summary>
        public enum DefinitionMethods
        {
            [DescriptionWithFileLabel("Dimensions", "Dimensions")]
            DEFINED_BY_DIMENSIONS,
            [DescriptionWithFileLabel("2 Corners", "2Corners")]
            DEFINED_BY_TWO_CORNERS,
            [DescriptionWithFileLabel("Expansion Factor", "ExpansionFactor")]
            DEFINED_BY_EXPANSION_FACTOR,
        }

        /// <summary>
        /// Returns true only for "xDegrees", "yDegrees" and "zDegrees", the rotation property names
        /// below. Matching is exact and case-sensitive, so "XDegrees" or null returns false.
        /// </summary>
        public bool isDegreesProperty(string name)
        { 
            switch(name){
                case "xDegrees":
                case "yDegrees":
                case "zDegrees":
                  return true;
                default:
                  return false;
            }
        }

        /// <summary>
        /// Returns true for the ten error-flag property names below. Among the rotation angles only
        /// yDegrees has an error flag, so "xDegreesHasError" returns false.
        /// </summary>
        public bool isErrorProperty(string name){
            switch(name){
                case "boxHeightHasError":
                case "boxLengthHasError":
                case "boxWidthHasError":
                case "corner0XHasError":
                case "corner1XHasError":
                case "corner0YHasError":
                case "corner1YHasError":
                case "corner0ZHasError":
                case "corner1ZHasError":
                case "yDegreesHasError":
                    return true;
                default:
                    return false;
            }
        }

        private DefinitionMethods _SelectedDefinitionMethod;
        public DefinitionMethods SelectedDefinitionMethod
        {
            get { return _SelectedDefinitionMethod; }
            set
            {
                // The equality test prevents redundant notifications, and stops a two-way binding
                // from feeding the same value back into another change event.
                if (value != _SelectedDefinitionMethod)
                {
                    _SelectedDefinitionMethod = value;
                    NotifyPropertyChanged("SelectedDefinitionMethod");
                }
            }
        }

        /// <summary>
        /// Builds a new list on every get. DEFINED_BY_EXPANSION_FACTOR is left out, so the list
        /// always yields two description strings in the order Dimensions, then 2 Corners.
        /// </summary>
        public IEnumerable<string> DefinitionMethodList
        {
            get
            {
                List<DefinitionMethods> definitionOptions = new List<DefinitionMethods>
                {
                    DefinitionMethods.DEFINED_BY_DIMENSIONS,
                    DefinitionMethods.DEFINED_BY_TWO_CORNERS,
                };

                // The LINQ query is lazy; GetEnumDescription runs only when the result is
                // enumerated.
                return from method in definitionOptions select EnumViewConverter.GetEnumDescription(method);
            }
        }

        /// <summary>
        /// An auto-property with no change notification, so replacing the list after a binding has
        /// read it does not update that binding.
        /// </summary>
        public List<string> roleComboBoxItemsSource { get; set; }



        /// <summary>
        /// Null until a value is set; comparison in the setter is by string value.
        /// </summary>
        private string _roleComboBoxSelectedItem;
        public string roleComboBoxSelectedItem
        {
            get { return _roleComboBoxSelectedItem; }
            set
            {
                if (value != _roleComboBoxSelectedItem)
                {
                    _roleComboBoxSelectedItem = value;
                    NotifyPropertyChanged("roleComboBoxSelectedItem");
                }
            }
        }
        /// <summary>
        /// Starts true, so a new model reports the role as user-defined.
        /// </summary>
        private bool _RoleIsUserDefined = true;
        public bool RoleIsUserDefined
        {
            get { return _RoleIsUserDefined; }
            set{
                if (value != _RoleIsUserDefined)
                {
                    _RoleIsUserDefined = value;
                    NotifyPropertyChanged("RoleIsUserDefined");
                }
            }
        }



        /// <summary>
        /// The string passed to NotifyPropertyChanged must match the property name exactly, and the
        /// names in isErrorProperty must match too, or bindings and name checks will miss the
        /// change.
        /// </summary>
        public bool corner0XHasError
        {
            get { return _corner0XHasError; }
            set
            {
                if (value != _corner0XHasError)
                {
                    _corner0XHasError = value;
                    NotifyPropertyChanged("corner0XHasError");
                }
            }
        }

        public bool corner1XHasError
        {
            get { return _corner1XHasError; }
            set
            {
                if (value != _corner1XHasError)
                {
                    _corner1XHasError = value;
                    NotifyPropertyChanged("corner1XHasError");
                }
            }
        }

        public bool corner0YHasError
        {
            get { return _corner0YHasError; }
            set
            {
                if (value != _corner0YHasError)
                {
                    _corner0YHasError = value;
                    NotifyPropertyChanged("corner0YHasError");
                }
            }
        }

        public bool corner1YHasError
        {
            get { return _corner1YHasError; }
            set
            {
                if (value != _corner1YHasError)
                {
                    _corner1YHasError = value;
                    NotifyPropertyChanged("corner1YHasError");
                }
            }
        }

        public bool corner0ZHasError
        {
            get { return _corner0ZHasError; }
            set
            {
                if (value != _corner0ZHasError)
                {
                    _corner0ZHasError = value;
                    NotifyPropertyChanged("corner0ZHasError");
                }
            }
        }

        public bool corner1ZHasError
        {
            get { return _corner1ZHasError; }
            set
            {
                if (value != _corner1ZHasError)
                {
                    _corner1ZHasError = value;
                    NotifyPropertyChanged("corner1ZHasError");
                }
            }
        }

        public bool boxWidthHasError
        {
            get { return _boxWidthHasError; }
            set
            {
                if (value != _boxWidthHasError)
                {
                    _boxWidthHasError = value;
                    NotifyPropertyChanged("boxWidthHasError");
                }
            }
        }

        public bool boxLengthHasError
        {
            get { return _boxLengthHasError; }
            set
            {
                if (value != _boxLengthHasError)
                {
                    _boxLengthHasError = value;
                    NotifyPropertyChanged("boxLengthHasError");
                }
            }
        }
        public bool boxHeightHasError
        {
            get { return _boxHeightHasError; }
            set
            {
                if (value != _boxHeightHasError)
                {
                    _boxHeightHasError = value;
                    NotifyPropertyChanged("boxHeightHasError");
                }
            }
        }

        public bool yDegreesHasError
        {
            get { return _yDegreesHasError; }
            set
            {
                if (value != _yDegreesHasError)
                {
                    _yDegreesHasError = value;
                    NotifyPropertyChanged("yDegreesHasError");
                }
            }
        }

        /// <summary>
        /// Backing fields for the error flags; all start false, so a new model reports no errors.
        /// </summary>
        private bool _corner0XHasError;
        private bool _corner1XHasError;
        private bool _corner0YHasError;
        private bool _corner1YHasError;
        private bool _corner0ZHasError;
        private bool _corner1ZHasError;
        private bool _boxWidthHasError;
        private bool _boxLengthHasError;
        private bool _boxHeightHasError;
        private bool _yDegreesHasError;


        /// <summary>
        /// Adds nothing beyond the base constructor; all fields keep their defaults or
        /// initializers.
        /// </summary>
        public PrimitiveBoxControlsVM() : base()
        {

        }

        /// <summary>
        /// The geometry fields default to 0.0, so a new model describes a zero-sized box at the
        /// origin with no rotation.
        /// </summary>
        private double _corner0X;
        private double _corner0Y;
        private double _corner0Z;
        private double _corner1X;
        private double _corner1Y;
        private double _corner1Z;
        private double _centerX;
        private double _centerY;
        private double _centerZ;
        private double _boxLength;
        private double _boxHeight;
        private double _boxWidth;
        private double _xDegrees;
        private double _yDegrees;
        private double _zDegrees;

        public double corner0X
        {
            get { return _corner0X; }
            set
            {
                // With doubles, `!=` treats NaN as unequal to itself, so assigning NaN twice
                // raises a notification each time. 0.0 and -0.0 compare equal, so changing between
                // them raises nothing.
                if (value != _corner0X)
                {
                    _corner0X = value;
                    NotifyPropertyChanged("corner0X");
                }
            }
        }
        public double corner0Y
        {
            get { return _corner0Y; }
            set
            {
                if (value != _corner0Y)
                {
                    _corner0Y = value;
                    NotifyPropertyChanged("corner0Y");
                }
            }
        }
        public double corner0Z
        {
            get { return _corner0Z; }
            set
            {
                if (value != _corner0Z)
                {
                    _corner0Z = value;
                    NotifyPropertyChanged("corner0Z");
                }
            }
        }
        public double corner1X
        {
            get { return _corner1X; }
            set
            {
                if (value != _corner1X)
                {
                    _corner1X = value;
                    NotifyPropertyChanged("corner1X");
                }
            }
        }
        public double corner1Y
        {
            get { return _corner1Y; }
            set
            {
                if (value != _corner1Y)
                {
                    _corner1Y = value;
                    NotifyPropertyChanged("corner1Y");
                }
            }
        }
        public double corner1Z
        {
            get { return _corner1Z; }
            set
            {
                if (value != _corner1Z)
                {
                    _corner1Z = value;
                    NotifyPropertyChanged("corner1Z");
                }
            }
        }
        /// <summary>
        /// The center coordinates are stored separately from the corners; nothing here derives one
        /// from the other.
        /// </summary>
        public double centerX
        {
            get { return _centerX; }
            set
            {
                if (value != _centerX)
                {
                    _centerX = value;
                    NotifyPropertyChanged("centerX");
                }
            }
        }
        public double centerY
        {
            get { return _centerY; }
            set
            {
                if (value != _centerY)
                {
                    _centerY = value;
                    NotifyPropertyChanged("centerY");
                }
            }
        }
        public double centerZ
        {
            get { return _centerZ; }
            set
            {
                if (value != _centerZ)
                {
                    _centerZ = value;
                    NotifyPropertyChanged("centerZ");
                }
            }
        }
        /// <summary>
        /// Length, height and width each have a matching HasError flag in isErrorProperty.
        /// </summary>
        public double boxLength
        {
            get { return _boxLength; }
            set
            {
                if (value != _boxLength)
                {
                    _boxLength = value;
                    NotifyPropertyChanged("boxLength");
                }
            }
        }
        public double boxHeight
        {
            get { return _boxHeight; }
            set
            {
                if (value != _boxHeight)
                {
                    _boxHeight = value;
                    NotifyPropertyChanged("boxHeight");
                }
            }
        }
        public double boxWidth
        {
            get { return _boxWidth; }
            set
            {
                if (value != _boxWidth)
                {
                    _boxWidth = value;
                    NotifyPropertyChanged("boxWidth");
                }
            }
        }


        // set on the GUI in the Rotation panel
        public double xDegrees
        {
            // The angle values are stored unchanged, with no wrapping into a range, so 370 stays
            // 370.
            get { return _xDegrees; }
            set
            {
                if (value != _xDegrees)
                {
                    _xDegrees = value;
                    NotifyPropertyChanged("xDegrees");
                }
            }
        }
        public double yDegrees
        {
            get { return _yDegrees; }
            set
            {
                if (value != _yDegrees)
                {
                    _yDegrees = value;
                    NotifyPropertyChanged("yDegrees");
                }
            }
        }
        public double zDegrees
        {
            get { return _zDegrees; }
            set
            {
                // Same rule as the other setters: a notification is raised only when the new angle
                // differs from the stored one.
                if (value != _zDegrees)
                {
                    _zDegrees = value;
                    NotifyPropertyChanged("zDegrees");
                }
            }
        }
    }
}
