/*
 * Collects the parameters of a rotation and the geometry nodes it applies to, and turns them into
 * an Eyeshot Transformation through GetTransformation. The coordinate editors show model values
 * plus GlobalOffset, so the FixedPoint getter subtracts that offset and the picking handlers add
 * it. Edits to the editors or to the node list turn the preview button on. Pressing preview raises
 * DataChanged with the entities of the listed nodes, then turns the button off. The fixed point
 * and the axis can also be picked in the CAD view: the window subscribes to the view's MouseDown
 * and stays disabled until the pick finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DevExpress.Xpf.Editors;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using EyeshotExtensions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public partial class RotateWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Null when the constructor got no project or the project is not a Project; then point
        /// picking leaves the window enabled and does nothing.
        /// </summary>
        private CADViewInteractionEvents _events;
        /// <summary>
        /// Taken from the project's geometry graph. Its Guide supplies the picked point, is
        /// switched on in the constructor, and is switched off again by okay or cancel.
        /// </summary>
        private ActivePieces _control;

        /// <summary>
        /// Stays at the enum's default value until AngleUnit is set, and AngleRadians reads it
        /// through that property.
        /// </summary>
        private EyeshotExtensions.labelledAngularUnitsType _angleUnit;
        /// <summary>
        /// Holds up to two picked axis points, already shifted by GlobalOffset. Each press of the
        /// axis button clears it.
        /// </summary>
        private List<Point3D> _axisDefn = new List<Point3D>();

        /// <summary>
        /// Registered as a dependency property so the list of candidate nodes can be bound.
        /// addGeomHandler draws new rows from it.
        /// </summary>
        public static DependencyProperty AllGeomListProperty =
            DependencyProperty.Register("AllGeomList", typeof(ObservableCollection<GeometryNode>), typeof(RotateWindow));

        /// <summary>
        /// Besides being raised by preview, this works as a gate: OnDataChanged and
        /// OnSelectedGeometryListChanged only turn preview on when something has subscribed.
        /// </summary>
        public EventHandler DataChanged;


        /// <summary>
        /// The window sets itself as DataContext so XAML bindings resolve against its own
        /// properties. EditMode is stored before InitializeComponent, so it already has its value
        /// while the XAML loads.
        /// </summary>
        public RotateWindow(Window parent, ICAD3DProject proj, Vector3D globalOffset, bool editMode = false) : base(parent, globalOffset)
        {
            DataContext = this;

            EditMode = editMode;
            InitializeComponent();

            // some event handlers so we can see when the values change
            // so we can maybe enable the preview button.

            fixedX.EditValueChanged += OnDataChanged;
            fixedY.EditValueChanged += OnDataChanged;
            fixedZ.EditValueChanged += OnDataChanged;
            axisX.EditValueChanged += OnDataChanged;
            axisY.EditValueChanged += OnDataChanged;
            axisZ.EditValueChanged += OnDataChanged;
            angle.EditValueChanged += OnDataChanged;
            // A change of angle unit turns preview on through OnSelectionChanged, which does not
            // check whether DataChanged has a subscriber.
            angleUnit.SelectionChanged += OnSelectionChanged;

            if (proj != null)
            {
                _control = proj.GeomGraph.GeometryDisplayControl;
                // Interaction events are looked up only when the project is a concrete Project.
                // Otherwise _events stays null and the pick buttons only leave the window enabled.
                _events = proj is Project project ? CADViewInteractionAttachmentSource.GetInteractionEvents(project) : null;

                // The guide has to be on for GuidePoint to give a picked location to the mouse
                // handlers.
                if (_control?.Guide != null)
                    _control.Guide.GuideEnabled = true;
            }
            else
            {
                // No project - disable geometry operations
                geomTable.Visibility = Visibility.Collapsed;
                // Without a project there is nothing to list or pick, so the node table and the
                // pick buttons are hidden.
                geomAddRmButtons.Visibility = Visibility.Collapsed;
                setPointButton.Visibility = Visibility.Collapsed;
                setAxisButton.Visibility = Visibility.Collapsed;
            }
        }
        #region State that is filled in by window
        public bool EditMode { get; private set; }

        /// <summary>
        /// The getter returns the editor values minus GlobalOffset. For example, an editor X of 105
        /// with an offset X of 100 gives 5. If any conversion throws, the getter returns the
        /// origin. The setter adds the offset back.
        /// </summary>
        public Point3D FixedPoint {
            get {
                Point3D p = Point3D.Origin;
                try {
                    p = new Point3D(
                        (double)fixedX.Value - GlobalOffset.X,
                        (double)fixedY.Value - GlobalOffset.Y,
                        (double)fixedZ.Value - GlobalOffset.Z);
                }
                catch (Exception) {
                    p = Point3D.Origin;
                }
                return p;
            }
            set {
                fixedX.Value = (decimal)(value.X + GlobalOffset.X);
                fixedY.Value = (decimal)(value.Y + GlobalOffset.Y);
                fixedZ.Value = (decimal)(value.Z + GlobalOffset.Z);
            }
        }

        /// <summary>
        /// Being a direction, the axis is not shifted by GlobalOffset. It is also not normalized
        /// here, and a conversion failure gives the zero vector.
        /// </summary>
        public Vector3D AxisVector {
            get {
                Vector3D v = new Vector3D(0.0, 0.0, 0.0);
                try {
                    v = new Vector3D((double)axisX.Value, (double)axisY.Value, (double)axisZ.Value);
                }
                catch (Exception) {
                    v = new Vector3D(0.0, 0.0, 0.0);
                }
                return v;
            }
            set {
                axisX.Value = (decimal)value.X;
                axisY.Value = (decimal)value.Y;
                axisZ.Value = (decimal)value.Z;
            }
        }

        /// <summary>
        /// This is the raw number in whatever unit AngleUnit shows. AngleRadians is the value the
        /// transformation actually uses.
        /// </summary>
        public double Angle {
            get {
                double a = 0.0;
                try {
                    a = (double)angle.Value;
                }
                catch (Exception) {
                    a = 0.0;
                }

                return a;
            }
            set {
                angle.Value = (decimal)value;
            }
        }
        /// <summary>
        /// Both helpers convert between Eyeshot's unit enum and the labelled enum through the
        /// EyeshotExtensions mapping methods.
        /// </summary>
        public void SetAngleUnits(angularUnitsType newUnits)
        {
            AngleUnit = newUnits.GetLabelledFromEyeshotType();
        }
        public angularUnitsType GetAngleUnits()
        {
            return AngleUnit.GetEyeshotTypeFromLabelled();
        }
        public EyeshotExtensions.labelledAngularUnitsType AngleUnit
        {
            get
            {
                return _angleUnit;
            }
            set
            {
                // The property change is raised only when the unit really differs, so setting the
                // same unit again does not notify bindings.
                if (_angleUnit != value)
                {
                    _angleUnit = value;
                    NotifyPropertyChanged("AngleUnit");
                }
            }
        }

        /// <summary>
        /// Only DEGREES is converted, so 90 becomes about 1.5708. Any other unit is passed through
        /// unchanged as if it were already radians.
        /// </summary>
        public double AngleRadians {
            get {
                double a = Angle;
                if (AngleUnit == EyeshotExtensions.labelledAngularUnitsType.DEGREES) {
                    a = Utility.DegToRad(a);
                }

                return a;
            }
        }

        public ObservableCollection<GeometryNode> AllGeomList {
            get => (ObservableCollection<GeometryNode>)GetValue(AllGeomListProperty);
            set => SetValue(AllGeomListProperty, value);
        }

        /// <summary>
        /// The getter returns null when ItemsSource is not this collection type. The setter moves
        /// the CollectionChanged handler and the per-item PropertyChangedExtended handlers from the
        /// old collection to the new one, so edits to rows keep reaching OnGeometryItemChanged.
        /// </summary>
        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> SelectedGeomList {
            get => geomTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            set {
                if (geomTable.ItemsSource != value) {

                    // When replacing a TC with new one uninstall the events connection to the current one.
                    if (geomTable.ItemsSource is ObservableIndexedItemCollection<ObservableIndexedGeometryNode> current) {
                        current.CollectionChanged -= OnSelectedGeometryListChanged;
                        foreach (ObservableIndexedGeometryNode node in current) {
                            node.PropertyChangedExtended -= OnGeometryItemChanged;
                        }

                    }

                    geomTable.ItemsSource = value;

                    // When adding a new TC install the events connection.
                    if (value != null) {
                        foreach (ObservableIndexedGeometryNode node in value) {
                            node.PropertyChangedExtended += OnGeometryItemChanged;
                        }

                        value.CollectionChanged += OnSelectedGeometryListChanged;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The rotation uses the angle in radians, the axis as entered, and the fixed point with
        /// GlobalOffset removed.
        /// </summary>
        public Transformation GetTransformation() {
            Transformation trans = new Transformation();
            trans.Rotation(AngleRadians, AxisVector, FixedPoint);
            return trans;
        }

        #region Geometry handlers
        /// <summary>
        /// Adds the first node in AllGeomList that no row refers to yet, comparing nodes by
        /// reference. If every node is already listed, a message is shown and nothing changes.
        /// </summary>
        public void addGeomHandler(object sender, RoutedEventArgs args) {
            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> items = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)geomTable.ItemsSource;

            GeometryNode nextAdd = null;
            foreach (GeometryNode node in AllGeomList) {
                bool inDisplay = false;
                foreach (ObservableIndexedGeometryNode item in items) {
                    if (node == item.Node) {
                        inDisplay = true;
                        break;
                    }
                }

                if (!inDisplay) {
                    nextAdd = node;
                    break;
                }
            }
            
            if (nextAdd is null) {
                MessageBox.Show(this, "There are no more objects in the project.");
                return;
            }

            items.Add(new ObservableIndexedGeometryNode() { Node = nextAdd });
            previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Refuses when the selection covers every row, so at least one node always stays listed.
        /// For example, with 3 rows and 3 selected it shows the message, and with 2 selected it
        /// removes them. The selection is copied into a list first because removing rows changes
        /// SelectedItems.
        /// </summary>
        public void deleteGeomHandler(object sender, RoutedEventArgs args) {
            List<ObservableIndexedGeometryNode> selected = geomTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();

            if (SelectedGeomList.Count == selected.Count) {
                MessageBox.Show(this, "At least one object is required.");
                return;
            }

            foreach (ObservableIndexedGeometryNode index in selected) {
                SelectedGeomList.Remove(index);
            }
            previewButton.IsEnabled = true;
        }


        /// <summary>
        /// Only a change of a row's Node counts as new data. Other property changes leave preview
        /// as it is.
        /// </summary>
        public void OnGeometryItemChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "Node") {
                previewButton.IsEnabled = true;
            }
        }


        /// <summary>
        /// On Reset, OldItems is not read, and every item now in the sender gets the handler. On
        /// other actions, removed items are unsubscribed and added items are subscribed.
        /// </summary>
        public void OnSelectedGeometryListChanged(object sender, NotifyCollectionChangedEventArgs args) {
            List<ObservableIndexedGeometryNode> olds = null;
            if (args.Action != NotifyCollectionChangedAction.Reset && args.OldItems != null)
                olds = args.OldItems.Cast<ObservableIndexedGeometryNode>().ToList();
            List<ObservableIndexedGeometryNode> news = null;
            if (args.Action == NotifyCollectionChangedAction.Reset)
                news = (sender as System.Collections.IEnumerable).Cast<ObservableIndexedGeometryNode>().ToList();
            else if (args.NewItems != null)
                news = args.NewItems.Cast<ObservableIndexedGeometryNode>().ToList();

            if (olds != null) {
                foreach (ObservableIndexedGeometryNode old in olds) {
                    old.PropertyChangedExtended -= OnGeometryItemChanged;
                }
            }

            if (news != null) {
                foreach (ObservableIndexedGeometryNode n in news) {
                    n.PropertyChangedExtended += OnGeometryItemChanged;
                }
            }

            if (DataChanged != null)
                previewButton.IsEnabled = true;
        }

        #endregion

        #region Data changed
        /// <summary>
        /// Edits do nothing visible until a DataChanged subscriber exists.
        /// </summary>
        public void OnDataChanged(object sender, EditValueChangedEventArgs args) {
            if (DataChanged != null) {
                previewButton.IsEnabled = true;
            }
        }

        public void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Collects the Entity of each listed node, in list order, into the event arguments.
        /// Preview is then turned off until the next change turns it back on.
        /// </summary>
        public void previewButtonHandler(object sender, RoutedEventArgs args) {
            List<Entity> entities = new List<Entity>();
            if (SelectedGeomList != null) {
                entities.Capacity = entities.Count;
                foreach (ObservableIndexedGeometryNode node in SelectedGeomList) {
                    entities.Add(node.Entity);
                }
            }

            TransformationEventArgs e = new TransformationEventArgs(entities);
            DataChanged?.Invoke(this, e);

            previewButton.IsEnabled = false;
        }
        #endregion

        #region Mouse pointing for define

        // Button set the fix point
        private void set_fix_point_button(object sender, RoutedEventArgs e) {

            // Following pattern used in peg tool.  Temporarily
            // disable window while doing mouse clicks.
            IsEnabled = _events == null;

            // The window stays enabled when there is no event source, since no pick could
            // re-enable it.
            if (_events != null) {
                // OnSetAPoint removes itself after the first left click, so each press handles
                // exactly one pick.
                _events.MouseDown += OnSetAPoint;
            }
        }

        // Button to set the axis vector
        private void set_axis_button(object sender, RoutedEventArgs e) {

            // Following pattern used in peg tool.  Temporarily
            // disable window while doing mouse clicks.
            IsEnabled = _events == null;

            // Each press starts a new two-point definition, so points from an earlier, unfinished
            // pick are dropped.
            _axisDefn.Clear();

            if (_events != null) {
                _events.MouseDown += OnSetAxis;
            }
        }




        /// <summary>
        /// Clicks with other buttons are ignored and keep the window disabled. A left click always
        /// re-enables the window and unsubscribes, even when the guide has no point, in which case
        /// the editors keep their values.
        /// </summary>
        private void OnSetAPoint(object sender, System.Windows.Forms.MouseEventArgs e) {


            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                Point3D pickpoint = _control?.Guide?.GuidePoint;
                if (pickpoint != null) {
                    fixedX.Value = (decimal)(pickpoint.X + GlobalOffset.X);
                    fixedY.Value = (decimal)(pickpoint.Y + GlobalOffset.Y);
                    fixedZ.Value = (decimal)(pickpoint.Z + GlobalOffset.Z);
                }

                // Following pattern used in peg tool.  Restore window enable
                // after doing mouse clicks.
                IsEnabled = true;

                if (_events != null) {
                    _events.MouseDown -= OnSetAPoint;
                }
            }

        }

        // Define the axis by picking two points
        private void OnSetAxis(object sender, System.Windows.Forms.MouseEventArgs e) {

            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                Point3D pickpoint = _control?.Guide?.GuidePoint;
                // Left clicks without a guide point are not counted, and the window stays disabled
                // until two points are stored.
                if (pickpoint != null && _axisDefn.Count < 2) {
                    _axisDefn.Add(pickpoint + GlobalOffset);
                }

                if (_axisDefn.Count == 2) {
                    // The axis runs from the first pick to the second and is normalized. Picks at
                    // (0,0,0) and (0,0,5) give (0,0,1). Adding GlobalOffset to both points leaves
                    // their difference unchanged.
                    Vector3D normal = new Vector3D(_axisDefn.First(), _axisDefn.Last());
                    normal.Normalize();
                    axisX.Value = (decimal)normal.X;
                    axisY.Value = (decimal)normal.Y;
                    axisZ.Value = (decimal)normal.Z;

                    // Following pattern used in peg tool.  Restore window enable
                    // after doing mouse clicks.
                    IsEnabled = true;

                    if (_events != null) {
                        _events.MouseDown -= OnSetAxis;
                    }
                }
            }
        }

        /// <summary>
        /// Switches off the guide that the constructor switched on, when both the control and its
        /// guide exist.
        /// </summary>
        private void endControlGuide()
        {
            if(_control is not null && _control.Guide is not null)
            {
                _control.Guide.GuideEnabled = false;
            }
        }

        /// <summary>
        /// Both okay and cancel switch the guide off before the base class handles the button.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            endControlGuide();
            base.okayButtonHandler(sender, e);
        }
        public override void cancelButtonHandler(object sender, RoutedEventArgs e)
        {
            endControlGuide();
            base.cancelButtonHandler(sender, e);
        }
        #endregion
    }
}
