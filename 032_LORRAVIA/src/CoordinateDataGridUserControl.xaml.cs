/*
 * Wraps a point grid in a user control that exposes a Points collection and three per-axis enabled
 * flags as dependency properties. It also raises INotifyPropertyChanged for the flags. A change to
 * any flag, whether made through the CLR setter or through a binding, runs one callback that
 * raises notifications for all three names. Bindings on the three flags are therefore refreshed
 * together.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using DevExpress.Xpf.Docking.Base;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// 3D Point Editor Control
    /// </summary>
    public partial class CoordinateDataGridUserControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CoordinateDataGridUserControl()
        {
            InitializeComponent();
            // The flags default to false in their metadata, so setting them true fires the change
            // callback for each. The explicit RaiseEnabledNotifications call after that sends the
            // three notifications once more.
            IsXEnabled = IsYEnabled = IsZEnabled = true;
            RaiseEnabledNotifications();
        }

        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(ObservableCollection<NotifyingPoint3D>), typeof(CoordinateDataGridUserControl), new PropertyMetadata(null, new PropertyChangedCallback(OnPointsChanged)));

        public ObservableCollection<NotifyingPoint3D> Points
        {
            get { return (ObservableCollection<NotifyingPoint3D>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var points = e.NewValue as ObservableCollection<NotifyingPoint3D>;
            }
        }

        public static readonly DependencyProperty IsXEnabledProperty =
            DependencyProperty.Register("IsXEnabled", typeof(bool), typeof(CoordinateDataGridUserControl), new PropertyMetadata(false, new PropertyChangedCallback(OnEnabledChanged)));

        public bool IsXEnabled
        {
            get { return (bool)GetValue(IsXEnabledProperty); }
            set
            {
                SetValue(IsXEnabledProperty, value);
                // A binding writes the dependency property directly and skips this setter, so in
                // that case the OnEnabledChanged callback is what notifies.
                NotifyPropertyChanged("IsXEnabled");
            }
        }

        public static readonly DependencyProperty IsYEnabledProperty =
            DependencyProperty.Register("IsYEnabled", typeof(bool), typeof(CoordinateDataGridUserControl), new PropertyMetadata(false, new PropertyChangedCallback(OnEnabledChanged)));

        public bool IsYEnabled
        {
            get { return (bool)GetValue(IsYEnabledProperty); }
            set
            {
                SetValue(IsYEnabledProperty, value);
                NotifyPropertyChanged("IsYEnabled");
            }
        }

        public static readonly DependencyProperty IsZEnabledProperty =
            DependencyProperty.Register("IsZEnabled", typeof(bool), typeof(CoordinateDataGridUserControl), new PropertyMetadata(false, new PropertyChangedCallback(OnEnabledChanged)));

        public bool IsZEnabled
        {
            get { return (bool)GetValue(IsZEnabledProperty); }
            set
            {
                SetValue(IsZEnabledProperty, value);
            }
        }

        protected void RaiseEnabledNotifications()
        {
            NotifyPropertyChanged("IsXEnabled");
            NotifyPropertyChanged("IsYEnabled");
            NotifyPropertyChanged("IsZEnabled");
        }

        /// <summary>
        /// This callback is shared by all three flags and does not check which one changed. It
        /// notifies all three names, so a listener can get a notification for a flag whose value
        /// did not change.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var v = sender as CoordinateDataGridUserControl;
            if (v != null)
            {
                v.RaiseEnabledNotifications();
            }
        }
    }
}
