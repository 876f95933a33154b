/*
 * A modeless dialog that collects revolve settings: start angle, sweep, slice count, tolerance,
 * the curves to revolve, and a rotation axis with its center point. Five radio buttons pick the
 * axis. X, Y and Z run through the origin fields, Custom runs from the start point to the end
 * point with the start as center, and Choose derives both from the captured selection when
 * validate is clicked. The handlers write the results into center and revolvingAxis first and then
 * raise DataChanged, so whoever listens reads current values. Okay refreshes them from the fields
 * before closing, except in Choose mode.
 */
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using LinearPath = devDept.Eyeshot.Entities.LinearPath;
using Point = devDept.Eyeshot.Entities.Point;
using System.Collections;
using System.Windows.Controls;

namespace LORRAVIA
{
	public partial class RevolveWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Backing fields and notifying properties for the revolve settings. Each setter calls
        /// NotifyPropertyChanged, so bindings on the window (its own DataContext) refresh. Nothing
        /// in this window reads the angle, slice or tolerance values.
        /// </summary>
        private double _startAngle;
        public double startAngleVal
        {
            get { return _startAngle; }
            set { _startAngle = value; NotifyPropertyChanged(); }
        }
        private double _deltaAngle;
        public double deltaAngleVal
        {
            get { return _deltaAngle; }
            set { _deltaAngle = value; NotifyPropertyChanged(); }
        }
        private int _slices;
        public int slicesVal
        {
            get { return _slices; }
            set { _slices = value; NotifyPropertyChanged(); }
        }
        private double _tolerance;
        public double toleranceVal
        {
            get { return _tolerance; }
            set { _tolerance = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The start and end coordinates define the axis direction in every field-driven mode. In
        /// Custom mode the start point is also the center.
        /// </summary>
        private double _startX;
        public double startXVal
        {
            get { return _startX; }
            set { _startX = value; NotifyPropertyChanged(); }
        }
        private double _startY;
        public double startYVal
        {
            get { return _startY; }
            set { _startY = value; NotifyPropertyChanged(); }
        }
        private double _startZ;
        public double startZVal
        {
            get { return _startZ; }
            set { _startZ = value; NotifyPropertyChanged(); }
        }
        private double _endX;
        public double endXVal
        {
            get { return _endX; }
            set { _endX = value; NotifyPropertyChanged(); }
        }
        private double _endY;
        public double endYVal
        {
            get { return _endY; }
            set { _endY = value; NotifyPropertyChanged(); }
        }
        private double _endZ;
        public double endZVal
        {
            get { return _endZ; }
            set { _endZ = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// The origin fields give the center in X, Y and Z modes. Custom mode ignores them.
        /// </summary>
        private double _originX;
        public double originXVal
        {
            get { return _originX; }
            set { _originX = value; NotifyPropertyChanged(); }
        }
        private double _originY;
        public double originYVal
        {
            get { return _originY; }
            set { _originY = value; NotifyPropertyChanged(); }
        }
        private double _originZ;
        public double originZVal
        {
            get { return _originZ; }
            set { _originZ = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// A public delegate field rather than an event, so holders can assign or invoke it
        /// directly. It signals that center, revolvingAxis or the curve list changed.
        /// </summary>
        public EventHandler DataChanged;
        /// <summary>
        /// Set only by the constructor, and not read elsewhere in this class.
        /// </summary>
        public bool EditMode { get; private set; }
        /// <summary>
        /// The selection captured at construction. Only OnValidationClicked reads it.
        /// </summary>
        private IList<IViewIndependentEntityWrapper> _selectedEntities;

        /// <summary>
        /// DataContext is set before InitializeComponent so the bindings created there resolve
        /// against this window's properties.
        /// </summary>
        public RevolveWindow(Window parent, Vector3D globalOffset, IList<IViewIndependentEntityWrapper> selectedEntities, bool editMode=false) : base(parent, globalOffset)
        {
            EditMode = editMode;
            this.DataContext = this;
            InitializeComponent();

            // Defaults: a sweep of 180, 60 slices and tolerance 0.1. The axis runs from (0,0,0) to
            // (1,0,0), which is the same field state the X branch of OnSelectionChanged writes.
            startAngleVal = 0.0;
            deltaAngleVal = 180.0;
            slicesVal = 60;
            toleranceVal = 0.1;
            startXVal = 0.0;
            startYVal = 0.0;
            startZVal = 0.0;
            endXVal = 1.0;
            endYVal = 0.0;
            endZVal = 0.0;
            originXVal = 0.0;
            originYVal = 0.0;
            originZVal = 0.0;

            // Every radio button shares one handler, which branches on whichever button is
            // checked. Validate only matters in Choose mode.
            X_button.Checked += OnSelectionChanged;
            Y_button.Checked += OnSelectionChanged;
            Z_button.Checked += OnSelectionChanged;
            Custom_button.Checked += OnSelectionChanged;
            Choose_button.Checked += OnSelectionChanged;
            validate.Click += OnValidationClicked;

            // These lines set the initial axis, center and group enablement the way the X branch
            // does, because OnSelectionChanged runs only when a button fires Checked.
            this.revolvingAxis = Vector3D.AxisX;
            customAxisGroup.IsEnabled = false;
            originGroup.IsEnabled = true;
            chooseGroup.IsEnabled = false;
            this.center = Point3D.Origin;

            _selectedEntities = selectedEntities;
        }

        /// <summary>
        /// The pool of candidate curves that addEntityHandler draws from. It is a dependency
        /// property so it can be supplied by binding.
        /// </summary>
        public static DependencyProperty AllEntitiesListProperty = DependencyProperty.Register("AllEntitiesList", typeof(ObservableCollection<GeometryNode>), typeof(RevolveWindow));
        public ObservableCollection<GeometryNode> AllEntitiesList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllEntitiesListProperty); }
            set { SetValue(AllEntitiesListProperty, value); }
        }
        /// <summary>
        /// This property is a view over revolveEntityTable.ItemsSource. The getter yields null if
        /// the source is of another type. The setter assigns only when the reference differs, so
        /// assigning the same collection does not reset the grid.
        /// </summary>
        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> RevolveEntityList
        {
            get { return revolveEntityTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>; }
            set
            {
                if (revolveEntityTable.ItemsSource != value) 
                {
                    revolveEntityTable.ItemsSource = value;
                }
            }
        }
        /// <summary>
        /// Handler with the RoutedPropertyChanged signature used by value controls. It rebuilds
        /// center and axis from the fields. In X, Y and Z modes the axis still comes from the start
        /// and end fields, which OnSelectionChanged has set to match. For example, Y mode writes
        /// (0,0,0) to (0,1,0), so the axis is (0,1,0).
        /// </summary>
        public void OnDataChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            double startX = Convert.ToDouble(this.startXVal);
            double startY = Convert.ToDouble(this.startYVal);
            double startZ = Convert.ToDouble(this.startZVal);

            double endX = Convert.ToDouble(this.endXVal);
            double endY = Convert.ToDouble(this.endYVal);
            double endZ = Convert.ToDouble(this.endZVal);

            // The center source depends on the mode: the start point in Custom mode, the origin
            // fields otherwise.
            if (Custom_button.IsChecked == true)
            {
                this.center = new Point3D(startX, startY, startZ);
            }
            else
            {
                var originX = Convert.ToDouble(this.originXVal);
                var originY = Convert.ToDouble(this.originYVal);
                var originZ = Convert.ToDouble(this.originZVal);
                this.center = new Point3D(originX, originY, originZ);
            }
            this.revolvingAxis = new Vector3D(new Point3D(startX, startY, startZ),new Point3D(endX, endY, endZ));

            Point3D startPoint = new Point3D(startX, startY, startZ);
            Point3D endPoint = new Point3D(endX, endY, endZ);
            // Identical points produce only a message, and only in Custom mode. The handler
            // continues past it with the zero-length axis already computed.
            if (startPoint.Equals(endPoint))
            {
                if (Custom_button.IsChecked == true)
                {
                    MessageBox.Show("Starting point and ending point cannot be identical");
                }
            }

            // DataChanged is raised only when NewValue is a boxed double. A null, or a boxed int,
            // updates center and axis silently, which is how Okay refreshes them without raising
            // the event.
            double? newVal = args.NewValue as double?;
            if(this.DataChanged != null && newVal.HasValue)
            {
                this.DataChanged(this, new System.EventArgs());
            }
        }
        /// <summary>
        /// Any add, remove or reset on the curve list is forwarded as DataChanged. The collection
        /// arguments are dropped.
        /// </summary>
        public void OnEntityListChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (this.DataChanged != null)
            {
                this.DataChanged(this, new System.EventArgs());
            }
        }
        /// <summary>
        /// Performs the same recomputation as OnDataChanged, but raises DataChanged unconditionally
        /// and passes the button's RoutedEventArgs through.
        /// </summary>
        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            double startX = Convert.ToDouble(this.startXVal);
            double startY = Convert.ToDouble(this.startYVal);
            double startZ = Convert.ToDouble(this.startZVal);

            double endX = Convert.ToDouble(this.endXVal);
            double endY = Convert.ToDouble(this.endYVal);
            double endZ = Convert.ToDouble(this.endZVal);

            if (Custom_button.IsChecked == true)
            {
                this.center = new Point3D(startX, startY, startZ);
            }
            else
            {
                var originX = Convert.ToDouble(this.originXVal);
                var originY = Convert.ToDouble(this.originYVal);
                var originZ = Convert.ToDouble(this.originZVal);
                this.center = new Point3D(originX, originY, originZ);
            }
            this.revolvingAxis = new Vector3D(new Point3D(startX, startY, startZ), new Point3D(endX, endY, endZ));

            Point3D startPoint = new Point3D(startX, startY, startZ);
            Point3D endPoint = new Point3D(endX, endY, endZ);
            if (startPoint.Equals(endPoint))
            {
                if (Custom_button.IsChecked == true)
                {
                    MessageBox.Show("Starting point and ending point cannot be identical");
                }
            }

            if (this.DataChanged != null)
            {
                this.DataChanged(this, args);
            }
        }

