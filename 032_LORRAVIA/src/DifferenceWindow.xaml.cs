using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using devDept.Geometry;

namespace LORRAVIA
{
    public partial class DifferenceWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Dependency property for <see cref="SelectedVolume"/>.
        /// </summary>
        public static DependencyProperty SelectedVolumeProperty = DependencyProperty.Register("SelectedVolume", typeof(GeometryNode), typeof(DifferenceWindow), new PropertyMetadata(OnSelectedVolumeChanged));

        /// <summary>
        /// Event that fires when <see cref="SelectedVolume"/> changes either via internal functionality or externally.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedVolumeChanged;

        /// <summary>
        /// Dependency property for <see cref="SelectedSplitter"/>.
        /// </summary>
        public static DependencyProperty SelectedSplitterProperty = DependencyProperty.Register("SelectedSplitter", typeof(GeometryNode), typeof(DifferenceWindow), new PropertyMetadata(OnSelectedSplitterChanged));

        /// <summary>
        /// Event that fires when <see cref="SelectedSplitter"/> changes either via internal functionality or externally.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedSplitterChanged;

        /// <summary>
        /// DataContext is set before InitializeComponent so the XAML bindings to SelectedVolume,
        /// SelectedSplitter and ReverseSplitterNormals resolve against this window as soon as they
        /// are created.
        /// </summary>
        public DifferenceWindow(Window parent, Vector3D offset) : base(parent, offset)
        {
            //allows for data binding
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Bound to the AllVolumesList property of the <see cref="DifferenceWindow"/>.
        /// </summary>
        public ObservableCollection<GeometryNode> AllVolumesList
        {
            get
            {
                // Returns null when the combo box has no source or its source is not an
                // ObservableCollection<GeometryNode>.
                return volumeSelector.ItemsSource as ObservableCollection<GeometryNode>;
            }
            set
            {
                volumeSelector.ItemsSource = value;
            }
        }

        /// <summary>
        /// Currently selected volume node to be used in a difference operator.
        /// </summary>
        /// <remarks>
        /// Bound to <see cref="SelectedVolumeProperty"/> so that UI input interaction updates the property and changes to the property update UI output.
        /// </remarks>
        public GeometryNode SelectedVolume
        {
            get
            {
                return (GeometryNode)GetValue(SelectedVolumeProperty);
            }
            set
            {
                SetValue(SelectedVolumeProperty, value);
            }
        }
        /// <summary>
        /// WPF calls this only when the stored value actually changes, so the event fires for combo
        /// box picks and for code assignments alike, but not when the same node is set again.
        /// </summary>
        public static void OnSelectedVolumeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DifferenceWindow win = (DifferenceWindow)sender;
            // The event is raised with the window as sender; handlers receive both old and new
            // node, either of which can be null.
            if (win.SelectedVolumeChanged != null)
            {
                win.SelectedVolumeChanged(win, new PropertyChangedExtendedEventArgs(nameof(SelectedVolume), args.OldValue, args.NewValue, null));
            }
        }

        /// <summary>
        /// Bound to the AllSplittersList property of the <see cref="DifferenceWindow"/>.
        /// </summary>
        public ObservableCollection<GeometryNode> AllSplittersList
        {
            get
            {
                return splitterSelector.ItemsSource as ObservableCollection<GeometryNode>;
            }
            set
            {
                splitterSelector.ItemsSource = value;
            }
        }

        /// <summary>
        /// Currently selected splitter node to be used in a difference operator.
        /// </summary>
        /// <remarks>
        /// Bound to <see cref="SelectedSplitterProperty"/> so that UI input interaction updates the property and changes to the property update UI output.
        /// </remarks>
        public GeometryNode SelectedSplitter
        {
            get
            {
                return (GeometryNode)GetValue(SelectedSplitterProperty);
            }
            set
            {
                SetValue(SelectedSplitterProperty, value);
            }
        }
        /// <summary>
        /// Same contract as OnSelectedVolumeChanged: it runs only on a real change, whether it
        /// comes from the combo box or from code.
        /// </summary>
        public static void OnSelectedSplitterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DifferenceWindow win = (DifferenceWindow)sender;
            if (win.SelectedSplitterChanged != null)
            {
                win.SelectedSplitterChanged(win, new PropertyChangedExtendedEventArgs(nameof(SelectedSplitter), args.OldValue, args.NewValue, null));
            }
        }

        /// <summary>
        /// Whether or not the splitter normals should be reversed before performing the difference.
        /// <see langword="true"/> will reverse the normal of the selected splitters.
        /// <see langword="false"/> will not change the normal of the splitters.
        /// </summary>
        public bool ReverseSplitterNormals { get; set; }
    }
}
