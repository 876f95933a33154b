/*
 * Holds a point's X, Y and Z coordinates as properties of a modeless window that raise a change
 * notification only when a value actually differs, with the window itself as binding source.
 */
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for Point3DWindow.xaml
    /// </summary>
    public partial class Point3DWindow : ModelessWindow
    {
        private double _pointX;
        private double _pointY;
        private double _pointZ;
        private const string DEFAULT_TITLE = "Add Point";

        public double PointX
        {
            get { return _pointX; }
            set
            {
                // Exact comparison: assigning the same double again raises no notification, while
                // NaN never equals itself, so assigning NaN notifies every time.
                if (_pointX != value)
                {
                    _pointX = value;
                    NotifyPropertyChanged("PointX");
                }
            }
        }

        public double PointY
        {
            get { return _pointY; }
            set
            {
                if (_pointY != value)
                {
                    _pointY = value;
                    NotifyPropertyChanged("PointY");
                }
            }
        }

        public double PointZ
        {
            get { return _pointZ; }
            set
            {
                if (_pointZ != value)
                {
                    _pointZ = value;
                    NotifyPropertyChanged("PointZ");
                }
            }
        }

        public Point3DWindow(Window parent, string title=DEFAULT_TITLE) : base(parent, true)
        {
            // Makes this instance the binding source for the window's content.
            this.DataContext = this;
            this.InitializeComponent();
            // Assigned after InitializeComponent, so the constructor argument replaces any title
            // the markup sets.
            Title = title;
        }
    }
}
