/*
 * A WPF control that holds a 2D coordinate as a dependency property and lets X and Y be edited as
 * separate values. Editing one component builds a new vector or point from it and the current
 * other component; IsVector decides which type is built. The new coordinate is stored through
 * SetValue, and the change callback then raises property-changed events so bindings on Coordinate,
 * CoordinateX and CoordinateY refresh. IsVector also chooses angle or round brackets.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CoordinateEditor.xaml
    /// </summary>
    public partial class CoordinateEditor : UserControl, INotifyPropertyChanged
    {

        public CoordinateEditor()
        {
            InitializeComponent();
        }

        // This front end editor is somewhat specifically bound to LORRAVIA2DComparable
        public static readonly DependencyProperty CoordinateProperty =
            DependencyProperty.Register(nameof(Coordinate), typeof(LORRAVIA2DComparable), typeof(CoordinateEditor), new PropertyMetadata(null, OnCoordinateChanged));

        /// <summary>
        /// Runs for every change to the stored value, bindings included, because CoordinateX and
        /// CoordinateY have no dependency properties of their own and need explicit events.
        /// </summary>
        private static void OnCoordinateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (CoordinateEditor)d;
            editor.NotifyPropertyChanged(nameof(Coordinate));
            editor.NotifyPropertyChanged(nameof(CoordinateX));
            editor.NotifyPropertyChanged(nameof(CoordinateY));
        }

        public static readonly DependencyProperty IsVectorProperty =
            DependencyProperty.Register(nameof(IsVector), typeof(bool), typeof(CoordinateEditor), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(CoordinateEditor), new PropertyMetadata(false));

        public string LeftBracket => IsVector ? "<" : "(";
        public string RightBracket => IsVector? ">" : ")";

        public bool IsVector
        {
            get => (bool)GetValue(IsVectorProperty);
            set => SetValue(IsVectorProperty, value);
        }
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public LORRAVIA2DComparable Coordinate
        {
            // A value that is not a LORRAVIA2DComparable reads back as null.
            get => GetValue(CoordinateProperty) as LORRAVIA2DComparable;
            set {
                SetValue(CoordinateProperty, value);
                // Change events are also raised by the property-changed callback, so SetValue from
                // SetCoordinateValue or a binding raises them for Coordinate, CoordinateX and
                // CoordinateY.
                NotifyPropertyChanged(nameof(Coordinate));
                NotifyPropertyChanged(nameof(CoordinateX));
                NotifyPropertyChanged(nameof(CoordinateY));
            }
        }

        /// <summary>
        /// Replaces the coordinate rather than changing it, and the type comes from IsVector at
        /// edit time, so a stored point can become a vector. For example, with IsVector true and Y
        /// at 4, setting X to 3 stores a LORRAVIA2DVector(3, 4).
        /// </summary>
        protected void SetCoordinateValue(double X, double Y)
        {
            if (IsVector)
                SetValue(CoordinateProperty, new LORRAVIA2DVector(X, Y));
            else
                SetValue(CoordinateProperty, new LORRAVIA2DPoint(X, Y));
        }

        public double CoordinateX
        {
            get {
                // With no coordinate, both components read NaN, so setting X first creates a
                // coordinate whose Y is NaN.
                if (Coordinate is null)
                    return double.NaN; 
                return Coordinate.X;
            }
            set
            {
                // Skips equal values, so echoed writes neither replace the coordinate nor raise
                // events; NaN never equals itself, so a NaN write always goes through.
                if (value != CoordinateX)
                    SetCoordinateValue(value, CoordinateY);
            } 
        }
        public double CoordinateY
        {
            get
            {
                if (Coordinate is null)
                    return double.NaN;
                return Coordinate.Y;
            }
            set
            {
                if (value != CoordinateY)
                    SetCoordinateValue(CoordinateX, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
