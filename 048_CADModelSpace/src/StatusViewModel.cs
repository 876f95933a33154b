/*
 * Drives the status bar: it shows a message, a tooltip, the active layer, the selection count and
 * a coordinate entry box, and it routes the Enter and Edit commands to handlers chosen for each
 * operation. Callers push a StatusBarData through UpdateStatusBar. Non-idle data replaces the
 * handlers on the private OnEntryDone and OnEditCmd events with its own. The idle state (SetReady)
 * copies the mouse position into the entry box, recentres the view on Enter and, while selection
 * is on, lets Edit change the points of a selected curve. Typed entry is parsed into
 * RectangularNumericalData, and Initialize must run before UpdateStatusBar because the idle path
 * dereferences the collaborators it stores.
 */
using DevExpress.Xpf.Core;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tooler.Utils;
using Entities = devDept.Eyeshot.Entities;
using Labels = devDept.Eyeshot.Labels;

namespace CADModelSpace
{
    /// <summary>
    /// Used to update the status bar in the MainWindow based
    /// on the current operation.
    /// </summary>
    public class StatusBarData
    {
        /// <summary>
        /// Every argument is optional, so new StatusBarData() gives the all-empty instance used as
        /// Idle. A null entryValue is stored as an empty string so that UpdateStatusBar can call
        /// ToString on it.
        /// </summary>
        public StatusBarData(string msg = "", string tooltip = "",
            string entryMsg = "", object entryValue = null, Unit.UnitType units = Unit.UnitType.UNITLESS,
            EventHandler<RectangularNumericalData> entryDone = null,
            EventHandler<RectangularNumericalData> editCmd = null)
        {
            Msg = msg;
            Tip = tooltip;
            EntryMsg = entryMsg;
            EntryValue = entryValue ?? "";
            EntryUnits = units;
            EntryDone = entryDone;
            EditCmd = editCmd;
        }
        public string Msg { get; }
        public string Tip { get; }
        public string EntryMsg { get; }
        public object EntryValue { get; }
        public Unit.UnitType EntryUnits { get; }
        public EventHandler<RectangularNumericalData> EntryDone { get; }
        public EventHandler<RectangularNumericalData> EditCmd { get; }
        /// <summary>
        /// A caller sets this to make UpdateStatusBar reapply the idle state for an instance that
        /// is already current. UpdateStatusBar clears it after use.
        /// </summary>
        public bool RefreshIdle { get; set; } = false;
        /// <summary>
        /// UpdateStatusBar compares against this shared instance by reference to decide when to
        /// call SetReady.
        /// </summary>
        public static StatusBarData Idle = new StatusBarData();
    }
    /// <summary>
    /// Holds m rows by n columns of doubles. The constructors fall back to an empty 0 by 0 table on
    /// empty or ragged input, and callers test m == 0 to detect that.
    /// </summary>
    public class RectangularNumericalData
    {
        public RectangularNumericalData()
        {
            Values = new List<List<double>>();
            m = n = 0;
        }
        /// <summary>
        /// A single list becomes one row: [1, 2, 3] gives m = 1 and n = 3. A null or empty list
        /// gives 0 by 0.
        /// </summary>
        public RectangularNumericalData(List<double> data)
        {
            if (data == null || !data.Any())
            {
                Values = new List<List<double>>();
                m = n = 0;
            }
            else
            {
                Values = new List<List<double>> { data };
                m = 1;
                n = data.Count();
            }
        }
        /// <summary>
        /// The rows are accepted only when every row has the first row's count, and the given list
        /// object itself is kept. A ragged input such as [[1, 2], [3]] yields 0 by 0.
        /// </summary>
        public RectangularNumericalData(List<List<double>> data)
        {
            if (!data.Any() || data.First() == null ||
                !data.All(d => d.Count == data.First().Count))
            {
                Values = new List<List<double>>();
                m = n = 0;
            }
            else
            {
                Values = data;
                m = data.Count();
                n = data.First().Count();
            }
        }
        public bool CanPoint3D()
        {
            // A point needs at least two values in the first row. A two-column row gets z = 0 in
            // GetPoint3D.
            return (m >= 1 && n >= 2);
        }
        public bool CanDouble()
        {
            return (m == 1 && n == 1);
        }
        /// <summary>
        /// Reads only the first row. [4, 5] gives (4, 5, 0) and [4, 5, 6, 7] gives (4, 5, 6); a
        /// table that cannot form a point gives a default Point3D.
        /// </summary>
        public Point3D GetPoint3D()
        {
            if (!CanPoint3D())
                return new Point3D();
            else
                return new Point3D(Values.First()[0],
                    Values.First()[1], (n < 3 ? 0 : Values.First()[2]));
        }
        /// <summary>
        /// Values[0][0] is indexed directly, so callers must first check CanDouble or at least m
        /// &gt;= 1.
        /// </summary>
        public double GetDouble()
        {
            return Values[0][0];
        }
        public List<List<double>> Values { get; private set; }
        public int m { get; }
        public int n { get; }
    }
    public partial class StatusViewModel : PropertyChangedRaiser
    {
        #region Fields
        /// <summary>
        /// Mouse idle tool tip data.
        /// </summary>
        public string IdleToolTip = "Navigation:" + Environment.NewLine +
            "     Middle Mouse Button = Rotate" + Environment.NewLine +
            "     Ctrl + Middle Mouse Button = Pan" + Environment.NewLine +
            "     Shift + Middle Mouse Button = Zoom " + Environment.NewLine +
            "     Mouse Wheel = Zoom +/-";
        private CADControl _CADMV;
        /// <summary>
        /// Holds the last data applied, so UpdateStatusBar can skip a repeat of the same instance.
        /// </summary>
        private StatusBarData _CurrentStatusData;
        private SelectionViewModel _SelectionVM;
        private EntitiesViewModel _EntitiesVM;
        private LayersViewModel _LayersVM;
        private string _StatusMsg = "";
        private string _StatusToolTip = "";
        private string _ActiveLayerName = "";
        private int _NumberSelectedEntities;
        private bool _IsEntryEnabled = true;
        private bool _IsEditEnabled = true;
        private string _Entry = "<input>";
        private string _EntryDescriptor = "Info";
        private RelayCommand _EnterKeyCmd;
        private RelayCommand _EditCmd;
        /// <summary>
        /// For unit parsing of user coordinates
        /// </summary>
        private Units UnitSystem { get; set; } = new Units();
        /// <summary>
        /// Drives UnitText; the UnitType setter recomputes the label whenever this changes.
        /// </summary>
        private Unit.UnitType _UnitType = Unit.UnitType.LENGTH;
        private string _UnitText = "";
        #endregion
        #region Constructors

