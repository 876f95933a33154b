/*
 * Acts as the view model behind a 2D CAD control for a tunnel design, turning drawing, editing,
 * deleting, importing and region or sub-curve picking into change events keyed by a VMType
 * description. The base-class tool events arrive at OnDoneEvent, OnEndEvent, OnDeleteDone,
 * OnEditDone and OnFileIOImportDone. These dispatch on _SelectedVM to the profile, path, materials
 * or BCS handlers, which then branch on _ToolContext. DoToolContext sets _ToolContext and, when
 * entering drawing contexts, snapshots existing entities and the continuous-draw flag, which the
 * done and end handlers use to isolate new geometry and restore state. Initialize must run first
 * because it stores the control and wires every handler, and InitializeModelData supplies the undo
 * stack that many handlers clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using static CADModelSpace2D.CAD2DControl;
using static CADModelSpace.CADControl;
using CADModelSpace;
using CADModelSpace2D;

using LORRAVIA;


using Tooler;
using Tooler.Utils;
using TunnelProfilerModel;

using Environment = System.Environment;

namespace TDModelSpace2D
{
    /// <summary>
    /// Works through base-class members such as _CAD2DMV, _UndoRedoer, EntitiesVM, LayersVM,
    /// DrawVM, EditVM, EndCommand and RaisePropertyChanged; Initialize subscribes the private
    /// handlers below to their events, so none of the handlers fire before that call.
    /// </summary>
    public class TD2DViewModel : CAD2DViewModel
    {
        #region Local Definition
        /// <summary>
        /// Entities that were moved next to the outer contour because they were placed too far
        /// away; every OnEndEvent removes them from EntitiesVM and empties this list through
        /// ClearTransientEntities.
        /// </summary>
        List<Entity> _TransientEntities = new List<Entity>();

        //BCS
        SelectedItemsArgs _BCSSelection;


        /// <summary>
        /// DrawVM.IsContinuousDraw as it was when DRAW_OUTER, DRAW_PATH or DRAW_PATH_PT began; the
        /// done, end, import and tunnel-shape handlers write it back when they finish a session.
        /// </summary>
        bool _BakContinuousDrawState;
        /// <summary>
        /// Baseline of entities that existed before a drawing session: outer and top-heading curves
        /// for DRAW_OUTER, the path layer for DRAW_PATH and EDIT_PATH. Handlers use Except against
        /// it to find what was newly drawn; it stays null until one of those contexts is entered.
        /// </summary>
        IList<Entity> _BakDrawEntities;
        /// <summary>
        /// Plane detected when an outer contour is imported; TryImportInnerCurves maps later inner
        /// curves to XY using its origin, and the OuterPlane property falls back to Plane.XY while
        /// it is null. The outer bounding box below is filled lazily by UpdateOuterBoundingBox and
        /// read by AreEntitiesOK.
        /// </summary>
        Plane _OuterPlane;
        (Point3D, Point3D) _OuterBox2D;
        /// <summary>
        /// One-shot flag set by OnTunnelDesignChanged when the loaded design has no entities; the
        /// next DoToolContext(DRAW_OUTER) starts the polyline tool and resets it.
        /// </summary>
        bool _EnablePolyLineDrawTool;

        /// <summary>
        /// Maps an entity's EntityData string to every entity carrying that id, so several entities
        /// can share one id; AddEntities fills it, RemoveEntities drops a whole id, and
        /// SetSequenceVM uses it to select entities by id.
        /// </summary>
        Dictionary<string, HashSet<Entity>> _eIDToEntity = new Dictionary<string, HashSet<Entity>>();

        /// <summary>
        /// Help text appended to every outer-contour import failure message in TryImportOuterCurve.
        /// </summary>
        string ImportOuterHelpMsg = $"Import: Outer Contour Mode{Environment.NewLine}{Environment.NewLine}" +
            $"    Each tunnel design allows only one outer contour to be defined.{Environment.NewLine}" +
            $"    Please only have one non-manifold closed planar contour in  {Environment.NewLine}" +
            $"    the selected .dxf/.dwg.{Environment.NewLine}" +
            $"{Environment.NewLine}" +
            $"RS2 generated .dxf/dwg{Environment.NewLine}" +
            $"{Environment.NewLine}" +
            $"    Please only have one excavation boundary defined in the RS2 model.{Environment.NewLine}" +
            $"    The RS2 excavation boundary will be used as the tunnel's outer contour.{Environment.NewLine}" +
            $"{Environment.NewLine}" +
            $"    To import geometry from RS2, in RS2{Environment.NewLine}" +
            $"       (1) Select File > Export{Environment.NewLine}" +
            $"       (2) Select 'Excavation', 'Stage' and/or 'Material' boundaries only{Environment.NewLine}" +
            $"       (3) Save the .dxf/.dwg{Environment.NewLine}" +
            $"{Environment.NewLine}" +
            $"    In Tunnel Designer, use the (2D) I/O > Import tool{Environment.NewLine}" +
            $"    to import the .dxf/.dwg.{Environment.NewLine}" +
            $"{Environment.NewLine}" +
            $"    If you have more than one tunnel in your RS2 model, we suggest {Environment.NewLine}" +
            $"    creating separate RS2 models for each tunnel and import each{Environment.NewLine}" +
            $"    tunnel into its own separate tunnel design.{Environment.NewLine}";
        #endregion

        #region Selection

        /// <summary>
        /// Entities that were selectable before EnablePathSelection or EnableRegionSelection
        /// switched selection off; RestoreSelectionState makes each of them selectable again.
        /// </summary>
        IList<Entity> _SelectedBak = new List<Entity>();
        /// <summary>
        /// Entities made selectable only for BCS picking; RestoreSelectionState turns them off
        /// before restoring _SelectedBak, so an entity listed in both ends up selectable.
        /// </summary>
        IList<Entity> _SelectedTmp = new List<Entity>();
        #endregion
        #region Draw, Edit, Delete end and done events handling

        /// <summary>
        /// Current tool context; DoToolContext is the only place it changes, and the handlers
        /// branch on it to decide which validation and cleanup to run.
        /// </summary>
        ToolContext _ToolContext { get; set; } = ToolContext.PROFILE;
        /// <summary>
        /// Section the user is working in, set by SetSequenceVM; OnDoneEvent, OnEndEvent,
        /// OnDeleteDone, OnEditDone and OnFileIOImportDone dispatch on it.
        /// </summary>
        VMType _SelectedVM = VMType.AUX;

        #region Done, End   

        /// <summary>
        /// Publishes BCS picks under the BCS_FACE key when that section is active and under
        /// BCS_SIDE otherwise. rargs holds the entities that were selected when OnDoneEvent fired.
        /// The side and face branches finish the pick and clear _BCSSelection. The first offset
        /// step publishes ACTIVE and keeps the selection so the second step can append a point.
        /// </summary>
        private void OnBCSDoneEvent(object sender, object e, IList<Entity> rargs)
        {
            string descr = _SelectedVM == VMType.BCS_FACE ? VMType.BCS_FACE.GetDescription() : VMType.BCS_SIDE.GetDescription();
            // Side selection was stored earlier by OnPathSelectionDone; if no sub-curves were
            // picked, _BCSSelection is still null here and that null is what gets published.
            if (_ToolContext == ToolContext.DO_BCS_SIDE)
            {
                _CAD2DMV.SetOperationMode2D(OperationMode2D.NONE);
                _CAD2DMV.SetOperationMode(CADControl.OperationMode.IDLE);

                InvokeUpdateStatusBar(this, StatusBarData.Idle);
                RestoreSelectionState();

                RaisePropertyChanged(descr, _BCSSelection);
                _BCSSelection = null;

                return;
            }

            if (_ToolContext == ToolContext.DO_BCS_FACE)
            {
                _CAD2DMV.SetOperationMode2D(OperationMode2D.NONE);
                _CAD2DMV.SetOperationMode(CADControl.OperationMode.IDLE);

                InvokeUpdateStatusBar(this, StatusBarData.Idle);
                RestoreSelectionState();

                // Face selection is built from the captured selected entities rather than from
                // _BCSSelection, then cleared after publishing.
                _BCSSelection = new SelectedItemsArgs(MSAction.DONE, rargs);
                RaisePropertyChanged(descr, _BCSSelection);
                _BCSSelection = null;
                return;
            }

            if (_ToolContext == ToolContext.DO_BCS_FACE_OFFSET1)
            {
                _CAD2DMV.SetOperationMode2D(OperationMode2D.NONE);
                _CAD2DMV.SetOperationMode(CADControl.OperationMode.IDLE);

                InvokeUpdateStatusBar(this, StatusBarData.Idle);
                RestoreSelectionState();

                // The selection is deliberately left in _BCSSelection with action ACTIVE;
                // OnBCSEndEvent also keeps it in this context, so DO_BCS_FACE_OFFSET2 can add the
                // offset point to the same object.
                _BCSSelection = new SelectedItemsArgs(MSAction.ACTIVE, rargs);
                RaisePropertyChanged(descr, _BCSSelection);
                return;
            }

            // Second offset step relies on _BCSSelection left by DO_BCS_FACE_OFFSET1 and on
            // DoToolContext having started the point command. If the last model entity is a Point,
            // its location is copied in and the action becomes DONE. For example, a point drawn at
            // (2, 3, 0) appends (2, 3, 0). Otherwise the action becomes CANCEL.
            if (_ToolContext == ToolContext.DO_BCS_FACE_OFFSET2)
            {
                if (_CAD2DMV.Entities.Any() && _CAD2DMV.Entities.Last() is devDept.Eyeshot.Entities.Point)
                {
                    var p = _CAD2DMV.Entities.Last() as devDept.Eyeshot.Entities.Point;
                    Point3D location = new Point3D(p.StartPoint.X, p.StartPoint.Y, p.StartPoint.Z);

                    _BCSSelection.Items.Add(location);
                    _BCSSelection.Action = MSAction.DONE;
                }
                else
                {
                    _BCSSelection.Action = MSAction.CANCEL;
                }

                _CAD2DMV.SetOperationMode2D(OperationMode2D.NONE);
                _CAD2DMV.SetOperationMode(CADControl.OperationMode.IDLE);

                InvokeUpdateStatusBar(this, StatusBarData.Idle);

                RaisePropertyChanged(descr, _BCSSelection);

            }

        }

        /// <summary>
        /// Cancel path for BCS tools: the pending selection is dropped except in
        /// DO_BCS_FACE_OFFSET1, selection flags are restored, and a CANCEL is always raised under
        /// the chosen key.
        /// </summary>
        void OnBCSEndEvent(object sender, object e)
        {
            if (_ToolContext != ToolContext.DO_BCS_FACE_OFFSET1)
            {
                _BCSSelection = null;
            }

            RestoreSelectionState();

            //NOTE - Due to multiple VM for in BCS VM, both BCS_FACE and BCS_SIDE can be selected at a time in the ProjectViewModel
            //Only the correct BCS VM will respond to appropriate OnBCSEndEvent. The additional event to the incorrect BCS VM
            //is subsequently handled here.
            string descr = _SelectedVM == VMType.BCS_FACE ? VMType.BCS_FACE.GetDescription() : VMType.BCS_SIDE.GetDescription();
            RaisePropertyChanged(descr, new SelectedItemsArgs(MSAction.CANCEL));
        }

        void OnBCSDeleteDone(object sender, EventArgs e)
        {
        }

        void OnBCSEditDone(object sender, object e)
        {
        }

        /// <summary>
        /// Receives the sub-curves picked by the selection command started in EnablePathSelection
        /// and holds them as a DONE selection until OnBCSDoneEvent publishes it for DO_BCS_SIDE.
        /// </summary>
        void OnPathSelectionDone(object sender, List<SubICurve> cargs)
        {
            _BCSSelection = new SelectedItemsArgs(MSAction.DONE, cargs);
        }

        /// <summary>
        /// Finishes path drawing by merging everything on the path layer, old and new pieces
        /// together, into one open manifold curve. On success the merged curve replaces the pieces,
        /// takes the style of the first piece, and is published as DONE before the command ends. On
        /// failure a message is shown and the command is ended.
        /// </summary>
        void OnPathDoneEvent(object sender, object e)
        {
            if (_ToolContext == ToolContext.DRAW_PATH ||
                _ToolContext == ToolContext.EDIT_PATH)
            {
                // When the path layer is empty nothing is published and the command is not ended
                // here.
                var gs = LayersVM.GetEntitiesInLayer(LayerType.PATH.GetDescription());
                if (gs.Any())
                {
                    bool isOK = AuxICurve.CanFormSingleOpenManifoldCurve(gs, out ICurve icurve);

                    PathChangedEventArgs cargs = new PathChangedEventArgs()
                    {
                        Action = isOK ? MSAction.DONE : MSAction.CANCEL,
                        Items = !isOK ? new List<Entity>() : new List<Entity>() { icurve as Entity }
                    };

                    if (isOK)
                    {
                        (icurve as Entity).LayerName = LayerType.PATH.GetDescription();
                        (icurve as Entity).Color = gs.First().Color;
                        (icurve as Entity).ColorMethod = gs.First().ColorMethod;

                        (icurve as Entity).LineWeight = gs.First().LineWeight;
                        (icurve as Entity).LineWeightMethod = gs.First().LineWeightMethod;

                        // The layer contents and the snapshot are both removed so that no original
                        // piece remains next to the merged curve that is added next.
                        EntitiesVM.RemoveRange(gs);
                        EntitiesVM.RemoveRange(_BakDrawEntities);

                        EntitiesVM.Add(icurve as Entity);

                        // Undo entries refer to the pieces that were just removed, so the history
                        // is cleared along with the snapshot.
                        _UndoRedoer.Clear();
                        _BakDrawEntities.Clear();
                        DrawVM.IsContinuousDraw = _BakContinuousDrawState;

                        // The DONE result is raised before EndCommand runs, so listeners see the
                        // merged path before end processing starts.
                        RaisePropertyChanged(VMType.PATH.GetDescription(), cargs);
                        EndCommand.Execute(this);
                        return;
                    }

                    //Path entity not created. Continue;
                    DevExpress.Xpf.Core.DXMessageBox.Show("The path curves do not form a non-branching, non-self-intersecting open curve. Please Edit.",
                        "Single Open Path Required", MessageBoxButton.OK, MessageBoxImage.Information);

                    EndCommand.Execute(this);
                }
            }
        }

        /// <summary>
        /// Cancels a path session. In DRAW_PATH only entities missing from the snapshot are
        /// removed, so a path that existed before the session survives. In every context a CANCEL
        /// is raised.
        /// </summary>
        void OnPathEndEvent(object sender, object e)
        {
            PathChangedEventArgs cargs = new PathChangedEventArgs() { Action = MSAction.CANCEL };

            if (_ToolContext == ToolContext.DRAW_PATH)
            {
                var newPathEntities = LayersVM
                    .GetEntitiesInLayer(LayerType.PATH.GetDescription())
                    .Except(_BakDrawEntities)
                    .ToList();

                EntitiesVM.RemoveRange(newPathEntities);
                _UndoRedoer.Clear();
                _BakDrawEntities.Clear();
                DrawVM.IsContinuousDraw = _BakContinuousDrawState;
            }

            RaisePropertyChanged(VMType.PATH.GetDescription(), cargs);
        }

        /// <summary>
        /// Partial deletions raise nothing; DELETE_ALL is raised only once no entity on the path
        /// layer remains.
        /// </summary>
        void OnPathDeleteDone(object sender, EventArgs e)
        {
            //If there are any path entities remain, do nothing. 
            if (GetPathEntities().Any())
            {
                return;
            }

            //If there are no path entities remain, remove all path
            PathChangedEventArgs cargs = new PathChangedEventArgs() { Action = MSAction.DELETE_ALL };
            RaisePropertyChanged(VMType.PATH.GetDescription(), cargs);
        }

        /// <summary>
        /// Same merge as OnPathDoneEvent but reports EDIT and does not end the command on success;
        /// OnEditDone executes EndCommand after this returns.
        /// </summary>
        void OnPathEditDone(object sender, object e)
        {
            if (_ToolContext == ToolContext.DRAW_PATH ||
                _ToolContext == ToolContext.EDIT_PATH)
            {
                var gs = LayersVM.GetEntitiesInLayer(LayerType.PATH.GetDescription());
                if (gs.Any())
                {
                    bool isOK = AuxICurve.CanFormSingleOpenManifoldCurve(gs, out ICurve icurve);
                    PathChangedEventArgs cargs = new PathChangedEventArgs()
                    {
                        Action = isOK ? MSAction.EDIT : MSAction.CANCEL,
                        Items = !isOK ? new List<Entity>() : new List<Entity>() { icurve as Entity }
                    };

                    if (isOK)
                    {
                        (icurve as Entity).LayerName = LayerType.PATH.GetDescription();
                        (icurve as Entity).Color = gs.First().Color;
                        (icurve as Entity).ColorMethod = gs.First().ColorMethod;

                        (icurve as Entity).LineWeight = gs.First().LineWeight;
                        (icurve as Entity).LineWeightMethod = gs.First().LineWeightMethod;

                        EntitiesVM.RemoveRange(gs);
                        EntitiesVM.RemoveRange(_BakDrawEntities);

                        EntitiesVM.Add(icurve as Entity);

                        _UndoRedoer.Clear();
                        _BakDrawEntities.Clear();
                        DrawVM.IsContinuousDraw = _BakContinuousDrawState;

                        RaisePropertyChanged(VMType.PATH.GetDescription(), cargs);
                        return;
                    }

                    //Path entity not created. Continue;
                    DevExpress.Xpf.Core.DXMessageBox.Show("The path curves do not form a non-branching, non-self-intersecting open curve. Please Edit.",
                        "Single Open Path Required", MessageBoxButton.OK, MessageBoxImage.Information);

                    EndCommand.Execute(this);
                }
            }
        }

        /// <summary>
        /// Imports a path only in DRAW_PATH. The file must yield exactly one candidate open curve.
        /// For example, a file with two open polylines gives a count of 2 and a CANCEL. The
        /// candidate must map to XY, where a null result is treated as non-planar. In other
        /// contexts nothing is raised, and OnFileIOImportDone still ends the command.
        /// </summary>
        void OnPathImportDone(object sender, IList<Entity> entities_in_files)
        {
            if (_ToolContext == ToolContext.DRAW_PATH)
            {
                var cs = AuxIO.GetPossiblePathCurve(entities_in_files);

                if (!cs.Any())
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("There doesn't appear to be a single open contour to import", "No Path to import.", MessageBoxButton.OK, MessageBoxImage.Information);
                    PathChangedEventArgs cargsA = new PathChangedEventArgs() { Action = MSAction.CANCEL, Items = new List<Entity>() { } };
                    RaisePropertyChanged(VMType.PATH.GetDescription(), cargsA);
                    return;
                }

                if (cs.Count() > 1)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("There appears to be more than one possible path in the file. Only one path is expected", "Can not determine path to import.", MessageBoxButton.OK, MessageBoxImage.Information);
                    PathChangedEventArgs cargsB = new PathChangedEventArgs() { Action = MSAction.CANCEL, Items = new List<Entity>() { } };
                    RaisePropertyChanged(VMType.PATH.GetDescription(), cargsB);
                    return;
                }

                // ToXY returning null is the only planarity test used for paths.
                ICurve rscurve = cs.First().ToXY();
                if (rscurve == null)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("The path does not appear to be planar", "Can not import path", MessageBoxButton.OK, MessageBoxImage.Information);
                    PathChangedEventArgs cargsC = new PathChangedEventArgs() { Action = MSAction.CANCEL, Items = new List<Entity>() { } };
                    RaisePropertyChanged(VMType.PATH.GetDescription(), cargsC);
                    return;
                }

                Entity ee = rscurve as Entity;
                var cargs = new PathChangedEventArgs() { Action = MSAction.DONE, Items = new List<Entity>() { ee } };

                var name = LayerType.PATH.GetDescription();
                // The layer is ensured before the entity is assigned to it and added to the model.
                LayersVM.TryAddLayer(name, Colors.Black);
                ee.LayerName = name;

                EntitiesVM.Add(ee);
                RaisePropertyChanged(VMType.PATH.GetDescription(), cargs);

            }
        }

        /// <summary>
        /// Reads the control's entity collection directly rather than LayersVM and keeps only
        /// entities whose layer name equals the path layer description.
        /// </summary>
        IList<Entity> GetPathEntities()
        {
            List<Entity> es = new List<Entity>();
            foreach (Entity e in _CAD2DMV.Entities)
            {
                if (e.LayerName == LayerType.PATH.GetDescription())
                {
                    es.Add(e);
                }
            }

            return es;
        }

        /// <summary>
        /// Completes profile drawing. In DRAW_OUTER, the newly drawn outer pieces must form one
        /// closed manifold curve, which then replaces them. Otherwise an error is shown and
        /// OnEndEvent runs, which removes the new pieces and publishes CANCEL. DRAW_PATH_PT reports
        /// the last AUX point. Every other context reports all profile entities as DONE.
        /// </summary>
        void OnProfileDoneEvent(object sender, object e)
        {
            if (_ToolContext == ToolContext.DRAW_OUTER)
            {
                // Excluding the snapshot keeps an existing outer or top-heading curve out of the
                // merge, so only curves drawn in this session are checked for closure.
                var gs = LayersVM
                    .GetEntitiesInLayer(LayerType.OUTER_CURVES.GetDescription())
                    .Except(_BakDrawEntities)
                    .ToList();

                if (gs.Any())
                {
                    // If no new outer entity exists, gs is empty and nothing is published or
                    // ended.
                    bool isOK = AuxICurve.CanFormSingleClosedManifoldCurve(gs, out ICurve icurve);
                    ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                    {
                        Action = isOK ? MSAction.DONE : MSAction.CANCEL,
                        Items = !isOK ? new List<Entity>() : new List<Entity>() { icurve as Entity },
                        IsOuterContour = true
                    };

                    if (isOK)
                    {
                        // A merged curve that is not an Entity falls through to the error message
                        // and the end handling below.
                        if (icurve is Entity)
                        {
                            (icurve as Entity).LayerName = LayerType.OUTER_CURVES.GetDescription();
                            (icurve as Entity).Color = gs.First().Color;
                            (icurve as Entity).ColorMethod = gs.First().ColorMethod;

                            (icurve as Entity).LineWeight = gs.First().LineWeight;
                            (icurve as Entity).LineWeightMethod = gs.First().LineWeightMethod;

                            EntitiesVM.RemoveRange(gs);
                            EntitiesVM.RemoveRange(_BakDrawEntities);

                            EntitiesVM.Add(icurve as Entity);

                            _UndoRedoer.Clear();
                            _BakDrawEntities.Clear();

                            DrawVM.IsContinuousDraw = _BakContinuousDrawState;

                            RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                            EndCommand.Execute(this);

                            // The outer-contour hint is removed and the view refitted once the
                            // outer exists; OnProfileEndEvent and the import and tunnel-shape
                            // handlers do the same.
                            _CAD2DMV.AuxHint = null;
                            _CAD2DMV.ZoomFit();

                            return;
                        }
                    }

                    //Contours not created.
                    DevExpress.Xpf.Core.DXMessageBox.Show("Drawn curves do not form a single closed non-manifold curve.",
                        "Outer Curve Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                    //Continue like for end event. If(!IsOuterCurveDefined), clear the curve created else remove all newly drawn curves
                    OnEndEvent(sender, e);
                }
            }
            else
            {
                // DRAW_PATH_PT takes the last Point on the AUX layer in layer order, so an earlier
                // point on that layer is used if nothing new was drawn. Continuous draw is
                // restored from the value saved when DoToolContext switched it off.
                if (_ToolContext == ToolContext.DRAW_PATH_PT)
                {
                    var cargs = new ProfileChangedEventArgs();
                    var pts = LayersVM
                        .GetEntitiesInLayer(LayerType.AUX.GetDescription())
                        .Where(g => g is devDept.Eyeshot.Entities.Point);

                    if (pts.Any())
                    {
                        cargs.Action = MSAction.DONE;
                        cargs.Items = new List<Entity>() { pts.Last() };
                    }
                    else
                    {
                        cargs.Action = MSAction.CANCEL;
                        cargs.Items = new List<Entity>();
                    }

                    DrawVM.IsContinuousDraw = _BakContinuousDrawState;
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                }
                else
                {
                    // In PROFILE and other contexts the whole current set of outer, top-heading
                    // and inner curves is reported, not just the changed entities.
                    ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                    {
                        Action = MSAction.DONE,
                        Items = GetProfileEntities()
                    };
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                }
            }
        }

        /// <summary>
        /// Ending a profile session defaults to CANCEL with no items. In DRAW_OUTER the newly drawn
        /// outer pieces are removed and the undo history, snapshot, continuous-draw flag and hint
        /// are reset. In DRAW_PATH_PT a point that already exists is still reported as DONE, so
        /// ending the point tool after picking counts as success.
        /// </summary>
        void OnProfileEndEvent(object sender, object e)
        {
            ProfileChangedEventArgs cargs = new ProfileChangedEventArgs() { Action = MSAction.CANCEL, Items = new List<Entity>() };
            if (_ToolContext == ToolContext.DRAW_OUTER)
            {
                cargs.IsOuterContour = true;

                var ees = LayersVM
                    .GetEntitiesInLayer(LayerType.OUTER_CURVES.GetDescription())
                    .Except(_BakDrawEntities)
                    .ToList();

                EntitiesVM.RemoveRange(ees);
                _UndoRedoer.Clear();
                _BakDrawEntities.Clear();
                DrawVM.IsContinuousDraw = _BakContinuousDrawState;
                _CAD2DMV.AuxHint = null;

                _CAD2DMV.ZoomFit();
            }
            else if (_ToolContext == ToolContext.DRAW_PATH_PT)
            {
                var pts = LayersVM
                .GetEntitiesInLayer(LayerType.AUX.GetDescription())
                .Where(g => g is devDept.Eyeshot.Entities.Point);

                if (pts.Any())
                {

                    cargs.Action = MSAction.DONE;
                    cargs.Items = new List<Entity>() { pts.Last() };
                }
                else
                {
                    cargs.Action = MSAction.CANCEL;
                    cargs.Items = new List<Entity>();
                }

                DrawVM.IsContinuousDraw = _BakContinuousDrawState;
            }

            RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
        }

        /// <summary>
        /// Entities with Selectable set are taken as remaining profile geometry, because reference
        /// clones made by SetReferenceLineStyle are not selectable. With nothing selectable left
        /// the user confirms deleting the whole design, and Yes gives DELETE_ALL while No gives
        /// NONE. With curves left but no selectable outer, the deletion is refused with NONE.
        /// Otherwise DELETE carries the remaining profile entities.
        /// </summary>
        void OnProfileDeleteDone(object sender, EventArgs e)
        {
            if (!_CAD2DMV.Entities.Any(g => g.Selectable == true))
            {
                //Delete all contours
                var res = DevExpress.Xpf.Core.DXMessageBox.Show("Deleting all profile curves deletes the entire tunnel design. Do you want to continue?",
                   "Delete tunnel design?", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (res == MessageBoxResult.Yes)
                {
                    ProfileChangedEventArgs cargs = new ProfileChangedEventArgs() { Action = MSAction.DELETE_ALL };
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                    _UndoRedoer.Clear();
                    return;
                }

                ProfileChangedEventArgs cargsA = new ProfileChangedEventArgs() { Action = MSAction.NONE };
                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargsA);
            }
            else
            {
                // For example, deleting only the outer contour while inner curves remain leaves no
                // selectable outer-layer entity, so this branch shows the message and reports
                // NONE.
                if (!_CAD2DMV.Entities.Any(g => g.Selectable == true && g.LayerName == LayerType.OUTER_CURVES.GetDescription()))
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show($"The Outer Contour can only be replaced.{Environment.NewLine}{Environment.NewLine}" +
                            $"The outer contour is special. Once it is defined, and there are other contours, it can not be delete it. You can either:{Environment.NewLine}" +
                            $"{Environment.NewLine}" +
                            $"  (1) Replace the outer contour:{Environment.NewLine}" +
                            $"      - Tunnel > Replace Outer{Environment.NewLine}" +
                            $"      - Use 2D geometry tools to construct the new outer{Environment.NewLine}" +
                            $"{Environment.NewLine}" +
                            $"  (2) Delete all curves and define the tunnel again:{Environment.NewLine}" +
                            $"      - Press CTRL+A to select all contours{Environment.NewLine}" +
                            $"      - Press DELETE to remove selected",
                            "Can not delete Outer Contour.", MessageBoxButton.OK, MessageBoxImage.Information);
                    ProfileChangedEventArgs cargsA = new ProfileChangedEventArgs() { Action = MSAction.NONE };
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargsA);
                    return;
                }

                ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                {
                    Action = MSAction.DELETE,
                    Items = GetProfileEntities()
                };

                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
            }
        }

        /// <summary>
        /// An edit that leaves nothing selectable is reported as DELETE_ALL without asking, and
        /// undo is cleared; otherwise all profile entities are reported as DONE.
        /// </summary>
        void OnProfileEditDone(object sender, object e)
        {
            if (!_CAD2DMV.Entities.Any(g => g.Selectable == true))
            {
                ProfileChangedEventArgs cargsA = new ProfileChangedEventArgs() { Action = MSAction.DELETE_ALL };
                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargsA);
                _UndoRedoer.Clear();
            }
            else
            {
                ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                {
                    Action = MSAction.DONE,
                    Items = GetProfileEntities()
                };

                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
            }
        }

        /// <summary>
        /// Returns whether the caller should end the command; it is false only when
        /// TryImportInnerCurves has started a move for far-away curves. In DRAW_OUTER a file is
        /// first checked for TD-style contours, then through AuxRS2, and otherwise a single outer
        /// curve is looked for. In PROFILE inner curves are imported. Other contexts do nothing and
        /// return true.
        /// </summary>
        bool OnProfileImportDone(object sender, IList<Entity> entities_in_files)
        {
            bool endCmd = true;

            if (_ToolContext == ToolContext.DRAW_OUTER)
            {
                //Check for TD case first...
                bool isTD = AuxIO.AreTDContoursDefined(entities_in_files,
                    out IList<ICurve> outerContour,
                    out IList<ICurve> topHeadingContour,
                    out IList<ICurve> innerContours);

                // Both detections run before branching, and the TD result takes precedence when
                // both succeed.
                bool isRS2 = AuxRS2.AreRS2ContoursDefined(entities_in_files,
                    out IList<ICurve> q_outerContour,
                    out IList<ICurve> q_topHeadingContour,
                    out IList<ICurve> q_innerContours);

                if (isTD)
                {
                    if (outerContour.Any())
                    {
                        AddICurvesToCADMV(outerContour, LayerType.OUTER_CURVES.GetDescription());
                    }

                    if (topHeadingContour.Any())
                    {
                        AddICurvesToCADMV(topHeadingContour, LayerType.TOP_HEADING_CURVES.GetDescription());
                    }

                    if (innerContours.Any())
                    {
                        AddICurvesToCADMV(innerContours, LayerType.INNER_CURVES.GetDescription());
                    }

                    // Restores the continuous-draw flag saved when DRAW_OUTER began, since the
                    // import replaces manual drawing.
                    DrawVM.IsContinuousDraw = _BakContinuousDrawState;

                    //This will generate a ProfileReplace
                    ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                    {
                        Action = MSAction.IMPORT,
                        IsOuterContour = true,
                        Items = GetProfileEntities(),
                        ProfilePlane = Plane.XZ,
                        TranslatePlane = new Vector3D(0, 0, 0)
                    };

                    // Unlike TryImportOuterCurve, which passes the plane and translation found
                    // from the curve, this path fixes Plane.XZ and a zero translation.
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                }
                else
                {

                    if (isRS2)
                    {
                        if (q_outerContour.Any())
                        {
                            AddICurvesToCADMV(q_outerContour, LayerType.OUTER_CURVES.GetDescription());
                        }

                        if (q_topHeadingContour.Any())
                        {
                            AddICurvesToCADMV(q_topHeadingContour, LayerType.TOP_HEADING_CURVES.GetDescription());
                        }

                        if (q_innerContours.Any())
                        {
                            AddICurvesToCADMV(q_innerContours, LayerType.INNER_CURVES.GetDescription());
                        }

                        DrawVM.IsContinuousDraw = _BakContinuousDrawState;

                        //This will generate a ProfileReplace
                        ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                        {
                            Action = MSAction.IMPORT,
                            IsOuterContour = true,
                            Items = GetProfileEntities(),
                            ProfilePlane = Plane.XZ,
                            TranslatePlane = new Vector3D(0, 0, 0)
                        };

                        RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                    }
                    else
                    {
                        DrawVM.IsContinuousDraw = _BakContinuousDrawState;
                        TryImportOuterCurve(entities_in_files);
                    }

                }
                // The hint is cleared and the view refitted for every DRAW_OUTER import outcome,
                // including failures.
                _CAD2DMV.AuxHint = null;
                _CAD2DMV.ZoomFit();
            }
            else if (_ToolContext == ToolContext.PROFILE)
            {
                TryImportInnerCurves(entities_in_files, out endCmd);
            }

            return endCmd;
        }

        /// <summary>
        /// Handles the result of the tunnel-shape tool. A null argument ends the command. In
        /// DRAW_OUTER a shape with an outer composite curve is published as DONE with an empty item
        /// list and the shape attached, and the command ends. A shape without one publishes
        /// nothing. In PROFILE the shape's entities are checked against the outer contour and, when
        /// too far away, moved beside it and handed to the move tool.
        /// </summary>
        void OnTunnelShapeDone(object sender, TunnelShapeEventArg e)
        {
            if (e == null)
            {
                EndCommand.Execute(this);
                return;
            }

            if (_ToolContext == ToolContext.DRAW_OUTER)
            {
                if (e.TunnelShape.OuterCompositeCurve != null)
                {
                    var ees = new ProfileChangedEventArgs()
                    {
                        Action = MSAction.DONE,
                        IsOuterContour = true,
                        Items = new List<Entity>(),
                        IsTunnelShape = true,
                        TunnelShape = e.TunnelShape
                    };

                    _UndoRedoer.Clear();
                    _BakDrawEntities.Clear();
                    DrawVM.IsContinuousDraw = _BakContinuousDrawState;

                    //This will generate a ProfileReplace and triggers an end
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), ees);

                    EndCommand.Execute(this);
                }

                _CAD2DMV.AuxHint = null;
                _CAD2DMV.ZoomFit();
            }
            else if (_ToolContext == ToolContext.PROFILE)
            {
                // D is the offset from the entities' bounding-box centre to the outer box centre.
                // Example: outer box (0,0)-(10,10) has centre (5,5), and a shape box
                // (100,100)-(102,102) has centre (101,101), so D = (-96,-96) and the translation
                // puts the shape centre at (5,5).
                bool isNearOuter = AreEntitiesOK(e.Entities, TunnelVM.NearOuterFactor, out (double dx, double dy, double dz) D);

                if (isNearOuter)
                {
                    ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                    {
                        Action = MSAction.DONE,
                        Items = GetProfileEntities()
                    };
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                    return;
                }

                //Gently warn user if a geometry is:
                //  (1) Completely outside of outer contour
                //  (2) Trivially intersects outer conotour
                DevExpress.Xpf.Core.DXMessageBox.Show("Please place closer to existing geometry.", "Geometry is very far away.", MessageBoxButton.OK, MessageBoxImage.Information);

                var ies = e.Entities.ToList();

                // Recorded as transient so that the next OnEndEvent removes them from the model.
                _TransientEntities.AddRange(ies);
                ies.ForEach(g =>
                {
                    g.Translate(D.dx, D.dy, D.dz);
                });

                // Selection is reset first so that only the translated entities are selected when
                // the move command starts.
                EntitiesVM.ClearSelection();
                ies.ForEach(g =>
                {
                    g.Selected = true;
                });

                EditVM.MoveCommand.Execute(null);

                // The first entity's start point, when it is a curve with one, is added as an
                // active point before the view is refreshed.
                var g1 = ies.First() as ICurve;
                if (g1 != null && g1.StartPoint != null)
                {
                    _CAD2DMV.AddActivePoint(g1.StartPoint?.Clone() as Point3D);
                }

                _CAD2DMV.Invalidate();
                _CAD2DMV.ZoomFit();
            }
        }

        /// <summary>
        /// Starts replacing the outer contour. The running command is ended, and the current
        /// profile curves are captured before ClearView empties entities, layers, labels and the id
        /// map. The captured curves come back as dashed, non-selectable AUX reference copies, then
        /// DRAW_OUTER is entered. Because the copies sit on AUX, the DRAW_OUTER snapshot finds no
        /// outer or top-heading curves, so every outer piece drawn afterwards counts as new.
        /// </summary>
        void OnReplaceOuterEvent(object sender, EventArgs args)
        {
            EndCommand.Execute(this);

            var es = GetProfileEntities(); //Previous inner curves

            OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
            if (es.Any())
            {
                // Clones are styled and moved to the AUX layer so the originals' layers are not
                // recreated by the ADD below.
                List<Entity> ies = new List<Entity>(es.Count());

                foreach (Entity e in es)
                {
                    var clone = e.Clone() as Entity;
                    SetReferenceLineStyle(clone);
                    clone.LayerName = LayerType.AUX.GetDescription();
                    ies.Add(clone);
                }

                OnEntitiesChange(new EntityActionArgs(EntityAction.ADD, ies, new List<Entity>()));
            }

            DoToolContext(ToolContext.DRAW_OUTER);
        }

        #endregion

        #region Supporting Methods

        /// <summary>
        /// Imports a single outer contour. With no candidate, the help is shown, prefixed when
        /// AuxRS2.IsRS2 recognises the file. With more than one candidate, the import is refused.
        /// The curve must report a Z-up plane and map to XY. A closed result becomes the outer
        /// curve with its plane and translation, and an open one is reported as CANCEL with nothing
        /// added. Each failure raises CANCEL with IsOuterContour set.
        /// </summary>
        void TryImportOuterCurve(IList<Entity> entities_in_files)
        {
            var cs = AuxIO.GetPossibleOuterCurves(entities_in_files);

            if (!cs.Any())
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(
                    (AuxRS2.IsRS2(entities_in_files) ? $"The file appears to be from RS2." : $"") +
                    $"{Environment.NewLine}" +
                    $"{Environment.NewLine}" +
                    $"{ImportOuterHelpMsg}",
                    "No Outer Contour to import.", MessageBoxButton.OK, MessageBoxImage.Information);

                ProfileChangedEventArgs cargs1 = new ProfileChangedEventArgs()
                {
                    Action = MSAction.CANCEL,
                    IsOuterContour = true,
                    Items = new List<Entity>()
                };

                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs1);
                return;
            }

            if (cs.Count() > 1)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show($"There appears to be more than one closed contour in the file. Only one closed contour is expected.{Environment.NewLine}" +
                    $"{Environment.NewLine}" +
                    $"{ImportOuterHelpMsg}",
                    "Can not determine outer contour curve.", MessageBoxButton.OK, MessageBoxImage.Information);

                ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                {
                    Action = MSAction.CANCEL,
                    IsOuterContour = true,
                    Items = new List<Entity>()
                };

                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                return;
            }

            var c = cs.First();
            // TryGetPlaneZUp is called with 1e-6 and supplies the plane and translation; when it
            // returns false, rscurve is null even though ToXY was never tried.
            var rscurve = c.TryGetPlaneZUp(1e-6, out Plane riPlane, out Vector3D translate) ? c.ToXY() : null;

            if (rscurve == null)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show($"The closed contour does not appear to be planar.{Environment.NewLine}" +
                    $"{Environment.NewLine}" +
                    $"{ImportOuterHelpMsg}",
                    "Can not import outer contour", MessageBoxButton.OK, MessageBoxImage.Information);

                ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                {
                    Action = MSAction.CANCEL,
                    IsOuterContour = true,
                    Items = new List<Entity>()
                };

                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                return;
            }

            if (rscurve as Entity is Entity ee)
            {
                // An open curve produces a CANCEL event below and is not added to the model.
                bool isOK = rscurve.IsClosed;
                ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                {
                    IsOuterContour = true,
                    Action = isOK ? MSAction.IMPORT : MSAction.CANCEL,
                    Items = !isOK ? new List<Entity>() : new List<Entity>() { rscurve as Entity }
                };

                if (isOK)
                {
                    if (ee is ICurve
                        && rscurve.IsClosed)
                    {
                        // Stored so that inner curves imported later in PROFILE are mapped with
                        // this plane's origin.
                        OuterPlane = riPlane;
                        cargs.ProfilePlane = OuterPlane;
                        cargs.TranslatePlane = translate;

                        {
                            var name = LayerType.OUTER_CURVES.GetDescription();
                            LayersVM.TryAddLayer(name, Colors.Black);
                            ee.LayerName = name;

                            EntitiesVM.Add(ee);
                        }
                    }
                }

                RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);

                return;
            }

            DevExpress.Xpf.Core.DXMessageBox.Show($"There doesn't seem to be a valid planar" +
                $" closed contour to import{Environment.NewLine}" +
                $"{Environment.NewLine}" +
                $"{ImportOuterHelpMsg}",
                "No Outer Contour to import.", MessageBoxButton.OK, MessageBoxImage.Information);

            ProfileChangedEventArgs cargsB = new ProfileChangedEventArgs()
            {
                Action = MSAction.CANCEL,
                IsOuterContour = true,
                Items = new List<Entity>()
            };

            RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargsB);
        }

        /// <summary>
        /// Imports top-heading curves and other inner candidates, mapping both to XY about
        /// OuterPlane.Origin. They are added to their layers before the proximity check, so they
        /// stay in the model even when too far away. In that case they are moved beside the outer
        /// contour, a move starts, and endCommand becomes false. When neither kind is found, only a
        /// message is shown.
        /// </summary>
        void TryImportInnerCurves(IList<Entity> entities_in_files, out bool endCommand)
        {
            endCommand = true;

            IList<ICurve> ihcs = AuxIO.GetTDTopHeadingCurves(entities_in_files).ToXY(OuterPlane.Origin);
            if (ihcs.Any())
            {
                AddICurvesToCADMV(ihcs, LayerType.TOP_HEADING_CURVES.GetDescription());
            }

            IList<ICurve> icrvs = AuxIO.GetPossibleInnerCurves(entities_in_files).ToXY(OuterPlane.Origin);
            if (icrvs.Any())
            {
                AddICurvesToCADMV(icrvs, LayerType.INNER_CURVES.GetDescription());
            }

            if (ihcs.Any() || icrvs.Any())
            {
                List<ICurve> ics = new List<ICurve>();
                ics.AddRange(ihcs);
                ics.AddRange(icrvs);

                var ees = ics.Cast<Entity>().ToList();

                // The proximity check runs on top-heading and inner curves combined, so one
                // bounding box covers all imported curves.
                bool isOK = AreEntitiesOK(ees, TunnelVM.NearOuterFactor, out (double dx, double dy, double dz) D);

                if (isOK)
                {
                    ProfileChangedEventArgs cargs = new ProfileChangedEventArgs()
                    {
                        Action = MSAction.DONE,
                        Items = GetProfileEntities()
                    };
                    RaisePropertyChanged(VMType.PROFILE.GetDescription(), cargs);
                    return;
                }

                //Gently warn user if a geometry is:
                //  (1) Completely outside of outer contour
                //  (2) Trivially intersects outer contour
                DevExpress.Xpf.Core.DXMessageBox.Show("Please place closer to existing geometry.", "Geometry is very far away.", MessageBoxButton.OK, MessageBoxImage.Information);

                // Kept as transient so the next OnEndEvent removes them from the model.
                _TransientEntities.AddRange(ees);

                ees.ForEach(e =>
                {
                    e.Translate(D.dx, D.dy, D.dz);
                });

                EntitiesVM.ClearSelection();
                ees.ForEach(e =>
                {
                    e.Selected = true;
                });

                EditVM.MoveCommand.Execute(null);

                var ic = ees.First() as ICurve;
                if (ic != null && ic.StartPoint != null)
                {
                    _CAD2DMV.AddActivePoint(ic.StartPoint?.Clone() as Point3D);
                }

                _CAD2DMV.Invalidate();
                _CAD2DMV.ZoomFit();

                // False tells OnFileIOImportDone not to execute EndCommand, which keeps the move
                // started above active.
                endCommand = false;
                return;
            }

            DevExpress.Xpf.Core.DXMessageBox.Show("There doesn't seem to be a valid planar contour to import", "Can not find contours to import.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Each curve must also be an Entity, since Cast throws InvalidCastException otherwise. The
        /// layer is requested in black before the entities are assigned to it and added as one
        /// range.
        /// </summary>
        void AddICurvesToCADMV(IList<ICurve> crvs, string lyrname)
        {
            var wc = System.Windows.Media.Colors.Black;
            LayersVM.TryAddLayer(lyrname, wc);

            var ees = crvs.ToList().Cast<Entity>().ToList();
            foreach (var e in ees)
            {
                e.LayerName = lyrname;
            }

            EntitiesVM.AddRange(ees);
        }

        /// <summary>
        /// Collects entities whose layer name is the outer-curve layer, in the control's entity
        /// order; UpdateOuterBoundingBox measures this list.
        /// </summary>
        IList<Entity> GetOuterEntities()
        {
            List<Entity> es = new List<Entity>();
            foreach (Entity e in _CAD2DMV.Entities)
            {
                if (e.LayerName == LayerType.OUTER_CURVES.GetDescription())
                {
                    es.Add(e);
                }
            }

            return es;
        }

        /// <summary>
        /// Outer and top-heading curves together; DoToolContext uses this as the DRAW_OUTER
        /// snapshot, so those curves are excluded from the newly drawn set.
        /// </summary>
        IList<Entity> GetSingletonEntities()
        {
            List<Entity> es = new List<Entity>();
            foreach (Entity e in _CAD2DMV.Entities)
            {
                if (e.LayerName == LayerType.OUTER_CURVES.GetDescription())
                {
                    es.Add(e);
                }
                if (e.LayerName == LayerType.TOP_HEADING_CURVES.GetDescription())
                {
                    es.Add(e);
                }
            }

            return es;
        }

        /// <summary>
        /// Outer, top-heading and inner curves in the control's entity order, not grouped by layer;
        /// AUX, path and other layers are left out. Most profile events carry this list.
        /// </summary>
        IList<Entity> GetProfileEntities()
        {
            List<Entity> es = new List<Entity>();
            foreach (Entity e in _CAD2DMV.Entities)
            {
                if (e.LayerName == LayerType.OUTER_CURVES.GetDescription())
                {
                    es.Add(e);
                }
                if (e.LayerName == LayerType.TOP_HEADING_CURVES.GetDescription())
                {
                    es.Add(e);
                }
                if (e.LayerName == LayerType.INNER_CURVES.GetDescription())
                {
                    es.Add(e);
                }
            }

            return es;
        }

        /// <summary>
        /// Reports whether entities lie near the outer contour and returns the centre offset in D.
        /// It returns true with D zero when nothing can be checked: null entities, no outer box, an
        /// empty entity box, or an exception. Otherwise the outer box is scaled about its centre by
        /// factor and intersected with the entities' box. Example: outer (0,0)-(10,10) with factor
        /// 2 becomes (-5,-5)-(15,15). A box (30,30)-(32,32) misses it, so the result is false with
        /// D = (-26,-26).
        /// </summary>
        bool AreEntitiesOK(IEnumerable<Entity> entities, double factor, out (double dx, double dy, double dz) D)
        {
            D = (0, 0, 0);
            if (entities == null)
            {
                return true;
            }

            if (IsOuterCurveDefined)
            {
                // The outer box is computed lazily the first time it is needed while an outer
                // contour exists.
                if (_OuterBox2D.Item1 == null || _OuterBox2D.Item2 == null)
                {
                    UpdateOuterBoundingBox();
                }
            }

            if (_OuterBox2D.Item1 == null || _OuterBox2D.Item2 == null)
            {
                //No bounding box to verify.
                return true;
            }

            // A bounding box is needed for the incoming entities too; null corners mean it could
            // not be computed and the check passes.
            MiscUtils.GetBoundingBox(entities, out Point3D b1, out Point3D b2);

            if (b1 == null || b2 == null)
            {
                return true;
            }

            try
            {
                // Item1 serves as the rectangle corner and Size2D of both corners as its extent,
                // which assumes Item1 is the minimum corner returned by GetBoundingBox.
                Size2D size = new Size2D(_OuterBox2D.Item1, _OuterBox2D.Item2);
                Region ro = Region.CreateRectangle(_OuterBox2D.Item1.X, _OuterBox2D.Item1.Y, size.X, size.Y, 0, false);

                var midpt = (_OuterBox2D.Item1 + _OuterBox2D.Item2) / 2;
                ro.Scale(midpt, factor);

                Size2D size2 = new Size2D(b1, b2);
                Region ri = Region.CreateRectangle(b1.X, b1.Y, size2.X, size2.Y, 0, false);

                var midpt2 = (b1 + b2) / 2;

                var diff = (midpt - midpt2);
                D.dx = diff.X;
                D.dy = diff.Y;
                D.dz = diff.Z;

                // The result is false only when the intersection exists but contains no region; a
                // null intersection is treated as acceptable.
                var q = Region.Intersection(ro, ri);
                return q == null || q.Any();
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// Recomputes the outer box from the outer-layer entities, but keeps each previous corner
        /// when the new one is null, so a box survives when no outer entity remains.
        /// </summary>
        void UpdateOuterBoundingBox()
        {
            MiscUtils.GetBoundingBox(GetOuterEntities(), out Point3D b1, out Point3D b2);
            _OuterBox2D.Item1 = b1 ?? _OuterBox2D.Item1;
            _OuterBox2D.Item2 = b2 ?? _OuterBox2D.Item2;
        }

        /// <summary>
        /// Falls back to Plane.XY until an outer contour import stores a plane, so inner curves map
        /// about the world origin by default.
        /// </summary>
        private Plane OuterPlane
        {
            get { return _OuterPlane ?? Plane.XY; }
            set { _OuterPlane = value; }
        }

        /// <summary>
        /// Turns an entity into a reference line: dark grey, weight 2, the "DashDot" pattern
        /// registered in Initialize, and not selectable. Being unselectable keeps it out of the
        /// "anything left?" checks in OnProfileDeleteDone and OnProfileEditDone.
        /// </summary>
        void SetReferenceLineStyle(Entity e)
        {
            if (e == null)
            {
                return;
            }

            e.ColorMethod = colorMethodType.byLayer;
            e.Color = System.Drawing.Color.DarkGray;

            e.LineWeight = 2;
            e.LineWeightMethod = colorMethodType.byLayer;

            e.LineTypeMethod = colorMethodType.byLayer;
            e.LineTypeName = "DashDot";
            e.Selectable = false;
        }

        /// <summary>
        /// Removes from the model every entity moved beside the outer contour during import or
        /// shape placement, then forgets them.
        /// </summary>
        void ClearTransientEntities()
        {
            EntitiesVM.RemoveRange(_TransientEntities);
            _TransientEntities.Clear();
        }

        #endregion

        #region Active Layer 

        /// <summary>
        /// Runs before each draw, edit or tunnel action through OnDrawEditPreAction, so new
        /// entities land on the layer matching the current context; the colour only applies when
        /// TryAddLayer creates the layer.
        /// </summary>
        void SetActiveLayer()
        {
            switch (_ToolContext)
            {
                case ToolContext.PROFILE:
                    // Example: in a new design PROFILE draws onto the outer-curve layer in dark
                    // red; once that layer has entities, PROFILE draws onto the inner-curve layer
                    // in dark slate grey.
                    var dname = IsOuterCurveDefined ? LayerType.INNER_CURVES.GetDescription() : LayerType.OUTER_CURVES.GetDescription();
                    var col = IsOuterCurveDefined ? Colors.DarkSlateGray : Colors.DarkRed;
                    LayersVM.TryAddLayer(dname, col);
                    LayersVM.SetActiveLayer(dname);
                    break;
                case ToolContext.PATH:
                    var pname = LayerType.PATH.GetDescription();
                    LayersVM.TryAddLayer(pname, Colors.DarkSlateGray);
                    LayersVM.SetActiveLayer(pname);
                    break;
                case ToolContext.DRAW_OUTER:
                    var name = LayerType.OUTER_CURVES.GetDescription();
                    LayersVM.TryAddLayer(name, Colors.DarkRed);
                    LayersVM.SetActiveLayer(name);
                    break;
                case ToolContext.DRAW_PATH_PT:
                    var name3 = LayerType.AUX.GetDescription();
                    LayersVM.TryAddLayer(name3, Colors.Orange);
                    LayersVM.SetActiveLayer(name3);
                    break;
                case ToolContext.DRAW_PATH:
                case ToolContext.EDIT_PATH:
                    var name2 = LayerType.PATH.GetDescription();
                    LayersVM.TryAddLayer(name2, Colors.Blue);
                    LayersVM.SetActiveLayer(name2);
                    break;
                case ToolContext.DO_BCS_FACE_OFFSET1:
                case ToolContext.DO_BCS_FACE_OFFSET2:
                    var auxName = LayerType.AUX.GetDescription();
                    LayersVM.TryAddLayer(auxName, Colors.Brown);
                    LayersVM.SetActiveLayer(auxName);
                    break;
                default:
                    var auxN = LayerType.AUX.GetDescription();
                    LayersVM.TryAddLayer(auxN, Colors.Black);
                    LayersVM.SetActiveLayer(auxN);
                    break;
            }
        }
        #endregion

        #region ADD, REMOVES, RESETS, SETS

        /// <summary>
        /// True only when the outer-curve layer exists and holds at least one entity.
        /// </summary>
        bool IsOuterCurveDefined { get => LayersVM.HasLayer(LayerType.OUTER_CURVES.GetDescription()) && !LayersVM.IsLayerEmpty(LayerType.OUTER_CURVES.GetDescription()); }

        /// <summary>
        /// One entry per distinct layer name among the entities, each mapped to black; repeated
        /// names simply overwrite the same key.
        /// </summary>
        Dictionary<string, Color> GetLayerColorDictionary(IList<Entity> es)
        {
            Dictionary<string, Color> dict = new Dictionary<string, Color>();
            foreach (var e in es)
            {
                dict[e.LayerName] = Colors.Black;
            }


            return dict;
        }

        void AddLabels(IList<Label> ls)
        {
            _CAD2DMV.Labels.AddRange(ls);
            _CAD2DMV.Invalidate();
        }
        void RemoveLabels(IList<Label> ls)
        {

            foreach (var l in ls)
            {
                _CAD2DMV.Labels.Remove(l);
            }

            _CAD2DMV.Invalidate();
        }

        /// <summary>
        /// Layers are added before the entities so every LayerName resolves. Afterwards each entity
        /// whose EntityData is a string is indexed by that id; entities without a string id are not
        /// indexed.
        /// </summary>
        void AddEntities(IList<Entity> es)
        {
            Dictionary<string, Color> pairs = GetLayerColorDictionary(es);

            LayersVM.AddLayers(pairs);
            EntitiesVM.AddRange(es);

            _CAD2DMV.Invalidate();

            foreach (var e in es)
            {
                string eid = e.EntityData as string;
                if (eid != null)
                {
                    if (!_eIDToEntity.ContainsKey(eid))
                    {
                        _eIDToEntity[eid] = new HashSet<Entity>();
                    }
                    _eIDToEntity[eid].Add(e);
                }
            }
        }

        /// <summary>
        /// Removing any entity drops the whole id entry from the map, including other entities that
        /// shared that id.
        /// </summary>
        void RemoveEntities(IList<Entity> es)
        {
            EntitiesVM.RemoveRange(es);

            _CAD2DMV.Invalidate();

            foreach (var e in es)
            {
                string eid = e.EntityData as string;
                if (eid != null && _eIDToEntity.ContainsKey(eid))
                {
                    _eIDToEntity.Remove(eid);
                }
            }
        }


        /// <summary>
        /// Empties entities, layers, temporary entities, labels and the id map together, so no map
        /// entry outlives its entity.
        /// </summary>
        void ClearView()
        {
            EntitiesVM.Clear();
            LayersVM.Clear();

            ClearTempEntities();

            _CAD2DMV.Labels.Clear();
            _CAD2DMV.Invalidate();

            _eIDToEntity.Clear();
        }

        /// <summary>
        /// Each layer named by the added entities is removed and then recreated in black by
        /// AddEntities. Emptiness is measured before anything changes, so ZoomFit runs only when
        /// the view started empty.
        /// </summary>
        void ReplaceLayers(EntityActionArgs args)
        {
            if (args.AddedEntities == null)
            {
                return;
            }

            var wasEmpty = !_CAD2DMV.Entities.Any();
            var ly = GetLayerColorDictionary(args.AddedEntities);
            foreach (var kv in ly)
            {
                LayersVM.TryRemoveLayer(kv.Key);
            }

            AddEntities(args.AddedEntities);
            if (wasEmpty)
            {
                //for cases when there were no earlier entities, adding to empty view makes them disappear
                _CAD2DMV.ZoomFit();
            }
        }

        /// <summary>
        /// Only names currently present in the control's layers are passed to TryRemoveLayer;
        /// unknown names are ignored and an empty or null list does nothing.
        /// </summary>
        void RemoveLayers(EntityActionArgs args)
        {
            if (args.LayerNames == null || !args.LayerNames.Any())
            {
                return;
            }

            HashSet<string> ns = new HashSet<string>(_CAD2DMV.Layers.Count);
            foreach (var l in _CAD2DMV.Layers)
            {
                ns.Add(l.Name);
            }

            foreach (var rn in args.LayerNames)
            {
                if (ns.Contains(rn))
                {
                    LayersVM.TryRemoveLayer(rn);
                }
            }
        }

        /// <summary>
        /// Every snap kind is switched off first, then only the listed kinds are switched on.
        /// Object snap is switched on when the list is non-empty but is not switched off here, so
        /// an empty list leaves that master flag as it was with every kind off.
        /// </summary>
        void SetSnapObjectOptions(IList<objectSnapType> snap)
        {
            SnappingVM.IsVertexSnapOn = false;
            SnappingVM.IsEdgeSnapOn = false;
            SnappingVM.IsEndSnapOn = false;
            SnappingVM.IsMidSnapOn = false;
            SnappingVM.IsCentreSnapOn = false;
            SnappingVM.IsQuadSnapOn = false;

            if (snap.Any())
            {
                SnappingVM.IsObjectSnapOn = true;
            }

            foreach (var s in snap)
            {
                switch (s)
                {
                    case objectSnapType.Vertex:
                        SnappingVM.IsVertexSnapOn = true;
                        break;
                    case objectSnapType.Edge:
                        SnappingVM.IsEdgeSnapOn = true;
                        break;
                    case objectSnapType.End:
                        SnappingVM.IsEndSnapOn = true;
                        break;
                    case objectSnapType.Mid:
                        SnappingVM.IsMidSnapOn = true;
                        break;
                    case objectSnapType.Center:
                        SnappingVM.IsCentreSnapOn = true;
                        break;
                    case objectSnapType.Quad:
                        SnappingVM.IsQuadSnapOn = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Changing the section also resets the tool context through SetDefaultToolContext before
        /// the entities named by id are marked selected; ids missing from the map are skipped.
        /// </summary>
        void SetSequenceVM(VMType selectedVMType, IList<string> selectedEntities)
        {
            _SelectedVM = selectedVMType;
            SetDefaultToolContext(_SelectedVM);

            foreach (var eid in selectedEntities)
            {
                if (_eIDToEntity.ContainsKey(eid))
                {
                    foreach (var e in _eIDToEntity[eid])
                    {
                        e.Selected = true;
                    }
                }
            }

            _CAD2DMV.Invalidate();
        }
        #endregion
        #endregion
        #region Properties

        /// <summary>
        /// TunnelVM is created here but only becomes usable after Initialize passes it the control
        /// and view models.
        /// </summary>
        public TD2DViewModel()
        {
            Caption = "Tunnel Designer VM";
            LayersVM.Caption = "Visibility";

            TunnelVM = new TunnelProfileViewModel();
        }


        #endregion

        #region CAD2DViewModel

        /// <summary>
        /// Must be called once with the control before any other member. It stores the control,
        /// subscribes the dispatch handlers to the draw, edit, delete and import events, registers
        /// the two line patterns, configures materials and the display, and wires TunnelVM.
        /// OnEditDone is reached from three sources: EditVM, EntitiesVM and the base _OnEditDone
        /// event.
        /// </summary>
        public override void Initialize(CAD2DControl cadMV)
        {
            base.Initialize(cadMV);
            _CAD2DMV = cadMV;

            _CAD2DMV.OnPathSelectionDone += OnPathSelectionDone;
            _CAD2DMV.NewEntitiesEvent += OnNewEntitiesEvent;
            _CAD2DMV.EditedEntitiesEvent += OnEditedEntitiesEvent;

            DrawVM.OnPreDrawAction += OnDrawEditPreAction;
            DrawVM.OnDrawDone += OnDoneEvent;
            DrawVM.IsEntityOK += IsEntityOK;

            EditVM.OnPreEditAction += OnDrawEditPreAction;
            EditVM.OnEditDone += OnEditDone;

            EntitiesVM.OnEditDone += OnEditDone;
            FileIOVM.OnImportDone += OnFileIOImportDone;

            _OnDeleteDone += OnDeleteDone;
            _OnEditDone += OnEditDone;

            {
                // "DashDot" is the pattern name SetReferenceLineStyle assigns to reference clones,
                // so it must be registered before any replace-outer operation.
                var name = new devDept.Eyeshot.LinePattern("DashDot", new float[] { 1f, -0.5f, 0.2f, -0.5f });
                _CAD2DMV.LineTypes.TryAdd(name);

                var name1 = new devDept.Eyeshot.LinePattern("DashDot1", new float[] { 0.5f, -0.25f, 0.2f, -0.25f });
                _CAD2DMV.LineTypes.TryAdd(name1);
            }
            #region Configure Materials
            AuxMaterial.ConfigureMaterial(cadMV, "material_purple", "strips_purple.png");
            AuxMaterial.ConfigureMaterial(cadMV, "material_red", "strips_red.png");
            #endregion

            DisplayVM.OriginSymbolVisible = false;
            DisplayVM.ToolBarPositionType = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;
            SetCoordinateIconXY();

            TunnelVM.Initialize(cadMV, EntitiesVM, LayersVM, StatusVM.UpdateStatusBar);
            TunnelVM.AddUndoableCommand += AddUndoableCommand;
            TunnelVM.OnPreTunnelAction += OnDrawEditPreAction;
            TunnelVM.OnTunnelToolDone += OnTunnelShapeDone;
            TunnelVM.OnReplaceOuterEvent += OnReplaceOuterEvent;

            _CAD2DMV.EndAction();
        }

        /// <summary>
        /// Loads the stored entities and replaces _UndoRedoer with a stack built over the given
        /// undo and redo stacks; the Clear calls elsewhere in this class act on whichever instance
        /// is current.
        /// </summary>
        public override void InitializeModelData(IList<Entity> e, Stack<UndoRedoCommandItem> u, Stack<UndoRedoCommandItem> r)
        {
            EntitiesVM.AddRange(e);
            _UndoRedoer = new UndoRedoStack(u, r);
            _CAD2DMV.Invalidate();
        }

        public void SetHelpURL(string url)
        {
            HelpVM.Help_Page_Link = url;
        }

        #endregion

        #region Tunnel Profile

        public TunnelProfileViewModel TunnelVM { get; }

        /// <summary>
        /// Reloads a design: undo is cleared, the view wiped, empty layers dropped, and the
        /// entities and labels added. The polyline flag is set before SetSequenceVM because that
        /// call can enter DRAW_OUTER for an empty design, and DRAW_OUTER consumes the flag to start
        /// the polyline tool.
        /// </summary>
        public void OnTunnelDesignChanged(IList<Entity> entities, IList<Label> labels, VMType selectedVMType, IList<string> selectedEntities)
        {
            _UndoRedoer.Clear();
            ClearView();
            LayersVM.ClearEmptyLayers();
            AddEntities(entities);

            AddLabels(labels);

            _EnablePolyLineDrawTool = !entities.Any();
            SetSequenceVM(selectedVMType, selectedEntities);
        }

        /// <summary>
        /// The previous selection is cleared first so only the new sequence's entities end up
        /// selected.
        /// </summary>
        public void OnSelectedSequenceChanged(VMType selectedVMType, IList<string> selectedEntities)
        {
            _CAD2DMV.ClearSelection();
            SetSequenceVM(selectedVMType, selectedEntities);
        }


        /// <summary>
        /// Applies entity changes pushed from outside. Every action except TEMP clears the
        /// temporary entities first, CLEAR doing so through ClearView. RESET and MOVE are accepted
        /// and ignored.
        /// </summary>
        public void OnEntitiesChange(EntityActionArgs args)
        {
            switch (args.Action)
            {
                case EntityAction.ADD:
                    ClearTempEntities();
                    AddEntities(args.AddedEntities);
                    break;
                case EntityAction.REMOVE:
                    ClearTempEntities();
                    RemoveEntities(args.RemovedEntities);
                    break;
                case EntityAction.REPLACE:
                    ClearTempEntities();
                    RemoveEntities(args.RemovedEntities);
                    AddEntities(args.AddedEntities);
                    break;
                case EntityAction.REPLACE_LAYERS:
                    //operates on add/removed entities. re-computes color based on layer
                    ClearTempEntities();
                    ReplaceLayers(args);
                    break;
                case EntityAction.REMOVE_LAYERS:
                    ClearTempEntities();
                    RemoveLayers(args);
                    break;
                case EntityAction.TEMP:
                    AddTempEntities(args.AddedEntities);
                    break;
                case EntityAction.CLEAR_TEMP:
                    ClearTempEntities();
                    break;
                case EntityAction.CLEAR:
                    ClearView();
                    break;
                case EntityAction.RESET:
                    break;
                case EntityAction.MOVE:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// CLEAR empties the labels without invalidating the control, whereas ADD, REMOVE and
        /// REPLACE invalidate through AddLabels or RemoveLabels.
        /// </summary>
        public void OnLabelsChange(LabelActionArgs args)
        {
            switch (args.Action)
            {
                case LabelAction.ADD:
                    AddLabels(args.Labels);
                    break;
                case LabelAction.CLEAR:
                    _CAD2DMV.Labels.Clear(); ;
                    break;
                case LabelAction.REMOVE:
                    RemoveLabels(args.Labels);
                    break;
                case LabelAction.REPLACE:
                    _CAD2DMV.Labels.Clear();
                    AddLabels(args.Labels);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a real change of context resets the icon to x/y and clears undo, so re-entering the
        /// same context keeps the undo history. Each case then sets tool visibility and snapping;
        /// the drawing cases also snapshot entities and the continuous-draw flag for the done and
        /// end handlers.
        /// </summary>
        public void DoToolContext(ToolContext c)
        {
            if (_ToolContext != c)
            {
                SetCoordinateIconXY();
                _UndoRedoer.Clear();
            }

            _ToolContext = c;
            switch (_ToolContext)
            {
                case ToolContext.DRAW_OUTER:
                    IsGeometryToolVisible = Visibility.Visible;

                    var snap0 = new List<objectSnapType>() { objectSnapType.End };
                    SetSnapObjectOptions(snap0);

                    // The existing outer and top-heading curves become the baseline. Continuous
                    // draw is forced on for the session after its previous value is saved, and the
                    // done and end handlers write that value back.
                    _BakDrawEntities = GetSingletonEntities();
                    _BakContinuousDrawState = DrawVM.IsContinuousDraw;

                    DrawVM.IsContinuousDraw = true;
                    // The polyline tool starts automatically only for a design that was empty when
                    // loaded, and only once.
                    if (_EnablePolyLineDrawTool)
                    {
                        DrawVM.PolyLineCommand.Execute(null);
                        _EnablePolyLineDrawTool = false;
                    }

                    // ?? binds tighter than ?:, so a missing TunnelVM counts as false and the
                    // ordinary outer-contour hint is shown; the replace hint appears only when
                    // TunnelVM reports IsReplaceOuter.
                    _CAD2DMV.AuxHint = TunnelVM?.IsReplaceOuter ?? false ? TunnelVM.GetReplaceOuterHint() : GetOuterContourHint();
                    break;
                case ToolContext.PROFILE:
                    IsGeometryToolVisible = Visibility.Visible;

                    var snap = new List<objectSnapType>() { objectSnapType.Edge, objectSnapType.Vertex, objectSnapType.End };
                    SetSnapObjectOptions(snap);
                    break;
                case ToolContext.DRAW_PATH_PT:
                    IsGeometryToolVisible = Visibility.Visible;

                    var snap3 = new List<objectSnapType>() { objectSnapType.Vertex, objectSnapType.Edge };
                    SetSnapObjectOptions(snap3);

                    // Continuous draw is switched off so the point tool picks a single point; the
                    // done and end handlers restore the saved value.
                    _BakContinuousDrawState = DrawVM.IsContinuousDraw;
                    DrawVM.IsContinuousDraw = false;

                    DrawVM.PointCommand.Execute(null);
                    break;
                case ToolContext.DRAW_PATH:
                    IsGeometryToolVisible = Visibility.Visible;

                    var snap2 = new List<objectSnapType>() { objectSnapType.End };
                    SetSnapObjectOptions(snap2);

                    // The existing path becomes the baseline. A new path starts with the polyline
                    // tool, while an existing one is only zoomed to, and the axes are labelled u
                    // and v for path contexts.
                    _BakDrawEntities = LayersVM.GetEntitiesInLayer(LayerType.PATH.GetDescription());
                    _BakContinuousDrawState = DrawVM.IsContinuousDraw;
                    DrawVM.IsContinuousDraw = true;

                    if (!_BakDrawEntities.Any())
                    {
                        DrawVM.PolyLineCommand.Execute(null);
                    }
                    else
                    {
                        _CAD2DMV.ZoomFit();
                    }

                    SetCoordinateIconUV();

                    break;

                case ToolContext.EDIT_PATH:
                    IsGeometryToolVisible = Visibility.Visible;

                    var snap4 = new List<objectSnapType>() { objectSnapType.End };
                    SetSnapObjectOptions(snap4);

                    // Same baseline as DRAW_PATH, but the continuous-draw flag is neither saved
                    // nor changed here.
                    _BakDrawEntities = LayersVM.GetEntitiesInLayer(LayerType.PATH.GetDescription());
                    if (!_BakDrawEntities.Any())
                    {
                        DrawVM.PolyLineCommand.Execute(null);
                    }
                    else
                    {
                        _CAD2DMV.ZoomFit();
                    }

                    SetCoordinateIconUV();

                    break;

                case ToolContext.PATH:
                    IsGeometryToolVisible = Visibility.Hidden;
                    break;
                case ToolContext.POINT:
                    IsGeometryToolVisible = Visibility.Visible;
                    DrawVM.OnePointCommand.Execute(null);
                    break;
                case ToolContext.IDLE:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap1 = new List<objectSnapType>();
                    SetSnapObjectOptions(snap1);
                    break;
                case ToolContext.MATERIAL:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap6 = new List<objectSnapType>();
                    SetSnapObjectOptions(snap6);

                    break;
                case ToolContext.BCS_VIEW:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap5 = new List<objectSnapType>();
                    SetSnapObjectOptions(snap5);

                    break;
                // Sub-curve selection is limited to outer, top-heading and inner curves; the picks
                // come back through OnPathSelectionDone.
                case ToolContext.DO_BCS_SIDE:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap7 = new List<objectSnapType>() { objectSnapType.Vertex, objectSnapType.Edge };
                    SetSnapObjectOptions(snap7);
                    EnablePathSelection();

                    break;
                // Region selection is limited to the excavation layer with no snapping; the
                // selected regions reach OnBCSDoneEvent as the captured selection.
                case ToolContext.DO_BCS_FACE:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap8 = new List<objectSnapType>();
                    SetSnapObjectOptions(snap8);
                    EnableRegionSelection();

                    break;
                // First offset step uses region selection like DO_BCS_FACE but with vertex and
                // edge snapping; its result is kept for the second step.
                case ToolContext.DO_BCS_FACE_OFFSET1:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap9 = new List<objectSnapType>() { objectSnapType.Vertex, objectSnapType.Edge };
                    SetSnapObjectOptions(snap9);

                    EnableRegionSelection();

                    break;
                // Starts the point tool; OnBCSDoneEvent later reads the last model entity as the
                // picked offset point.
                case ToolContext.DO_BCS_FACE_OFFSET2:
                    IsGeometryToolVisible = Visibility.Hidden;

                    var snap10 = new List<objectSnapType>() { objectSnapType.Vertex, objectSnapType.Edge };
                    SetSnapObjectOptions(snap10);

                    DrawVM.PointCommand.Execute(null);

                    break;
                default:
                    IsGeometryToolVisible = Visibility.Hidden;
                    break;
            }
        }


        /// <summary>
        /// Maps a section to its starting context. TUNNEL_DESIGN and PROFILE enter PROFILE when the
        /// control holds any entity, of any layer, and DRAW_OUTER when it is empty. GWBC, DYNAMIC,
        /// DISPLACEMENTS and unknown sections leave the context unchanged.
        /// </summary>
        public void SetDefaultToolContext(VMType vm)
        {
            switch (vm)
            {
                case VMType.TUNNEL_DESIGN:
                case VMType.PROFILE:
                    DoToolContext(_CAD2DMV.Entities.Any() ? ToolContext.PROFILE : ToolContext.DRAW_OUTER);
                    break;
                case VMType.PATH:
                    DoToolContext(ToolContext.PATH);
                    break;

                case VMType.MATERIALS:
                case VMType.AUX:
                    DoToolContext(ToolContext.MATERIAL);
                    break;

                case VMType.BCS_SIDE:
                    DoToolContext(ToolContext.BCS_VIEW);
                    break;
                case VMType.BCS_FACE:
                    DoToolContext(ToolContext.BCS_VIEW);
                    break;
                case VMType.GWBC:
                case VMType.DYNAMIC:
                case VMType.DISPLACEMENTS:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A session with new entities goes through DoneCommand, so its geometry is validated and
        /// kept; otherwise EndCommand runs the cancel and cleanup path.
        /// </summary>
        public void EndActiveAction()
        {
            if (HasNewEntities)
            {
                DoneCommand.Execute(this);
            }
            else
            {
                EndCommand.Execute(this);
            }
        }

        public void ZoomFit()
        {
            _CAD2DMV.ZoomFit();
        }

        /// <summary>
        /// Used by DRAW_PATH and EDIT_PATH; the next change to a different context restores x/y
        /// labels.
        /// </summary>
        void SetCoordinateIconUV()
        {
            DisplayVM.CoordinateSystemIconLabelX = "u";
            DisplayVM.CoordinateSystemIconLabelY = "v";
            DisplayVM.CoordinateSystemIconLabelZ = "";
        }

        void SetCoordinateIconXY()
        {
            DisplayVM.CoordinateSystemIconLabelX = "x";
            DisplayVM.CoordinateSystemIconLabelY = "y";
            DisplayVM.CoordinateSystemIconLabelZ = "";
        }

        #endregion

        #region Strategy

        /// <summary>
        /// Prepares sub-curve picking for side BCS. Any pending selection is dropped, every entity
        /// is made unselectable while the selectable ones are remembered, and only outer,
        /// top-heading and inner curves are re-enabled. The sub-curve command runs only if it can
        /// execute.
        /// </summary>
        void EnablePathSelection()
        {
            _BCSSelection = null;

            //Clear prev. selection
            foreach (var e in _CAD2DMV.Entities)
            {
                if (e.Selectable)
                {
                    _SelectedBak.Add(e);
                }
                e.Selectable = false; //Disable selection for existings items                

                if (e.LayerName == LayerType.OUTER_CURVES.GetDescription() ||
                    e.LayerName == LayerType.TOP_HEADING_CURVES.GetDescription() ||
                    e.LayerName == LayerType.INNER_CURVES.GetDescription())
                {
                    _SelectedTmp.Add(e);
                    e.Selectable = true; //Enable selection for specific case
                }

            }

            _CAD2DMV.UpdateVisibleSelection();
            var cmd = Selection2DVM.SubCurveSelectionCommand;
            if (cmd.CanExecute(null))
            {
                cmd.Execute(null);
            }
        }

        /// <summary>
        /// Prepares region picking for face BCS. The control is put in region-selection mode and
        /// the status bar shows the prompt. As in EnablePathSelection, selection is limited, here
        /// to the excavation layer.
        /// </summary>
        void EnableRegionSelection()
        {
            _BCSSelection = null;

            _CAD2DMV.SetOperationMode2D(OperationMode2D.REGIONSELECTION);
            _CAD2DMV.SetOperationMode(CADControl.OperationMode.IDLE);

            var statusmsg = "Click on regions to select." + Environment.NewLine;
            var statusBarData = new StatusBarData("Region Selection", statusmsg);
            InvokeUpdateStatusBar(this, statusBarData);

            //Clear prev. selection
            foreach (var e in _CAD2DMV.Entities)
            {
                if (e.Selectable)
                {
                    _SelectedBak.Add(e);
                }
                e.Selectable = false; //Disable selection for existings items                

                if (e.LayerName == LayerType.EXCAVATIONS.GetDescription())
                {
                    _SelectedTmp.Add(e);
                    e.Selectable = true; //Enable selection for specific case
                }
            }

            _CAD2DMV.UpdateVisibleSelection();
        }

        /// <summary>
        /// Undoes the selection limits set by EnablePathSelection or EnableRegionSelection; the two
        /// lists are only added to, never emptied, in this class.
        /// </summary>
        void RestoreSelectionState()
        {
            foreach (var e in _SelectedTmp)
            {
                e.Selectable = false;
            }

            foreach (var e in _SelectedBak)
            {
                e.Selectable = true;
            }

            _CAD2DMV.UpdateVisibleSelection();
        }
        #endregion

        #region Event handler

        /// <summary>
        /// While drawing the outer contour, a new batch of entities completes the session at once
        /// when the draw mode is polyline or curve, or when a single new entity already forms a
        /// closed curve. The outer box is then refreshed whenever new outer-layer entities arrive.
        /// </summary>
        void OnNewEntitiesEvent(object sender, NewEntitiesEventArg e)
        {

            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                if (_ToolContext == ToolContext.DRAW_OUTER)
                {
                    if (_CAD2DMV.GetDrawMode() == DrawMode.POLYLINE ||
                        _CAD2DMV.GetDrawMode() == DrawMode.CURVE ||
                        IsSinglePolyLineOrCurveOuterDone())
                    {
                        OnProfileDoneEvent(sender, e);
                    }
                }
            }

            // Checked after the possible completion above so the box reflects the outer curve as
            // it now stands.
            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                if (e.NewEntities.Where(ent => ent.LayerName == LayerType.OUTER_CURVES.GetDescription()).Any())
                {
                    UpdateOuterBoundingBox();
                }
            }
        }

        /// <summary>
        /// Keeps the outer bounding box used by AreEntitiesOK in step with edits to outer-layer
        /// entities.
        /// </summary>
        void OnEditedEntitiesEvent(object sender, EditedEntitiesEventArg e)
        {
            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                if (e.Edited.Where(ent => ent.LayerName == LayerType.OUTER_CURVES.GetDescription()).Any())
                {
                    UpdateOuterBoundingBox();
                }
            }
        }

        /// <summary>
        /// True when exactly one outer-layer entity is new and it alone forms a closed manifold
        /// curve; two or more new pieces wait for an explicit Done.
        /// </summary>
        bool IsSinglePolyLineOrCurveOuterDone()
        {
            var gs = LayersVM
                .GetEntitiesInLayer(LayerType.OUTER_CURVES.GetDescription())
                .Except(_BakDrawEntities)
                .ToList();

            return gs.Count == 1 && AuxICurve.CanFormSingleClosedManifoldCurve(gs, out ICurve icurve);
        }

        /// <summary>
        /// Callback from DrawVM before entities are accepted. Without an outer contour, or when
        /// AreEntitiesOK passes, the entities are accepted with a zero offset. Otherwise they are
        /// rejected and the centre offset computed by AreEntitiesOK is returned in e.D.
        /// </summary>
        void IsEntityOK(object sender, EntitiesOKEventArg e)
        {
            if (!IsOuterCurveDefined || AreEntitiesOK(e.Entities, TunnelVM.NearOuterFactor, out (double dx, double dy, double dz) D))
            {
                e.D = (0, 0, 0);
                e.IsOK = true;
                return;
            }

            e.D = (D.dx, D.dy, D.dz);
            e.IsOK = false;
        }


        /// <summary>
        /// The selected entities are captured before the base handler runs; only the BCS branch
        /// uses them. Sections other than those listed get only the base handling.
        /// </summary>
        protected override void OnDoneEvent(object sender, object e)
        {
            var ies = _CAD2DMV.Entities.Where(r => r.Selected).ToList();
            base.OnDoneEvent(sender, e);

            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                OnProfileDoneEvent(sender, e);
            }
            else if (_SelectedVM == VMType.PATH)
            {
                OnPathDoneEvent(sender, e);
            }
            else if (_SelectedVM == VMType.MATERIALS)
            {
                RaisePropertyChanged(VMType.MATERIALS.GetDescription(), new MaterialChangedEventArgs());
            }
            else if (_SelectedVM == VMType.BCS_FACE || _SelectedVM == VMType.BCS_SIDE)
            {
                OnBCSDoneEvent(sender, e, ies);
            }
        }

        /// <summary>
        /// The base handler runs first, then the section's cancel handler. For every section,
        /// transient entities are then removed and the selection cleared.
        /// </summary>
        protected override void OnEndEvent(object sender, object e)
        {
            base.OnEndEvent(sender, e);

            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                OnProfileEndEvent(sender, e);
            }
            else if (_SelectedVM == VMType.PATH)
            {
                OnPathEndEvent(sender, e);
            }
            else if (_SelectedVM == VMType.MATERIALS)
            {
                RaisePropertyChanged(VMType.MATERIALS.GetDescription(), new MaterialChangedEventArgs());
            }
            else if (_SelectedVM == VMType.BCS_FACE || _SelectedVM == VMType.BCS_SIDE)
            {
                OnBCSEndEvent(sender, e);
            }

            ClearTransientEntities();
            EntitiesVM.ClearSelection();
        }

        /// <summary>
        /// Shared pre-action for DrawVM, EditVM and TunnelVM; it only picks the layer new entities
        /// will land on.
        /// </summary>
        void OnDrawEditPreAction(object sender, EventArgs e)
        {
            SetActiveLayer();
        }

        /// <summary>
        /// BCS sections have no delete handling here. The selection is cleared and EndCommand
        /// executed after any deletion, whatever the section.
        /// </summary>
        void OnDeleteDone(object sender, EventArgs e)
        {
            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                OnProfileDeleteDone(sender, e);
            }
            else if (_SelectedVM == VMType.PATH)
            {
                OnPathDeleteDone(sender, e);
            }
            else if (_SelectedVM == VMType.MATERIALS)
            {
                RaisePropertyChanged(VMType.MATERIALS.GetDescription(), new MaterialChangedEventArgs());
            }

            _CAD2DMV.Entities.ClearSelection();
            EndCommand.Execute(this);
        }

        /// <summary>
        /// EndCommand runs after every edit, including after OnPathEditDone, which may already have
        /// executed it on a failed merge.
        /// </summary>
        void OnEditDone(object sender, object e)
        {
            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                OnProfileEditDone(sender, e);
            }
            else if (_SelectedVM == VMType.PATH)
            {
                OnPathEditDone(sender, e);
            }
            else if (_SelectedVM == VMType.MATERIALS)
            {
                RaisePropertyChanged(VMType.MATERIALS.GetDescription(), new MaterialChangedEventArgs());
            }

            EndCommand.Execute(this);
        }

        /// <summary>
        /// An empty or null import just ends the command. A profile import ends it only when
        /// OnProfileImportDone returns true, and a path import always ends it. For other sections
        /// nothing is done and the command is not ended here.
        /// </summary>
        void OnFileIOImportDone(object sender, IList<Entity> entities_in_files)
        {
            if (entities_in_files == null || !entities_in_files.Any())
            {
                EndCommand.Execute(this);
                return;
            }

            if (_SelectedVM == VMType.TUNNEL_DESIGN || _SelectedVM == VMType.PROFILE)
            {
                if (OnProfileImportDone(sender, entities_in_files))
                {
                    EndCommand.Execute(this);
                }
            }
            else if (_SelectedVM == VMType.PATH)
            {
                OnPathImportDone(sender, entities_in_files);
                EndCommand.Execute(this);
            }
        }
        #endregion

        #region Geometry2DTools and 2DTools

        /// <summary>
        /// Builds the hint shown in DRAW_OUTER when no outer replacement is active; the profile
        /// done, end, import and tunnel-shape handlers reset AuxHint to null.
        /// </summary>
        HintText GetOuterContourHint()
        {
            HintText h = new HintText(301) { Title = "Construct Outer Contour" };

            string msg = "";
            msg += "The tunnel's outer contour must be defined first." + Environment.NewLine;
            msg += Environment.NewLine;
            msg += "Choose from:" + Environment.NewLine;
            msg += "  (1) Tunnel > Tunnel Shapes ..." + Environment.NewLine;
            msg += "  (2) Draw > Polyline, Circles ..." + Environment.NewLine;
            msg += "  (3) Draw > Data Table (.txt, .csv, .xslx) ..." + Environment.NewLine;
            msg += "  (4) I/O > Import (.dxf, .dwg).." + Environment.NewLine;
            msg += Environment.NewLine;
            msg += "To construct a curve with more than one tool (e.g. polyline + arc)," + Environment.NewLine;
            msg += "simply switch to another tool and continue to draw. Press ENTER" + Environment.NewLine;
            msg += "or right-click Done when complete." + Environment.NewLine;

            h.Body = msg;

            return h;
        }



        #endregion
    }
}
