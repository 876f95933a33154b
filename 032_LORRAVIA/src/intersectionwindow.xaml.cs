/*
 * Lets the user pick two solids from one shared list and passes each pick on as an extended
 * property-change event. Both selectors are filled from the same collection. Each choice is held
 * in a dependency property whose change callback hands the old and new node to the matching public
 * handler.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for IntersectionWindow.xaml
    /// </summary>
    public partial class IntersectionWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Invoked with the old and new node when SelectedVolume0 changes. While it is null,
        /// changes are not reported.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedVolume0Changed;
        public PropertyChangedExtendedEventHandler SelectedVolume1Changed;
        public IntersectionWindow(Window parent, devDept.Geometry.Vector3D offset) : base(parent, offset)
        {
            // DataContext is set before InitializeComponent so that bindings created by the XAML
            // already resolve against this window.
            this.DataContext = this;
            InitializeComponent();
        }
        public ObservableCollection<GeometryNode> AllSolidsList
        {
            get
            {
                // Only the first selector is read, because the setter gives both selectors the
                // same collection.
                return volume0Selector.ItemsSource as ObservableCollection<GeometryNode>;
            }
            set
            {
                volume0Selector.ItemsSource = value;
                volume1Selector.ItemsSource = value;
            }
        }       
        public GeometryNode SelectedVolume0
        {
            get { return (GeometryNode)GetValue(SelectedVolume0Property); }
            set
            {
                SetValue(SelectedVolume0Property, value);
            }
        }
        public static DependencyProperty SelectedVolume0Property =
            DependencyProperty.Register("SelectedVolume0", typeof(GeometryNode), typeof(IntersectionWindow), new PropertyMetadata(OnSelectedVolume0Changed));
        /// <summary>
        /// WPF calls this only when the effective value changes, so selecting the same node again
        /// raises nothing. The cast relies on the property being registered on IntersectionWindow.
        /// </summary>
        public static void OnSelectedVolume0Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            IntersectionWindow w = (IntersectionWindow)sender;
            if (w.SelectedVolume0Changed != null)
                w.SelectedVolume0Changed(w, new PropertyChangedExtendedEventArgs("SelectedVolume0", args.OldValue, args.NewValue, null));
        }
        public GeometryNode SelectedVolume1
        {
            get { return (GeometryNode)GetValue(SelectedVolume1Property); }
            set
            {
                SetValue(SelectedVolume1Property, value);
            }
        }
        public static DependencyProperty SelectedVolume1Property =
            DependencyProperty.Register("SelectedVolume1", typeof(GeometryNode), typeof(IntersectionWindow), new PropertyMetadata(OnSelectedVolume1Changed));
        /// <summary>
        /// Same as the first callback, but for the second choice, tagged with the name
        /// SelectedVolume1.
        /// </summary>
        public static void OnSelectedVolume1Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            IntersectionWindow w = (IntersectionWindow)sender;
            if (w.SelectedVolume1Changed != null)
                w.SelectedVolume1Changed(w, new PropertyChangedExtendedEventArgs("SelectedVolume1", args.OldValue, args.NewValue, null));
        }
    }
}
