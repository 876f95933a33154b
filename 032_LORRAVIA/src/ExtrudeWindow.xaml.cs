using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using devDept.Geometry;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Editors;

namespace LORRAVIA
{
    /// <summary>
    /// This class is an extrude window, which is used to let the user input the desired parameters to make an extrusion.
    /// This is a modeless window, which means the user can work on the Main Window simultaneously.
    /// The feedback for the main window is available after pressing the "Preview" button or just "Okay"
    /// to execute the result.
    /// </summary>
    public partial class ExtrudeWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Data Changed (aka Preview Required) Handler.
        /// </summary>
        public new EventHandler DataChanged;

        /// <summary>
        /// Indicates whether a new volume should be closed
        /// </summary>
        private bool _isCloseVolume = false;

        // These properties are used to bind static vars to controls in the XAML window.
        public static DependencyProperty AllCurvesListProperty =
            DependencyProperty.Register("GeomList", typeof(ObservableCollection<GeometryNode>), typeof(ExtrudeWindow));

        /// <summary>
        /// Returns whether to close the extruded volume
        /// </summary>
        public bool IsCloseVolume
        {
            get { return _isCloseVolume; }
            // Set by the CheckBox two-way binding through DataContext = this; any change means the
            // current preview is stale.
            set { _isCloseVolume = value; this.previewButton.IsEnabled = true; }
        }

        /// <summary>
        /// This is the list of curves that the user can select from.
        /// </summary>
        public ObservableCollection<GeometryNode> GeomList
        {
            // Registered under the name "GeomList" to match this property; the XAML binds by
            // the CLR name GeomList through RelativeSource.
            get { return (ObservableCollection<GeometryNode>)GetValue(AllCurvesListProperty); }
            set { SetValue(AllCurvesListProperty, value); }
        }

