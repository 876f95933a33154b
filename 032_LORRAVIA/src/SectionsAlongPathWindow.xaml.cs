/*
 * Lets the user divide a chosen path into consecutive segments whose lengths are edited in a grid.
 * The selected geometry and the selected path are dependency properties. Their change callbacks
 * raise the matching public delegates, set TotalPathLength from the path curve, and rebuild or
 * rebalance the segment list. One SegmentLength is flagged LastSegment and takes the remainder, so
 * the lengths add up to TotalPathLength. The insert and remove handlers treat that row as being at
 * the end, or at index 0 when the list is flipped. New lists are generated either from a count or
 * from a fixed length, depending on which input box last had focus.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LORRAVIA.UserInterface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public partial class SectionsAlongPathWindow : ModelessGeometryWindow
    {

        public static DependencyProperty SelectedGeometryProperty =
            DependencyProperty.Register("SelectedGeometry", typeof(GeometryNode),
                typeof(SectionsAlongPathWindow),
                new PropertyMetadata(new PropertyChangedCallback(OnSelectedGeometryChanged)));

        /// <summary>
        /// Backed directly by the combo box's ItemsSource, so it reads null if that source is not
        /// an ObservableCollection&lt;GeometryNode&gt;.
        /// </summary>
        public ObservableCollection<GeometryNode> GeometryOptions
        {
            get { return geometryComboBox.ItemsSource as ObservableCollection<GeometryNode>; }
            set { geometryComboBox.ItemsSource = value; }
        }

        public GeometryNode SelectedGeometry
        {
            get { return (GeometryNode)GetValue(SelectedGeometryProperty); }
            set { SetValue(SelectedGeometryProperty, value); }
        }

        /// <summary>
        /// Plain delegate field invoked from OnSelectedGeometryChanged with the old and new values.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedGeometryChanged;

        /// <summary>
        /// Raises SelectedGeometryChanged before touching any lengths. With no path or a
        /// user-defined path, only the last segment is rebalanced. With a predefined path, the
        /// length is reread from its current curve, and the TotalPathLength setter then rebalances.
        /// The curve itself is not refitted here; CreateAxisCutLines does that.
        /// </summary>
        public static void OnSelectedGeometryChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            SectionsAlongPathWindow window = (SectionsAlongPathWindow)sender;
            if (window.SelectedGeometryChanged != null)
                window.SelectedGeometryChanged(window, new PropertyChangedExtendedEventArgs("SelectedGeometry", args.OldValue, args.NewValue));
            if (window.SelectedPath == null || window.SelectedPath.IsUserDefined)
                window.UpdateLastSegment();
            else
                window.TotalPathLength = window.SelectedPath.Curve.Length();
        }

        public ObservableCollection<SegmentPath> PathOptions
        {
            get { return pathComboBox.ItemsSource as ObservableCollection<SegmentPath>; }
            set { pathComboBox.ItemsSource = value; }
        }

        public static DependencyProperty SelectedPathProperty =
            DependencyProperty.Register("SelectedPath", typeof(SegmentPath),
                typeof(SectionsAlongPathWindow),
                new PropertyMetadata(new PropertyChangedCallback(OnSelectedPathChanged)));

        public SegmentPath SelectedPath
        {
            set
            {
                // SetValue runs OnSelectedPathChanged synchronously when the value differs, which
                // clears CustomVector. The next line then replaces it with a view model built from
                // the new path. A WPF binding writes through SetValue and skips this setter; in
                // that case the CustomVector getter rebuilds the vector lazily.
                SetValue(SelectedPathProperty, value);
                CustomVector = new Vector3DViewModel(value.CustomVector);
            }

            get
            {
                return (SegmentPath)GetValue(SelectedPathProperty);
            }
        }

        #region Properties
        /// <summary>
        /// Cached view model of the selected path's custom vector; null means it is rebuilt on the
        /// next read.
        /// </summary>
        private Vector3DViewModel _customVector;
        public Vector3DViewModel CustomVector
        {
            get
            {
                // With no path, a fresh empty view model is returned on every read and nothing is
                // cached.
                if (SelectedPath == null)
                    return new Vector3DViewModel();
                // The lazy rebuild goes through the setter so bound controls get a change
                // notification.
                if (_customVector == null)
                    this.CustomVector = new Vector3DViewModel(this.SelectedPath.CustomVector);

                return _customVector;
            }
            set
            {
                _customVector = value;
                NotifyPropertyChanged("CustomVector");
            }
        }
        #endregion
        public PropertyChangedExtendedEventHandler SelectedPathChanged;

        /// <summary>
        /// Sets TotalPathLength first (0 without a path), and its setter rebalances the last
        /// segment. It then drops the cached vector and raises SelectedPathChanged. Finally
        /// UpdateSegments regenerates the list against the new length, replacing it whenever the
        /// active box holds a valid value.
        /// </summary>
        public static void OnSelectedPathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            SectionsAlongPathWindow window = (SectionsAlongPathWindow)sender;
            SegmentPath newPath = (SegmentPath)args.NewValue;
            if (newPath == null)
            {
                window.TotalPathLength = 0;
            }
            else
            {
                window.TotalPathLength = newPath.Curve.Length();
            }

            // Clearing the cached vector makes the getter rebuild it from the new path.
            window.CustomVector = null;

            if (window.SelectedPathChanged != null)
                window.SelectedPathChanged(window, new PropertyChangedExtendedEventArgs("SelectedPath", args.OldValue, args.NewValue));

            window.UpdateSegments();
        }

        /// <summary>
        /// Registered without a change callback, so only the CLR setter calls UpdateLastSegment.
        /// Writes that go straight through SetValue, such as bindings, change the length without
        /// rebalancing.
        /// </summary>
        public static DependencyProperty TotalPathLengthProperty =
            DependencyProperty.Register("TotalPathLength", typeof(double),
                typeof(SectionsAlongPathWindow));

        public double TotalPathLength
        {
            get { return (double)GetValue(TotalPathLengthProperty); }
            set { SetValue(TotalPathLengthProperty, value); UpdateLastSegment(); }
        }

        #region Properties
        /// <summary>
        /// Backed by the grid's ItemsSource; assigning a new list rebalances its last segment
        /// against the current TotalPathLength.
        /// </summary>
        public ObservableCollection<SegmentLength> SegmentLengths
        {
            get { return SegmentLengthsGrid.ItemsSource as ObservableCollection<SegmentLength>; }
            set
            {
                SegmentLengthsGrid.ItemsSource = value;
                UpdateLastSegment();
            }
        }
        #endregion
        /// <summary>
        /// Fits the predefined axis paths to the extents of the selected geometry, through its centre.
        /// </summary>
        public void CreateAxisCutLines()
        {
            if (PathOptions == null)
                return;

            // Only face entities are handled; a null geometry or any other entity leaves the axis
            // paths unchanged.
            if (SelectedGeometry?.CleanEntity is IFace)
            {
                var mesh = Geometer.ConvertToMesh(SelectedGeometry.CleanEntity);
                // Bounds start at opposite extreme values so the first vertex sets both min and
                // max.
                Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                foreach (Point3D point in mesh.Vertices)
                {
                    min.X = Math.Min(min.X, point.X);
                    min.Y = Math.Min(min.Y, point.Y);
                    min.Z = Math.Min(min.Z, point.Z);

                    max.X = Math.Max(max.X, point.X);
                    max.Y = Math.Max(max.Y, point.Y);
                    max.Z = Math.Max(max.Z, point.Z);
                }

                // An index stays -1 when that axis path is absent. User-defined paths with these
                // names are skipped, and with duplicate names the last match wins.
                int x = -1;
                int y = -1;
                int z = -1;
                foreach (var value in PathOptions)
                    if (!value.IsUserDefined && value.Name == "X Axis")
                        x = PathOptions.IndexOf(value);
                    else if (!value.IsUserDefined && value.Name == "Y Axis")
                        y = PathOptions.IndexOf(value);
                    else if (!value.IsUserDefined && value.Name == "Z Axis")
                        z = PathOptions.IndexOf(value);

                // The centre comes from the mesh's own bounding box, while the line ends use the
                // scanned extents. For example, with X extents -2..6 and centre (2,1,0), the X
                // Axis path becomes a line from (-2,1,0) to (6,1,0).
                Point3D center = (mesh.BoxMin + mesh.BoxMax) / 2;
                if (x >= 0)
                    PathOptions[x].Curve = new Line(new Point3D(min.X, center.Y, center.Z), new Point3D(max.X, center.Y, center.Z));
                if (y >= 0)
                    PathOptions[y].Curve = new Line(new Point3D(center.X, min.Y, center.Z), new Point3D(center.X, max.Y, center.Z));
                if (z >= 0)
                    PathOptions[z].Curve = new Line(new Point3D(center.X, center.Y, min.Z), new Point3D(center.X, center.Y, max.Z));
            }
          
        }

        #region Construction
        public SectionsAlongPathWindow(Window parent, Vector3D offset, bool editMode = false) : base(parent, offset)
        {
            EditMode = editMode;
            this.Title = editMode ? "Edit Parameters to Change Sections" : "Sections Along Path";


            // Set before InitializeComponent so bindings created while the XAML loads resolve
            // against this window's properties.
            DataContext = this;

            InitializeComponent();
        }

        public bool EditMode { get; private set; }
        #endregion
        #region Input Panel Stuff

        private void SegmentLengthsGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Headers are 1-based row numbers taken from the row's current index.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void SegmentLengthsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLastSegment();
        }

        private void addAboveButtonHandler(object sender, RoutedEventArgs e)
        {
            int selectedIndex = SegmentLengthsGrid.SelectedIndex;

            // Inserts above the selected row. With no selection (-1) it inserts at the top, or at
            // index 1 when flipped so the last segment stays first. A flipped list with row 0
            // selected also gets the new row at 1.
            SegmentLengths.Insert(
                Math.Max(selectedIndex, isFlipped() ? 1 : 0),
                new SegmentLength(0));

            // Refresh regenerates rows so the index-based headers match the new order. A new
            // zero-length row leaves the last segment's length unchanged.
            SegmentLengthsGrid.Items.Refresh();
            UpdateLastSegment();
        }

        private void addBelowButtonHandler(object sender, RoutedEventArgs e)
        {
            int selectedIndex = SegmentLengthsGrid.SelectedIndex;
            if (selectedIndex < 0)
                selectedIndex = SegmentLengths.Count - 1;

            // Clamped so that in normal order the new row never goes after the last segment. With
            // 3 unflipped rows and no selection, selectedIndex becomes 2 and the row is inserted
            // at min(3, 2) = 2, just before the last segment. When flipped the bound is Count, so
            // the row may be appended.
            SegmentLengths.Insert(
                Math.Max(0, Math.Min(selectedIndex + 1, isFlipped() ? SegmentLengths.Count : SegmentLengths.Count - 1)),
                new SegmentLength(0));

            SegmentLengthsGrid.Items.Refresh();
            UpdateLastSegment();
        }

        private void removeButtonHandler(object sender, RoutedEventArgs e)
        {
            int selectedIndex = SegmentLengthsGrid.SelectedIndex;
            // With no selection the default is the last ordinary row: the end when flipped,
            // otherwise the row just before the last segment.
            if (selectedIndex < 0)
                selectedIndex = isFlipped() ? SegmentLengths.Count - 1 : SegmentLengths.Count - 2;

            // A single unflipped row with no selection gives -1 here, and the flagged last segment
            // is never removed.
            if (selectedIndex < 0 || SegmentLengths[selectedIndex].LastSegment)
                return;

            SegmentLengths.RemoveAt(selectedIndex);
            SegmentLengthsGrid.Items.Refresh();
            UpdateLastSegment();
        }

        private void flipButtonHandler(object sender, RoutedEventArgs e)
        {
            // Reverses the list in place by swapping pairs from both ends; 5 rows swap (0,4) and
            // (1,3) and leave 2. The left item is copied before it is overwritten.
            for (int i = 0, j = SegmentLengths.Count - 1; i < j; i++, j--)
            {
                SegmentLength temp = new SegmentLength(SegmentLengths[i]);
                SegmentLengths[i] = SegmentLengths[j];
                SegmentLengths[j] = temp;
            }
        }

        private void customOkayButtonHandler(Object sender, EventArgs args)
        {
            // Checks every row, including the computed last one, which becomes zero or negative
            // once the other lengths reach TotalPathLength.
            foreach (SegmentLength segment in SegmentLengths)
                if (segment.Length <= 0)
                {
                    MessageBox.Show("Segments must have length greater than 0.");
                    return;
                }

            Okay();
        }

        private bool createSegmentsByNumber(int segments)
        {
            if (segments < 1)
                return false;
            if (SegmentLengths == null)
                return false;

            // Splits the total evenly: a total of 10 with 4 segments gives four rows of 2.5, with
            // the last flagged. A count below 1 or a missing list returns false and leaves
            // everything untouched.
            double length = TotalPathLength / segments;
            SegmentLengths.Clear();
            for (int i = 0; i < segments; i++)
                SegmentLengths.Add(new SegmentLength(length));
            SegmentLengths[SegmentLengths.Count - 1].LastSegment = true;

            SegmentLengthsGrid.Items.Refresh();

            return true;
        }

        private bool createSegmentsByLength(double length)
        {
            if (length <= 0)
                return false;
            if (SegmentLengths == null)
                return false;

            // Truncating division counts the full segments, and any remainder becomes one extra
            // flagged row. Total 10 with length 3 gives three rows of 3 plus a fourth of 1. An
            // exact fit of 9 flags the third row of 3. A length above the total yields a single
            // row holding the whole total, and a total of 0 leaves the list empty with nothing
            // flagged.
            int segments = (int)(TotalPathLength / length);
            SegmentLengths.Clear();
            for (int i = 0; i < segments; i++)
                SegmentLengths.Add(new SegmentLength(length));

            double lastLength = TotalPathLength - (segments * length);
            if (lastLength > 0)
                SegmentLengths.Add(new SegmentLength(lastLength));

            if (SegmentLengths.Count > 0)
                SegmentLengths[SegmentLengths.Count - 1].LastSegment = true;

            SegmentLengthsGrid.Items.Refresh();
            return true;
        }

        //Help user tie selected item with spinedit values.
        private void SpinEdit_GotFocus(object sender, RoutedEventArgs e)
        {
            // Finds the SegmentLength that this editor's Value is bound to and selects its row, so
            // the grid selection follows the focused editor.
            var expression = System.Windows.Data.BindingOperations.GetBindingExpression(
                (sender as LORRAVIASpinEdit), DevExpress.Xpf.Editors.SpinEdit.ValueProperty);

            if (expression != null)
                SegmentLengthsGrid.SelectedItem = expression.ResolvedSource as SegmentLength;
        }
        private void SpinEdit_ValueChanged(object sender, EventArgs e)
        {
            var expression = System.Windows.Data.BindingOperations.GetBindingExpression(
                (sender as LORRAVIASpinEdit), DevExpress.Xpf.Editors.SpinEdit.ValueProperty);

            // Only edits on the selected row rebalance. GotFocus makes the focused editor's row
            // the selected one, so value changes raised for other rows are ignored.
            if (expression == null || SegmentLengthsGrid.SelectedItem != expression.ResolvedSource as SegmentLength)
                return;

            UpdateLastSegment();
        }

        //Segment Construction UI
        private void NumSegmentsBox_ValueChanged(object sender, EventArgs e)
        {
            // The cast truncates a fractional count; counts below 1 leave the list as it is.
            int segments = (int)NumSegmentsBox.Value;
            createSegmentsByNumber(segments);
        }

        private void SegmentLengthBox_ValueChanged(object sender, EventArgs e)
        {
            // A length of 0 or less leaves the list as it is.
            double length = (double)SegmentLengthBox.Value;
            createSegmentsByLength(length);
        }


        #region Additional
        private bool isFlipped()
        {
            // Flipped means the flagged segment sits at index 0; a single row never counts as
            // flipped.
            return SegmentLengths.Count > 1 && SegmentLengths[0].LastSegment;
        }
        private void UpdateLastSegment()
        {
            if (SegmentLengths == null)
                return;

            // Sums every unflagged row and gives the flagged row the rest. A total of 10 with rows
            // 3, 3 and a flagged row sets the flagged one to 4. With no flagged row nothing
            // changes.
            double nonLastTotal = 0;
            int lastSegment = -1;
            for (int i = 0; i < SegmentLengths.Count; i++)
            {
                if (SegmentLengths[i].LastSegment)
                    lastSegment = i;
                else
                    nonLastTotal += SegmentLengths[i].Length;
            }

            if (lastSegment >= 0)
                SegmentLengths[lastSegment].Length = TotalPathLength - nonLastTotal;
        }
        /// <summary>
        /// Set by the focus handlers below. It stays false until the count box gets focus, so
        /// UpdateSegments uses the length box by default.
        /// </summary>
        bool usingNumSegBox;
        private void UpdateSegments()
        {
            if (SegmentLengths == null)
                return;

            if (usingNumSegBox && NumSegmentsBox != null)
            {
                int segments = (int)NumSegmentsBox.Value;
                createSegmentsByNumber(segments);
            }
            else if (SegmentLengthBox != null)
            {
                double length = (double)SegmentLengthBox.Value;
                createSegmentsByLength(length);
            }
        }

        private void UpdatePreDefinedAxis()
        {
            // Matches the predefined-path branch of OnSelectedGeometryChanged; the TotalPathLength
            // setter then rebalances the last segment.
            if (SelectedPath == null || SelectedPath.IsUserDefined)
                return;

            TotalPathLength = SelectedPath.Curve.Length();
        }

        private void NumSegmentsBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the count box, greys the length box, and records the count box as the
            // source UpdateSegments regenerates from.
            BrushConverter brushConverter = new BrushConverter();
            NumSegmentsBox.Background = Brushes.White;
            NumSegmentsBox.Foreground = Brushes.Black;

            SegmentLengthBox.Background = (Brush)brushConverter.ConvertFrom("#F0F0F0");
            SegmentLengthBox.Foreground = Brushes.LightGray;

            usingNumSegBox = true;
        }

        private void SegmentLengthBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Mirror of NumSegmentsBox_GotFocus, making the length box the active source.
            BrushConverter brushConverter = new BrushConverter();
            SegmentLengthBox.Background = Brushes.White;
            SegmentLengthBox.Foreground = Brushes.Black;

            NumSegmentsBox.Background = (Brush)brushConverter.ConvertFrom("#F0F0F0");
            NumSegmentsBox.Foreground = Brushes.LightGray; 

            usingNumSegBox = false;
        }
        #endregion
        #endregion
    }
}
