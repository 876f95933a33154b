/*
 * View-model base for a dialog that filters faces by an elevation range and two XY corner points.
 * Bounds are stored without the global offset and shown with it added, and both typed values and
 * viewport picks pass through the offset-aware setters. Picking works as a small state machine: a
 * toggle chooses the mode, mouse previews write the matching bound live, and a click or stop
 * returns to no picking, which switches mouse interaction off. A backup copy taken by
 * SetNonOffsetValues lets the reset command restore those values.
 */
using devDept.Geometry;
using Eyeshot3DView;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System;
using System.Windows.Input;

namespace LORRAVIA {
    /// <summary>
    /// Base class for dialogue for selecting faces filtered by portions of a bounding box
    /// </summary>
    public class FaceSelectFilterDialogBase : DialogViewModelBase {
        /// <summary>
        /// Kept so that a backup instance can be built against the same viewport layout.
        /// </summary>
        private LORRAVIAViewportLayout layout;
        /// <summary>
        /// Which bound the next viewport pick writes; NONE means no pick is pending.
        /// </summary>
        protected enum eSelectionMode {
            SELECTION_MODE_NONE = 0,
            SELECTION_MODE_FIRST_Z = 1,
            SELECTION_MODE_SECOND_Z = 2,
            SELECTION_MODE_FIRST_XY = 3,
            SELECTION_MODE_SECOND_XY = 4
        }

        /// <summary>
        /// All four picking flags are raised because one change can clear one toggle and set
        /// another. Mouse interaction runs only while a pick is pending.
        /// </summary>
        protected eSelectionMode SelectionMode {
            get { return _selection_mode; }
            set {
                _selection_mode = value;

                NotifyPropertyChanged("isPickingFirstZPoint");
                NotifyPropertyChanged("isPickingSecondZPoint");
                NotifyPropertyChanged("isPickingFirstXYPoint");
                NotifyPropertyChanged("isPickingSecondXYPoint");
                viewportMouseInteraction.isInteractionEnabled = _selection_mode != eSelectionMode.SELECTION_MODE_NONE;
            }
        }
        private eSelectionMode _selection_mode;

        private FaceSelectFilterDialogBase valuesBackup;
        /// <summary>
        /// The offset is added on display and subtracted on input: with an X offset of 1000,
        /// entering 1250 stores 250, and the getter shows 1250 again.
        /// </summary>
        private devDept.Geometry.Vector3D _globalOffset;