        /// <summary>
        /// Only sets placeholder text. Status updates need Initialize first.
        /// </summary>
        public StatusViewModel()
        {
            StatusMessage = "Ready ...";
            StatusToolTip = IdleToolTip;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Stores the collaborators and subscribes to selection and active-layer changes. UnitText
        /// is set explicitly because _UnitType already equals LENGTH, so the UnitType assignment in
        /// SetReady would not change it and the label would stay empty.
        /// </summary>
        public void Initialize(CADControl cadMV, EntitiesViewModel entitiesVM,
            SelectionViewModel selectVM, LayersViewModel layersVM)
        {
            _CADMV = cadMV;
            _SelectionVM = selectVM;
            _EntitiesVM = entitiesVM;
            _LayersVM = layersVM;
            _CurrentStatusData = StatusBarData.Idle;
            _EntitiesVM.SelectedItemsChanged += OnEntitySelectionChanged;
            _LayersVM.ActiveLayerChanged += ActiveLayerChanged;
            UnitText = Units.GetUnitString(_UnitType, UnitSystem, Units.LabelLength.SHORT);
            SetReady();
            RaisePropertyChanged("StatusViewModel.Initialize");
        }
        public void UpdateStatusBar(object sender, StatusBarData e)
        {
            // The shared Idle instance is always let through so the idle state can be re-applied;
            // any other data object already shown is ignored unless it requests RefreshIdle.
            if (e != StatusBarData.Idle && e == _CurrentStatusData && !e.RefreshIdle)
                return;
            // Either the idle instance or a refresh request reinstalls the ready state. Otherwise
            // the new operation's fields and handlers replace the previous ones.
            if (e == StatusBarData.Idle || e.RefreshIdle)
            {
                SetReady();
            }
            else
            {
                // Clearing first means only this operation's handlers receive Enter and Edit. It
                // also drops the idle mouse tracking so cursor movement no longer rewrites the
                // entry text.
                ClearEvents();
                // The entry box is enabled only when the operation supplies an EntryDone handler.
                IsEntryEnabled = (e.EntryDone == null ? false : true);
                StatusMessage = e.Msg;
                // The operation's tip is shown above the navigation help.
                StatusToolTip = e.Tip + Environment.NewLine + IdleToolTip;
                EntryDescriptor = e.EntryMsg;
                Entry = e.EntryValue.ToString();
                UnitType = e.EntryUnits;
                if (e.EntryDone != null)
                    OnEntryDone += e.EntryDone;
                if (e.EditCmd != null)
                    OnEditCmd += e.EditCmd;
            }
            // Reset here so that a later repeat of this instance is skipped again unless the
            // caller sets the flag anew.
            e.RefreshIdle = false;
            _CurrentStatusData = e;
        }
        private void ActiveLayerChanged(object sender, string e)
        {
            ActiveLayerName = e;
        }
        /// <summary>
        /// Re-reads the count whenever the selected items change. CanEditEntity tests it for a
        /// single selection.
        /// </summary>
        private void OnEntitySelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NumberSelectedEntities = _EntitiesVM.NumberSelectedEntities;
        }
        #endregion
        #region Properties
        
