/*
 * Runs the interactive 2D drawing tools (point, one point, line, polyline, tabular data, arc,
 * three-point arc, circle, curve, ellipse, elliptical arc) on a CAD2DControl. Each command first
 * calls OnPreDrawCommand to end the previous action, drop old listeners and cache the selection
 * state, then sets a draw mode, pushes a prompt to the status bar and registers a listener on the
 * entities view model. When an entity is added, that listener raises AddUndoableCommand with an
 * UndoRedoCommandItem holding the command and the added entities, so later undo and redo reach
 * UnEntity and ReEntity with that list. Per-shape active-point listeners change the prompt as
 * points accumulate and turn typed numbers into points. Initialize must run before any command,
 * because the commands dereference the injected collaborators.
 */
using CADModelSpace;
using DevExpress.Xpf.Core;
using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using UserInput = CADModelSpace.RectangularNumericalData;

namespace CADModelSpace2D
{
    /// <summary>
    /// Returns the fixed dock target "DrawToolGroup" through IMVVMDockingProperties. Finished
    /// drawings reach the host's undo stack through the IUndoableCommands event AddUndoableCommand.
    /// </summary>
    public class DrawViewModel : LORRAVIA.PropertyChangedRaiser, DevExpress.Xpf.Docking.IMVVMDockingProperties, IUndoableCommands
    {
        private CAD2DControl _CAD2DMV;
        private EntitiesViewModel _EntitiesVM;
        private SelectionViewModel _SelectVM;
        private EditViewModel _EditVM;

        /// <summary>
        /// Tabular-data polylines that were placed too far from existing geometry and handed to the
        /// move command. ClearTransientEntities removes them from the entities view model and
        /// empties this list.
        /// </summary>
        IList<Entity> _TransientEntities = new List<Entity>();
        /// <summary>
        /// Points taken off the shape being drawn by UndoActiveActionEvent, waiting to be replayed
        /// by RedoActiveActionEvent. The stack is cleared when a new draw command starts and
        /// whenever an entity is added, so redo only restores points of the current unfinished
        /// shape.
        /// </summary>
        private Stack<Point3D> _RedoActivePoints = new Stack<Point3D>();

        public DrawViewModel() => Caption = "Draw";
        #region Start Initialized functions
        /// <summary>
        /// The setter ignores assignments, so the dock target name cannot be changed.
        /// </summary>
        string DevExpress.Xpf.Docking.IMVVMDockingProperties.TargetName { get => "DrawToolGroup" ; set { } }
        public string Caption { get; set; }
        public event EventHandler<UndoRedoCommandItem> AddUndoableCommand;
        /// <summary>
        /// Undo of an in-progress step needs both flags from the control: an undoable operation
        /// must be active and it must report itself as undoable.
        /// </summary>
        public bool CanActiveOperationUndo => _CAD2DMV.IsActiveUndoableOperation && _CAD2DMV.IsActiveOperationUndoable;
        /// <summary>
        /// Redo of an in-progress step needs an active undoable operation and at least one point
        /// stored by UndoActiveActionEvent.
        /// </summary>
        public bool CanActiveOperationRedo => _CAD2DMV.IsActiveUndoableOperation && _RedoActivePoints.Any();

        /// <summary>
        /// Stores the collaborators that every command uses, adds statusBarUpdater as a subscriber
        /// of _UpdateStatusBar, and resolves the toolbar icon URIs. Until this runs, _CAD2DMV and
        /// _EntitiesVM are null and _CanDraw stays false.
        /// </summary>
        public void Initialize(CAD2DControl cad2DMV, EntitiesViewModel entitiesVM, SelectionViewModel selectVM, EditViewModel editVM,
                               ContextMenuViewModel contextMenu, EventHandler<StatusBarData> statusBarUpdater)
        {
            _CAD2DMV = cad2DMV;
            _EntitiesVM = entitiesVM;
            _SelectVM = selectVM;
            _EditVM = editVM;
            _ContextMenu = contextMenu;
            _UpdateStatusBar += statusBarUpdater;

            // Initialize SVG icons
            ArcSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-arc.svg");
            CircleSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-circle.svg");
            CurveSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-curve.svg");
            EllipseSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-ellipse.svg");
            EllipticalArcSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-elliptical-arc.svg");
            LineSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-line.svg");
            PointSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-point.svg");
            PolyLineSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-polyline.svg");
            DataPointsSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-data-points.svg");
            TestSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons", @"compass.svg");

            // Sends the current continuous-draw flag to the control, so the control starts in step
            // with this view model. The flag is false unless IsContinuousDraw was set earlier.
            _CAD2DMV.SetContinuousDraw(_IsContinuousDraw);

            // The name raised is "DrawViewModel.Initialize", not a property name, so a listener
            // has to match that exact string.
            RaisePropertyChanged($"{nameof(DrawViewModel)}.{nameof(Initialize)}");
        }

