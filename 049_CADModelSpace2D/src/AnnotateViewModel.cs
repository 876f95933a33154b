/*
 * Provides the annotation tools of a 2D CAD view: dimension, text and leader commands, plus an
 * area-properties report. Each annotation command first ends whatever action was running. It then
 * sends a prompt to the status bar, switches the CAD control into an annotate mode and registers
 * listeners. When the entities view model reports added entities, the listener selects them and
 * raises AddUndoableCommand with the command and those entities. The undo stack later passes that
 * entity list back to UnEntity or ReEntity. While an annotation is still being picked, points
 * removed by undo are kept on a stack so redo can put them back. Initialize must run before any
 * command executes, since the commands use the control and view models it stores.
 */
using CADModelSpace;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using Tooler.Utils;

namespace CADModelSpace2D
{
 public class AnnotateViewModel : PropertyChangedRaiser, IMVVMDockingProperties, IUndoableCommands {
  /// <summary>
  /// Collaborators stored by Initialize; the Can* checks of the annotation commands test only
  /// _CAD2DMV for null.
  /// </summary>
  private CAD2DControl _CAD2DMV;
  private EntitiesViewModel _EntitiesVM;
  private SelectionViewModel _SelectVM;

  /// <summary>
  /// Each command is created on first access of its property and then reused, so bindings and undo
  /// items refer to the same instance.
  /// </summary>
  private UndoRedoRelayCommand _LinearDimensionCmd;
  private UndoRedoRelayCommand _AlignedDimensionCmd;
  private UndoRedoRelayCommand _OrdinateVerticalCmd;
  private UndoRedoRelayCommand _ordinateHorizontalCmd;
  private UndoRedoRelayCommand _RadialDimensionCmd;
  private UndoRedoRelayCommand _DiametricDimensionCmd;
  private UndoRedoRelayCommand _AngularDimensionCmd;
  private UndoRedoRelayCommand _TextCmd;
  private UndoRedoRelayCommand _LeaderCmd;
  /// <summary>
  /// Plain relay commands with no undo or redo delegates, so their actions never reach the undo
  /// stack.
  /// </summary>
  private RelayCommand _PickVertexCmd;
  private RelayCommand _AreaCmd;

  public AnnotateViewModel() {
   Caption = "Annotate";
  }

  /// <summary>
  /// The docking target is fixed and the setter discards any value assigned.
  /// </summary>
  string IMVVMDockingProperties.TargetName {
   get { return "DrawToolGroup"; }
   set { }
  }

  public string Caption { get; set; }

  /// <summary>
  /// Raised by the entities-collection listener when a command's entities are added outside a redo,
  /// carrying the command and the added entities.
  /// </summary>
  public event EventHandler<UndoRedoCommandItem> AddUndoableCommand;

  /// <summary>
  /// Undo within a running operation needs the control to report both an active undoable operation
  /// and that it can be undone.
  /// </summary>
  public bool CanActiveOperationUndo {
   get {
    return _CAD2DMV.IsActiveUndoableOperation && _CAD2DMV.IsActiveOperationUndoable;
   }
  }

  /// <summary>
  /// Redo within a running operation is possible only while the stack holds points taken off by
  /// UndoActiveActionEvent.
  /// </summary>
  public bool CanActiveOperationRedo {
   get {
    return _CAD2DMV.IsActiveUndoableOperation && _RedoActivePoints.Any();
   }
  }

  /// <summary>
  /// Stores the collaborators, subscribes the status-bar callback to _UpdateStatusBar and resolves
  /// the toolbar icon URIs from the assembly's Icons folders.
  /// </summary>
  public void Initialize(CAD2DControl cadMV, EntitiesViewModel entitiesVM, SelectionViewModel selectVM
   , EventHandler<StatusBarData> statusBarUpdater) {
   _CAD2DMV = cadMV;
   _EntitiesVM = entitiesVM;
   _SelectVM = selectVM;

   _UpdateStatusBar += statusBarUpdater;

   AlignSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-aligned.svg");
   AngularSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-angular.svg");
   DiametricSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-diametric.svg");
   LeaderSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-leader.svg");
   LinearSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-linear.svg");
   OrdinateHorizontalSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-ordinate-h.svg");
   OrdinateVerticalSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-ordinate-v.svg");
   RadialSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-radial.svg");
   TextSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Annotate", "annotate-text.svg");
   TestSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons", "tools.svg");
   RaisePropertyChanged("AnnotateViewModel.Initialize");
  }