        /// <summary>
        /// Gets or sets the direction of the extrusion.
        /// </summary>
        public Vector3D Direction
        {
            get
            {
                Vector3D vec = new Vector3D(0, 0, 0);

                try
                {
                    // Value is decimal; casting throws when an editor holds no value, which the
                    // catch turns into a zero vector that ValidateData rejects.
                    vec = new Vector3D((double)this.dirX.Value, (double)this.dirY.Value, (double)this.dirZ.Value);
                }
                catch (Exception) // invalid value
                {
                    vec = new Vector3D(0, 0, 0);
                }

                return vec;
            }
            set
            {
                // Each assignment raises EditValueChanged, which re-enables Preview anyway; the
                // decimal cast throws for NaN or values outside the decimal range.
                this.dirX.Value = (decimal)value.X;
                this.dirY.Value = (decimal)value.Y;
                this.dirZ.Value = (decimal)value.Z;

                this.previewButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets the extrusion direction to the positive Z axis.
        /// </summary>
        public void SetProfileNormalToAxisZ()
        {
            // Direction's setter writes all three spin edits, so the buttons only need to call
            // this.
            Direction = Vector3D.AxisZ;
        }

        public void XYPlaneClicked(object sender, RoutedEventArgs args)
        {
            SetProfileNormalToAxisZ();

            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Sets the extrusion direction to the positive X axis.
        /// </summary>
        public void SetProfileNormalToAxisX()
        {
            Direction = Vector3D.AxisX;
        }

        public void YZPlaneClicked(object sender, RoutedEventArgs args)
        {
            SetProfileNormalToAxisX();

            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Sets the extrusion direction to the positive Y axis.
        /// </summary>
        public void SetProfileNormalToAxisY()
        {
            Direction = Vector3D.AxisY;
        }

        public void XZPlaneClicked(object sender, RoutedEventArgs args)
        {
            SetProfileNormalToAxisY();

            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Reverses the extrusion direction.
        /// </summary>
        public void InvertNormal()
        {
            // Reads the spin edits, negates and writes them back; an empty editor reads as zero,
            // so flipping then writes 0,0,0.
            Direction *= -1;
        }

        public void FlipClicked(object sender, RoutedEventArgs args)
        {
            InvertNormal();

            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Gets or sets offset of the extrusion.
        /// </summary>
        public double Offset
        {
            get
            {
                double val = 0;

                try
                {
                    // An empty editor reads as an offset of 0 instead of throwing.
                    val = (double)this.offset.Value;
                }
                catch (Exception) // invalid value
                {
                    val = 0;
                }

                return val;
            }
            set
            {
                this.offset.Value = (decimal)value;

                this.previewButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Gets or sets depth of the extrusion.
        /// </summary>
        public double Depth
        {
            get
            {
                double val = 0;

                try
                {
                    // An empty editor reads as a depth of 0, which ValidateData rejects.
                    val = (double) this.depth.Value;
                }
                catch (Exception) // invalid value
                {
                    val = 0;
                }

                return val;
            }
            set
            {
                this.depth.Value = (decimal)value;

                this.previewButton.IsEnabled = true;
            }
        }

        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> ExtrusionCurveList
        {
            set
            {
                if (extrusionCurveTable.ItemsSource != value)
                {
                    extrusionCurveTable.ItemsSource = value;

                    // Only a different collection counts as a change that needs a new preview.
                    this.previewButton.IsEnabled = true;
                }
            }
            get
            {
                return extrusionCurveTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }
        }

        public bool EditMode { get; private set; }

        public ExtrudeWindow(Window parent, Vector3D globalOffset, bool closed_volume, bool editMode = false) : base(parent, globalOffset)
        {
            this.EditMode = editMode;

            // Used to handle binding the static var to windows.
            this.DataContext = this;

            // Assigned to the field rather than the property because previewButton does not exist
            // until InitializeComponent has run.
            _isCloseVolume = closed_volume;

            InitializeComponent();
        }

        public void OnDataChanged(object sender, RoutedPropertyChangedEventArgs<object> args) // Data changed when any of the value changes in the common feature fields.
        {
            if (DataChanged != null)
            {
                // The first overload sends fresh EventArgs and this one forwards the routed args;
                // subscribers receive the window as sender either way.
                this.DataChanged(this, new EventArgs());
            }

            this.previewButton.IsEnabled = true;
        }

        public void OnDataChanged(object sender, RoutedEventArgs args) // Data changed when any of the value changes in the common feature fields.
        {
            if (DataChanged != null)
            {
                this.DataChanged(this, args);
            }

            this.previewButton.IsEnabled = true;
        }

        public void OnCurveListChanged(object sender, NotifyCollectionChangedEventArgs args) // Data changed when the curve list is changed (add and delete buttons).
        {
            if (DataChanged != null)
            {
                this.DataChanged(this, new EventArgs());
            }

            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// This method is called when the "Preview" button is pressed. It raises the DataChanged event.
        /// </summary>
        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            if (DataChanged != null)
            {
                this.DataChanged(this, args);
            }

            // Disabled until an input changes again, so Preview is only offered when the shown
            // preview is stale.
            this.previewButton.IsEnabled = false;
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // The window only goes through the base OK handling when validation passes; otherwise
            // it stays open for correction.
            if (ValidateData())
            {
                base.okayButtonHandler(sender, args);
            }
        }

        public bool ValidateData()
        {
            // A zero vector also results from an unreadable direction editor.
            if (Direction.IsZero)
            {
                MessageBox.Show("Direction vector must be nonzero", "Invalid Parameter", MessageBoxButton.OK);
                return false;
            }

            // Only exactly zero is rejected; a negative depth is accepted.
            if (Depth == 0)
            {
                MessageBox.Show("Extrusion depth must be nonzero", "Invalid Parameter", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        public void addCurveHandler(object sender, RoutedEventArgs args)
        {
            var curveList = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)extrusionCurveTable.ItemsSource;

            GeometryNode geomToAdd = null;
            // First curve in GeomList not already in the table, matched by reference so the same
            // node is never added twice.
            foreach (GeometryNode geom in this.GeomList)
            {
                // If no geom matches, add this curve
                bool foundMatch = false;
                foreach (ObservableIndexedGeometryNode observableCurveNode in curveList)
                {
                    if (System.Object.ReferenceEquals(observableCurveNode.Node, geom))
                    {
                        foundMatch = true;
                        break;
                    }
                }

                if (!foundMatch)
                {
                    geomToAdd = geom;
                    break;
                }
            }

            if (geomToAdd == null)
            {
                MessageBox.Show(this, "There are no more curves in the project.");
            }
            else
            {
                var geomNode = new ObservableIndexedGeometryNode();
                geomNode.Node = geomToAdd;
                curveList.Add(geomNode);
            }

            this.previewButton.IsEnabled = true;
        }

        public void deleteCurveHandler(object sender, RoutedEventArgs args)
        {
            List<ObservableIndexedGeometryNode> curvesToDelete = extrusionCurveTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList<ObservableIndexedGeometryNode>();
            
            // Selecting every row would leave no curve, so the delete is refused; the Preview
            // button is still re-enabled below.
            if (curvesToDelete.Count == this.ExtrusionCurveList.Count)
            {
                MessageBox.Show(this, "Extrusion requires at least one curve.");
            }
            else
            {
                foreach (ObservableIndexedGeometryNode curveToDelete in curvesToDelete)
                {
                    this.ExtrusionCurveList.Remove(curveToDelete);
                }
            }

            this.previewButton.IsEnabled = true;
        }

        private void doubleUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.previewButton.IsEnabled = true;
        }

        private void extrusionCurveTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.previewButton.IsEnabled = true;
        }
    }
}