        /// <summary>
        /// Works only in drawing mode. It removes the last active point from the control and pushes
        /// it for redo. If the control returns null, nothing is pushed, so the redo stack only ever
        /// holds real points.
        /// </summary>
        internal void UndoActiveActionEvent(object sender, object e)
        {
            if (_CAD2DMV.IsDrawingMode)
            {
                _CAD2DMV.RmActivePoint(out Point3D p);
                if (p != null) { _RedoActivePoints.Push(p); }
            }
        }

        /// <summary>
        /// Replays points in last-in, first-out order. Example: with active points A, B, C, two
        /// undos push C and then B; one redo pops B, which leaves A, B on the control and C still
        /// on the stack.
        /// </summary>
        internal void RedoActiveActionEvent(object sender, object e)
        {
            if (_CAD2DMV.IsDrawingMode && _RedoActivePoints.Any())
            {
                Point3D p = _RedoActivePoints.Pop();
                _CAD2DMV.AddActivePoint(p);
            }
        }
        #endregion Start Initialized functions

        #region 1. Drawing Action and Command

        public event EventHandler OnPreDrawAction;
        public event EventHandler<string> OnDrawDone;
        public event EventHandler<EntitiesOKEventArg> IsEntityOK;

        /// <summary>
        /// Context menu set in Initialize. The polyline and curve commands insert the close item
        /// into it, and OnPreDrawCommand removes that item again.
        /// </summary>
        private ContextMenuViewModel _ContextMenu { get; set; }
        /// <summary>
        /// True once Initialize has supplied the control and the entities view model. Every draw
        /// command except the polygon-close command uses this as its CanExecute.
        /// </summary>
        private bool _CanDraw => _CAD2DMV != null && _EntitiesVM != null;
        /// <summary>
        /// Status bar prompts are sent through this event. Each StatusBarData carries a title, help
        /// text, a prompt, a default input "0 0", a unit type and the handler for typed input.
        /// </summary>
        protected event EventHandler<StatusBarData> _UpdateStatusBar;
        #region Point
        /// <summary>
        /// Created on first access and reused after that. UnEntity and ReEntity receive the entity
        /// list that the collection listener stored in the UndoRedoCommandItem.
        /// </summary>
        private UndoRedoRelayCommand _PointCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand PointCommand
        => _PointCmd == null
        ? _PointCmd = new UndoRedoRelayCommand((p) => OnPoint(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanPoint(p))
        : _PointCmd;
        private bool CanPoint(object parameter) => _CanDraw;
        /// <summary>
        /// Puts the control in POINT mode. Clicks or typed coordinates (through OnCoordEntry) add
        /// points, and each added entity is recorded for undo under PointCommand.
        /// </summary>
        private void OnPoint(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to add point on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData(
                "Add Point", helpText, "Press Enter to add", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.POINT);
            // The listener is built around PointCommand, so undo entries created for added points
            // call back into this command's UnEntity and ReEntity.
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(PointCommand));
        }
        #endregion Point

        #region OnePoint
        /// <summary>
        /// The undo and redo delegates of this command are empty, and its collection listener never
        /// raises AddUndoableCommand, so points added here create no undo entries.
        /// </summary>
        private UndoRedoRelayCommand _OnePointCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand OnePointCommand
            => _OnePointCmd == null
            ? _OnePointCmd = new UndoRedoRelayCommand((p) => OnOnePoint(p), (p) => { }, (p) => { }, (p) => CanOnePoint(p))
            : _OnePointCmd;
        private bool CanOnePoint(object parameter) => _CanDraw;
        /// <summary>
        /// Same POINT mode as PointCommand, but the listener raises OnDrawDone after the first add
        /// instead of recording undo entries.
        /// </summary>
        private void OnOnePoint(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to add one point on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData(
                "Add One Point", helpText, "Press Enter to add", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.POINT);
            _EntitiesVM.AddCollectionChangedListener(OnePointCollectionChanged);
        }
        /// <summary>
        /// Clears the selection on any change to the collection. Only an Add raises OnDrawDone,
        /// with the name "OnePointCommand" so subscribers can tell which command finished.
        /// </summary>
        private void OnePointCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _CAD2DMV.Entities.ClearSelection();
            if (e.Action == NotifyCollectionChangedAction.Add) { OnDrawDone?.Invoke(this, nameof(OnePointCommand)); }
        }
        #endregion OnePoint

