/*
 * Holds a material's name, display colour and a used flag, and raises a change notification when
 * any of them is set.
 */
using System.Windows.Media;
using LORRAVIA;


namespace Slide3
{
    public class RSPileMaterial : PropertyChangedRaiser
    {
        private string _name;
        private Color _colour;
        private bool _used;

        /// <summary>
        /// Leaves the name null, the colour all zero and Used false.
        /// </summary>
        public RSPileMaterial() : base() { }

        public RSPileMaterial(string name, Color c, bool used) : base()
        {
            _colour = c;
            _name = name;
            _used = used;
        }

        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public Color Colour
        {
            get
            {
                return _colour;
            }
            set
            {
                // Raises only when the colour actually changes, and sends the old and new values.
                if (_colour != value)
                {
                    Color oldValue = _colour;
                    _colour = value;
                    RaisePropertyChanged("Colour", oldValue, value, null);
                }
            }
        }
        public bool Used { get { return _used; } set { _used = value; RaisePropertyChanged("Used"); } }
    }
}
