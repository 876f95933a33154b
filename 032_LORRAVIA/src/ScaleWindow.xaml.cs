/*
 * Hosts a modeless window that defines a scale transformation: a fixed point, three per-axis scale
 * factors and, when a project is supplied, a list of geometry to apply it to. Coordinates are
 * shown to the user shifted by GlobalOffset and are shifted back into model space when read. Both
 * the fixed point and the scale factors can be picked in the 3D view: a pick button disables the
 * window and subscribes a MouseDown handler, which fills the fields from the view's guide point
 * and then unsubscribes itself. Edits to the fields or to the geometry list re-enable the preview
 * button, which raises DataChanged with the selected entities. GetTransformation builds the final
 * scaling, and OK first asks for confirmation if any factor is near zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ScaleWindow.xaml
    /// </summary>
    public partial class ScaleWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Backing store for AllGeomList, the pool of nodes that addGeomHandler draws from when a
        /// row is added.
        /// </summary>
        public static DependencyProperty AllGeomListProperty = DependencyProperty.Register("AllGeomList", typeof(ObservableCollection<GeometryNode>), typeof(ScaleWindow));
        /// <summary>
        /// A scale factor whose absolute value is below this makes okayButtonHandler ask for
        /// confirmation before closing.
        /// </summary>
        private const double SmallScaleTolerance = 1.490116119385e-08;
        /// <summary>
        /// Holds the points picked for the scale, in displayed (offset) coordinates; it is cleared
        /// when picking starts and holds at most two points.
        /// </summary>
        private List<Point3D> _scaleDefn = new List<Point3D>();
        /// <summary>
        /// Set only while a fixed point or scale is being picked in the 3D view; null when the
        /// window was built without a Project, so picking then does nothing and the window stays
        /// enabled.
        /// </summary>
        private CADViewInteractionEvents _events = null;
        /// <summary>
        /// Source of the guide point read on each pick; the guide is switched on in the constructor
        /// and off by endControlGuide.
        /// </summary>
        private ActivePieces _control = null;
        /// <summary>
        /// Invoked by the preview button; while it is null, field edits and list changes do not
        /// re-enable preview.
        /// </summary>
        public EventHandler DataChanged;

        public ScaleWindow(Window parent, ICAD3DProject proj, Vector3D globalOffset, bool editMode = false) : base(parent, globalOffset)
        {
            // Set before InitializeComponent so that the XAML bindings resolve against this
            // window's own properties.
            DataContext = this;
            EditMode = editMode;

            InitializeComponent();
            fixedX.EditValueChanged += OnDataChanged;
            fixedY.EditValueChanged += OnDataChanged;
            fixedZ.EditValueChanged += OnDataChanged;
            scaleX.EditValueChanged += OnDataChanged;
            scaleY.EditValueChanged += OnDataChanged;
            scaleZ.EditValueChanged += OnDataChanged;

            // With no project there is nothing to pick from or list, so the geometry table, its
            // add and remove buttons and both pick buttons are hidden.
            if (proj != null)
            {
                this._control = proj.GeomGraph.GeometryDisplayControl;
                // Only a concrete Project has an interaction event source; any other ICAD3DProject
                // leaves _events null, and picking then does nothing.
                this._events = proj is Project ? CADViewInteractionAttachmentSource.GetInteractionEvents(proj as Project) : null;

                if (this._control != null && this._control.Guide != null)
                {
                    this._control.Guide.GuideEnabled = true;
                }
            }
            else
            {
                geomTable.Visibility = Visibility.Collapsed;
                geomAddRmButtons.Visibility = Visibility.Collapsed;
                setPointButton.Visibility = Visibility.Collapsed;
                setAxisButton.Visibility = Visibility.Collapsed;
            }
        }

        public bool EditMode { get; private set; }

        /// <summary>
        /// Will return the coordinate that was written by the user
        /// </summary>
        public Point3D FixedPoint
        {
            get
            {
                // The displayed values include GlobalOffset, so the getter subtracts it to return
                // model coordinates; for example, shown X 105 with offset X 100 gives 5. If
                // reading any field throws, the origin is returned instead.
                Point3D fixedPt = Point3D.Origin;

                try
                {
                    fixedPt = new Point3D(((double)fixedX.Value) - GlobalOffset.X, ((double)fixedY.Value) - GlobalOffset.Y, ((double)fixedZ.Value) - GlobalOffset.Z);
                }
                catch (Exception)
                {
                    fixedPt = Point3D.Origin;
                }

                return fixedPt;
            }
            set
            {
                // The inverse of the getter: the model coordinate plus GlobalOffset is written to
                // the field.
                fixedX.Value = (decimal)(value.X + GlobalOffset.X);
                fixedY.Value = (decimal)(value.Y + GlobalOffset.Y);
                fixedZ.Value = (decimal)(value.Z + GlobalOffset.Z);
            }
        }

        /// <summary>
        /// Will return the vector that is determined by the X, Y and Z values given by the user
        /// </summary>
        public Vector3D ScaleVector
        {
            get
            {
                // Scale factors are not offset. If reading a field throws, the zero vector is
                // returned, and okayButtonHandler then flags all three axes as very small.
                Vector3D direction = new Vector3D(0, 0, 0);

                try
                {
                    direction = new Vector3D((double)scaleX.Value, (double)scaleY.Value, (double)scaleZ.Value);
                }
                catch (Exception)
                {
                    direction = new Vector3D(0, 0, 0);
                }

                return direction;
            }
            set
            {
                scaleX.Value = (decimal)value.X;
                scaleY.Value = (decimal)value.Y;
                scaleZ.Value = (decimal)value.Z;
            }
        }

        public ObservableCollection<GeometryNode> AllGeomList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllGeomListProperty); }
            set { SetValue(AllGeomListProperty, value); }
        }

        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> SelectedGeomList
        {
            get { return geomTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>; }
            set
            {
                // When the list is swapped, handlers are moved from the old list and its items to
                // the new ones, so item edits in either list only re-enable preview while that
                // list is shown.
                if (geomTable.ItemsSource != value)
                {
                    // remove handler attachment for old selected geometry list.
                    ObservableIndexedItemCollection<ObservableIndexedGeometryNode> oldSelectedGeoms = geomTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
                    if (oldSelectedGeoms != null)
                    {
                        oldSelectedGeoms.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnSelectedGeometryListChanged);
                        {
                            foreach (var geom in oldSelectedGeoms)
                            {
                                geom.PropertyChangedExtended -= OnGeometryItemChanged;
                            }
                        }
                    }

                    geomTable.ItemsSource = value;

                    if (value != null)
                    {
                        foreach (var geom in value)
                        {
                            geom.PropertyChangedExtended += OnGeometryItemChanged;
                        }

                        value.CollectionChanged += OnSelectedGeometryListChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Provides the transformation that is defined by the properties in this window.
        /// </summary>
        public Transformation GetTransformation()
        {
            // Scales about FixedPoint with one factor per axis; each ScaleVector access reads the
            // three fields again.
            Transformation translation = new Transformation();
            translation.Scaling(FixedPoint, ScaleVector.X, ScaleVector.Y, ScaleVector.Z);

            return translation;
        }

        private void set_fix_point_button(object sender, RoutedEventArgs e)
        {
            // The window stays disabled until a left click in the view sets the point, and the
            // handler is detached on that click. With no event source it stays enabled.
            this.IsEnabled = this._events == null;
            if (this._events != null)
            {
                this._events.MouseDown += OnSetAPoint;
            }
        }

        /// <summary>
        /// Ignores every button except the left one, so a right or middle click keeps the window
        /// disabled and the handler attached.
        /// </summary>
        private void OnSetAPoint(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // If there is no control, guide or guide point, the click still ends picking and
                // re-enables the window, but the fields stay unchanged.
                Point3D guidePoint = this._control?.Guide?.GuidePoint;

                if (guidePoint != null)
                {
                    this.fixedX.Value = (decimal)(guidePoint.X + GlobalOffset.X);
                    this.fixedY.Value = (decimal)(guidePoint.Y + GlobalOffset.Y);
                    this.fixedZ.Value = (decimal)(guidePoint.Z + GlobalOffset.Z);
                }

                this.IsEnabled = true;
                if (this._events != null)
                {
                    this._events.MouseDown -= OnSetAPoint;
                }
            }
        }


        private void set_scale_button(object sender, RoutedEventArgs e)
        {
            // The window is disabled only when clicks can be received; clearing the list makes
            // every pick session start from its first point.
            this.IsEnabled = this._events == null;
            _scaleDefn.Clear();
            
            if (this._events != null)
            {
                this._events.MouseDown += OnSetScale;
            }
        }

        private void OnSetScale(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Point3D guidePoint = this._control?.Guide?.GuidePoint;
                // The count check stops further points once two have been collected.
                if (guidePoint != null && this._scaleDefn.Count < 2)
                {
                    // Both points carry the same offset, so the difference computed from them is
                    // the same as in model coordinates.
                    this._scaleDefn.Add(guidePoint + this.GlobalOffset);
                }

                if (this._scaleDefn.Count == 2)
                {
                    // The vector from the first picked point to the second, plus one on each axis,
                    // becomes the factors; for example, points (0,0,0) and (2,1,0) give a
                    // difference of (2,1,0) and factors (3,2,1).
                    var diff = new Vector3D(this._scaleDefn.First(), this._scaleDefn.Last());
                    diff += new Vector3D(1, 1, 1);
                    this.scaleX.Value = (decimal)diff.X;
                    this.scaleY.Value = (decimal)diff.Y;
                    this.scaleZ.Value = (decimal)diff.Z;

                    // Picking ends only once the second point is stored; a click with no guide
                    // point adds nothing and waits for another.
                    this.IsEnabled = true;
                    if (this._events != null)
                    {
                        this._events.MouseDown -= OnSetScale;
                    }
                }
            }
        }

        private void addGeomHandler(object sender, RoutedEventArgs args)
        {
            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selectedGeomList = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)geomTable.ItemsSource;
            GeometryNode nodeToAdd = null;

            // Adds the first node in AllGeomList that no row already refers to, comparing by
            // reference with ==.
            foreach (GeometryNode geomNode in AllGeomList)
            {
                bool nodeNotFound = false;
                foreach (ObservableIndexedGeometryNode selGeom in selectedGeomList)
                {
                    if (geomNode == selGeom.Node)
                    {
                        // Despite its name, this flag is true when the node is already in the
                        // selected list.
                        nodeNotFound = true;
                        break;
                    }
                }

                if (!nodeNotFound)
                {
                    nodeToAdd = geomNode;
                    break;
                }
            }

            if (nodeToAdd == null)
            {
                // Reached when every node in AllGeomList is already listed, or when AllGeomList is
                // empty.
                System.Windows.MessageBox.Show(this, "There are no more objects in the project.");
            }
            else
            {
                selectedGeomList.Add(new ObservableIndexedGeometryNode() { Node = nodeToAdd });
                this.previewButton.IsEnabled = true;
            }
        }

        private void deleteGeomHandler(object sender, RoutedEventArgs args)
        {
            // The selection is copied to a list first, because removing rows from the table
            // changes SelectedItems while it is being walked.
            List<ObservableIndexedGeometryNode> selectedItems = geomTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();
            
            // Refuses a deletion that would empty the table; if the list is already empty, even an
            // empty selection shows this message.
            if (SelectedGeomList.Count == selectedItems.Count)
            {
                System.Windows.MessageBox.Show(this, "At least one object is required.");
            }
            else
            {
                foreach (ObservableIndexedGeometryNode selItem in selectedItems)
                {
                    SelectedGeomList.Remove(selItem);
                }

                this.previewButton.IsEnabled = true;
                return;
            }
        }

        /// <summary>
        /// Reacts only to a change of the Node property; other property changes leave the preview
        /// button as it is.
        /// </summary>
        private void OnGeometryItemChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "Node")
            {
                this.previewButton.IsEnabled = true;
            }
        }

        private void OnSelectedGeometryListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            List<ObservableIndexedGeometryNode> oldItems = null;
            // A Reset carries no usable OldItems, so only the other actions unsubscribe the
            // removed items.
            if (args.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Reset && args.OldItems != null)
            {
                oldItems = args.OldItems.Cast<ObservableIndexedGeometryNode>().ToList();
            }

            List<ObservableIndexedGeometryNode> newItems = null;
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // On Reset, every item now in the sending collection is subscribed, because
                // NewItems is not given.
                newItems = (sender as System.Collections.IEnumerable).Cast<ObservableIndexedGeometryNode>().ToList();
            }
            else if (args.NewItems != null)
            {
                newItems = args.NewItems.Cast<ObservableIndexedGeometryNode>().ToList();
            }

            if (oldItems != null)
            {
                foreach (ObservableIndexedGeometryNode geom in oldItems)
                {
                    geom.PropertyChangedExtended -= OnGeometryItemChanged;
                }
            }

            if (newItems != null)
            {
                foreach (ObservableIndexedGeometryNode geom in newItems)
                {
                    geom.PropertyChangedExtended += OnGeometryItemChanged;
                }
            }

            // The preview button is enabled only when there is a DataChanged listener to receive
            // the preview.
            if (DataChanged != null)
            {
                this.previewButton.IsEnabled = true;
            }
        }

        private void OnDataChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (DataChanged != null)
            {
                this.previewButton.IsEnabled = true;
            }
        }

        private void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            // A null SelectedGeomList, as in the window built without a project, yields an empty
            // entity list rather than an error.
            List<Entity> selectedGeom = new List<Entity>();
            if (SelectedGeomList != null)
            {
                selectedGeom.Capacity = selectedGeom.Count;
                foreach (ObservableIndexedGeometryNode node in SelectedGeomList)
                {
                    selectedGeom.Add(node.Entity);
                }
            }

            // Subscribers receive the entities of every listed row, in table order.
            var eventArgs = new TransformationEventArgs(selectedGeom);
            this.DataChanged?.Invoke(this, eventArgs);

            // Disabled until the next field edit or list change, so the same preview is not sent
            // twice in a row.
            previewButton.IsEnabled = false;
        }

        /// <summary>
        /// Switches the guide off again, undoing what the constructor enabled; it is called on both
        /// OK and Cancel.
        /// </summary>
        private void endControlGuide()
        {
            if (this._control != null && this._control.Guide != null)
            {
                this._control.Guide.GuideEnabled = false;
            }
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            bool proceed = true;
            string warnAxis = null;
            bool multAxes = false;
            var vecDiff = ScaleVector;
            // Each axis below the tolerance is added to the message text; for example, factors (0,
            // 0, 2) give " X, Y" with multAxes set, which produces "The X, Y dimensions are very
            // small".
            if (Math.Abs(vecDiff.X) < SmallScaleTolerance)
            {
                warnAxis = " X";
            }
            if (Math.Abs(vecDiff.Y) < SmallScaleTolerance)
            {
                if (String.IsNullOrEmpty(warnAxis))
                {
                    warnAxis = " Y";
                }
                else
                {
                    multAxes = true;
                    warnAxis += ", Y";
                }
            }
            if (Math.Abs(vecDiff.Z) < SmallScaleTolerance)
            {
                if (String.IsNullOrEmpty(warnAxis))
                {
                    warnAxis = " Z";
                }
                else
                {
                    multAxes = true;
                    warnAxis += ", Z";
                }
            }
            string dimStr = multAxes ? " dimensions are" : " dimension is";
            if (!String.IsNullOrEmpty(warnAxis))
            {
                proceed = System.Windows.MessageBox.Show(this, "The" + warnAxis + dimStr + " very small. Are you sure you would like to continue?", "Please Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            }

            // The guide is switched off only when the dialog really closes, so after a "No" answer
            // it stays on for further picking.
            if (proceed)
            {
                this.endControlGuide();
                base.okayButtonHandler(sender, args);
            }
            else
            {
                // Marks the event as handled when the user answers No, and the base handler is not
                // called.
                args.Handled = true;
            }
        }

        public override void cancelButtonHandler(object sender, RoutedEventArgs e)
        {
            // The guide is switched off before the base class handles the cancel.
            this.endControlGuide();
            base.cancelButtonHandler(sender, e);
        }
    }
}
