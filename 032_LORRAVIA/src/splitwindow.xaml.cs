/*
 * Lets the user pick a volume and a splitter from two lists of geometry nodes. The two list
 * properties are not stored here; they read and write the ItemsSource of the volumeSelector and
 * splitterSelector controls directly. The two selections are dependency properties. Their static
 * change callbacks pass each change, with its old and new value, to a plain handler field on the
 * same window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SplitWindow.xaml
    /// </summary>
    public partial class SplitWindow : ModelessGeometryWindow
    {
        #region Constructor
        public SplitWindow(System.Windows.Window parent, devDept.Geometry.Vector3D offset) : base(parent, offset)
        {
            // The window is its own binding source, so XAML bindings resolve against the
            // properties declared here.
            this.DataContext = this;

            /// Loads Window components from XAML
            InitializeComponent();

        }
        #endregion

        #region Dependency Properties

        /// All Volume Existing CAD Nodes
        public ObservableCollection<GeometryNode> AllVolumesList

        {
            // Yields null when ItemsSource is unset or is not an ObservableCollection of
            // GeometryNode, because the as cast returns null on a mismatch.
            get { return volumeSelector.ItemsSource as ObservableCollection<GeometryNode>; }
            set { volumeSelector.ItemsSource = value; }
        }

        public static DependencyProperty SelectedVolumeProperty = DependencyProperty.Register("SelectedVolume", typeof(GeometryNode),
             typeof(SplitWindow), new PropertyMetadata(OnSelectedVolumeChanged));
        /// <summary>
        /// This is a public delegate field, not an event. The change callback invokes it only when
        /// something is attached.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedVolumeChanged;

        public GeometryNode SelectedVolume
        {
            get { return (GeometryNode)GetValue(SelectedVolumeProperty); }
            set { SetValue(SelectedVolumeProperty, value); }
        }

        public static void OnSelectedVolumeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            SplitWindow window = (SplitWindow)sender;

            // With no handler attached, the change is still stored but nobody is told.
            if (window.SelectedVolumeChanged != null)
            {
                // Sends the property name along with both nodes, so a listener can compare the
                // previous selection with the new one.
                window.SelectedVolumeChanged(window, new PropertyChangedExtendedEventArgs("SelectedVolume", args.OldValue, args.NewValue));
            }
        }

        /// All Splitter Existing CAD Nodes
        public ObservableCollection<GeometryNode> AllSplittersList
        {
            // Same pass-through to the control as AllVolumesList, so reads return null until a
            // matching collection is assigned.
            get { return splitterSelector.ItemsSource as ObservableCollection<GeometryNode>; }
            set { splitterSelector.ItemsSource = value; }
        }

        public static DependencyProperty SelectedSplitterProperty = DependencyProperty.Register("SelectedSplitter", typeof(GeometryNode),
             typeof(SplitWindow), new PropertyMetadata(OnSelectedSplitterChanged));
        public PropertyChangedExtendedEventHandler SelectedSplitterChanged;

        public GeometryNode SelectedSplitter
        {
            get { return (GeometryNode)GetValue(SelectedSplitterProperty); }
            set { SetValue(SelectedSplitterProperty, value); }
        }

        public static void OnSelectedSplitterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            SplitWindow window = (SplitWindow)sender;

            if (window.SelectedSplitterChanged != null)
            {
                window.SelectedSplitterChanged(window, new PropertyChangedExtendedEventArgs("SelectedSplitter", args.OldValue, args.NewValue));
            }
        }

        #endregion
    }
}