  /// <summary>
  /// Removes the last picked point from the control and pushes it on the redo stack. For example,
  /// undoing P3 and then P2 leaves P2 on top, so two redos add P2 and then P3 in their original
  /// order.
  /// </summary>
  internal void UndoActiveActionEvent(object sender, object e) {
   if (_CAD2DMV.IsAnnotateMode) {
    _CAD2DMV.RmActivePoint(out Point3D pt);
    if (pt != null) {
     _RedoActivePoints.Push(pt);
    }
   }
  }

  /// <summary>
  /// Pops the most recent undone point and gives it back to the control; does nothing outside
  /// annotate mode or when the stack is empty.
  /// </summary>
  internal void RedoActiveActionEvent(object sender, object e) {
   if (_CAD2DMV.IsAnnotateMode && _RedoActivePoints.Any()) {
    Point3D pt = _RedoActivePoints.Pop();
    _CAD2DMV.AddActivePoint(pt);
   }
  }

  /// <summary>
  /// Cleared whenever an annotation entity is added, so redo cannot replay points into an
  /// annotation that is already finished.
  /// </summary>
  private Stack<Point3D> _RedoActivePoints = new Stack<Point3D>();

  /// <summary>
  /// Default text height; the TextSize setter raises a change only when the new value differs.
  /// </summary>
  private double _TextSize = 2.5;

  public double TextSize {
   get { return _TextSize; }
   set {
    if (_TextSize != value) {
     _TextSize = value;
     this.RaisePropertyChanged("TextSize");
    }
   }
  }

  /// <summary>
  /// Subscribed in Initialize. Commands invoke it with a null check, so raising it with no
  /// subscriber is harmless.
  /// </summary>
  protected event EventHandler<StatusBarData> _UpdateStatusBar;

