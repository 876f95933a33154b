/*
 * Lets the user split a path across a chosen geometry into a list of segment lengths and preview
 * the cut. The whole path's length, from the selected path's curve, drives the list: it is rebuilt
 * either as a count of equal pieces or as fixed-length pieces plus a shorter remainder. One row in
 * the list carries the LastSegment flag and always absorbs whatever length the other rows leave,
 * so every edit ends with UpdateLastSegment recomputing it. Changing the geometry or path raises
 * the matching Changed event and refreshes lengths. Preview builds cutter meshes from the current
 * state, and the preview button is re-enabled after each edit.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// The base window for segmenting a geometry path, setting segment lengths and numbers, and pushing
    /// that info to a segment creator in the app model for creation.
    /// </summary>
    public partial class SegmenterWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Raised after _selectedGeometry has already been replaced, carrying both the old and new
        /// node.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedGeometryChanged;
        public ObservableCollection<GeometryNode> GeometryOptions
        {
            get
            {
                return geometryComboBox.ItemsSource as ObservableCollection<GeometryNode>;
            }
            set
            {
                geometryComboBox.ItemsSource = value;
            }
        }
        private GeometryNode _selectedGeometry = null;
        public GeometryNode SelectedGeometry
        {
            get
            {
                return _selectedGeometry;
            }
            set
            {
                // Only a real change reaches OnSelectedGeometryChanged, so handlers are not fired
                // when the same node is selected again.
                if (_selectedGeometry != value)
                {
                    GeometryNode oldGeometry = _selectedGeometry;
                    _selectedGeometry = value;
                    OnSelectedGeometryChanged(oldGeometry);
                    NotifyPropertyChanged("SelectedGeometry");
                }
            }
        }
        public void OnSelectedGeometryChanged(GeometryNode oldValue)
        {
            // Handlers run before the length is read, so any handler that replaces a predefined
            // axis curve has that new curve measured below.
            SelectedGeometryChanged?.Invoke(this, new PropertyChangedExtendedEventArgs("SelectedGeometry", oldValue, SelectedGeometry));
            // User-defined paths keep their length when the geometry changes, so only the
            // remainder row is refreshed; predefined axis paths take their length from their curve
            // again.
            if (SelectedPath == null || SelectedPath.IsUserDefined)
                UpdateLastSegment();
            else
                TotalPathLength = SelectedPath.Curve.Length();
            previewButton.IsEnabled = true;
        }
        
        public ObservableCollection<SegmentPath> PathOptions
        {
            get
            {
                return pathComboBox.ItemsSource as ObservableCollection<SegmentPath>;
            }
            set
            {
                pathComboBox.ItemsSource = value;
            }
        }
        private SegmentPath _selectedPath = null;
        public SegmentPath SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            set
            {
                if (_selectedPath != value)
                {
                    SegmentPath oldPath = _selectedPath;
                    _selectedPath = value;
                    OnSelectedPathChanged(oldPath);
                    NotifyPropertyChanged("SelectedPath");
                    // Each new path gets a fresh vector view model copied from its stored vector,
                    // so edits on the old path's vector do not carry over.
                    CustomVector = SelectedPath == null ? new Vector3DViewModel() : new Vector3DViewModel(SelectedPath.CustomVector);
                }
                    
            }
        }
        private Vector3DViewModel _customVector;
        public Vector3DViewModel CustomVector
        {
            get
            {
                // With no path, a new empty model is returned on every read and nothing is stored.
                if (_selectedPath == null)
                    return new Vector3DViewModel();
                else if (_customVector == null)
                    CustomVector = new Vector3DViewModel(SelectedPath.CustomVector);
                return this._customVector;
            }
            set
            {
                this._customVector = value;
                this.NotifyPropertyChanged("CustomVector");
            }
        }

        public PropertyChangedExtendedEventHandler SelectedPathChanged;
        public void OnSelectedPathChanged(SegmentPath oldValue)
        {
            // A missing path or curve gives a total of 0, which makes by-length rebuilding produce
            // an empty list.
            if (_selectedPath == null || _selectedPath.Curve == null)
                TotalPathLength = 0;
            else
                TotalPathLength = _selectedPath.Curve.Length();
            SelectedPathChanged?.Invoke(this, new PropertyChangedExtendedEventArgs("SelectedPath", oldValue, _selectedPath));
                // The per-segment length is reset to the whole path, so by-length mode starts from
                // a single segment covering the path.
                this.SegmentLength = TotalPathLength;
                    
            // The list is rebuilt from whichever mode is active, discarding rows made for the
            // previous path.
            UpdateSegments();
            previewButton.IsEnabled = true;
        }
        private double _totalPathLength;
        public double TotalPathLength
        {
            get
            {
                return _totalPathLength;
            }
            set
            {
                // The remainder row is recomputed only when the total actually changes.
                if (_totalPathLength != value)
                {
                    _totalPathLength = value;
                    UpdateLastSegment();
                    NotifyPropertyChanged("TotalPathLength");
                }
            }
        }
        public ObservableCollection<SegmentLength> SegmentLengths
        {
            get
            {
                return SegmentLengthsGrid.ItemsSource as ObservableCollection<SegmentLength>;
            }
            set
            {
                SegmentLengthsGrid.ItemsSource = value;
                // A newly assigned list gets its remainder row matched to the current total
                // straight away.
                UpdateLastSegment();
            }
        }

        /// <summary>
        /// Only face geometry is handled; other entities leave the axis paths untouched.
        /// </summary>
        public void CreateAxisCutLines()
        {
            if (PathOptions != null)
            {
                if (SelectedGeometry?.CleanEntity is IFace)
                {
                    Mesh mesh = Geometer.ConvertToMesh(SelectedGeometry.CleanEntity);
                    // Starting from the extreme values lets the first vertex set both bounds. For
                    // example, vertices with X between -2 and 6 give min.X = -2 and max.X = 6.
                    Point3D min = new Point3D(Double.MaxValue, Double.MaxValue, Double.MaxValue);
                    Point3D max = new Point3D(Double.MinValue, Double.MinValue, Double.MinValue);
                    foreach (Point3D pt in mesh.Vertices)
                    {
                        min.X = Math.Min(min.X, pt.X);
                        min.Y = Math.Min(min.Y, pt.Y);
                        min.Z = Math.Min(min.Z, pt.Z);
                        max.X = Math.Max(max.X, pt.X);
                        max.Y = Math.Max(max.Y, pt.Y);
                        max.Z = Math.Max(max.Z, pt.Z);
                    }
                    int xIndex = -1;
                    int yIndex = -1;
                    int zIndex = -1;
                    // Only predefined paths named exactly after an axis are matched; if a name
                    // repeats, the last match wins.
                    foreach (SegmentPath path in PathOptions)
                    {
                        if (!path.IsUserDefined && path.Name == "X Axis")
                            xIndex = PathOptions.IndexOf(path);
                        if (!path.IsUserDefined && path.Name == "Y Axis")
                            yIndex = PathOptions.IndexOf(path);
                        if (!path.IsUserDefined && path.Name == "Z Axis")
                            zIndex = PathOptions.IndexOf(path);
                    }
                    // Each axis line spans the vertex extent along its own axis and passes through
                    // the centre of the mesh box on the other two. With X from -2 to 6 and a
                    // centre of (2, 1, 3), the X Axis becomes a line from (-2, 1, 3) to (6, 1, 3),
                    // 8 long.
                    Point3D boxCenter = (mesh.BoxMin + mesh.BoxMax) / 2;
                    if (xIndex >= 0)
                        PathOptions[xIndex].Curve = new Line(new Point3D(min.X, boxCenter.Y, boxCenter.Z), new Point3D(max.X, boxCenter.Y, boxCenter.Z));
                    if (yIndex >= 0)
                        PathOptions[yIndex].Curve = new Line(new Point3D(boxCenter.X, min.Y, boxCenter.Z), new Point3D(boxCenter.X, max.Y, boxCenter.Z));
                    if (zIndex >= 0)
                        PathOptions[zIndex].Curve = new Line(new Point3D(boxCenter.X, boxCenter.Y, min.Z), new Point3D(boxCenter.X, boxCenter.Y, max.Z));
                }
            }
        }

        public SegmenterWindow(Window parent, Vector3D offset, int defaultNumSegments = 1, double defaultSegmentLength = 0, bool editMode = false) : base(parent, offset)
        {
            // These values are assigned before InitializeComponent, so the controls find them
            // already set when their bindings first read from DataContext.
            EditMode = editMode;
            Title = editMode ? "Edit Segmented Geometry" : "Segment Geometry";
            DataContext = this;
            NumSegmentsValue = defaultNumSegments;
            SegmentLength = defaultSegmentLength;
            InitializeComponent();
        }

        public bool EditMode { get; private set; }

        private int _numSegmentsValue;
        /// <summary>
        /// Setting this raises no change notification, so bound controls only see the value that is
        /// present when they first read it.
        /// </summary>
        public int NumSegmentsValue
        {
            get
            {
                return _numSegmentsValue;
            }
            set
            {
                _numSegmentsValue = value;
            }
        }

        private double _segmentLength;
        public double SegmentLength
        {
            get
            {
                return _segmentLength;
            }
            set
            {
                _segmentLength = value;
                NotifyPropertyChanged("SegmentLength");
            }
        }

        private void SegmentLengthsGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based and are regenerated by the Items.Refresh calls after inserts
            // and removals.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void SegmentLengthsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLastSegment();
        }

        private void addAboveButtonHandler(object sender, RoutedEventArgs e)
        {
            int selectedItem = SegmentLengthsGrid.SelectedIndex;
            // When the list is flipped, the remainder row sits at index 0, so index 1 is the
            // lowest allowed and a new row never lands above it. With no selection (-1), the row
            // goes in at 0, or at 1 when flipped.
            SegmentLengths.Insert(Math.Max(selectedItem, isFlipped() ? 1 : 0), new SegmentLength(0));
            SegmentLengthsGrid.Items.Refresh();
            UpdateLastSegment();
        }

        private void addBelowButtonHandler(object sender, RoutedEventArgs e)
        {
            int selectedItem = SegmentLengthsGrid.SelectedIndex;
            if (selectedItem < 0)
                selectedItem = SegmentLengths.Count - 1;
            // With no selection the last row is used as the anchor. Unflipped, the position is
            // capped at Count-1 so the remainder row stays at the end: with 3 rows, the new row is
            // inserted at 2 and the remainder moves to 3.
            SegmentLengths.Insert(Math.Max(0, Math.Min(selectedItem + 1, isFlipped() ? SegmentLengths.Count : SegmentLengths.Count - 1)), new SegmentLength(0));
            SegmentLengthsGrid.Items.Refresh();
            UpdateLastSegment();
        }

        private void removeButtonHandler(object sender, RoutedEventArgs e)
        {
            int selectedItem = SegmentLengthsGrid.SelectedIndex;
            // With no selection, the last ordinary row is removed: Count-2 unflipped, Count-1
            // flipped. An unflipped one-row list gives -1 and nothing happens.
            if (selectedItem < 0)
                selectedItem = isFlipped() ? SegmentLengths.Count - 1 : SegmentLengths.Count - 2;
            // The remainder row can never be removed.
            if (selectedItem < 0 || SegmentLengths[selectedItem].LastSegment)
                return;
            SegmentLengths.RemoveAt(selectedItem);
            SegmentLengthsGrid.Items.Refresh();
            // The removed length flows back into the remainder. With a total of 10 and rows 3, 3,
            // 4, removing a 3 makes the remainder 7.
            UpdateLastSegment();
        }

        private void flipButtonHandler(object sender, RoutedEventArgs e)
        {
            // Reverses the list in place. The LastSegment flag moves with its row, so after a flip
            // the remainder is first, which isFlipped detects. The total is unchanged, so no
            // recompute is needed.
            for (int i = 0, j = SegmentLengths.Count - 1; i < j; i++, j--)
            {
                // The left item is copied before it is overwritten, and the copy goes into the
                // right slot.
                var tpl = new SegmentLength(SegmentLengths[i]);
                SegmentLengths[i] = SegmentLengths[j];
                SegmentLengths[j] = tpl;
            }
        }

        private void customOkayButtonHandler(object sender, EventArgs args)
        {
            // The remainder row is checked too, so fixed rows that add up to more than the total
            // make the remainder non-positive and block Okay.
            foreach (SegmentLength sl in SegmentLengths)
                if (sl.Length <= 0)
                {
                    MessageBox.Show("Segments must have length greater than 0.");
                    return;
                }
            Okay();
        }

        public void ResetWindowResult()
        {
            ModelessResult = false;
        }

        /// <summary>
        /// Returns null when the geometry, curve or list is missing. Otherwise it returns a list
        /// that is empty if no cutter mesh was produced, or holds one mesh tagged with the
        /// geometry's name.
        /// </summary>
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview
        {
            get
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> slices = null;
                if (SelectedGeometry?.CleanEntity != null && SelectedPath?.Curve != null && SegmentLengths != null)
                {
                    slices = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                    List<double> segmentLengths = new List<double>(SegmentLengths.Count);
                    foreach (SegmentLength len in SegmentLengths)
                    {
                        segmentLengths.Add(len.Length);
                    }
                    // The custom vector is passed only when the path is flagged to use it, and the
                    // flag argument says whether the path has a PathNode.
                    Mesh previewMesh = SegmentNode.PreviewCutters(SelectedGeometry.CleanEntity, SelectedPath.Curve, segmentLengths, SelectedPath.IsCustomVector ? SelectedPath.CustomVector : null, SelectedPath?.PathNode != null, 1.1);
                    if (previewMesh != null)
                    {
                        slices.Add(new Tuple<Entity, string, PropertyData, LabelModel>(previewMesh, SelectedGeometry.Name, null, null));
                    }
                }
                return slices;
            }
        }

        public void PreviewButtonHandler(object sender, RoutedEventArgs args)
        {
            DataChanged?.Invoke(this, args);
            // Disabled until the next edit, since most edits and selection changes turn it back
            // on.
            previewButton.IsEnabled = false;
        }

        public EventHandler DataChanged;

        /// <summary>
        /// Chooses the rebuild mode in UpdateSegments: true means by count, false means by length.
        /// It is set from the radio button in SegmentOptionChecked.
        /// </summary>
        private bool usingNumSegBox;

        private bool createSegmentsByNumber(int segments)
        {
            // An invalid count or a missing list returns false and leaves the list untouched.
            if (segments < 1)
                return false;
            if (SegmentLengths == null)
                return false;
            // Equal split with the last row flagged as the remainder. A total of 10 in 4 segments
            // gives four rows of 2.5.
            double segmentLength = TotalPathLength / segments;
            SegmentLengths.Clear();
            for (int i = 0; i < segments; i++)
                SegmentLengths.Add(new SegmentLength(segmentLength));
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
            // The cast truncates the count of whole segments. A total of 10 with length 3 gives 3,
            // 3, 3 plus a remainder of 1. A length larger than the total gives 0 whole segments
            // and a single remainder row holding the total.
            int segments = (int)(TotalPathLength / length);
            SegmentLengths.Clear();
            for (int i = 0; i < segments; i++)
                SegmentLengths.Add(new SegmentLength(length));
            double remainder = TotalPathLength - segments * length;
            if (remainder > 0)
                SegmentLengths.Add(new SegmentLength(remainder));
            // A total of 0 leaves the list empty, so no row gets the flag.
            if (SegmentLengths.Count > 0)
                SegmentLengths[SegmentLengths.Count - 1].LastSegment = true;
            SegmentLengthsGrid.Items.Refresh();
            return true;
        }

        private void SpinEdit_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the row whose SegmentLength backs this spin edit, which is the row
            // SpinEdit_ValueChanged compares against.
            var exp = BindingOperations.GetBindingExpression(sender as LORRAVIASpinEdit, LORRAVIASpinEdit.ValueProperty);
            if (exp != null)
                SegmentLengthsGrid.SelectedItem = exp.ResolvedSource as SegmentLength;
        }

        private void SpinEdit_ValueChanged(object sender, EventArgs e)
        {
            var exp = BindingOperations.GetBindingExpression(sender as LORRAVIASpinEdit, LORRAVIASpinEdit.ValueProperty);
            // Value changes from spin edits that are not on the selected row are ignored.
            if (exp == null || SegmentLengthsGrid.SelectedItem != exp.ResolvedSource as SegmentLength)
                return;
            UpdateLastSegment();
        }

        private void NumSegmentsBox_ValueChanged(object sender, EventArgs e)
        {
            UpdateSegments();
        }

        private void SegmentLengthBox_ValueChanged(object sender, EventArgs e)
        {
            UpdateSegments();
        }

        private bool isFlipped()
        {
            // The list counts as flipped when the remainder flag is on the first of several rows.
            return SegmentLengths.Count > 1 && SegmentLengths[0].LastSegment;
        }

        private void UpdateLastSegment()
        {
            if (SegmentLengths == null)
                return;
            double length = 0;
            int index = -1;
            // The remainder is the total minus every other row. With a total of 10 and rows 3, 4,
            // plus the flagged row, the flagged row gets 3. Without a flagged row nothing is
            // written.
            for (int i = 0; i < SegmentLengths.Count; i++)
            {
                if (SegmentLengths[i].LastSegment)
                    index = i;
                else
                    length += SegmentLengths[i].Length;
            }
            if (index >= 0)
                SegmentLengths[index].Length = TotalPathLength - length;
            previewButton.IsEnabled = true;
        }

        private void UpdateSegments()
        {
            if (SegmentLengths == null)
                return;
            // The null checks cover events that fire while InitializeComponent is still creating
            // the controls.
            if (usingNumSegBox && NumSegmentsBox != null)
            {
                // The spin value is truncated to a whole count.
                int segments = (int)NumSegmentsBox.Value;
                createSegmentsByNumber(segments);
            }
            else if (SegmentLengthBox != null)
            {
                double length = (double)SegmentLengthBox.Value;
                createSegmentsByLength(length);
            }
            previewButton.IsEnabled = true;
        }

        private void SegmentOptionChecked(object sender, EventArgs e)
        {
            // An indeterminate radio state counts as length mode.
            usingNumSegBox = NumSegmentRadioButton.IsChecked ?? false;
            UpdateSegments();
        }

        private void UpdatePreDefinedAxis()
        {
            // Repeats the predefined-axis step of OnSelectedGeometryChanged: user-defined paths
            // keep their length.
            if (SelectedPath == null || SelectedPath.IsUserDefined)
                return;
            TotalPathLength = SelectedPath.Curve.Length();
            previewButton.IsEnabled = true;
        }

        private void NumSegmentsBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only visual: the focused box is highlighted and the other is greyed. The mode itself
            // comes from the radio buttons.
            BrushConverter conv = new BrushConverter();
            NumSegmentsBox.Background = Brushes.White;
            NumSegmentsBox.Foreground = Brushes.Black;
            SegmentLengthBox.Background = (Brush)conv.ConvertFrom("#F0F0F0");
            SegmentLengthBox.Foreground = Brushes.LightGray;
        }

        private void SegmentLengthBox_GotFocus(object sender, RoutedEventArgs e)
        {
            BrushConverter conv = new BrushConverter();
            SegmentLengthBox.Background = Brushes.White;
            SegmentLengthBox.Foreground = Brushes.Black;
            NumSegmentsBox.Background = (Brush)conv.ConvertFrom("#F0F0F0");
            NumSegmentsBox.Foreground = Brushes.LightGray;
        }
    }
    /// <summary>
    /// One row of the segment list. Both properties notify only when the value actually changes,
    /// which keeps the grid and the remainder logic in step.
    /// </summary>
    public class SegmentLength : PropertyChangedRaiser
    {
        private double _length;
        private bool _lastSegment;
        public SegmentLength(double length, bool lastSegment = false)
        {
            Length = length;
            LastSegment = lastSegment;
        }
        /// <summary>
        /// Copy constructor used by the flip swap so one slot receives a separate object.
        /// </summary>
        public SegmentLength(SegmentLength other)
        {
            Length = other.Length;
            LastSegment = other.LastSegment;
        }
        public double Length
        {
            get
            {
                return _length;
            }
            set
            {
                if (_length != value)
                {
                    _length = value;
                    RaisePropertyChanged("Length");
                }
            }
        }
        public bool LastSegment
        {
            get
            {
                return _lastSegment;
            }
            set
            {
                if (this._lastSegment != value)
                {
                    this._lastSegment = value;
                    RaisePropertyChanged("LastSegment");
                }
            }
        }
    }
}
