/*
 * Implements the 2D panel's edit tools as commands and feeds their results into an undo history.
 * Each interactive tool first runs OnPreEditCommand, which ends any running action, drops
 * listeners left by the previous tool and parks the selection. The tool then posts a status-bar
 * prompt, switches the CAD control into its edit mode and subscribes handlers. Active-point
 * handlers advance the prompt as points are picked, and entry handlers turn typed values into
 * points. When the entities view-model reports edited or added entities, the bound listener raises
 * AddUndoableCommand with the tool's command, and UnEdit/ReEdit or UnEntity/ReEntity later consume
 * that data; the control's edit-done event ends the cycle in OnEditActionDone.
 */
using CADModelSpace;
using LORRAVIA;
using DevExpress.Xpf.Core;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace CADModelSpace2D
{
    using WindowsPoint = System.Windows.Point;

    public partial class EditViewModel
    {
        #region Data Members

        /// <summary>
        /// Command instances are created lazily by the properties below and then kept, so the
        /// instance captured in an undo item is the same one the UI binds to.
        /// </summary>
        private UndoRedoRelayCommand _MoveCmd;
        private UndoRedoRelayCommand _RotateCmd;
        private UndoRedoRelayCommand _ScaleCmd;
        private UndoRedoRelayCommand _OffsetCmd;
        private UndoRedoRelayCommand _TrimCmd;
        private UndoRedoRelayCommand _ExtendCmd;
        private UndoRedoRelayCommand _MirrorCmd;
        private RelayCommand _CompositeCurveCmd;
        private UndoRedoRelayCommand _FilletCmd;
        private RelayCommand _ChamferCmd;
        private RelayCommand _FilletTextChangedCmd;
        private RelayCommand _TangentsCmd;
        private RelayCommand _ExplodeCmd;
        private UndoRedoRelayCommand _CoordEditCmd;

        #endregion Data Members

        #region Commands Creation

        /// <summary>
        /// Undo runs UnEdit and redo runs ReEdit, both fed the EditedEntitiesEventArg stored with
        /// the undo item; executable only while the control exists and entities are selected.
        /// </summary>
        public UndoRedoRelayCommand MoveCommand
        {
            get
            {
                if (null == _MoveCmd)
                {
                    _MoveCmd = new UndoRedoRelayCommand(p => OnMove(p), p => UnEdit(p), ReEdit, CanMove);
                }
                return _MoveCmd;
            }

        }

        /// <summary>
        /// Same undo pair as move, because rotation changes existing entities instead of adding new
        /// ones.
        /// </summary>
        public UndoRedoRelayCommand RotateCommand
        {
            get
            {
                if (null == _RotateCmd)
                {
                    _RotateCmd = new UndoRedoRelayCommand(p => OnRotate(p), p => UnEdit(p), ReEdit, CanRotate);
                }
                return _RotateCmd;
            }

        }
        public UndoRedoRelayCommand ScaleCommand
        {
            get
            {
                if (null == _ScaleCmd)
                {
                    _ScaleCmd = new UndoRedoRelayCommand(p => OnScale(p), p => UnEdit(p), ReEdit, CanScale);
                }
                return _ScaleCmd;
            }
        }
        /// <summary>
        /// Offset adds new entities rather than changing existing ones, so its undo pair is
        /// UnEntity/ReEntity, which remove and re-add the list of created entities.
        /// </summary>
        public UndoRedoRelayCommand OffsetCommand
        {
            get
            {
                if (null == _OffsetCmd)
                {
                    _OffsetCmd = new UndoRedoRelayCommand(p => OnOffset(p), p => UnEntity(p), ReEntity, CanOffset);
                }
                return _OffsetCmd;
            }
        }
        public UndoRedoRelayCommand TrimCommand
        {
            get
            {
                if (null == _TrimCmd)
                {
                    _TrimCmd = new UndoRedoRelayCommand(p => OnTrim(p), p => UnEdit(p), ReEdit, CanTrim);
                }
                return _TrimCmd;
            }
        }
        /// <summary>
        /// Extend changes existing entities, so it shares the UnEdit/ReEdit pair with trim.
        /// </summary>
        public UndoRedoRelayCommand ExtendCommand
        {
            get
            {
                if (null == _ExtendCmd)
                {
                    _ExtendCmd = new UndoRedoRelayCommand(p => OnExtend(p), p => UnEdit(p), ReEdit, CanExtend);
                }
                return _ExtendCmd;
            }
        }
        /// <summary>
        /// Mirror adds copies, so like offset it undoes by removing the created entities.
        /// </summary>
        public UndoRedoRelayCommand MirrorCommand
        {
            get
            {
                if (null == _MirrorCmd)
                {
                    _MirrorCmd = new UndoRedoRelayCommand(p => OnMirror(p), p => UnEntity(p), ReEntity, CanMirror);
                }
                return _MirrorCmd;
            }
        }
        /// <summary>
        /// No undo pair here; composite curve creation is handed straight to the control.
        /// </summary>
        public RelayCommand CompositeCurveCommand
        {
            get
            {
                if (null == _CompositeCurveCmd)
                {
                    _CompositeCurveCmd = new RelayCommand(p => OnCompositeCurve(p), p => CanCompositeCurve(p));
                }
                return _CompositeCurveCmd;
            }
        }

        /// <summary>
        /// Fillet adds entities, so undo and redo go through UnEntity and ReEntity.
        /// </summary>
        public UndoRedoRelayCommand FilletCommand
        {
            get
            {
                if (null == _FilletCmd)
                {
                    _FilletCmd = new UndoRedoRelayCommand(p => OnFillet(p), p => UnEntity(p), ReEntity, CanFillet);
                }
                return _FilletCmd;
            }
        }
        /// <summary>
        /// A plain relay command, yet chamfer results still reach the undo history through the
        /// fillet listener that OnChamfer registers.
        /// </summary>
        public RelayCommand ChamferCommand
        {
            get
            {
                if (null == _ChamferCmd)
                {
                    _ChamferCmd = new RelayCommand(p => OnChamfer(p), p => CanChamfer(p));
                }
                return _ChamferCmd;
            }
        }
        /// <summary>
        /// Receives edited fillet radius text; see OnFilletTextChange for the parameter shape it
        /// expects.
        /// </summary>
        public RelayCommand FilletTextChangedCommand
        {
            get
            {
                if (null == _FilletTextChangedCmd)
                {
                    _FilletTextChangedCmd = new RelayCommand(p => OnFilletTextChange(p), p => CanFilletTextChange(p));
                }
                return _FilletTextChangedCmd;
            }
        }

        /// <summary>
        /// Not undoable as a command; it opens the tangent options dialog before entering tangents
        /// mode.
        /// </summary>
        public RelayCommand TangentsCommand
        {
            get
            {
                if (null == _TangentsCmd)
                {
                    _TangentsCmd = new RelayCommand(p => OnTangents(p), p => CanTangents(p));
                }
                return _TangentsCmd;
            }
        }

        /// <summary>
        /// Explodes in a single pass over the current selection, with no undo pair.
        /// </summary>
        public RelayCommand ExplodeCommand
        {
            get
            {
                if (null == _ExplodeCmd)
                {
                    _ExplodeCmd = new RelayCommand(p => OnExplode(p), p => CanExplode(p));
                }
                return _ExplodeCmd;
            }
        }

        /// <summary>
        /// Execute does nothing: this command exists only so coordinate edits reported by the
        /// entities view-model can be undone and redone with UnEdit and ReEdit. It can always
        /// execute.
        /// </summary>
        private UndoRedoRelayCommand CoordEditCommand
        {
            get
            {
                if (null == _CoordEditCmd)
                {
                    _CoordEditCmd = new UndoRedoRelayCommand(p => { }, p => UnEdit(p), ReEdit, p => true);
                }
                return _CoordEditCmd;
            }
        }

        #endregion

        #region Commands Action & CanExecute

        /// <summary>
        /// Needs both the control set by Initialize and at least one selected entity.
        /// </summary>
        private bool CanMove(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected();
        }

        /// <summary>
        /// The selection is read before OnPreEditCommand switches selection off, then handed back
        /// to the control with SetSelectEntities so the move works on that list.
        /// </summary>
        private void OnMove(object parameter)
        {
            List<Entity> selected = _CAD2DMV.Entities.Where(g => g.Selected).ToList();

            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Translate selected entities on XY plane." + Environment.NewLine;
            var statusBar = new StatusBarData("Move",
                                              statusText,
                                              "Base Point:",
                                              "0 0",
                                              LORRAVIA.Unit.UnitType.LENGTH,
                                              OnCoordEntry,
                                              null);
            // OnCoordEntry receives what the user types for this prompt and accepts points only.
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetSelectEntities(selected);
            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.MOVE);
            _CAD2DMV.AddActionListener(OnMoveActivePointsCollectionChanged);
            // The edit listener captures MoveCommand, so every edit the entities view-model
            // reports during this action becomes an undo item whose undo and redo run UnEdit and
            // ReEdit.
            _EntitiesVM.AddEditEntityListener(OnEntitiesEdited(MoveCommand));
        }

        /// <summary>
        /// Follows the control's active-point list and advances the prompt: no points asks for the
        /// base point, one point asks for the end point, and higher counts leave the prompt as it
        /// is.
        /// </summary>
        private void OnMoveActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores notifications whose sender is not the point list itself.
            if (!(sender is IList<Point3D>)) return;
            IList<Point3D> pts = sender as IList<Point3D>;

            if (!pts.Any())
            {
                StatusBarData statusBar = new StatusBarData("Move",
                                                            "",
                                                            "Base Point:",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }

            if (pts.Count == 1)
            {
                StatusBarData statusBar = new StatusBarData("Move",
                                                            "",
                                                            "End Point:",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
            }
        }


        private bool CanRotate(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected();
        }

        private void OnRotate(object parameter)
        {
            // Captured before OnPreEditCommand for the same reason as in OnMove.
            List<Entity> selected = _CAD2DMV.Entities.Where(g => g.Selected).ToList();

            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Rotate selected entities on XY plane." + Environment.NewLine;
            var statusBar = new StatusBarData("Rotate",
                                              statusText,
                                              "Centre of Rotation:",
                                              "0 0",
                                              LORRAVIA.Unit.UnitType.LENGTH,
                                              OnCoordEntry,
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetSelectEntities(selected);
            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.ROTATE);
            _CAD2DMV.AddActionListener(OnRotateActivePointsCollectionChanged);
            _EntitiesVM.AddEditEntityListener(OnEntitiesEdited(RotateCommand));
        }

        /// <summary>
        /// Three-step prompt: the centre at zero points, the start point at one, then the rotation
        /// at two, where the entry handler also accepts a plain angle.
        /// </summary>
        private void OnRotateActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IList<Point3D>)) return;
            IList<Point3D> pts = sender as IList<Point3D>;

            if (!pts.Any())
            {
                StatusBarData statusBar = new StatusBarData("Rotate",
                                                            "",
                                                            "Centre of Rotation:",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }

            if (pts.Count == 1)
            {
                StatusBarData statusBar = new StatusBarData("Rotate",
                                                            "",
                                                            "Start Point:",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }

            // The rotation prompt gets a handler closed over this point list, so a typed angle can
            // be measured from the centre and start point already picked.
            if (pts.Count == 2)
            {
                StatusBarData statusBar = new StatusBarData("Rotate",
                                                            "",
                                                            "Rotation (Point or Angle (deg)):",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnRotateCoordOrDoubleEntry(pts),
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
            }
        }

        /// <summary>
        /// Returns a handler over the live point list. A typed point is added as is; a typed number
        /// is read as degrees and becomes a third point by rotating the unit centre-to-start
        /// direction about Z around the centre. Example: centre (0,0), start (10,0) and 90 give the
        /// point (0,1). Numbers are ignored unless exactly two points exist at the moment of entry.
        /// </summary>
        private EventHandler<RectangularNumericalData> OnRotateCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D())
                {
                    _CAD2DMV.AddActivePoint(d.GetPoint3D());
                }
                else if (d.CanDouble())
                {
                    if (pts.Count != 2) return;

                    double angle = d.GetDouble();
                    var c = pts[0];
                    var a = pts[1];
                    Vector2D ca = new Vector2D(c, a);
                    // Normalizing puts the resulting point one unit from the centre, so only its
                    // direction carries the angle.
                    ca.Normalize();
                    Vector2D b = (Vector2D)ca.Clone();
                    b.TransformBy(new Rotation(Utility.DegToRad(angle), Vector3D.AxisZ, c));
                    _CAD2DMV.AddActivePoint(c + new Vector3D(b.X, b.Y, 0));
                }
            };
        }

        /// <summary>
        /// Same preconditions as move and rotate.
        /// </summary>
        private bool CanScale(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected();
        }


        private void OnScale(object parameter)
        {
            List<Entity> selected = _CAD2DMV.Entities.Where(g => g.Selected).ToList();

            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Scale selected entities on XY plane." + Environment.NewLine;
            var statusBar = new StatusBarData("Scale",
                                              statusText,
                                              "Centre:",
                                              "0 0",
                                              LORRAVIA.Unit.UnitType.LENGTH,
                                              OnCoordEntry,
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetSelectEntities(selected);
            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.SCALE);
            _CAD2DMV.AddActionListener(OnScaleActivePointsCollectionChanged);
            _EntitiesVM.AddEditEntityListener(OnEntitiesEdited(ScaleCommand));
        }

        /// <summary>
        /// Centre at zero points, first reference point at one, then at two a scale entry that
        /// takes either a point or a distance.
        /// </summary>
        private void OnScaleActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IList<Point3D>))
                return;

            IList<Point3D> pts = sender as IList<Point3D>;

            if (!pts.Any())
            {
                StatusBarData statusBar = new StatusBarData("Scale",
                                                            "",
                                                            "Centre:",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }

            if (pts.Count == 1)
            {
                StatusBarData statusBar = new StatusBarData("Scale",
                                                            "",
                                                            "First Ref. Point:",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }

            if (pts.Count == 2)
            {
                StatusBarData statusBar = new StatusBarData("Scale",
                                                            "",
                                                            "Scale (Point or value):",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnScaleCoordOrDoubleEntry(pts),
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
            }
        }

        /// <summary>
        /// A typed number places the third point that many units beyond the second point, along the
        /// first-to-second direction. Example: first (0,0), second (2,0) and value 3 give (5,0); a
        /// negative value steps back toward the first point. Typed points are added directly.
        /// </summary>
        private EventHandler<RectangularNumericalData> OnScaleCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D())
                {
                    _CAD2DMV.AddActivePoint(d.GetPoint3D());
                }
                else if (d.CanDouble())
                {
                    if (pts.Count != 2) return;

                    double v_inc = d.GetDouble();

                    Point3D first = pts[0];
                    Point3D second = pts[1];
                    Vector3D norm_vec = new Vector3D(first, second);
                    norm_vec.Normalize();
                    Point3D v_mid = second.Clone() as Point3D;
                    v_mid += v_inc * norm_vec;
                    _CAD2DMV.AddActivePoint(v_mid);
                }
            };
        }

        /// <summary>
        /// Only the control is needed; the entity to offset is picked after the command starts.
        /// </summary>
        private bool CanOffset(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// No selection is captured, because the entity is picked in OFFSET mode. New entities are
        /// recorded through the collection-changed listener, so undo removes them with UnEntity.
        /// </summary>
        private void OnOffset(object parameter)
        {
            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Offset entities on XY plane." + Environment.NewLine;
            var statusBar = new StatusBarData("Offset",
                                              statusText,
                                              "Select entity",
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.OFFSET);
            _CAD2DMV.AddActionListener(OnOffsetActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(OffsetCommand));
        }

        /// <summary>
        /// Only the empty-list case is handled; it installs the offset prompt, whose handler works
        /// on the control's first active entity.
        /// </summary>
        private void OnOffsetActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IList<Point3D>))
                return;

            IList<Point3D> pts = sender as IList<Point3D>;

            if (!pts.Any())
            {
                StatusBarData statusBar = new StatusBarData("Offset",
                                                            "",
                                                            "Offset (Coord or value):",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnOffsetCoordOrDoubleEntry(pts),
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
            }
        }

        /// <summary>
        /// A typed number is turned into a pick point: the point at curve parameter 0.33 is moved
        /// along tangent × Z by that value. For a tangent along +X that normal is −Y, so p=(5,0)
        /// with 2 gives (5,−2), and negative values land on the other side. Nothing happens without
        /// an active entity or when it is not an ICurve.
        /// </summary>
        private EventHandler<RectangularNumericalData> OnOffsetCoordOrDoubleEntry(IList<Point3D> pts)
        {
            return (sender, d) =>
            {
                if (d.CanPoint3D())
                {
                    _CAD2DMV.AddActivePoint(d.GetPoint3D());
                }
                else if (d.CanDouble())
                {
                    if (!_CAD2DMV.ActiveEntities.Any()) return;

                    var enty = _CAD2DMV.ActiveEntities.First();

                    if (enty != null && enty is ICurve)
                    {
                        double offsetValue = d.GetDouble();

                        var icurve = enty as ICurve;
                        Point3D p = icurve.PointAt(0.33);
                        Vector3D n = Vector3D.Cross(icurve.TangentAt(0.33),
                                                    Vector3D.AxisZ);
                        n.Normalize();
                        Point3D offsetPt = p.Clone() as Point3D;
                        offsetPt += offsetValue * n;
                        _CAD2DMV.AddActivePoint(offsetPt);
                    }
                }
            };
        }

        private bool CanTrim(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// Trim changes existing entities, so it uses the edit listener and the UnEdit/ReEdit pair;
        /// no active-point listener is added, since picking alone drives it.
        /// </summary>
        private void OnTrim(object parameter)
        {
            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Trim entity." + Environment.NewLine; ;
            var statusBar = new StatusBarData("Trim",
                                              statusText,
                                              "Select entities ... ",
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.TRIM);
            _EntitiesVM.AddEditEntityListener(OnEntitiesEdited(TrimCommand));
        }

        private bool CanExtend(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// Same flow as trim, in EXTEND mode.
        /// </summary>
        private void OnExtend(object parameter)
        {
            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Extend entity." + Environment.NewLine; ;
            var statusBar = new StatusBarData("Extend",
                                              statusText,
                                              "Select entities ... ",
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.EXTEND);
            _EntitiesVM.AddEditEntityListener(OnEntitiesEdited(ExtendCommand));
        }

        private bool CanMirror(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// Mirror adds mirrored copies, so like offset it records added entities through the
        /// collection listener.
        /// </summary>
        private void OnMirror(object parameter)
        {
            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Mirror entities on XY plane." + Environment.NewLine;
            var statusBar = new StatusBarData("Mirror",
                                              statusText,
                                              "Select entities ...",
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.MIRROR);
            _CAD2DMV.AddActionListener(OnMirrorActivePointsCollectionChanged);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(MirrorCommand));
        }

        /// <summary>
        /// Prompts for the two axis points; once the second point is in, the prompt is left
        /// unchanged.
        /// </summary>
        private void OnMirrorActivePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IList<Point3D>))
                return;

            IList<Point3D> pts = sender as IList<Point3D>;

            if (!pts.Any())
            {
                StatusBarData statusBar = new StatusBarData("Mirror",
                                                            "",
                                                            "Axis (Point 1):",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }

            if (pts.Count == 1)
            {
                StatusBarData statusBar = new StatusBarData("Mirror",
                                                            "",
                                                            "Axis (Point 2):",
                                                            "0 0",
                                                            LORRAVIA.Unit.UnitType.LENGTH,
                                                            OnCoordEntry,
                                                            null);
                _UpdateStatusBar?.Invoke(this, statusBar);
                return;
            }
        }

        /// <summary>
        /// Selection alone decides; AnyEntitiesSelected stays false until Initialize has supplied
        /// the entities view-model.
        /// </summary>
        private bool CanCompositeCurve(object parameter)
        {
            return AnyEntitiesSelected();
        }

        private void OnCompositeCurve(object parameter)
        {
            _CAD2DMV.CreateCompositeCurve();
        }

        private bool CanFillet(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// The control's filletRadius is set separately by OnFilletTextChange; entities added
        /// during the action are recorded through the collection listener.
        /// </summary>
        private void OnFillet(object parameter)
        {
            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Fillet entity." + Environment.NewLine; ;
            var statusBar = new StatusBarData("Fillet",
                                              statusText,
                                              "Select entities that touch ... ",
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.FILLET);
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(FilletCommand));
        }

        private bool CanChamfer(object parameter)
        {
            return _CAD2DMV != null;
        }

        private void OnChamfer(object parameter)
        {
            //Disable view entity selection to avoid changing selection while action in progress
            OnPreEditCommand();

            string statusText = "Chamfer entity." + Environment.NewLine; ;
            var statusBar = new StatusBarData("Chamfer",
                                              statusText,
                                              "Select entities ... ",
                                              null);
            _UpdateStatusBar?.Invoke(this, statusBar);

            _CAD2DMV.SetEditMode(CAD2DControl.EditMode.CHAMFER);
            // Additions made while chamfering are pushed under FilletCommand, so undo and redo go
            // through UnEntity and ReEntity.
            _EntitiesVM.AddCollectionChangedListener(OnEntitiesCollectionChanged(FilletCommand));
        }

        private bool CanFilletTextChange(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// Expects an object array whose second element is the radius text. Text that does not
        /// parse as a double in the current culture leaves filletRadius unchanged: "2.5" sets 2.5,
        /// while "abc" is ignored.
        /// </summary>
        private void OnFilletTextChange(object parameter)
        {
            var parms = (parameter as object[]);
            string value = parms[1] as string;

            if (_CAD2DMV == null) return;

            double val;
            if (double.TryParse(value, out val))
            {
                _CAD2DMV.filletRadius = val;
            }
        }

        private bool CanTangents(object parameter)
        {
            return _CAD2DMV != null;
        }

        /// <summary>
        /// Opens the tangent options modally. Only a true DialogResult copies the options to the
        /// control and enters TANGENTS mode, so cancelling leaves any running action untouched.
        /// </summary>
        private void OnTangents(object parameter)
        {
            TangentsWindow dialog = new TangentsWindow();
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                _CAD2DMV.lineTangents = dialog.LineTangents;
                _CAD2DMV.circleTangents = dialog.CircleTangents;
                _CAD2DMV.tangentsRadius = dialog.TangentRadius;
                _CAD2DMV.trimTangent = dialog.TrimTangents;
                _CAD2DMV.flipTangent = dialog.FlipTangents;

                OnPreEditCommand();
                _CAD2DMV.SetEditMode(CAD2DControl.EditMode.TANGENTS);
            }
        }

        /// <summary>
        /// A selection is required, because only selected entities are exploded.
        /// </summary>
        private bool CanExplode(object parameter)
        {
            return _CAD2DMV != null && AnyEntitiesSelected();
        }

        /// <summary>
        /// Walks entities from the end, so RemoveAt(i) never shifts the index of an entity not yet
        /// visited. The index taken from _CAD2DMV.Entities is applied to _EntitiesVM, so both must
        /// hold the entities in the same order. Block references and composite curves are replaced
        /// by their parts, and other grouped entities are ungrouped.
        /// </summary>
        private void OnExplode(object parameter)
        {
            for (int i = _CAD2DMV.Entities.Count - 1; i >= 0; i--)
            {
                var enty = _CAD2DMV.Entities[i];
                if (enty.Selected)
                {
                    if (enty is BlockReference)
                    {
                        _EntitiesVM.RemoveAt(i);

                        var br = (BlockReference)enty;

                        var createdEntities = _CAD2DMV.Entities.Explode(br, true, false);
                        _EntitiesVM.AddRange(createdEntities);
                    }
                    else if (enty is CompositeCurve)
                    {
                        _EntitiesVM.RemoveAt(i);
                        var cc = (CompositeCurve)enty;
                        _EntitiesVM.AddRange(cc.Explode(true));
                    }
                    else if (enty.GroupIndex > -1)
                    {
                        _CAD2DMV.RootBlock.Ungroup(enty.GroupIndex);
                    }
                }
            }
            // One redraw after the whole pass.
            _CAD2DMV.Invalidate();
        }
        #endregion

        #region EntityEdited
        /// <summary>
        /// Raised by the entities view-model after a coordinate edit. The event args become the
        /// undo/redo parameter, so undo swaps the edited entities back for the unedited ones.
        /// </summary>
        public void EditEntityCoordEditEvent(object sender, EditedEntitiesEventArg e)
        {
            AddUndoableCommand?.Invoke(this,
                                       new UndoRedoCommandItem(CoordEditCommand,
                                                               e));
        }
        #endregion

        #region Helper Funcs
        /// <summary>
        /// False before Initialize, while _EntitiesVM is still null.
        /// </summary>
        private bool AnyEntitiesSelected()
        {
            return _EntitiesVM != null && _EntitiesVM.NumberSelectedEntities > 0;
        }

        /// <summary>
        /// Handles the control's OnEditActionDone. Clearing both listener lists stops later entity
        /// changes from being recorded under this tool's command, and RestoreSelectionState brings
        /// back the selection cached in OnPreEditCommand. The control's string is passed on
        /// unchanged to OnEditDone.
        /// </summary>
        private void OnEditActionDone(object sender, string e)
        {
            //Editing done - clean up.
            _CAD2DMV.EndAction();

            _EntitiesVM.ClearCollectionChangedListeners();
            _EntitiesVM.ClearEditEntityListeners();

            _SelectVM.RestoreSelectionState();

            //Update Status Bar
            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
            OnEditDone?.Invoke(this, e);
        }

        /// <summary>
        /// Runs at the start of each interactive tool. EndAction and the two clear calls drop the
        /// previous tool's action and handlers, so its listeners cannot record this tool's edits.
        /// The selection state is cached before selection is switched off, which is what lets
        /// OnEditActionDone restore it.
        /// </summary>
        private void OnPreEditCommand()
        {
            _CAD2DMV.EndAction();
            _EntitiesVM.ClearCollectionChangedListeners();
            _EntitiesVM.ClearEditEntityListeners();
            _SelectVM.CacheSelectionState();
            _SelectVM.SetTempSelectionState(false);
            _CAD2DMV.SetOperationMode2D(CAD2DControl.OperationMode2D.EDIT);

            OnPreEditAction?.Invoke(this, null);
        }

        /// <summary>
        /// Undo for edit-type commands removes the edited entities and puts the unedited originals
        /// back. A parameter of any other type shows an error box and changes nothing.
        /// </summary>
        private void UnEdit(object parameter)
        {
            if (!(parameter is EditedEntitiesEventArg))
            {
                DXMessageBox.Show("UnEdit: ", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            EditedEntitiesEventArg e = parameter as EditedEntitiesEventArg;
            _EntitiesVM.RemoveRange(e.Edited, false);
            _EntitiesVM.AddRange(e.UnEdited);
            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Redo reverses UnEdit: it removes the unedited originals and re-adds the edited versions.
        /// </summary>
        private void ReEdit(object parameter)
        {
            if (!(parameter is EditedEntitiesEventArg))
            {
                DXMessageBox.Show("ReEdit", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            EditedEntitiesEventArg e = parameter as EditedEntitiesEventArg;
            _EntitiesVM.RemoveRange(e.UnEdited, false);
            _EntitiesVM.AddRange(e.Edited);
            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Undo for commands that create entities removes the created list. Anything other than an
        /// entity sequence shows an error and does nothing.
        /// </summary>
        private void UnEntity(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Undo: ", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _EntitiesVM.RemoveRange(parameter as IEnumerable<Entity>, false);
            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Redo re-adds the created entities and then calls RedoDone. The collection-changed
        /// handler skips recording while IsRedoAction is set, which keeps this re-add out of the
        /// undo history.
        /// </summary>
        private void ReEntity(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Redo", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _EntitiesVM.AddRange(parameter as IEnumerable<Entity>, true);
            _EntitiesVM.RedoDone();

            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Default entry handler: only point entries become active points, while a plain number or
        /// a null entry is ignored.
        /// </summary>
        private void OnCoordEntry(object sender, RectangularNumericalData d)
        {
            if (d is null) return;
            if (d.CanPoint3D())
            {
                _CAD2DMV.AddActivePoint(d.GetPoint3D());
            }
        }

        /// <summary>
        /// Builds an edit listener bound to one command. Only non-null events with at least one
        /// edited-to-unedited pair are pushed, so an action that changed nothing leaves no empty
        /// undo entry.
        /// </summary>
        private EventHandler<EditedEntitiesEventArg> OnEntitiesEdited(UndoRedoRelayCommand cmd)
        {
            return (sender, e) =>
            {
                if (!(e is null) &&
                    e.Edited2Unedited.Any())
                {
                    AddUndoableCommand?.Invoke(this,
                                              new UndoRedoCommandItem(cmd,
                                                                      e));
                }
            };
        }

        /// <summary>
        /// Builds a collection listener bound to one command. On Add, the new entities are selected
        /// and gathered; if an item is itself an entity sequence, the gathered list is replaced by
        /// that sequence. The list becomes the undo parameter that UnEntity and ReEntity later
        /// receive.
        /// </summary>
        private NotifyCollectionChangedEventHandler OnEntitiesCollectionChanged(UndoRedoRelayCommand cmd)
        {
            return new NotifyCollectionChangedEventHandler((sender, e) =>
            {
                // Changes raised while the entities view-model is redoing are not recorded, or
                // each redo would push a duplicate entry.
                bool isUndoing = (sender is EntitiesViewModel) && (sender as EntitiesViewModel).IsRedoAction;

                // Cleared for every change, Add or not, so afterwards only the newest entities are
                // selected.
                _CAD2DMV.Entities.ClearSelection();

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            List<Entity> createdEntities = new List<Entity>(e.NewItems.Count);
                            foreach (var i in e.NewItems)
                            {
                                if (i is Entity)
                                {
                                    createdEntities.Add(i as Entity);
                                    (i as Entity).Selected = true;
                                }
                                else if (i is IEnumerable<Entity>)
                                {
                                    createdEntities = (i as IEnumerable<Entity>).ToList();
                                }
                            }

                            if (!isUndoing)
                                AddUndoableCommand?.Invoke(this,
                                                           new UndoRedoCommandItem(cmd,
                                                                                   createdEntities));
                        }
                        break;
                }
            });
        }

        private List<Tuple<Entity, int>> GetSelectedEntities()
        {
            return _CAD2DMV.Entities
                           .Select((e, i) => new { e, i })
                           .Where(g => g.e.Selected)
                           .Select(g => Tuple.Create(g.e, g.i))
                           .ToList();
        }

        #endregion
    }
}
