/*
 * Holds a single rotation value for binding and raises a change notification only when a different
 * value is set.
 */
using LORRAVIA.GenericViewModel;

namespace LORRAVIA
{
    public class RotationUserControlViewModel : ViewModelBase
    {
        #region Fields

        private double _rotation;

        #endregion Fields

        #region Public Constructors

        public RotationUserControlViewModel(double rotation)
        {
            _rotation = rotation;
        }

        #endregion Public Constructors

        #region Public Properties

        public double Rotation
        {
            get { return _rotation; }
            set
            {
                // Exact comparison means setting the same value raises nothing; the literal
                // "Rotation" must match the property name.
                if (_rotation != value)
                {
                    _rotation = value;
                    NotifyPropertyChanged("Rotation");
                }
            }
        }

        #endregion Public Properties
    }
}