        /// <summary>
        /// Takes the origin and axis fields as OnDataChanged does (raising no preview) before the
        /// window closes; in Choose mode the axis picked from the selection stands.
        /// </summary>
        public override void Okay()
        {
            if (Choose_button.IsChecked != true)
            {
                OnDataChanged(this, new RoutedPropertyChangedEventArgs<object>(null, null));
            }
            // The recomputation above runs first, so center and revolvingAxis are final before
            // base.Okay runs.
            base.Okay();
        }

        /// <summary>
        /// Adds at most one curve per click: the first entry in AllEntitiesList not already in the
        /// table, compared by reference. For example, with a pool of [a, b, c] and a table holding
        /// a and c, b is added. An empty pool, or one fully present, shows the message instead.
        /// </summary>
        public void addEntityHandler(object sender, RoutedEventArgs args)
        {
            var dataSource = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)revolveEntityTable.ItemsSource;
            GeometryNode geometryToAdd = null;
            foreach (var curve in AllEntitiesList)
            {
                bool alreadyExists = false;
                foreach (var observableIndexedGeometryNode in dataSource)
                {
                    if (curve == observableIndexedGeometryNode.Node)
                    {
                        alreadyExists = true;
                        break;
                    }
                }
                if (alreadyExists == false)
                {
                    geometryToAdd = curve;
                    break;
                }
            }
            if (geometryToAdd == null)
            {
                MessageBox.Show(this, "There are no more revolvable curves in the project.");
            }
            else
            {
                dataSource.Add(new ObservableIndexedGeometryNode { Node = geometryToAdd });
            }
        }
        /// <summary>
        /// Refuses when every row is selected, so at least one curve stays. With 3 rows, selecting
        /// 3 is refused and selecting 2 removes both. An empty table with no selection also gives 0
        /// == 0 and shows the message.
        /// </summary>
        public void deleteEntityHandler(object sender, RoutedEventArgs args)
        {
            var selectedNodes = revolveEntityTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();
            if (selectedNodes.Count == RevolveEntityList.Count)
            {
                MessageBox.Show(this, "Revolving requires at least one curve.");
            }
            else
            {
                foreach (var selectedNode in selectedNodes)
                {
                    this.RevolveEntityList.Remove(selectedNode);
                }
            }
        }

        /// <summary>
        /// The outputs of this window. Each axis mode rewrites both, and Choose mode sets them only
        /// on a successful validate.
        /// </summary>
        public Vector3D revolvingAxis { get; set; }
        public Point3D center { get; set; }

        /// <summary>
        /// Works in two passes. The first accepts only one edge or face, two vertices, or three
        /// vertices, and any other count or mix gets the options message. The second derives start
        /// and end points, and from them the center and axis.
        /// </summary>
        public void OnValidationClicked(object sender, RoutedEventArgs args)
        {
            bool validSelection = false;
            if (this._selectedEntities.Count == 1)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.EDGE)
                {
                    validSelection = true;
                }
                else if (this._selectedEntities[0].EntityLevel == EntityLevel.FACE)
                {
                    validSelection = true;
                }
            }
            else if (this._selectedEntities.Count == 2)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX)
                {
                    validSelection = true;
                }
            }
            else if (this._selectedEntities.Count == 3)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[2].EntityLevel == EntityLevel.VERTEX)
                {
                    validSelection = true;
                }
            }

            if (validSelection == false)
            {
                MessageBox.Show("Invalid selection.\n\nChoose one of the four following options\n(1) An existing edge \n(2) Two existing points \n(3) An existing plane to get a normal \n(4) Three existing points that form a plane");
                return;
            }

            Point3D startPoint = null;
            Point3D endPoint = null;

            if (this._selectedEntities.Count == 1)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.EDGE)
                {
                    // Only a LinearPath edge yields points. Any other edge entity leaves both null
                    // and ends at the "Invalid Selection!" branch. An edge from (0,0,0) to (0,0,5)
                    // gives center (0,0,0) and an axis toward +Z.
                    LinearPath linearPath = this._selectedEntities[0].Entity as LinearPath;
                    startPoint = linearPath?.StartPoint;
                    endPoint = linearPath?.EndPoint;
                }
                else if (this._selectedEntities[0].EntityLevel == EntityLevel.FACE)
                {
                    // The axis starts at the face center and runs along its normal. Its length is
                    // the largest bounding-box dimension of the owning entity, which sets how far
                    // the end point lies along the normal.
                    startPoint = this._selectedEntities[0].Center;
                    Vector3D normal = (((EntityPiece)this._selectedEntities[0]).GetNormal());
                    double length = this._selectedEntities[0].ViewIndependentNode.CleanEntity.BoxSize.Max;
                    endPoint = new Point3D(startPoint.X + length * normal.X, startPoint.Y + length * normal.Y, startPoint.Z + length * normal.Z);
                }
            }
            else if (this._selectedEntities.Count == 2)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX)
                {
                    // The first selected vertex becomes the start and the second the end, so
                    // selection order sets the axis direction.
                    startPoint = (this._selectedEntities[0].Entity as Point).Position;
                    endPoint = (this._selectedEntities[1].Entity as Point).Position;
                }
            }
            else if(this._selectedEntities.Count == 3)
            {
                if (this._selectedEntities[0].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[1].EntityLevel == EntityLevel.VERTEX && this._selectedEntities[2].EntityLevel == EntityLevel.VERTEX)
                {
                    // The axis runs along the normal of the plane through A, B and C, starting at
                    // their centroid and scaled by the triangle's area. Collinear points give an
                    // area of 0, so the end point equals the start.
                    Point3D A = (this._selectedEntities[0].Entity as Point).Position;
                    Point3D B = (this._selectedEntities[1].Entity as Point).Position;
                    Point3D C = (this._selectedEntities[2].Entity as Point).Position;
                    Vector3D normal = new Vector3D(A, B, C);
                    startPoint = devDept.Eyeshot.Entities.Triangle.Centroid(A, B, C);
                    double length = devDept.Eyeshot.Entities.Triangle.Area(A, B, C);
                    endPoint = new Point3D(startPoint.X + length * normal.X, startPoint.Y + length * normal.Y, startPoint.Z + length * normal.Z);
                }
            }

            // The center becomes the derived start point and the axis fields are not updated. Okay
            // skips OnDataChanged in Choose mode, so these derived values survive closing.
            if (startPoint != null && endPoint !=null)
            {
                this.center = startPoint;
                this.revolvingAxis = new Vector3D(startPoint, endPoint);

                this.DataChanged(this, new EventArgs());
            }
            else
            { 
                MessageBox.Show("Invalid Selection!");
            }
        }

        /// <summary>
        /// Runs on each radio button's Checked event and never raises DataChanged. X, Y and Z reset
        /// center to the origin and write matching start and end fields, but leave the origin
        /// fields untouched. The center therefore changes to those fields on the next
        /// OnDataChanged.
        /// </summary>
        public void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            if (X_button.IsChecked == true)
            {
                customAxisGroup.IsEnabled = false;
                originGroup.IsEnabled = true;
                this.revolvingAxis = Vector3D.AxisX;
                this.center = Point3D.Origin;
                this.startXVal = 0.0;
                this.startYVal = 0.0;
                this.startZVal = 0.0;
                this.endXVal = 1.0;
                this.endYVal = 0.0;
                this.endZVal = 0.0;
                chooseGroup.IsEnabled = false;
            }
            else if (Y_button.IsChecked == true)
            {
                customAxisGroup.IsEnabled = false;
                originGroup.IsEnabled = true;
                this.revolvingAxis = Vector3D.AxisY;
                this.center = Point3D.Origin;
                this.startXVal = 0.0;
                this.startYVal = 0.0;
                this.startZVal = 0.0;
                this.endXVal = 0.0;
                this.endYVal = 1.0;
                this.endZVal = 0.0;
                chooseGroup.IsEnabled = false;
            }
            else if (Z_button.IsChecked == true)
            {
                customAxisGroup.IsEnabled = false;
                originGroup.IsEnabled = true;
                this.revolvingAxis = Vector3D.AxisZ;
                this.center = Point3D.Origin;
                this.startXVal = 0.0;
                this.startYVal = 0.0;
                this.startZVal = 0.0;
                this.endXVal = 0.0;
                this.endYVal = 0.0;
                this.endZVal = 1.0;
                chooseGroup.IsEnabled = false;
            }
            else if (Custom_button.IsChecked == true)
            {
                // In Custom mode the center and axis are taken from the current start and end
                // fields, which hold whatever the previous mode last wrote.
                customAxisGroup.IsEnabled = true;
                originGroup.IsEnabled = false;

                double startX = Convert.ToDouble(this.startXVal);
                double startY = Convert.ToDouble(this.startYVal);
                double startZ = Convert.ToDouble(this.startZVal);

                double endX = Convert.ToDouble(this.endXVal);
                double endY = Convert.ToDouble(this.endYVal);
                double endZ = Convert.ToDouble(this.endZVal);

                this.center = new Point3D(startX, startY, startZ);
                this.revolvingAxis = new Vector3D(new Point3D(startX, startY, startZ), new Point3D(endX, endY, endZ));
                chooseGroup.IsEnabled = false;
            }
            else
            {
                // Choose mode only switches group enablement. Center and axis keep their previous
                // values until validate succeeds.
                customAxisGroup.IsEnabled = false;
                chooseGroup.IsEnabled = true;
                originGroup.IsEnabled = false;
            }
        }
    }
}
