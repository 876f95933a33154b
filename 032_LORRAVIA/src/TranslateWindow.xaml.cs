/*
 * Provides the code-behind for a modeless dialog that defines a translation by a start point and
 * an end point, optionally applied to a chosen list of geometry nodes. The six coordinate spin
 * edits show model coordinates shifted by the base window's GlobalOffset; MoveFrom and MoveTo
 * remove that shift again, and GetTransformation turns their difference into a translation. Any
 * edit to a coordinate or to the geometry rows re-enables the preview button, and pressing it
 * raises DataChanged with the selected entities and then disables the button. Point picking is a
 * two-step mode: a move-from or move-to button chooses the target spin edits and sets a flag, and
 * the next left click in OnSetAPoint fills them from the guide point.
 */
using DevExpress.Xpf.Editors;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for TranslateWindow.xaml
    /// </summary>
    public partial class TranslateWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Holds the six coordinate spin edits and the two pick buttons; control_items_on_off
        /// toggles only the entries that are Button instances.
        /// </summary>
        private List<object> control_list = new List<object>();
        /// <summary>
        /// Stays null when the window is opened without a piece controller; then the geometry
        /// table, its add/remove buttons and both pick buttons are hidden, and ConfigGuide and
        /// OnSetAPoint do nothing useful.
        /// </summary>
        private ActivePieces _control;
        /// <summary>
        /// True between a pick-button press and the next left click handled by OnSetAPoint.
        /// </summary>
        private bool override_point = false;
        /// <summary>
        /// Set by set_move_from_button or set_move_to_button to the spin edits that the next picked
        /// point is written into.
        /// </summary>
        private LORRAVIASpinEdit targetX;
        private LORRAVIASpinEdit targetY;
        private LORRAVIASpinEdit targetZ;

        /// <summary>
        /// Raised only by previewButtonHandler, with a TransformationEventArgs that carries the
        /// entities of the selected rows.
        /// </summary>
        public PropertyChangedExtendedEventHandler DataChanged;

        #region Constructors
        public TranslateWindow(Window parent, Point3D start_point, Vector3D offset, ActivePieces control = null, bool editMode = false) : base(parent, offset)
        {
            DataContext = this;
            EditMode = editMode;

            InitializeComponent();
            fromX.Value = (decimal)start_point.X;
            fromY.Value = (decimal)start_point.Y;
            fromZ.Value = (decimal)start_point.Z;
            // The end point starts at the origin of the displayed coordinates, not at the start
            // point.
            toX.Value = 0;
            toY.Value = 0;
            toZ.Value = 0;
            // Each coordinate edit only re-enables the preview button; no transformation is
            // computed until preview is pressed or GetTransformation is called.
            fromX.EditValueChanged += this.OnValueChanged;
            fromY.EditValueChanged += this.OnValueChanged;
            fromZ.EditValueChanged += this.OnValueChanged;
            toX.EditValueChanged += this.OnValueChanged;
            toY.EditValueChanged += this.OnValueChanged;
            toZ.EditValueChanged += this.OnValueChanged;
            _control = control;
            if (_control == null)
            {
                geomTable.Visibility = Visibility.Hidden;
                geomAddRmButtons.Visibility = Visibility.Hidden;
                moveFrom.Visibility = Visibility.Hidden;
                moveTo.Visibility = Visibility.Hidden;
            }
            control_list.Add(fromX); control_list.Add(fromY); control_list.Add(fromZ);
            control_list.Add(toX); control_list.Add(toY); control_list.Add(toZ);
            control_list.Add(moveFrom); control_list.Add(moveTo); 
        }
        #endregion //Constructors

        #region Properties
        public bool EditMode { get; private set; }
        public Point3D MoveFrom
        {
            get
            {
                Point3D from_point = null;
                try
                {
                    // Converts displayed values back to model coordinates by subtracting
                    // GlobalOffset; for example, a displayed X of 105 with an offset X of 100
                    // gives 5. Any exception thrown while building the point is swallowed, so
                    // callers get null.
                    from_point = new Point3D((double)fromX.Value - GlobalOffset.X, (double)fromY.Value - GlobalOffset.Y,
                                             (double)fromZ.Value - GlobalOffset.Z);
                }
                catch (Exception) { }
                return from_point;
            }
            set
            {
                // A null assignment is ignored and the fields keep their current values.
                if (value != null)
                {
                    // Adds GlobalOffset, the reverse of the getter, so setting X = 5 with an
                    // offset X of 100 shows 105.
                    fromX.Value = (decimal)(value.X + GlobalOffset.X);
                    fromY.Value = (decimal)(value.Y + GlobalOffset.Y);
                    fromZ.Value = (decimal)(value.Z + GlobalOffset.Z);
                }
            }
        }
        public Point3D MoveTo
        {
            get
            {
                Point3D to_point = null;
                try
                {
                    to_point = new Point3D((double)toX.Value - GlobalOffset.X, (double)toY.Value - GlobalOffset.Y,
                                           (double)toZ.Value - GlobalOffset.Z);
                }
                catch (Exception) { }
                return to_point;
            }
            set
            {
                if (value != null)
                {
                    toX.Value = (decimal)(value.X + GlobalOffset.X);
                    toY.Value = (decimal)(value.Y + GlobalOffset.Y);
                    toZ.Value = (decimal)(value.Z + GlobalOffset.Z);
                }
            }
        }
        public static DependencyProperty AllGeomListProperty = DependencyProperty.Register("AllGeomList",
            typeof(ObservableCollection<GeometryNode>), typeof(TranslateWindow));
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
                // Re-assigning the same collection is a no-op, so handlers are not subscribed
                // twice.
                if (geomTable.ItemsSource != value)
                {
                    // Detaches this window from the old collection and each of its items before
                    // swapping, so rows from a replaced list no longer re-enable the preview
                    // button.
                    if (geomTable.ItemsSource is ObservableIndexedItemCollection<ObservableIndexedGeometryNode> a)
                    {
                        a.CollectionChanged -= OnSelectedGeometryListChanged;
                        foreach (var n in a)
                        {
                            n.PropertyChangedExtended -= OnGeometryItemChanged;
                        }
                    }

                    geomTable.ItemsSource = value;

                    if (value != null)
                    {
                        // Items already in the new list are subscribed here, because
                        // OnSelectedGeometryListChanged only sees items added later.
                        foreach (var n in value)
                        {
                            n.PropertyChangedExtended += OnGeometryItemChanged;
                        }

                        value.CollectionChanged += OnSelectedGeometryListChanged;
                    }
                }
            }
        }
        #endregion //Properties

        #region Event Handlers

        /// <summary>
        /// Adds a row for the first node of AllGeomList that no row references yet. Nodes are
        /// compared by reference, and each candidate is checked against every row.
        /// </summary>
        public void addGeomHandler(object sender, RoutedEventArgs args)
        {
            var geomList = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)geomTable.ItemsSource;
            GeometryNode firstUnselectedGeom = null;
            foreach (var n in AllGeomList)
            {
                bool found = false;
                foreach (var m in geomList)
                {
                    if (n == m.Node)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    firstUnselectedGeom = n;
                    break;
                }
            }

            // When every node is already in the table, nothing is added and the user is told.
            if (firstUnselectedGeom == null)
            {
                MessageBox.Show(this, "There are no more objects in the project.");
                return;
            }

            var geomNode = new ObservableIndexedGeometryNode();
            geomNode.Node = firstUnselectedGeom;
            geomList.Add(geomNode);
            previewButton.IsEnabled = true;
        }
        public void deleteGeomHandler(object sender, RoutedEventArgs args)
        {
            // Holds the selected row objects themselves, not their indices.
            var selectedIndices = geomTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();
            // Refuses any deletion that would empty the table, so at least one row always remains.
            // With three rows, all three selected is rejected and two selected is allowed.
            if (SelectedGeomList.Count == selectedIndices.Count)
            {
                MessageBox.Show(this, "At least one object is required.");
                return;
            }

            foreach (var index in selectedIndices)
            {
                SelectedGeomList.Remove(index);
            }
            previewButton.IsEnabled = true;
        }
        public void OnGeometryItemChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "Node")
            {
                previewButton.IsEnabled = true;
            }
        }
        public void OnSelectedGeometryListChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            List<ObservableIndexedGeometryNode> difGeoms = null;
            // A Reset carries no OldItems, so only removals and replacements are unsubscribed
            // here.
            if (args.Action != NotifyCollectionChangedAction.Reset && args.OldItems != null)
            {
                difGeoms = args.OldItems.Cast<ObservableIndexedGeometryNode>().ToList();
            }

            List<ObservableIndexedGeometryNode> newGeoms = null;
            // After a Reset the sender's full current contents are treated as new and subscribed.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                newGeoms = (sender as IEnumerable).Cast<ObservableIndexedGeometryNode>().ToList();
            }
            else if (args.NewItems != null)
            {
                newGeoms = args.NewItems.Cast<ObservableIndexedGeometryNode>().ToList();
            }

            if (difGeoms != null)
            {
                foreach (var n in difGeoms)
                {
                    n.PropertyChangedExtended -= OnGeometryItemChanged;
                }
            }

            if (newGeoms != null)
            {
                foreach (var n in newGeoms)
                {
                    n.PropertyChangedExtended += OnGeometryItemChanged;
                }
            }

            previewButton.IsEnabled = true;
        }
        public void OnValueChanged(object sender, EditValueChangedEventArgs args)
        {
            previewButton.IsEnabled = true;
        }
        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            var entities = new List<Entity>();
            if (SelectedGeomList != null)
            {
                // Capacity is set to the current count, which is zero here.
                entities.Capacity = entities.Count;
                foreach (var n in SelectedGeomList)
                {
                    // Passes each row's Entity in table order; rows are not filtered or
                    // de-duplicated.
                    entities.Add(n.Entity);
                }
            }

            var changeArgs = new TransformationEventArgs(entities);
            DataChanged?.Invoke(this, changeArgs);
            // Stays disabled until the next coordinate edit, row change or list change.
            previewButton.IsEnabled = false;
        }
        public void OnSetAPoint(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Acts only during a pick started by a move-from or move-to button; other clicks, and
            // right or middle clicks, are ignored.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && override_point)
            {
                // If there is no controller, no guide or no guide point, the target fields keep
                // their values, but the pick mode still ends.
                Point3D point = _control?.Guide?.GuidePoint;
                if (point != null)
                {
                    // The guide point is in model coordinates, so GlobalOffset is added to match
                    // the displayed values.
                    targetX.Value = (decimal)(point.X + GlobalOffset.X);
                    targetY.Value = (decimal)(point.Y + GlobalOffset.Y);
                    targetZ.Value = (decimal)(point.Z + GlobalOffset.Z);
                }
                targetX.IsEnabled = true; targetY.IsEnabled = true; targetZ.IsEnabled = true;
                control_items_on_off(true);
                override_point = false;
            }
        }
        private void set_move_from_button(object sender, RoutedEventArgs e)
        {
            // Points the pending pick at the start-point fields; the fields are written on the
            // next left click in OnSetAPoint.
            targetX = fromX; targetY = fromY; targetZ = fromZ;
            control_items_on_off(false);
            override_point = true;
        }
        private void set_move_to_button(object sender, RoutedEventArgs e)
        {
            targetX = toX; targetY = toY; targetZ = toZ;
            control_items_on_off(false);
            override_point = true;
        }
        private void control_items_on_off(bool value)
        {
            if (control_list != null)
            {
                foreach (var item in control_list)
                {
                    if (item is Button)
                    {
                        (item as Button).IsEnabled = value;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the displayed values directly; both sides use the same offset, so the model
        /// points also become equal and the translation becomes zero.
        /// </summary>
        private void copy_start_point(object sender, RoutedEventArgs e)
        {
            toX.Value = fromX.Value; toY.Value = fromY.Value; toZ.Value = fromZ.Value;
        }
        private void copy_end_point(object sender, RoutedEventArgs e)
        {
            fromX.Value = toX.Value; fromY.Value = toY.Value; fromZ.Value = toZ.Value;
        }
        #endregion //Event Handlers

        #region Methods
        /// <summary>
        /// Returns null when either point cannot be built; otherwise returns the vector from the
        /// start point to the end point. From (1,2,3) to (4,6,3) gives (3,4,0).
        /// </summary>
        public Vector3D CurrentVector()
        {
            Vector3D currentVector = null;
            if (MoveFrom != null && MoveTo != null)
            {
                currentVector = new Vector3D(MoveFrom, MoveTo);
            }
            return currentVector;
        }
        public Transformation GetTransformation()
        {
            Point3D fromPoint = MoveFrom;
            Point3D toPoint = MoveTo;
            // The offset is subtracted from both points, so it cancels in the difference. With
            // displayed values (105,0,0) and (110,0,0) and an offset of (100,0,0), the
            // displacement is (5,0,0).
            Vector3D displacement = new Vector3D(fromPoint, toPoint);
            Transformation trans = new Transformation();
            trans.Translation(displacement);
            return trans;
        }
        #endregion //Methods

        public void ConfigGuide(bool input)
        {
            // Without a controller or a guide, the call has no effect.
            if (_control != null && _control.Guide != null)
            {
                _control.Guide.GuideEnabled = input;
            }
        }
    }
}
