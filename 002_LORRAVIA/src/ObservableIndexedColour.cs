/*
 * Holds one colour together with a start point, an end point and two editing flags, and raises a
 * change notification through the PropertyChangedRaiser base when they are set. Colour, StartPoint
 * and EndPoint pass both the old and the new value with the property name, while the two flags
 * pass only the name.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    public class ObservableIndexedColour : PropertyChangedRaiser
    {
        Color _colour;
        bool _editColour;
        bool _isEndPointEditable = true;

        double _endpoint;
        double _startpoint;

        public ObservableIndexedColour( )
        {
        }

        public Color Colour { get => _colour;
            set
            {
                // An assignment equal to the current colour is ignored, so no notification is
                // raised for it.
                if ( _colour != value )
                {
                    var old = _colour;
                    _colour = value;
                    RaisePropertyChanged( "Colour", old, value, null );
                }
            }
        }
        public bool IsEndPointEditable
        {
            get => _isEndPointEditable;
            set
            {
                if ( value != _isEndPointEditable )
                {
                    _isEndPointEditable = value;
                    RaisePropertyChanged( "IsEndPointEditable" );
                }
            }
        }
        public bool EditColour { get => _editColour;
            set
            {
                if ( value != _editColour )
                {
                    _editColour = value;
                    RaisePropertyChanged( "EditColour" );
                }
            }
        }

        public double EndPoint { get => _endpoint;
            set
            {
                // Unlike Colour and the flags, there is no equality check here, so every
                // assignment raises a notification, even one that repeats the current value.
                var old = _endpoint;
                _endpoint = value;
                RaisePropertyChanged( "EndPoint", old, value, null );
            }
        }

        public double StartPoint { get => _startpoint;
            set
            {
                var old = _startpoint;
                _startpoint = value;
                RaisePropertyChanged( "StartPoint", old, value, null );
            }
        }
    }
}
