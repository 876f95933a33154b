/*
 * Edits a single Point3D held in the Coordinate dependency property and exposes its X, Y and Z as
 * separate double properties for binding. Writing one component builds a new Point3D from that
 * value and the two current ones, then stores it. The Coordinate change callback then raises
 * PropertyChanged for Coordinate and all three components. IsVector only switches the bracket
 * strings between parentheses and angle brackets; IsReadOnly is stored but not read in this class.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using DevExpress.Xpf.Docking.Base;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.CodeDom;
using System.Runtime.CompilerServices;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// 3D Point Editor Control
    /// </summary>
    public partial class CoordinateEditor : UserControl, INotifyPropertyChanged
    {
        public CoordinateEditor()
        {
            InitializeComponent();
        }

        public string LeftBracket
        {
            get
            {
                return IsVector  == false ? "(" : "<";
            }
        }
        public string RightBracket
        {
            get
            {
                return IsVector == false ? ")" : ">";
            }
        }

        /// <summary>
        /// Registered with a callback, so setting the value through SetValue or a binding raises
        /// the Coordinate notifications.
        /// </summary>
        public static readonly DependencyProperty CoordinateProperty =
            DependencyProperty.Register("Coordinate", typeof(Point3D), typeof(CoordinateEditor), new PropertyMetadata(null, OnCoordinateChanged));

        private static void OnCoordinateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A direct cast is used because the property is registered only on CoordinateEditor,
            // so d is always that type.
            CoordinateEditor editor = (CoordinateEditor)d;
            editor.NotifyPropertyChanged("Coordinate");
            editor.NotifyPropertyChanged("CoordinateX");
            editor.NotifyPropertyChanged("CoordinateY");
            editor.NotifyPropertyChanged("CoordinateZ");
        }

        public bool IsVector
        {
            get { return (bool)GetValue(IsVectorProperty); }
            set
            {
                SetValue(IsVectorProperty, value); 
            }
        }

        public static readonly DependencyProperty IsVectorProperty =
            DependencyProperty.Register("IsVector", typeof(bool), typeof(CoordinateEditor), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CoordinateEditor), new PropertyMetadata(false));

        public Point3D Coordinate
        {
            get { return (GetValue(CoordinateProperty) as Point3D); }
            set
            {
                SetValue(CoordinateProperty, value);
                // SetValue already runs OnCoordinateChanged when the value changes, so these lines
                // raise the same four notifications again. They also fire when the same instance
                // is assigned again and the callback does not run.
                NotifyPropertyChanged("Coordinate");
                NotifyPropertyChanged("CoordinateX");
                NotifyPropertyChanged("CoordinateY");
                NotifyPropertyChanged("CoordinateZ");
            }
        }

        /// <summary>
        /// Replaces the Point3D with a new instance instead of changing the existing one; the
        /// PropertyChanged notifications come from the Coordinate property callback.
        /// </summary>
        protected void SetCoordinateValue(double X, double Y, double Z)
        {
            SetValue(CoordinateProperty, new Point3D(X, Y, Z));
        }

        public double CoordinateX
        {
            // A null Coordinate reads as NaN in each component.
            get { return Coordinate == null ? Double.NaN : Coordinate.X; }
            set
            {
                // Example: with Coordinate null, setting X to 2 passes because 2 != NaN, so a new
                // Point3D(2, NaN, NaN) is stored. Since NaN never equals itself, assigning NaN
                // always creates a new instance.
                if (value != CoordinateX)
                    SetCoordinateValue(value, CoordinateY, CoordinateZ);
            }
        }

        public double CoordinateY
        {
            get { return Coordinate == null ? Double.NaN : Coordinate.Y; }
            set
            {
                // Example: for (1, 2, 3), setting Y to 5 stores a new Point3D(1, 5, 3), while
                // setting Y to 2 stores nothing and raises no notification.
                if (value != CoordinateY)
                    SetCoordinateValue(CoordinateX, value, CoordinateZ);
            }
        }

        public double CoordinateZ
        {
            get { return Coordinate == null ? Double.NaN : Coordinate.Z; }
            set
            {
                if (value != CoordinateZ)
                    SetCoordinateValue(CoordinateX, CoordinateY, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