        #region Line
        private UndoRedoRelayCommand _LineCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand LineCommand
            => _LineCmd == null
            ? _LineCmd = new UndoRedoRelayCommand((p) => OnLine(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanLine(p))
            : _LineCmd;
        private bool CanLine(object parameter) => _CanDraw;
        /// <summary>
        /// LINE mode. The prompt says two clicks make a line, and the control builds the entity
        /// from those points; this method only wires the prompt and the undo listener.
        /// </summary>
        private void OnLine(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click two points to add line on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData(
                "Add Line", helpText, "Press Enter to add", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.LINE);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(LineCommand));
        }
        #endregion Line

        #region PolyLine
        private UndoRedoRelayCommand _PolyLineCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand PolyLineCommand
            => _PolyLineCmd == null
            ? _PolyLineCmd = new UndoRedoRelayCommand((p) => OnPolyLine(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanPolyLine(p))
            : _PolyLineCmd;
        private bool CanPolyLine(object parameter) => _CanDraw;
        /// <summary>
        /// POLYLINE mode. The prompt also carries OnActivePolyLineDrawEditEvent as its second
        /// handler, so the points of the polyline in progress can be edited in a grid.
        /// </summary>
        private void OnPolyLine(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create polyline on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData(
                "Add PolyLine", helpText, "Press Enter to add", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, OnActivePolyLineDrawEditEvent);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.POLYLINE);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(PolyLineCommand));