  /// <summary>
  /// Built with four delegates in the order execute, undo (UnEntity), redo (ReEntity) and
  /// can-execute; the other annotation commands follow the same pattern.
  /// </summary>
  public UndoRedoRelayCommand LinearDimensionCommand {
   get {
    _LinearDimensionCmd ??= new UndoRedoRelayCommand(
     (p) => OnLinearDimension(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanLinearDimension(p)
     );
    return _LinearDimensionCmd;
   }
  }
  private bool CanLinearDimension(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// EndPreviousCommand runs first because it clears the listeners of the previous command, so the
  /// listeners added below are the only ones left. The entity listener is bound to this command, so
  /// undo items for the new dimension point back to it.
  /// </summary>
  private void OnLinearDimension(object parameter) {
   EndPreviousCommand();
   string text = "Click two points to add linear dimension on draw plane." + Environment.NewLine;

   StatusBarData data = new StatusBarData("Linear Dimension", text, "Start Point", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.LINEAR);
   _CAD2DMV.AddActionListener(OnLengthActivePointsCollectionChanged);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(LinearDimensionCommand));
  }

  /// <summary>
  /// Picks the status prompt from the number of points picked so far: 0 gives Start Point, 1 gives
  /// End Point and 2 gives Placement. A larger count, or a sender that is not a point list, leaves
  /// the status bar unchanged.
  /// </summary>
  private void OnLengthActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
   if (!(sender is IList<Point3D>)) { return; }
   IList<Point3D> active = sender as IList<Point3D>;
   if (!active.Any()) {
    StatusBarData data0 = new StatusBarData("Length Dimension", "", "Start Point:", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
    _UpdateStatusBar?.Invoke(this, data0);
    return;
   }
   if (active.Count == 1) {
    StatusBarData data1 = new StatusBarData("Length Dimension", "", "End Point:", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
    _UpdateStatusBar?.Invoke(this, data1);
    return;
   }
   if (active.Count == 2) {
    StatusBarData data = new StatusBarData("Length Dimension", "", "Placement:", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
    _UpdateStatusBar?.Invoke(this, data);
   }
  }

  /// <summary>
  /// Shares UnEntity and ReEntity with the other annotation commands, since undo and redo only
  /// remove or re-add the produced entities.
  /// </summary>
  public UndoRedoRelayCommand AlignedDimensionCommand {
   get {
    _AlignedDimensionCmd ??= new UndoRedoRelayCommand(
     (p) => OnAlignedDimension(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanAlignedDimension(p)
     );
    return _AlignedDimensionCmd;
   }
  }
  private bool CanAlignedDimension(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Uses the same point listener as the linear dimension, so after the first pick the prompts
  /// match the linear tool's three steps.
  /// </summary>
  private void OnAlignedDimension(object parameter) {
   EndPreviousCommand();
   string text = "Click two points to add length dimension on draw plane." + Environment.NewLine;

   StatusBarData data = new StatusBarData("Length Dimension", text, "Press Enter to add", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.ALIGN);
   _CAD2DMV.AddActionListener(OnLengthActivePointsCollectionChanged);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(AlignedDimensionCommand));
  }

  public UndoRedoRelayCommand OrdinateVerticalCommand {
   get {
    _OrdinateVerticalCmd ??= new UndoRedoRelayCommand(
     (p) => OnOrdinateVertical(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanOrdinateVertical(p)
     );
    return _OrdinateVerticalCmd;
   }
  }
  private bool CanOrdinateVertical(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Uses the ordinate point listener; the control's OVERTICAL mode decides how the picked points
  /// become a dimension.
  /// </summary>
  private void OnOrdinateVertical(object parameter) {
   EndPreviousCommand();
   string text = "Click to add vertical dimension on draw plane." + Environment.NewLine;

   StatusBarData data = new StatusBarData("Vertical Dimension", text, "Location", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.OVERTICAL);
   _CAD2DMV.AddActionListener(OnOrdinateActivePointsCollectionChanged);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(OrdinateVerticalCommand));
  }

  /// <summary>
  /// Ordinate prompts cover two steps: Definition Point with no points yet and End Point after one.
  /// Later counts change nothing.
  /// </summary>
  private void OnOrdinateActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
   if (!(sender is IList<Point3D>)) { return; }
   IList<Point3D> active = sender as IList<Point3D>;
   if (!active.Any()) {
    StatusBarData data = new StatusBarData("Ordinate Dimension", "", "Definition Point:", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
    _UpdateStatusBar?.Invoke(this, data);
    return;
   }
   if (active.Count == 1) {
    StatusBarData data = new StatusBarData("Ordinate Dimension", "", "End Point:", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
    _UpdateStatusBar?.Invoke(this, data);
   }
  }

  public UndoRedoRelayCommand OrdinateHorizontalCommand {
   get {
    _ordinateHorizontalCmd ??= new UndoRedoRelayCommand(
     (p) => OnOrdinateHorizontal(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanOrdinateHorizontal(p)
     );
    return _ordinateHorizontalCmd;
   }
  }
  private bool CanOrdinateHorizontal(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Same flow as the vertical ordinate, differing only in the mode passed to the control and in
  /// the prompt text.
  /// </summary>
  private void OnOrdinateHorizontal(object parameter) {
   EndPreviousCommand();
   string text = "Click to add horizontal dimension on draw plane." + Environment.NewLine;
   StatusBarData data = new StatusBarData("Horizontal Dimension", text, "Location", "0 0", Unit.UnitType.LENGTH, OnCoordEntry);
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.OHORIZONTAL);
   _CAD2DMV.AddActionListener(OnOrdinateActivePointsCollectionChanged);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(OrdinateHorizontalCommand));
  }

  public UndoRedoRelayCommand RadialDimensionCommand {
   get {
    _RadialDimensionCmd ??= new UndoRedoRelayCommand(
     (p) => OnRadialDimension(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanRadialDimension(p)
     );
    return _RadialDimensionCmd;
   }
  }
  private bool CanRadialDimension(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Radial, diametric, angular, text and leader tools register no point listener and pass no
  /// coordinate-entry callback. Only the entity listener records their result.
  /// </summary>
  private void OnRadialDimension(object parameter) {
   EndPreviousCommand();
   string text = "Select Arc/Circle to dimension on draw plane." + Environment.NewLine;
   StatusBarData data = new StatusBarData("Radial Dimension", text, "");
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.RADIAL);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(RadialDimensionCommand));
  }

  public UndoRedoRelayCommand DiametricDimensionCommand {
   get {
    _DiametricDimensionCmd ??= new UndoRedoRelayCommand(
     (p) => OnDiamatricDimension(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanDiametricDimension(p)
     );
    return _DiametricDimensionCmd;
   }
  }
  private bool CanDiametricDimension(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Same flow as the radial tool; only the annotate mode and the caption differ.
  /// </summary>
  private void OnDiamatricDimension(object parameter) {
   EndPreviousCommand();
   string text = "Select Arc/Circle to dimension on draw plane." + Environment.NewLine;
   StatusBarData data = new StatusBarData("Diametric Dimension", text, "");
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.DIAMETRIC);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(DiametricDimensionCommand));
  }

  public UndoRedoRelayCommand AngularDimensionCommand {
   get {
    _AngularDimensionCmd ??= new UndoRedoRelayCommand(
     (p) => OnAngularDimension(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanAngularDimension(p)
     );
    return _AngularDimensionCmd;
   }
  }
  private bool CanAngularDimension(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Angular dimensions are driven by selecting entities in the control's ANGLE mode rather than by
  /// typed coordinates.
  /// </summary>
  private void OnAngularDimension(object parameter) {
   EndPreviousCommand();
   string text = "Select Arc/Line to dimension on draw plane." + Environment.NewLine;
   StatusBarData data = new StatusBarData("Angular Dimension", text, "");
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.ANGLE);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(AngularDimensionCommand));
  }

  public UndoRedoRelayCommand TextCommand {
   get {
    _TextCmd ??= new UndoRedoRelayCommand(
     (p) => OnText(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanText(p)
     );
    return _TextCmd;
   }
  }
  private bool CanText(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Text placement is handled by the control in TEXT mode; this method only sets up the status bar
  /// and the entity listener.
  /// </summary>
  private void OnText(object parameter) {
   EndPreviousCommand();
   string text = "Add Text on draw plane." + Environment.NewLine;
   StatusBarData data = new StatusBarData("Text", text, "");
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.TEXT);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(TextCommand));
  }

  public UndoRedoRelayCommand LeaderCommand {
   get {
    _LeaderCmd ??= new UndoRedoRelayCommand(
     (p) => OnLeader(p),
     (p) => UnEntity(p),
     (p) => ReEntity(p),
     (p) => CanLeader(p)
     );
    return _LeaderCmd;
   }
  }
  private bool CanLeader(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Ends the previous action, shows the leader prompt and switches the control into LEADER mode
  /// before registering the entity listener.
  /// </summary>
  private void OnLeader(object parameter) {
   EndPreviousCommand();
   string text = "Add Leader on draw plane." + Environment.NewLine;
   StatusBarData data = new StatusBarData("Leader", text, "");
   _UpdateStatusBar?.Invoke(this, data);

   _CAD2DMV.SetAnnotateMode(CAD2DControl.AnnotateMode.LEADER);
   _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(TextCommand));
  }

  /// <summary>
  /// Created lazily like the annotation commands, but as a plain RelayCommand that is always
  /// executable.
  /// </summary>
  public RelayCommand PickVertexCommand {
   get {
    if (_PickVertexCmd == null) {
     _PickVertexCmd = new RelayCommand((p) => OnPickVertex(p), (p) => CanPickVertex(p));
    }

    return _PickVertexCmd;
   }
  }
  private bool CanPickVertex(object parameter) { return true; }
  private void OnPickVertex(object parameter) {
   DXMessageBox.Show("TODO: Show coords.", "Not ready yet!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
  }

  public RelayCommand AreaCommand {
   get {
    if (_AreaCmd == null) {
     _AreaCmd = new RelayCommand((p) => OnArea(p), (p) => CanArea(p));
    }

    return _AreaCmd;
   }
  }
  private bool CanArea(object parameter) { return _CAD2DMV != null; }
  /// <summary>
  /// Walks every entity of the control and counts each selected one. Only selected curves reporting
  /// IsClosed add their vertices to the accumulator. For example, selecting a closed circle and an
  /// open line reports 2 entities, but only the circle contributes area.
  /// </summary>
  private void OnArea(object parameter) {
   AreaProperties ap = new AreaProperties();

   int selectCount = 0;
   for (int i = 0; i < _CAD2DMV.Entities.Count; i++) {
    Entity curve = _CAD2DMV.Entities[i];
    if (!curve.Selected) { continue; }

    if ((curve as ICurve)?.IsClosed == true) {
     ap.Add(curve.Vertices);
    }

    selectCount++;
   }

   StringBuilder result = new StringBuilder();
   result.AppendLine(selectCount.ToString() + " entity(ies) selected");
   result.AppendLine("---------------------");
   // The moments block is written only when the accumulator yields a centroid; otherwise the
   // window shows just the selection count and separator.
   Point3D bc = ap.Centroid;
   if (bc != null) {
    // Uses the accumulated area and centroid. As the labels below show, m0 holds moments about the
    // world axes and m1 about axes through the centroid.
    ap.GetResults(ap.Area, ap.Centroid,
              out double ix, out double iy, out double iz,
              out double ixx, out double iyy, out double izz,
              out double ixy, out double iyz, out double izx,
              out MomentOfInertia m0,
              out MomentOfInertia m1);
    // The unit word comes from the current block's Units value, lower-cased after "square".
    result.AppendLine("Cumulative area: " + ap.Area.ToString() + " square " + _CAD2DMV.CurrentBlock.Units.ToString().ToLower());
    result.AppendLine("Cumulative centroid: " + ap.Centroid?.ToString());
    result.AppendLine("Cumulative area moments:");
    result.AppendLine(" First moments");
    // The "g6" format keeps six significant digits, so 12345.678 prints as 12345.7.
    result.AppendLine("  x: " + ix.ToString("g6"));
    result.AppendLine("  y: " + iy.ToString("g6"));
    result.AppendLine("  z: " + iz.ToString("g6"));
    result.AppendLine(" Second moments");
    result.AppendLine("  xx: " + ixx.ToString("g6"));
    result.AppendLine("  yy: " + iyy.ToString("g6"));
    result.AppendLine("  zz: " + izz.ToString("g6"));
    result.AppendLine(" Product moments");
    result.AppendLine("  xy: " + ixy.ToString("g6"));
    result.AppendLine("  yz: " + iyz.ToString("g6"));
    result.AppendLine("  zx: " + izx.ToString("g6"));
    result.AppendLine(" Area Moments of Inertia about World Coordinate Axes");
    result.AppendLine("  Ix: " + m0.Ix.ToString("g6"));
    result.AppendLine("  Iy: " + m0.Iy.ToString("g6"));
    result.AppendLine("  Iz: " + m0.Iz.ToString("g6"));
    result.AppendLine(" Area Radii of Gyration about World Coordinate Axes");
    result.AppendLine("  Rx: " + m0.Rx.ToString("g6"));
    result.AppendLine("  Ry: " + m0.Ry.ToString("g6"));
    result.AppendLine("  Rz: " + m0.Rz.ToString("g6"));
    result.AppendLine(" Area Moments of Inertia about Centroid Coordinate Axes:");
    result.AppendLine("  Ix: " + m1.Ix.ToString("g6"));
    result.AppendLine("  Iy: " + m1.Iy.ToString("g6"));
    result.AppendLine("  Iz: " + m1.Iz.ToString("g6"));
    result.AppendLine(" Area Radii of Gyration about Centroid Coordinate Axes");
    result.AppendLine("  Rx: " + m1.Rx.ToString("g6"));
    result.AppendLine("  Ry: " + m1.Ry.ToString("g6"));
    result.AppendLine("  Rz: " + m1.Rz.ToString("g6"));
   }
   // Show opens the details window without blocking, so the drawing stays usable while the report
   // is open.
   DetailsWindow dw = new DetailsWindow() { Title = "Area Properties" };
   dw.SetText(result.ToString());
   dw.Show();
  }

  /// <summary>
  /// Order matters: the selection state is cached before SetTempSelectionState overwrites it. Both
  /// listener lists are also cleared, so only the command starting next records undo items.
  /// </summary>
  private void EndPreviousCommand() {
   _CAD2DMV.EndAction();
   _EntitiesVM.ClearCollectionChangedListeners();
   _EntitiesVM.ClearEditEntityListeners();
   _SelectVM.CacheSelectionState();
   _SelectVM.SetTempSelectionState(false);
   _CAD2DMV.SetOperationMode2D(CAD2DControl.OperationMode2D.ANNOTATE);
  }

  /// <summary>
  /// Undo delegate. The parameter is the entity list stored in the UndoRedoCommandItem; any other
  /// type shows an error and changes nothing. Invalidate redraws the view after removal.
  /// </summary>
  private void UnEntity(object parameter) {
   if (!(parameter is IEnumerable<Entity>)) {
    DXMessageBox.Show("Undo: ", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Error);
    return;
   }
   _EntitiesVM.RemoveRange((parameter as IEnumerable<Entity>), false);
   _CAD2DMV.Invalidate();
  }

  /// <summary>
  /// Redo delegate. It re-adds the stored entities and then calls RedoDone. The entity listener
  /// checks IsRedoAction on the sender to decide whether to record a new undo item.
  /// </summary>
  private void ReEntity(object parameter) {
   if (!(parameter is IEnumerable<Entity>)) {
    DXMessageBox.Show("Redo", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Error);
    return;
   }
   _EntitiesVM.AddRange(parameter as IEnumerable<Entity>, true);
   _EntitiesVM.RedoDone();
   _CAD2DMV.Invalidate();
  }

  /// <summary>
  /// Typed coordinates from the status bar become an active point just like a click; null data, or
  /// data that cannot form a point, is ignored.
  /// </summary>
  private void OnCoordEntry(object sender, RectangularNumericalData d) {
   if (d == null) { return; }
   if (d.CanPoint3D()) {
    _CAD2DMV.AddActivePoint(d.GetPoint3D());
   }
  }

  private void OnTextEntry(object sender, RectangularNumericalData d) {
   if (d.CanPoint3D()) {
    _CAD2DMV.AddActivePoint(d.GetPoint3D());
   }
  }

  /// <summary>
  /// Returns a listener closed over cmd, so each command's undo items name that command. The
  /// selection is cleared on every change, but only Add events are handled.
  /// </summary>
  private NotifyCollectionChangedEventHandler OnEntitiesCollectionChanged(UndoRedoRelayCommand cmd) {
   return (sender, e) => {
    // True only when the sender is the entities view model in the middle of a redo; it suppresses
    // recording but not selecting.
    bool notUndoable = sender is EntitiesViewModel && (sender as EntitiesViewModel).IsRedoAction;
    _CAD2DMV.Entities.ClearSelection();
    switch (e.Action) {
     case NotifyCollectionChangedAction.Add:
      List<Entity> ents = new List<Entity>(e.NewItems.Count);
      // Single entities are collected and selected. An item that is itself an entity collection
      // replaces what was gathered so far, and its entities are not marked selected here.
      foreach (object obj in e.NewItems) {
       if (obj is Entity) {
        ents.Add(obj as Entity);
        (obj as Entity).Selected = true;
       }
       else if (obj is IEnumerable<Entity>) {
        ents = (obj as IEnumerable<Entity>).ToList();
       }
      }
      if (!notUndoable) {
       AddUndoableCommand?.Invoke(this, new UndoRedoCommandItem(cmd, ents));
      }
      // A new entity ends the point-level redo history of the annotation that produced it.
      _RedoActivePoints.Clear();
      break;
    }
   };
  }

  /// <summary>
  /// Icon URIs filled in by Initialize; TestSVG is taken from the Icons folder rather than
  /// Icons/Annotate.
  /// </summary>
  public string AlignSVG { get; set; }
  public string AngularSVG { get; set; }
  public string DiametricSVG { get; set; }
  public string LeaderSVG { get; set; }
  public string LinearSVG { get; set; }
  public string OrdinateHorizontalSVG { get; set; }
  public string OrdinateVerticalSVG { get; set; }
  public string RadialSVG { get; set; }
  public string TextSVG { get; set; }
  public string TestSVG { get; set; }
 }
}
