/*
 * Defines vertex rows in two forms: numeric 2D and 3D points, and text 2D and 3D rows whose
 * strings are parsed only when IsNumerical is called. Every setter raises a change event with the
 * old and new value, and only when the value differs. All four types can sit in the indexed
 * collections through ObservableIndexedItem. The 3D text row also orders itself by its strings.
 */
using System;

namespace LORRAVIA
{
    /// <summary>
    /// 2D坐标
    /// </summary>
    public class ObservableVertex2D : ObservableIndexedItem, IVertex
    {
        public ObservableVertex2D()
        {
            // Double.MaxValue marks an unset coordinate; AnyDoubleMax checks for it.
            _x = Double.MaxValue;
            _y = Double.MaxValue;
        }

        public double X
        {
            get
            {
                return _x;
            }
            set
            {
                // NaN never equals itself, so assigning NaN raises an event every time.
                if (_x != value) { var old = _x; _x = value; RaisePropertyChanged("X", old, _x); }
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y != value) { var old = _y; _y = value; RaisePropertyChanged("Y", old, _y); }
            }
        }

        public double Z
        {
            get
            {
                // A 2D vertex has no Z: reads always give Double.MaxValue, and writes are
                // discarded without an event.
                return Double.MaxValue;
            }
            set
            {
                
            }
        }

        public bool AnyDoubleMax
        {
            get
            {
                // True while either coordinate still holds the unset marker from the constructor.
                return _x == Double.MaxValue || _y == Double.MaxValue;
            }
        }

        private double _x, _y;
    }


    /// <summary>
    /// 3D坐标
    /// </summary>
    public class ObservableVertex3D : ObservableIndexedItem, IVertex
    {
        /// <summary>
        /// Coordinates start at 0 here, unlike the 2D type's MaxValue.
        /// </summary>
        public ObservableVertex3D()
        {
        }

        public ObservableVertex3D(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public double X
        {
            get
            {
                return _x;
            }
            set
            {
                if (_x != value) { var old = _x; _x = value; RaisePropertyChanged("X", old, _x); }
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y != value) { var old = _y; _y = value; RaisePropertyChanged("Y", old, _y); }
            }
        }

        public double Z
        {
            get
            {
                return _z;
            }
            set
            {
                if (_z != value) { var old = _z; _z = value; RaisePropertyChanged("Z", old, _z); }
            }
        }

        /// <summary>
        /// 坐标
        /// </summary>
        private double _x, _y, _z;
    }


    /// <summary>
    /// 2D坐标的文本表示
    /// </summary>
    public class ObservableVertex2DText : ObservableIndexedItem
    {
        public ObservableVertex2DText()
        {
            SetEmpty();
        }

        public ObservableVertex2DText(string x, string y)
        {
            // Unlike the parameterless constructor, null strings are kept as given, and
            // IsNumerical then reports false.
            _x = x;
            _y = y;
        }

        public ObservableVertex2DText(string x, string y, IObservableIndexedItemCollection container)
            :this(x, y)
        {
            // The container is set here; a collection that adopts the item later replaces it.
            setContainer(container);
        }

        public ObservableVertex2DText clone()
        {
            // Copies only the strings, so the new row has no container, unlike Clone, which keeps
            // it.
            return new ObservableVertex2DText(_x, _y);
        }

        // To display table and polyline vertices
        public string X
        {
            get
            {
                return _x;
            }
            set
            {
                // String != compares contents, so setting an equal string raises nothing.
                if (_x != value) { var old = _x; _x = value; RaisePropertyChanged("X", old, _x); }
            }
        }

        public string Y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y != value) { var old = _y; _y = value; RaisePropertyChanged("Y", old, _y); }
            }
        }

        // For graph rendering
        public bool IsNumerical(out double[] values)
        {
            double x = 0, y = 0;
            // Both must parse under the current culture. && stops at the first failure and leaves
            // the rest 0, and values always has two entries: ("3", "") gives false and [3, 0].
            bool res = Double.TryParse(_x, out x) && Double.TryParse(_y, out y);

            values = new double[2] { x, y };
            return res;
        }

        // For table clear and remove
        public void SetEmpty()
        {
            _x = "";
            _y = "";
        }

        private string _x;
        private string _y;
    }



    /// <summary>
    /// 3D坐标的文本表示
    /// </summary>
    public class ObservableVertex3DText : ObservableIndexedItem, IComparable
    {
        public ObservableVertex3DText()
        {
            // A new row starts with three empty strings, which never parse, so VertexTable treats
            // it as empty.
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
            return new ObservableVertex3DText(_x, _y, _z);
        }

        // To display table and polyline vertices
        public string X
        {
            get
            {
                return _x;
            }
            set
            {
                if (_x != value) { var old = _x; _x = value; RaisePropertyChanged("X", old, _x); }
            }
        }

        public string Y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y != value) { var old = _y; _y = value; RaisePropertyChanged("Y", old, _y); }
            }
        }

        public string Z
        {
            get
            {
                return _z;
            }
            set
            {
                if (_z != value) { var old = _z; _z = value; RaisePropertyChanged("Z", old, _z); }
            }
        }

        // For graph rendering
        public bool IsNumerical(out double[] values)
        {
            double x = 0, y = 0, z = 0;
            // Same rule as the 2D row: ("1", "2", "x") gives false and [1, 2, 0].
            bool res = Double.TryParse(_x, out x) && Double.TryParse(_y, out y) && Double.TryParse(_z, out z);

            values = new double[3] { x, y, z };
            return res;
        }

        // For table clear and remove
        public void SetEmpty()
        {
            _x = "";
            _y = "";
            _z = "";
        }


        // For empty VertexTable entry filter
        int IComparable.CompareTo(object obj)
        {
            // Reachable only through IComparable. Compares X, then Y, then Z with
            // string.CompareTo, which is culture-aware rather than numeric, so "10" sorts before
            // "2". Rows of three empty strings compare equal, and any other object throws.
            ObservableVertex3DText xyz = obj as ObservableVertex3DText;
            if (xyz != null)
            {
                if (_x != xyz.X)
                {
                    return _x.CompareTo(xyz.X);
                }
                else if (_y != xyz.Y)
                {
                    return _y.CompareTo(xyz.Y);
                }
                else
                {
                    return _z.CompareTo(xyz.Z);
                }
            }
            else
            {
                throw new ArgumentException("Object is not an ObservableVertex3DText.", "obj");
            }
        }

        private string _x;
        private string _y;
        private string _z;
    }

}