            // Inserts the close item at index 4 of the context menu. OnPreDrawCommand removes it,
            // so it stays only while a polyline or curve command is active.
            _ContextMenu.InsertItem(CloseICurveContextMenuItem, 4);
        }
        /// <summary>
        /// Copies the active points into a count×3 array (X, Y, Z per row) for the grid dialog. It
        /// passes the Z of the first point, or 0 when there are no points. If the dialog returns
        /// true, the control's active polyline is replaced by the edited points; otherwise nothing
        /// changes.
        /// </summary>
        private void OnActivePolyLineDrawEditEvent(object sender, UserInput e)
        {
            var cnt = _CAD2DMV.ActivePoints.Count();
            var pl = new double[cnt, 3];
            var Z = cnt > 0 ? _CAD2DMV.ActivePoints.First().Z : 0;
            for (int i = 0; i < cnt; i++)
            {
                pl[i, 0] = _CAD2DMV.ActivePoints[i].X; 
                pl[i, 1] = _CAD2DMV.ActivePoints[i].Y;
                pl[i, 2] = _CAD2DMV.ActivePoints[i].Z;
            }
            if (DataWindow.R2DataWindow("Edit Points", pl, out IList<Point3D> pts, Z))
            {
                _CAD2DMV.UpdateActivePolyline(pts);
            }
        }

        /// <summary>
        /// Created once and cached, so InsertItem and RemoveItem always receive the same instance,
        /// and removal finds the item that was inserted.
        /// </summary>
        private ContextMenuItem _CloseICurveContextMenuItem;
        public ContextMenuItem CloseICurveContextMenuItem
        {
            get
            {
                if (_CloseICurveContextMenuItem == null)
                {
                    var icon = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", @"Icons/Draw", @"draw-close-polygon.svg");
                    _CloseICurveContextMenuItem = new ContextMenuItem("Close", icon, ClosePolyLineCommand);
                }
                return _CloseICurveContextMenuItem;
            }
        }

        private LORRAVIA.RelayCommand _CloseICurveCmd;
        public LORRAVIA.RelayCommand ClosePolyLineCommand
        => _CloseICurveCmd == null
        ? _CloseICurveCmd = new LORRAVIA.RelayCommand((p) => OnCloseICurveCmd(p), (p) => CanCloseICurveCmd(p))
        : _CloseICurveCmd;
        /// <summary>
        /// Closing needs at least three active points. With two points the command is disabled,
        /// because two points cannot enclose an area.
        /// </summary>
        private bool CanCloseICurveCmd(object parameter) => _CAD2DMV.ActivePoints.Count > 2;
        /// <summary>
        /// After asking the control to close the curve, the status bar goes back to idle, whether
        /// or not the control managed to close it.
        /// </summary>
        private void OnCloseICurveCmd(object parameter)
        {
            _CAD2DMV.TryCloseICurve();
            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }
        #endregion PolyLine

        #region TabularData 
        private UndoRedoRelayCommand _TabularDataCmd;

        public UndoRedoRelayCommand TabularDataCommand
            => _TabularDataCmd == null
            ? _TabularDataCmd = new UndoRedoRelayCommand((p) => OnTabularData(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanTabularData(p))
            : _TabularDataCmd;

        private bool CanTabularData(object parameter) => _CanDraw;

        /// <summary>
        /// Uses draw mode NONE, so clicks in the view add no points; all points come from the grid
        /// dialog that DoTabularData opens.
        /// </summary>
        private void OnTabularData(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Use grid tool to construct or import tabular data.";
            helpText += Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Tabular Data", helpText, "", null, LORRAVIA.Unit.UnitType.UNITLESS, null, null);

            _UpdateStatusBar?.Invoke(this, sbData);

            // Clear mode and add points
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.NONE);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(TabularDataCommand));

            DoTabularData();
        }
        /// <summary>
        /// Opens the grid dialog, then adds the entered points as one LinearPath on the active
        /// layer. IsEntityOK subscribers then check it. If they accept it, the command ends. If
        /// they reject it, the polyline is moved by their offset D, marked as transient, selected
        /// on its own, and handed to the move command.
        /// </summary>
        private void DoTabularData()
        {
            // If the dialog is cancelled, the command is torn down and nothing is added.
            if (!DataWindow.R2DataWindow("Edit Points", out IList<Point3D> points, 0)) { OnEndTabularData(); return; }
            // Called again because the dialog may run after other actions; it resets listeners, so
            // the undo listener is registered again before the add.
            OnPreDrawCommand();
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(TabularDataCommand));
            // Builds the polyline in the order the points were entered, so row order in the grid
            // is the order of the vertices.
            var polyLine = new LinearPath(points);
            // Puts the polyline on the control's active layer, like the entities drawn by the
            // other commands.
            polyLine.LayerName = _CAD2DMV.ActiveLayer.Name;
            // This add fires the listener registered just above, which records the polyline for
            // undo under TabularDataCommand.
            _EntitiesVM.Add(polyLine);
            
            // Subscribers receive a clone, not the added polyline, and report their verdict back
            // through arg.IsOK and arg.D.
            var arg = new EntitiesOKEventArg(polyLine.Clone() as Entity);
            IsEntityOK?.Invoke(this, arg);
            // On acceptance, the return skips the active-point, redraw and zoom steps below.
            if (arg.IsOK)
            {
                OnEndTabularData();
                OnDrawDone?.Invoke(this, nameof(TabularDataCommand));
                return;
            }
            else
            {
                DXMessageBox.Show("Please place closer to existing geometry.", "Geometry is very far away.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Recorded as transient so ClearTransientEntities can remove it later.
                _TransientEntities.Add(polyLine);
                // Applies the offset chosen by the IsEntityOK subscriber. Item1, Item2 and Item3
                // are the X, Y and Z shifts.
                polyLine.Translate(arg.D.Item1, arg.D.Item2, arg.D.Item3);
                _EntitiesVM.ClearSelection();
                polyLine.Selected = true;
                // Clearing the selection first makes the polyline the only selected entity when
                // the move command starts.
                _EditVM.MoveCommand.Execute(null);
            }

            // Reached only on the rejected path. It adds a copy of the polyline's start point as
            // an active point on the control.
            if (polyLine.StartPoint is not null)
                _CAD2DMV.AddActivePoint((polyLine.StartPoint as Point2D)?.Clone() as Point3D);

            _CAD2DMV.Invalidate();
            // Redraws and fits the view, so the moved polyline is on screen.
            _CAD2DMV.ZoomFit();
        }
        /// <summary>
        /// Tears down the tabular-data command. It clears the control's command data and both kinds
        /// of entity listener, restores the selection state cached by OnPreDrawCommand, and sets
        /// the status bar to idle.
        /// </summary>
        private void OnEndTabularData()
        {
            _CAD2DMV.ClearAllPreviousCommandData();
            _EntitiesVM.ClearCollectionChangedListeners();
            _EntitiesVM.ClearEditEntityListeners();
            _SelectVM.RestoreSelectionState();
            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }
        #endregion TabularData 

        #region Arc
        private UndoRedoRelayCommand _ArcCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand ArcCommand
            => _ArcCmd == null
            ? _ArcCmd = new UndoRedoRelayCommand((p) => OnArc(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanArc(p))
            : _ArcCmd;
        private bool CanArc(object parameter) => _CanDraw;
        /// <summary>
        /// ARC mode takes three active points: centre, start and end. The active-point listener
        /// changes the prompt for each stage.
        /// </summary>
        private void OnArc(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create arc on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Arc", helpText, "Centre:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.ARC);
            _CAD2DMV.AddActionListener(OnArcActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(ArcCommand));
        }
        /// <summary>
        /// Chooses the prompt from the number of active points. With 0 it asks for the centre, with
        /// 1 for the start point, and with 2 for the end point, as either a point or an angle. Any
        /// other sender is ignored, and counts above 2 leave the status bar unchanged.
        /// </summary>
        private void OnArcActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not IList<Point3D>) return;
            var pts = sender as IList<Point3D>;
            if (!pts.Any())
            {
                var sbData =
                    new StatusBarData("Add Arc", "", "Centre:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 1)
            {
                var sbData =
                    new StatusBarData(
                        "Add Arc", "", "Start Point:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 2)
            {
                var sbData = new StatusBarData("Add Arc", "", "End (Point or Angle (deg)):", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnArcCoordOrDoubleEntry(pts), null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
        }
        /// <summary>
        /// The handler holds the live active-point list and checks its count when input arrives,
        /// not when the handler was created. For a number, it takes the unit direction from centre
        /// to start, rotates it about Z by that many degrees, and adds it to the centre, so the end
        /// point lies 1 unit from the centre. Example: centre (0,0), start (5,0), angle 90 gives
        /// direction (1,0) turned to (0,1) and end point (0,1,0).
        /// </summary>
        private EventHandler<UserInput> OnArcCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D()) { _CAD2DMV.AddActivePoint(d.GetPoint3D()); }
                else if (d.CanDouble())
                {
                    // A number is used only when exactly centre and start exist. Otherwise it is
                    // dropped.
                    if (pts.Count != 2) { return; }
                    var angle = d.GetDouble();
                    var pt1 = pts[0];
                    var pt2 = pts[1];
                    var v12d = new Vector2D(pt1, pt2);
                    v12d.Normalize();
                    var v3Dangle = v12d.Clone() as Vector2D;
                    v3Dangle.TransformBy(new Rotation(Utility.DegToRad(angle), Vector3D.AxisZ, pt1));
                    _CAD2DMV.AddActivePoint(pt1 + new Vector3D(v3Dangle.X, v3Dangle.Y, 0));
                }
            };
        }
        #endregion Arc

        #region Arc3Point
        private UndoRedoRelayCommand _Arc3PointCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand Arc3PointCommand
            => _Arc3PointCmd == null
            ? _Arc3PointCmd = new UndoRedoRelayCommand(OnArc3Point, UnEntity, ReEntity, CanArc3Point)
            : _Arc3PointCmd;
        private bool CanArc3Point(object parameter) => _CanDraw;
        /// <summary>
        /// ARC3 mode. The three points are typed or clicked coordinates only; no stage accepts a
        /// bare number.
        /// </summary>
        private void OnArc3Point(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create arc on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Arc (3 Point)", helpText, "1st Point:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.ARC3);
            _CAD2DMV.AddActionListener(OnArc3ActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(Arc3PointCommand));
        }
        /// <summary>
        /// Prompts for the start, second and end point as 0, 1 and 2 points exist. Every stage uses
        /// OnCoordEntry.
        /// </summary>
        private void OnArc3ActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IList<Point3D>)) return;
            var pts = sender as IList<Point3D>;
            if (!pts.Any())
            {
                var sbData =
                    new StatusBarData("Add Arc (3 Point)", "", "Start Point:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 1)
            {
                var sbData =
                    new StatusBarData(
                        "Add Arc (3 Point)", "", "Second Point:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 2)
            {
                var sbData = new StatusBarData("Add Arc (3 Point)", "", "End Point:", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
        }
        #endregion Arc3Point

        #region Circle
        private UndoRedoRelayCommand _CircleCmd;
        /// <inheritdoc/>
        public UndoRedoRelayCommand CircleCommand
            => _CircleCmd == null
            ? _CircleCmd = new UndoRedoRelayCommand((p) => OnCircle(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanCircle(p))
            : _CircleCmd;
        private bool CanCircle(object parameter) => _CanDraw;
        /// <summary>
        /// CIRCLE mode takes a centre and then a radius, given either as a point or as a number.
        /// </summary>
        private void OnCircle(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create circle on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Circle", helpText, "Centre:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.CIRCLE);
            _CAD2DMV.AddActionListener(OnCircleActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(CircleCommand));
        }
        /// <summary>
        /// With 0 points it asks for the centre. With 1 point it switches to a handler that also
        /// accepts a radius value. Counts above 1 leave the prompt unchanged.
        /// </summary>
        private void OnCircleActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not IList<Point3D>) return;
            var pts = sender as IList<Point3D>;
            if (!pts.Any())
            {
                var sbData =
                    new StatusBarData("Add Circle", "", "Centre:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 1)
            {
                var sbData = new StatusBarData("Add Circle", "", "Radius (Point or Value):", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnCircleCoordOrDoubleEntry(pts), null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
        }
        /// <summary>
        /// A typed radius r becomes the point r along +X from the centre, keeping the centre's Z.
        /// Example: centre (2,3,0) and r = 4 give (6,3,0) as the second active point.
        /// </summary>
        private EventHandler<UserInput> OnCircleCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D()) { _CAD2DMV.AddActivePoint(d.GetPoint3D()); }
                else if (d.CanDouble())
                {
                    // A number counts as a radius only while the centre is the single active
                    // point.
                    if (pts.Count != 1) { return; }
                    var r = d.GetDouble();
                    var pt1 = pts[0];
                    var pt2 = pt1 + r * Vector3D.AxisX;
                    _CAD2DMV.AddActivePoint(pt2);
                }
            };
        }
        #endregion Circle

        #region Curve
        private UndoRedoRelayCommand _CurveCmd;
        public UndoRedoRelayCommand CurveCommand
            => _CurveCmd == null
            ? _CurveCmd = new UndoRedoRelayCommand((p) => OnCurve(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanCurve(p))
            : _CurveCmd;
        private bool CanCurve(object parameter) => _CanDraw;
        /// <summary>
        /// CURVE mode is wired like the polyline command: coordinate entry, an undo listener and
        /// the close item in the context menu, but without the grid edit handler.
        /// </summary>
        private void OnCurve(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create curve on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Curve", helpText, "Point:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.CURVE);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(CurveCommand));

            _ContextMenu.InsertItem(CloseICurveContextMenuItem, 4);
        }
        #endregion Curve

        #region Ellipse
        private UndoRedoRelayCommand _EllipseCmd;
        public UndoRedoRelayCommand EllipseCommand
            => _EllipseCmd == null
            ? _EllipseCmd = new UndoRedoRelayCommand((p) => OnEllipse(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanEllipse(p))
            : _EllipseCmd;
        private bool CanEllipse(object parameter) => _CanDraw;
        /// <summary>
        /// ELLIPSE mode takes two focal points and then a co-vertex, given either as a point or as
        /// a distance.
        /// </summary>
        private void OnEllipse(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create ellipse on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Ellipse", helpText, "Focal 1:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.ELLIPSE);
            _CAD2DMV.AddActionListener(OnEllipseActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(EllipseCommand));
        }
        /// <summary>
        /// With 0 points it asks for Focal 1, with 1 point for Focal 2, and with 2 points it
        /// switches to the handler that accepts a co-vertex point or value.
        /// </summary>
        private void OnEllipseActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not IList<Point3D>) return;
            var pts = sender as IList<Point3D>;
            if (!pts.Any())
            {
                var sbData =
                    new StatusBarData("Add Ellipse", "", "Focal 1:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 1)
            {
                var sbData =
                    new StatusBarData("Add Ellipse", "", "Focal 2:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 2)
            {
                var sbData = new StatusBarData("Add Ellipse", "", "Co-Vertex (Point or Value):", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnEllipseCoordOrDoubleEntry(pts), null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
        }
        /// <summary>
        /// A typed distance r places the co-vertex r from the midpoint of the foci, along the unit
        /// direction Cross(focal direction, Z), which is perpendicular to the focal axis. Example:
        /// foci (0,0) and (4,0) give direction (1,0,0), cross (0,-1,0), midpoint (2,0), and r = 2
        /// gives (2,-2,0).
        /// </summary>
        private EventHandler<UserInput> OnEllipseCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D()) { _CAD2DMV.AddActivePoint(d.GetPoint3D()); }
                else if (d.CanDouble())
                {
                    // A value is used only when exactly the two foci exist.
                    if (pts.Count != 2) { return; }
                    var r = d.GetDouble();
                    var pt1 = pts[0];
                    var pt2 = pts[1];
                    var v3D = new Vector3D(pt1, pt2);
                    v3D.Normalize();
                    var v3D2 = Vector3D.Cross(v3D, Vector3D.AxisZ);
                    v3D2.Normalize();
                    var pt3 = ((pt1 + pt2) / 2) + r * v3D2;
                    _CAD2DMV.AddActivePoint(pt3);
                }
            };
        }
        #endregion Ellipse

        #region EllipticalArc
        private UndoRedoRelayCommand _EllipticalArcCmd;
        public UndoRedoRelayCommand EllipticalArcCommand
            => _EllipticalArcCmd == null
            ? _EllipticalArcCmd = new UndoRedoRelayCommand((p) => OnEllipticalArc(p), (p) => UnEntity(p), (p) => ReEntity(p), (p) => CanEllipticalArc(p))
            : _EllipticalArcCmd;
        private bool CanEllipticalArc(object parameter) => _CanDraw;
        /// <summary>
        /// ELLIPTICAL_ARC mode takes five points: two foci, a co-vertex, a start and an end. The
        /// last three accept either a point or a number.
        /// </summary>
        private void OnEllipticalArc(object parameter)
        {
            OnPreDrawCommand();

            var helpText = "Click to create elliptical arc on XY plane." + Environment.NewLine;
            StatusBarData sbData = new StatusBarData("Add Elliptical Arc", helpText, "Focal 1:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
            _UpdateStatusBar?.Invoke(this, sbData);

            // Maintain mode and process point
            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.ELLIPTICAL_ARC);
            _CAD2DMV.AddActionListener(OnEllipicalArcActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(EllipticalArcCommand));
        }
        /// <summary>
        /// At counts 2, 3 and 4 it installs the same numeric handler. The handler decides from the
        /// live point count whether a number is a co-vertex distance or an angle.
        /// </summary>
        private void OnEllipicalArcActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not IList<Point3D>) return;
            var pts = sender as IList<Point3D>;
            if (!pts.Any())
            {
                var sbData =
                    new StatusBarData("Add Elliptical Arc", "", "Focal 1:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 1)
            {
                var sbData =
                    new StatusBarData(
                        "Add Elliptical Arc", "", "Focal 2:", "0 0", LORRAVIA.Unit.UnitType.LENGTH, OnCoordEntry, null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 2)
            {
                var sbData = new StatusBarData("Add Elliptical Arc", "", "Co-Vertex (Point or Value):", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnEllipticalArcCoordOrDoubleEntry(pts), null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 3)
            {
                var sbData = new StatusBarData("Add Elliptical Arc", "", "Start (Point or Angle (deg)):", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnEllipticalArcCoordOrDoubleEntry(pts), null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
            else if (pts.Count == 4)
            {
                var sbData = new StatusBarData("Add Elliptical Arc", "", "End (Point or Angle (deg)):", "0 0", LORRAVIA.Unit.UnitType.LENGTH,
                    OnEllipticalArcCoordOrDoubleEntry(pts), null);
                _UpdateStatusBar?.Invoke(this, sbData);
            }
        }
        /// <summary>
        /// Numbers are ignored until both foci exist. With exactly 2 points, a number is a
        /// co-vertex distance, as in the ellipse handler. With 3 or more, it is an angle in
        /// degrees, measured from the Focal 1 → Focal 2 direction about Z. The resulting point lies
        /// 1 unit from Focal 1. Example: foci (0,0) and (4,0) with angle 90 give (0,1,0).
        /// </summary>
        private EventHandler<UserInput> OnEllipticalArcCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D()) { _CAD2DMV.AddActivePoint(d.GetPoint3D()); }
                else if (d.CanDouble())
                {
                    if (pts.Count < 2) { return; }
                    var angle = d.GetDouble();
                    var pt1 = pts[0];
                    var pt2 = pts[1];
                    var v3D1 = new Vector3D(pt1, pt2);
                    v3D1.Normalize();
                    if (pts.Count == 2)
                    {
                        var v3D2 = Vector3D.Cross(v3D1, Vector3D.AxisZ);
                        v3D2.Normalize();
                        var pt3 = ((pt1 + pt2) / 2) + angle * v3D2;
                        _CAD2DMV.AddActivePoint(pt3);
                        return;
                    }
                    var v3DClone = (v3D1.Clone() as Vector3D);
                    v3DClone.TransformBy(new Rotation(Utility.DegToRad(angle), Vector3D.AxisZ, pt1));
                    var pt4 = pt1 + new Vector3D(v3DClone.X, v3DClone.Y, 0);
                    _CAD2DMV.AddActivePoint(pt4);
                }
            };
        }
        #endregion EllipticalArc
        #endregion Drawing Action and Command

        #region Cad Operation and UI
        /// <summary>
        /// Removes every transient tabular polyline from the entities view model and empties the
        /// list, so a second call removes nothing.
        /// </summary>
        public void ClearTransientEntities()
        {
            _EntitiesVM.RemoveRange(_TransientEntities);
            _TransientEntities.Clear();
        }

        /// <summary>
        /// The setter acts only on a real change: it forwards the new value to the control and
        /// raises PropertyChanged, so setting the same value twice does nothing.
        /// </summary>
        public bool IsContinuousDraw
        {
            get => _IsContinuousDraw;
            set
            {
                if (_IsContinuousDraw != value)
                {
                    _IsContinuousDraw = value;
                    _CAD2DMV.SetContinuousDraw(value);
                    RaisePropertyChanged(nameof(IsContinuousDraw));
                }
            }
        }
        bool _IsContinuousDraw = false;

        /// <summary>
        /// Every draw command runs this first. It ends the control's current action, drops all
        /// entity listeners (including the previous command's undo listener), discards redo points,
        /// caches the selection state before changing it, and removes the close item. It then puts
        /// the view into top view and DRAW mode and raises OnPreDrawAction.
        /// </summary>
        private void OnPreDrawCommand()
        {
            // Reset existing operations
            _CAD2DMV.EndAction();
            _EntitiesVM.ClearCollectionChangedListeners();
            _RedoActivePoints.Clear();
            _SelectVM.CacheSelectionState();
            _SelectVM.SetTempSelectionState(false);
            _ContextMenu.RemoveItem(CloseICurveContextMenuItem);

            // Standard Behaviors
            _CAD2DMV.SetView(viewType.Top, false, true);
            _CAD2DMV.SetOperationMode2D(CAD2DControl.OperationMode2D.DRAW);
            OnPreDrawAction?.Invoke(this, null);
        }
        /// <summary>
        /// The parameter is the entity list stored in the UndoRedoCommandItem, and those entities
        /// are removed. Anything else shows an error box and returns without a redraw.
        /// </summary>
        private void UnEntity(object parameter)
        {
            if (parameter is IEnumerable<Entity>)
                _EntitiesVM.RemoveRange(parameter as IEnumerable<Entity>);
            else
            {
                DXMessageBox.Show($"Undo: ", $"Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            _CAD2DMV.Invalidate();
        }
        /// <summary>
        /// Adds the stored entities back and then calls RedoDone. The collection listener checks
        /// IsRedoAction, so the add made during redo does not push a second undo entry.
        /// </summary>
        private void ReEntity(object parameter)
        {
            if (parameter is IEnumerable<Entity>)
            {
                _EntitiesVM.AddRange(parameter as IEnumerable<Entity>, true);
                _EntitiesVM.RedoDone();
            }
            else
            {
                DXMessageBox.Show($"Redo", $"Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Handles typed input for stages that accept only coordinates. Null input and input that
        /// is not a point, such as a bare number, are ignored.
        /// </summary>
        private void OnCoordEntry(object sender, UserInput d)
        {
            if (d is null) return;
            if (d.CanPoint3D())
            {
                _CAD2DMV.AddActivePoint(d.GetPoint3D());
            }
        }

        /// <summary>
        /// Builds a listener bound to one command. Only Add events are handled. Each added Entity
        /// is collected and selected after the existing selection is cleared; an item that is
        /// itself an IEnumerable&lt;Entity&gt; replaces the list collected so far rather than being
        /// appended. The resulting list becomes the undo parameter. The other collection actions
        /// are ignored.
        /// </summary>
        private NotifyCollectionChangedEventHandler OnEntitiesCollectionChanged(UndoRedoRelayCommand cmd)
        => new NotifyCollectionChangedEventHandler((sender, e) =>
        {
            var isRedo = sender is EntitiesViewModel entVM && entVM.IsRedoAction;
            _CAD2DMV.Entities.ClearSelection();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    List<Entity> ents = new List<Entity>(e.NewItems.Count);
                    foreach (var item in e.NewItems)
                    {
                        if (item is Entity)
                        {
                            ents.Add(item as Entity);
                            (item as Entity).Selected = true;
                        }
                        else if (item is IEnumerable<Entity>)
                        {
                            ents = (item as IEnumerable<Entity>).ToList();
                        }
                    }

                    // A redo add is skipped so that undo history does not grow during redo. The
                    // redo points are cleared in either case, because the shape they belonged to
                    // is finished.
                    if (!isRedo) { AddUndoableCommand?.Invoke(this, new UndoRedoCommandItem(cmd, ents)); }
                    _RedoActivePoints.Clear();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        });
        #endregion Cad Operation and UI

        #region Icons
        /// <summary>
        /// Icon URIs resolved in Initialize; they are null before it runs.
        /// </summary>
        public string ArcSVG { get; set; }
        public string CircleSVG { get; set; }
        public string CurveSVG { get; set; }
        public string EllipseSVG { get; set; }
        public string EllipticalArcSVG { get; set; }
        public string LineSVG { get; set; }
        public string PointSVG { get; set; }
        public string PolyLineSVG { get; set; }
        public string DataPointsSVG { get; set; }
        public string TestSVG { get; set; }
        #endregion Icons
    }
}