        public string StatusMessage
        {
            get { return _StatusMsg; }
            set { if (_StatusMsg != value) { _StatusMsg = value; RaisePropertyChanged("StatusMessage"); } }
        }
        public string StatusToolTip
        {
            get { return _StatusToolTip; }
            set { if (_StatusToolTip != value) { _StatusToolTip = value; RaisePropertyChanged("StatusToolTip"); } }
        }
        public string ActiveLayerName
        {
            get { return _ActiveLayerName; }
            set { if (_ActiveLayerName != value) { _ActiveLayerName = value; RaisePropertyChanged("ActiveLayerName"); } }
        }
        public int NumberSelectedEntities
        {
            get { return _NumberSelectedEntities; }
            set { if (_NumberSelectedEntities != value) { _NumberSelectedEntities = value; RaisePropertyChanged("NumberSelectedEntities"); } }
        }
        public bool IsEntryEnabled
        {
            get { return _IsEntryEnabled; }
            set { if (_IsEntryEnabled != value) { _IsEntryEnabled = value; RaisePropertyChanged("IsEntryEnabled"); } }
        }
        public bool IsEditEnabled
        {
            get { return _IsEditEnabled; }
            set { if (_IsEditEnabled != value) { _IsEditEnabled = value; RaisePropertyChanged("IsEditEnabled"); } }
        }
        public string Entry
        {
            get { return _Entry; }
            set { if (_Entry != value) { _Entry = value; RaisePropertyChanged("Entry"); } }
        }
        public string EntryDescriptor
        {
            get { return _EntryDescriptor; }
            set { if (_EntryDescriptor != value) { _EntryDescriptor = value; RaisePropertyChanged("EntryDescriptor"); } }
        }
        public Unit.UnitType UnitType
        {
            get => _UnitType;
            // The label is rewritten before UnitType is raised, so bindings on both properties see
            // the new unit together.
            set { if (_UnitType != value) { _UnitType = value; UnitText = Units.GetUnitString(_UnitType, UnitSystem, Units.LabelLength.SHORT); RaisePropertyChanged("UnitType"); } }
        }
        public string UnitText
        {
            // The short label is wrapped in parentheses, so a label X shows as "(X)". It is hidden
            // entirely for UNITLESS.
            get => _UnitType == Unit.UnitType.UNITLESS ? "" : "(" + _UnitText + ")";
            set { if (_UnitText != value) { _UnitText = value; RaisePropertyChanged("UnitText"); } }
        }
        public RelayCommand EnterKeyCommand
        {
            get
            {
                // Created once on first access. CanExecute stays false until Initialize supplies
                // the CAD control.
                if (_EnterKeyCmd == null)
                    _EnterKeyCmd = new RelayCommand((p) => OnEnterKey(p), (p) => CanEnterKey(p));
                return _EnterKeyCmd;
            }
        }
        private bool CanEnterKey(object parameter)
        {
            return _CADMV != null;
        }
        private void OnEnterKey(object parameter)
        {
            // A blank entry or a parse failure (m == 0) stops here, so handlers always receive at
            // least one number.
            if (string.IsNullOrWhiteSpace(Entry)) { return; }
            RectangularNumericalData data = GetEntryData();
            if (data.m == 0) { return; }
            OnEntryDone?.Invoke(this, data);
        }
        private RectangularNumericalData GetEntryData()
        {
            char[] sepChars = new char[] { ' ', ',', ':', '\t' };
            string[] user = Entry.Split(sepChars, StringSplitOptions.RemoveEmptyEntries);
            // One non-numeric token rejects the whole entry with a warning and an empty table.
            if (!user.All(n => double.TryParse(n, out double result)))
            {
                DXMessageBox.Show("Expecting numerical values only.", "User Entry Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return new RectangularNumericalData();
            }
            return new RectangularNumericalData(user.Select(n => Convert.ToDouble(n)).ToList());
        }
        public RelayCommand EditEntityCommand
        {
            get
            {
                if (_EditCmd == null)
                    _EditCmd = new RelayCommand((p) => OnEditEntity(p), (p) => CanEditEntity(p));
                return _EditCmd;
            }
        }
        private bool CanEditEntity(object parameter)
        {
            // Edit is offered only when the control exists, editing is enabled, either an
            // operation is active or exactly one entity is selected, and some handler is attached
            // to OnEditCmd.
            if ((_CADMV != null) && _IsEditEnabled &&
                ((_CADMV.IsActiveOperation || NumberSelectedEntities == 1)))
            {
                if (OnEditCmd != null)
                    return OnEditCmd.GetInvocationList().Any();
            }
            return false;
        }
        private void OnEditEntity(object parameter)
        {
            // Handlers receive an empty 0 by 0 table. SelectedEntityEditEvent reads its points
            // from the model, not from this argument.
            RectangularNumericalData data =
                new RectangularNumericalData(new List<double>());
            OnEditCmd?.Invoke(this, data);
        }
        #endregion
        #region Events

        /// <summary>
        /// Entry command from the user.
        /// </summary>
        private event EventHandler<RectangularNumericalData> OnEntryDone;
        /// <summary>
        /// Edit command from the user.
        /// </summary>
        private event EventHandler<RectangularNumericalData> OnEditCmd;
        #endregion
        #region Private Methods

        /// <summary>
        /// Restores the idle state. Operation handlers are cleared first, then the mouse is tracked
        /// into the entry box and Enter recentres the view. Edit is wired to curve editing only
        /// while selection is on.
        /// </summary>
        private void SetReady()
        {
            ClearEvents();
            IsEntryEnabled = true;
            StatusMessage = "Selection " + (_SelectionVM.IsSelectionOn ? "On" : "Off") + ". Ready ...";
            StatusToolTip = (_SelectionVM.IsSelectionOn ? SelectionViewModel.SelectToolTip : "") + Environment.NewLine + IdleToolTip;
            ActiveLayerName = _CADMV?.ActiveLayer?.Name;
            NumberSelectedEntities = _EntitiesVM.NumberSelectedEntities;
            EntryDescriptor = "Coords: ";
            Entry = "";
            // Units go back to length because the entry box now takes coordinates.
            UnitType = Unit.UnitType.LENGTH;
            _CADMV.MouseLocationChanged += IdleMouseLocationChanged;
            OnEntryDone += IdleEntryDoneEvent;
            if (_SelectionVM.IsSelectionOn)
                OnEditCmd += SelectedEntityEditEvent;
        }
        /// <summary>
        /// Removes each delegate from both private events by walking the snapshot array that
        /// GetInvocationList returns, which leaves both events null. It then asks the CAD control
        /// to clear its mouse-location handlers.
        /// </summary>
        private void ClearEvents()
        {
            if (OnEntryDone != null)
            {
                foreach (var d in OnEntryDone.GetInvocationList())
                {
                    OnEntryDone -= d as EventHandler<RectangularNumericalData>;
                }
            }
            if (OnEditCmd != null)
            {
                foreach (var d in OnEditCmd.GetInvocationList())
                {
                    OnEditCmd -= d as EventHandler<RectangularNumericalData>;
                }
            }
            _CADMV.ClearMouseLocationChanged();
        }
        /// <summary>
        /// Typing "10 20" centres the view at (10, 20, 0). A single number yields a default
        /// Point3D, since CanPoint3D needs two values.
        /// </summary>
        private void IdleEntryDoneEvent(object sender, RectangularNumericalData e)
        {
            Point3D pt = e.GetPoint3D();
            _CADMV.SetCentreView(pt);
        }
        /// <summary>
        /// Shows the world point under the mouse in the entry box, in the form Enter reads back
        /// ("x, y, z"), so the idle entry always starts from the current location.
        /// </summary>
        private void IdleMouseLocationChanged(object sender, Point3D pt)
        {
            if (pt == null)
                return;
            // At most three decimals are shown: 1.23456 displays as 1.235, and 2 displays as 2.
            Entry = string.Format("{0:0.###}, {1:0.###}, {2:0.###}", pt.X, pt.Y, pt.Z);
        }
        /// <summary>
        /// Numbers the vertices of the first selected curve with labels and opens a 2D or 3D table
        /// editor on them. It then removes the labels, rebuilds a curve of the same kind from the
        /// returned points, hands it to the entities view model and returns to idle. layerIndx
        /// holds the entity's position in _CADMV.Entities.
        /// </summary>
        private void SelectedEntityEditEvent(object sender, RectangularNumericalData e)
        {
            List<(Entities.Entity, int)> iCurves =
                _CADMV.Entities.Select((entity, idx) => (entity, idx))
                .Where(h => h.Item1.Selected).ToList();
            // Only the first selected entity is considered. A non-curve or an empty selection does
            // nothing.
            if (!iCurves.Any() || !(iCurves.First().Item1 is Entities.ICurve))
                return;

            Entities.Entity entity = iCurves.First().Item1;
            int layerIndx = iCurves.First().Item2;

            if (entity.Vertices == null || !entity.Vertices.Any() || entity.Vertices.First() == null)
            {
                DXMessageBox.Show("There are no editable points in this entity.",
                    "No Data", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            List<Labels.Label> labels = new List<Labels.Label>();
            Font labFont = new Font("Microsoft Sans Serif", 8.25f,
                System.Drawing.FontStyle.Bold, GraphicsUnit.Point, 0);

            //Add labels to entity vertices
            int n = entity.Vertices.Count();
            double[,] curvePoints = new double[n, 3];
            double z = entity.Vertices.First().Z;
            bool d2 = true;
            // The curve counts as closed when its first and last vertices lie within 1e-6. The
            // last label is then offset by -25 instead of 15 so it does not overlap label 1 at the
            // same spot.
            bool closed = entity.Vertices.First().DistanceTo(entity.Vertices.Last()) < 1e-6;
            for (int v = 0; v < n; v++)
            {
                curvePoints[v, 0] = entity.Vertices[v].X;
                curvePoints[v, 1] = entity.Vertices[v].Y;
                curvePoints[v, 2] = entity.Vertices[v].Z;
                // d2 stays true only if every vertex matches the first vertex's Z within 1e-12.
                // Such curves go to the 2D editor with that z fixed.
                if (d2 && Math.Abs(z - entity.Vertices[v].Z) >= 1e-12)
                    d2 = false;
                int vert = v + 1;
                Point3D pt = new Point3D(entity.Vertices[v].X, entity.Vertices[v].Y, entity.Vertices[v].Z);
                int dy = (vert == n) && closed ? -25 : 15;
                int dx = 15;
                labels.Add(new Labels.LeaderAndText(pt, vert.ToString(), labFont, System.Drawing.Color.Blue, dx, dy));
            }
            // The labels are appended after the existing cnt entries. RemoveRange(cnt,
            // labels.Count) therefore removes exactly these, as long as the label list is not
            // otherwise changed while the dialog is open.
            int cnt = _CADMV.Labels.Count();
            _CADMV.Labels.AddRange(labels);
            _CADMV.Invalidate();
            IList<Point3D> userData = new List<Point3D>();
            bool userDone = d2 ? DataWindow.R2DataWindow("Edit Points", curvePoints, out userData, z) /*2D*/
                : DataWindow.R3DataWindow("Edit Points", curvePoints, out userData); /*3D*/
            _CADMV.Labels.RemoveRange(cnt, labels.Count);
            _CADMV.Invalidate();

            // A cancelled or empty edit leaves the entity unchanged.
            if (!userDone || !userData.Any())
                return;

            Entities.ICurve edit = entity as Entities.ICurve;
            if (entity is Entities.LinearPath)
            {
                // A polyline is rebuilt straight through the points. The regen tolerance is the
                // bounding-box diagonal divided by 500, so a diagonal of 100 gives 0.2.
                devDept.Geometry.Utility.BoundingBox(userData, out Point3D mn, out Point3D mx);
                double tolerance = mn.DistanceTo(mx) / 500; //min
                edit = new Entities.LinearPath(userData);
                (edit as Entities.Entity).LayerName = entity.LayerName;
                (edit as Entities.Entity).Regen(tolerance);
            }
            else if (entity is Entities.CompositeCurve)
            {
                devDept.Geometry.Utility.BoundingBox(userData, out Point3D mn, out Point3D mx);
                // A composite curve is refitted by degree-1 global approximation at the diagonal
                // divided by 1000, then split at its discontinuities.
                double tolerance = mn.DistanceTo(mx) / 1000; //min
                edit = new Entities.CompositeCurve(Entities.Curve.GlobalApproximation(userData, 1, tolerance).SplitAtDiscontinuities(false));
                (edit as Entities.Entity).LayerName = entity.LayerName;
                (edit as Entities.Entity).Regen(tolerance);
            }
            else
            {
                // Any other curve becomes a cubic spline through the points. A non-null result
                // from Promote replaces the spline, while an exception keeps the spline. Every
                // branch copies the original layer name.
                Entities.Curve spline = Entities.Curve.CubicSplineInterpolation<Point3D>(userData, false);
                spline.LayerName = entity.LayerName;
                edit = spline;
                try
                {
                    Entities.ICurve promotedEntity = spline.Promote();
                    if (promotedEntity != null)
                    {
                        edit = promotedEntity;
                        (edit as Entities.Entity).LayerName = entity.LayerName;
                    }
                }
                catch (Exception)
                {
                }
            }
            _EntitiesVM.EntityCoordsEdited(layerIndx, edit as Entities.Entity);
            _CADMV.Invalidate();
            // Returning to idle rewires the handlers for the current selection state and refreshes
            // the counts.
            UpdateStatusBar(this, StatusBarData.Idle);

        }
        #endregion
    }
    /// <summary>
    /// An empty string maps to Collapsed and a non-empty string to Visible. Any non-string value,
    /// including null, returns null. The conversion is one-way, and ConvertBack throws.
    /// </summary>
    public class EmptyStringToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                return (string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible);
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