        public FaceSelectFilterDialogBase(devDept.Geometry.Vector3D globalOffset, LORRAVIAViewportLayout vl) {
            _globalOffset = globalOffset;
            layout = vl;
            // The field is set directly because the SelectionMode setter uses
            // viewportMouseInteraction, which does not exist yet.
            _selection_mode = eSelectionMode.SELECTION_MODE_NONE;

            viewportMouse = new ViewportMouseInteraction.ViewportMouseEventHandler(ViewportMouseClickHandler);

            viewportMouseInteraction = new ViewportMouseInteraction(vl, viewportMouse, true, false);
            viewportMouseInteraction.UpdatePreview += ViewportMouseInteraction_UpdatePreview;
            viewportMouseInteraction.StopOperation += ViewportMouseInteraction_StopOperation;
        }
        public override void Cleanup() {
            base.Cleanup();
            // Detaches the viewport mouse handling attached in the constructor.
            viewportMouseInteraction?.UnsubscribeMouseEvents();
        }
        #region attempt backup
        /// <summary>
        /// Writes the raw, offset-free fields without raising change notifications. Callers that
        /// need the bindings refreshed must raise them afterwards, as the reset command does.
        /// </summary>
        public void SetNonOffsetValues(double x1, double y1, double x2, double y2, double elev1, double elev2, bool backup = true) {
            _XYCoordPoint1X = x1;
            _XYCoordPoint2X = x2;
            _XYCoordPoint1Y = y1;
            _XYCoordPoint2Y = y2;
            _ElevationLowerBound = elev1;
            _ElevationUpperBound = elev2;
            if (backup) {
                // The backup is a second instance used only as a value store. The nested call
                // passes false so that it takes no backup of its own.
                valuesBackup = new FaceSelectFilterDialogBase(_globalOffset, layout);
                valuesBackup.SetNonOffsetValues(x1, y1, x2, y2, elev1, elev2, false);
            }
        }
        /// <summary>
        /// Returns the raw values without the global offset, in the same parameter order as
        /// SetNonOffsetValues.
        /// </summary>
        public void GetNonOffsetValues(out double x1, out double y1, out double x2, out double y2, out double elev1, out double elev2) {
            x1 = _XYCoordPoint1X;
            x2 = _XYCoordPoint2X;
            y1 = _XYCoordPoint1Y;
            y2 = _XYCoordPoint2Y;
            elev1 = _ElevationLowerBound;
            elev2 = _ElevationUpperBound;
        }
        /// <summary>
        /// Raised after raw field writes so that bound controls read the offset values again.
        /// </summary>
        private void NotifyAllPropertyChanged() {
            NotifyPropertyChanged("ElevationLowerBound");
            NotifyPropertyChanged("ElevationUpperBound");
            NotifyPropertyChanged("XYCoordPoint1X");
            NotifyPropertyChanged("XYCoordPoint1Y");
            NotifyPropertyChanged("XYCoordPoint2X");
            NotifyPropertyChanged("XYCoordPoint2Y");
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Raised by SelectCommand and ClearSelectCommand with a null sender and null arguments;
        /// the owner does the actual face selection.
        /// </summary>
        public EventHandler ClearSelectionHandler { get; set; }
        public EventHandler SelectionHandler { get; set; }
        #endregion

        #region Binding properties

        public bool IsByElevation { get => _IsByElevation; set { _IsByElevation = value; NotifyPropertyChanged("IsByElevation"); } }
        private bool _IsByElevation;

        public bool IsByXYCoord { get => _IsByXYCoord; set { _IsByXYCoord = value; NotifyPropertyChanged("IsByXYCoord"); } }
        private bool _IsByXYCoord;

        public double XYCoordPoint1X { get => _XYCoordPoint1X + _globalOffset.X; set { _XYCoordPoint1X = value - _globalOffset.X; NotifyPropertyChanged("XYCoordPoint1X"); } }
        private double _XYCoordPoint1X;

        public double XYCoordPoint2X { get => _XYCoordPoint2X + _globalOffset.X; set { _XYCoordPoint2X = value - _globalOffset.X; NotifyPropertyChanged("XYCoordPoint2X"); } }
        private double _XYCoordPoint2X;

        public double XYCoordPoint1Y { get => _XYCoordPoint1Y + _globalOffset.Y; set { _XYCoordPoint1Y = value - _globalOffset.Y; NotifyPropertyChanged("XYCoordPoint1Y"); } }
        private double _XYCoordPoint1Y;

        public double XYCoordPoint2Y { get => _XYCoordPoint2Y + _globalOffset.Y; set { _XYCoordPoint2Y = value - _globalOffset.Y; NotifyPropertyChanged("XYCoordPoint2Y"); } }
        private double _XYCoordPoint2Y;

        /// <summary>
        /// The elevation bounds use the Z offset. Lower and upper bounds are stored as given, and
        /// this class does not put them in order.
        /// </summary>
        public double ElevationUpperBound { get => _ElevationUpperBound + _globalOffset.Z; set { _ElevationUpperBound = value - _globalOffset.Z; NotifyPropertyChanged("ElevationUpperBound"); } }
        private double _ElevationUpperBound;

        public double ElevationLowerBound { get => _ElevationLowerBound + _globalOffset.Z; set { _ElevationLowerBound = value - _globalOffset.Z; NotifyPropertyChanged("ElevationLowerBound"); } }
        private double _ElevationLowerBound;

        #region Commands

        /// <summary>
        /// Created once on first read and reused after that.
        /// </summary>
        public ICommand SelectCommand {
            get {
                return _SelectCommand ?? (_SelectCommand = new RelayCommand(
                    p => { OnSelectCommand(); }
                    ));
            }
        }
        private RelayCommand _SelectCommand;

        private void OnSelectCommand() {
            SelectionHandler?.Invoke(null, null);
        }

        public ICommand ClearSelectCommand {
            get {
                return _ClearSelectCommand ?? (_ClearSelectCommand = new RelayCommand(
                    p => { OnClearSelectCommand(); }
                    ));
            }
        }
        private RelayCommand _ClearSelectCommand;

        private void OnClearSelectCommand() {
            ClearSelectionHandler?.Invoke(null, null);
        }

        #endregion

        #region mouse select

        private ViewportMouseInteraction.ViewportMouseEventHandler viewportMouse;
        private ViewportMouseInteraction viewportMouseInteraction;

        /// <summary>
        /// A click commits the point and then ends picking, so each toggle picks a single point.
        /// </summary>
        private void ViewportMouseClickHandler(devDept.Geometry.Point3D pt) {
            UpdatePointFromViewport(pt);
            SelectionMode = eSelectionMode.SELECTION_MODE_NONE;
        }

        private void ViewportMouseInteraction_StopOperation(object sender, EventArgs e) {
            SelectionMode = eSelectionMode.SELECTION_MODE_NONE;
        }

        /// <summary>
        /// Preview updates write the bound live as the mouse moves. Senders other than a
        /// ViewportMouseInteraction are ignored.
        /// </summary>
        private void ViewportMouseInteraction_UpdatePreview(object sender, EventArgs e) {
            ViewportMouseInteraction vm = sender as ViewportMouseInteraction;

            if (vm != null) {
                UpdatePointFromViewport(vm.PointLocation);
            }
        }

        /// <summary>
        /// Goes through the public setters, so the picked viewport coordinate is treated as
        /// offset-applied: with an X offset of 1000, a pick at X = 1250 stores 250. Each setter
        /// raises its own change.
        /// </summary>
        private void UpdatePointFromViewport(Point3D pt) {
            switch (_selection_mode) {
                case eSelectionMode.SELECTION_MODE_NONE:
                    return;
                case eSelectionMode.SELECTION_MODE_FIRST_Z:
                    ElevationLowerBound = pt.Z;
                    break;
                case eSelectionMode.SELECTION_MODE_SECOND_Z:
                    ElevationUpperBound = pt.Z;
                    break;
                case eSelectionMode.SELECTION_MODE_FIRST_XY:
                    XYCoordPoint1X = pt.X;
                    XYCoordPoint1Y = pt.Y;
                    break;
                case eSelectionMode.SELECTION_MODE_SECOND_XY:
                    XYCoordPoint2X = pt.X;
                    XYCoordPoint2Y = pt.Y;
                    break;
            }
        }

        #region pick point buttons

        /// <summary>
        /// Setting any toggle to false returns to NONE even when another mode is active, so
        /// clearing one toggle cancels whatever pick is pending.
        /// </summary>
        public bool isPickingFirstZPoint {
            get {
                return _selection_mode == eSelectionMode.SELECTION_MODE_FIRST_Z;
            }
            set {
                SelectionMode = value ? eSelectionMode.SELECTION_MODE_FIRST_Z : eSelectionMode.SELECTION_MODE_NONE;
            }
        }

        public bool isPickingSecondZPoint {
            get {
                return _selection_mode == eSelectionMode.SELECTION_MODE_SECOND_Z;
            }
            set {
                SelectionMode = value ? eSelectionMode.SELECTION_MODE_SECOND_Z : eSelectionMode.SELECTION_MODE_NONE;
            }
        }

        public bool isPickingFirstXYPoint {
            get {
                return _selection_mode == eSelectionMode.SELECTION_MODE_FIRST_XY;
            }
            set {
                SelectionMode = value ? eSelectionMode.SELECTION_MODE_FIRST_XY : eSelectionMode.SELECTION_MODE_NONE;
            }
        }

        public bool isPickingSecondXYPoint {
            get {
                return _selection_mode == eSelectionMode.SELECTION_MODE_SECOND_XY;
            }
            set {
                SelectionMode = value ? eSelectionMode.SELECTION_MODE_SECOND_XY : eSelectionMode.SELECTION_MODE_NONE;
            }
        }
        #endregion
        #endregion
        #region menu buttons
        public ICommand ResetToInitialCommand {
            get {
                return _ResetToInitialCommand ?? (_ResetToInitialCommand = new RelayCommand(
                    p => { OnResetToInitialCommand();}
                ));
            }
        }
        private RelayCommand _ResetToInitialCommand;

        public override string DefaultTitle {
            get {
                return "Select Faces";
            }
        }

        /// <summary>
        /// Reset does nothing until SetNonOffsetValues has taken a backup. Restoring calls
        /// SetNonOffsetValues with backup on, which replaces the backup with a fresh copy of the
        /// same values.
        /// </summary>
        private void OnResetToInitialCommand() {
            if(valuesBackup != null) {
                valuesBackup.GetNonOffsetValues(out double x1, out double y1, out double x2, out double y2, out double e1, out double e2); 
                SetNonOffsetValues(x1, y1, x2, y2, e1, e2);
                NotifyAllPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Closes the dialog without restoring the backup values.
        /// </summary>
        public override void OnCancel(object parameter) {
            Close();
        }
        #endregion
    }
}
