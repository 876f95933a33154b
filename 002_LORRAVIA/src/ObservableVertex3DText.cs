/*
 * Holds a 3D point as three strings, so text that may not yet be numeric can be kept and edited.
 * Each coordinate setter raises a change notification carrying old and new value, only when the
 * text actually differs. IsNumerical tries to parse all three coordinates, and CompareTo orders
 * vertices by X text, then Y, then Z.
 */
using System;
namespace LORRAVIA
{
    public class ObservableVertex3DText : ObservableIndexedItem, IComparable
    {  
        private string _x;
        private string _y;
        private string _z;
        public ObservableVertex3DText()
        {
            // Starts with empty strings rather than nulls. SetEmpty writes the fields directly, so
            // it raises no notifications.
            SetEmpty();
        }

        public ObservableVertex3DText(string x, string y, string z)
        {
            _x = x;
            _y = y;
            _z = z;
        } 
        public ObservableVertex3DText clone()
        {
            return new ObservableVertex3DText(this._x, this._y, this._z);
        }
        public string X
        { 
            get { return _x; }
            set
            {
                if (_x != value)
                {
                    var oldValue = _x;
                    _x = value;
                    RaisePropertyChanged("X", oldValue, _x); 
                }
            }
        }

        public string Y
        {
            get { return _y; }
            set
            {
                if (_y != value)
                {
                    var oldValue = _y;
                    _y = value;
                    RaisePropertyChanged("Y", oldValue, _y);
                }
            }
        }

        public string Z
        {
            get { return _z; }
            set
            {
                if (_z != value)
                {
                    var oldValue = _z;
                    _z = value;
                    RaisePropertyChanged("Z", oldValue, _z);
                }
            }
        }

        public bool IsNumerical(out double[] values)
        {
            double valx = 0;
            double valy = 0;
            double valz = 0;

            // The && chain stops at the first failed parse, leaving later values at 0. Example:
            // "1", "a", "3" returns false with values {1, 0, 0}. Parsing uses the current culture.
            bool result = Double.TryParse(_x, out valx) && Double.TryParse(_y, out valy) && Double.TryParse(_z, out valz);
            values = new double[] { valx, valy, valz };
            return result;
        }
        public void SetEmpty()
        {
            _x = "";
            _y = "";
            _z = "";
        }
        int IComparable.CompareTo(Object obj)
        {
            ObservableVertex3DText obs = obj as ObservableVertex3DText;

            if (obs != null)
            {
                // The ordering is culture-sensitive string order, not numeric: "10" sorts before
                // "9".
                if (_x != obs.X)
                {
                    return _x.CompareTo(obs.X);
                }
                if (_y != obs.Y)
                {
                    return _y.CompareTo(obs.Y);
                }
                return _z.CompareTo(obs.Z);
            }
            throw new ArgumentException("Object is not an ObservableVertex3DText.", nameof(obj));
        }
    }
}
