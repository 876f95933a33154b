/*
 * Adds geometry commands to the GeometryCommands class: extrapolate surface, copy, segment,
 * delete, discard and the enable check for extrude. Each public ICommand property creates its
 * RelayCommand on first access and pairs an On... action with a Can... predicate, and every
 * predicate shown requires the active project's ActiveOperation to be "Idle". The actions read the
 * current selection from the project's CAD3DGraph display control. Copy, delete, discard and
 * segment pass their changes through the project's UndoRedoManager, while extrapolation adds its
 * result to the graph directly. Segmentation opens a modeless window, sets ActiveOperation to
 * "Segmenter" while it is open, and runs the split asynchronously when the window closes.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {
        #region ExtrapolateSurface Command

        /// <summary>
        /// Gets the ExtrapolateSurfaceCommand which defines the action to be taken,
        /// when the menu item is clicked.
        /// </summary>
        public ICommand ExtrapolateSurfaceCommand
        {
            get
            {
                if (_extrapolateSurfaceCommand == null)
                {
                    // The command is built only once and cached in the field, so every binding
                    // shares the same instance and the same CanExtrapolateSurface predicate.
                    _extrapolateSurfaceCommand = new RelayCommand((p) => this.OnExtrapolateSurface(p), (p) => this.CanExtrapolateSurface(p));
                }
                return _extrapolateSurfaceCommand;
            }
        }
        private RelayCommand _extrapolateSurfaceCommand;
        /// <summary>
        /// Enabled only when a project is resolved from the parameter, it is Idle, and exactly one
        /// GeometryNode is selected. Selected items of other wrapper types are not counted, so two
        /// selected GeometryNodes give a count of 2 and disable the command.
        /// </summary>
        private bool CanExtrapolateSurface(object parameter)
        {
            bool isEnabled = false;
            Project activeProject;

            if (CommandList.GetCommandParameterActiveObject<Project>(true, parameter, out activeProject))
            {
                isEnabled = (activeProject.ActiveOperation == "Idle");
                if (!isEnabled) return isEnabled;

                int count = (activeProject as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Count();
                if (count != 1) return false;
            }

            return isEnabled;
        }

        /// <summary>
        /// Configures a fresh BoreholeContainer for Gaussian interpolation at standard resolution,
        /// then passes the points and the two bounding corners to SurfaceInterpolation. Any
        /// exception from the interpolation is swallowed and leaves the result null, which
        /// OnExtrapolateSurface treats as nothing to add.
        /// </summary>
        private Entity BuildInterpolate(List<Point3D> points, Point3D pmin, Point3D pmax)
        {
            var container = new BoreholeContainer();
            bool useEntShrinkwrap = true;
            container.BoreholeSettings.InterpolationMode = SurfaceInterpolationMethod.Gaussian;
            container.BoreholeSettings.SurfaceResolution = SurfaceResolutionType.Standard;
            var si = new SurfaceInterpolation(container, useEntShrinkwrap);
            var _points = points;
            Entity result = null;
            try
            {
                result = si.MainInterpolation_BoreholeWater(_points, true, pmin, pmax, true);
            }
            catch (Exception)
            {
            }

            // A Solid result goes through Geometer.ConvertToMesh and is regenerated. Any other
            // result, including null, is returned unchanged.
            if (result is Solid)
            {
                result = Geometer.ConvertToMesh(result, null);
                result.Regen(0);
            }

            return result;
        }


        /// <summary>
        /// Works on a clone of the single selected entity. It moves the clone's bounding-box center
        /// to the origin and rotates it by the angle between its average normal and +Z, then
        /// interpolates a surface through its vertices over an enlarged box. The result is rotated
        /// and translated back before it is added to the graph.
        /// </summary>
        private void OnExtrapolateSurface(object parameter)
        {
            string viewModeName;
            Project activeProject;

            CommandList.GetCommandParameterViewModeAndActiveObject<Project>(false, parameter, out viewModeName, out activeProject);

            CAD3DGraph _graph = (activeProject as ICAD3DProject).GeomGraph;

            // First() depends on CanExtrapolateSurface having confirmed exactly one selected
            // GeometryNode. With none selected, this call would throw.
            Entity basis = _graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().First().Entity.Clone() as Entity;

            // Prep
            Solid s = null;
            // Only Solid and Mesh are accepted. A Mesh is converted to a Solid so that both cases
            // can be read the same way through Portions.
            if (basis is Solid)
            {
                s = basis as Solid;
            }
            else if (basis is Mesh)
            {
                s = (basis as Mesh).ConvertToSolid();
            }
            else
            {
                // invalid entity selected
                return;
            }
            // Regenerated before Portions, normals and the bounding box are read below.
            s.Regen(0);

            var normals = new List<Vector3D>();
            for (int i = 0; i < s.Portions.Count; i++)
            {
                var sp = s.Portions[i];
                normals.AddRange(sp.Normals);
            }

            var _max = s.BoxMax;
            var _min = s.BoxMin;

            // The center of the bounding box in all three axes. For example, a box from (0,0,0) to
            // (10,4,2) gives (5,2,1).
            var center_xy = new Point3D((_max.X + _min.X) / 2, (_max.Y + _min.Y) / 2, (_max.Z + _min.Z) / 2);

            // Moves the center to the origin so that the later rotation, which pivots at the
            // origin, turns the solid about its own center.
            s.Translate(-center_xy.X, -center_xy.Y, -center_xy.Z);

            Vector3D normal = new Vector3D(0, 0, 0);
            foreach (Vector3D n in normals)
            {
                normal = normal + n;
            }
            // Stops with no output when there are no normals or when they cancel out. For example,
            // normals (0,0,1) and (0,0,-1) sum to zero, and the command returns.
            if (normals.Count == 0 || (normal.X == 0 && normal.Y == 0 && normal.Z == 0))
                return;
            // Averages the summed normals. For example, (0,0,1) and (1,0,1) sum to (1,0,2) and
            // average to (0.5,0,1).
            normal = normal / normals.Count();

            double angle = Vector3D.AngleBetween(normal, new Vector3D(0, 0, 1));

            // The variable is reused to hold the rotation axis, Z × normal, which is perpendicular
            // to both +Z and the average normal. When the average normal already lies along +Z the
            // angle is zero.
            normal = Vector3D.Cross(new Vector3D(0, 0, 1), normal);

            // Rotates the centered solid by the computed angle about that axis through the origin.
            // The same angle and axis are undone on the output further down.
            s.Rotate(angle, new Point3D(normal.X, normal.Y, normal.Z), new Point3D(0, 0, 0));

            // The rotated vertices of every portion become the interpolation input.
            List<Point3D> points = new List<Point3D>();
            for (int i = 0; i < s.Portions.Count; i++)
            {
                var sp = s.Portions[i];
                points.AddRange(sp.Vertices);
            }

            // Enlarges the rotated box by twice its size on each side. For example, X from 0 to 10
            // gives bounds from -20 to 30, a span five times the original.
            var _maxP = s.BoxMax + 2*(s.BoxMax - s.BoxMin);
            var _minP = s.BoxMin - 2*(s.BoxMax - s.BoxMin);

            // A null result means the interpolation failed or threw, so nothing is added and no
            // message is shown.
            var out_entity = BuildInterpolate(points, _minP, _maxP);
            if (out_entity == null)
                return;

            // Reverses the forward transform in the opposite order: rotate back about the origin
            // first, then translate back to the original center. Swapping these steps would rotate
            // about the wrong point.
            out_entity.Rotate(-angle, new Point3D(normal.X, normal.Y, normal.Z), new Point3D(0, 0, 0));

            out_entity.Translate( center_xy.X, center_xy.Y, center_xy.Z);

            #region graph stuffs

            // The result is added with addPrimitive directly, not through the UndoRedoManager as
            // copy, delete and discard are.
            _graph.addPrimitive(out_entity, out_entity, "extrapolated", "Geology", (activeProject as IStagedProject).ExcavatedMaterialOb(), true, false);

            #endregion
        }

        #endregion

        #region CopyGeom Command

        /// <summary>
        /// Gets the CopyGeomCommand which defines the action to be taken,
        /// when the menu item is clicked.
        /// </summary>
        public ICommand CopyGeomCommand
        {
            get
            {
                if (_copyGeomCommand == null)
                {
                    _copyGeomCommand = new RelayCommand((p) => this.OnCopyGeom(p), (p) => this.CanCopyGeom(p));
                }
                return _copyGeomCommand;
            }
        }
        private RelayCommand _copyGeomCommand;
        /// <summary>
        /// Derived classes decide which selected nodes can be copied. CanCopyGeom and OnCopyGeom
        /// both use this hook, so the enabled state and the set of copied nodes agree.
        /// </summary>
        protected abstract bool IsCopyableSelectedGeometryNode(IViewIndependentEntityWrapper wrapper);

        /// <summary>
        /// Enabled when the project is Idle and at least one selected item is a GeometryNode that
        /// passes IsCopyableSelectedGeometryNode.
        /// </summary>
        private bool CanCopyGeom(object parameter)
        {
            bool isEnabled = false;
            Project activeProject;

            if (CommandList.GetCommandParameterActiveObject<Project>(true, parameter, out activeProject))
            {
                CAD3DGraph _graph = (activeProject as ICAD3DProject).GeomGraph;
                if (activeProject.ActiveOperation == "Idle")
                {
                    isEnabled = _graph.GeometryDisplayControl.SelectedGeometry.Any(wrapper =>
                        wrapper is GeometryNode && IsCopyableSelectedGeometryNode(wrapper));
                }
            }

            return isEnabled;
        }

        private void OnCopyGeom(object parameter)
        {
            Project activeProject;

            // The result is not checked here. The code relies on CanCopyGeom having already
            // confirmed an active project.
            CommandList.GetCommandParameterActiveObject<Project>(false, parameter, out activeProject);

            CAD3DGraph _graph = (activeProject as ICAD3DProject).GeomGraph;
            // The filtered selection is turned into a list before the action runs, so the later
            // deselection loop walks a fixed list.
            var nodes = _graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Where(wrapper=>IsCopyableSelectedGeometryNode(wrapper)).ToList();

            UndoableAction cmd = new AddGeomCopyAction(_graph, nodes);
            // On success the source nodes are deselected. On failure the selection stays as it was
            // and the action's Log is shown.
            if (activeProject.UndoRedoManager.DoAction(cmd))
            {
                foreach (var node in nodes)
                {
                    node.IsSelected = false;
                }
            }
            else
                MessageBox.Show("Error creating copy.\n\n" + cmd.Log);
         }

        #endregion

        #region Segment Geometry Command

        /// <summary>
        /// Collects every curve geometry node as a candidate path, then chooses an initial path. It
        /// prefers the path whose node matches the one obtained from sel_gn, and otherwise takes a
        /// selected curve node. If sel_gn is non-null, nothing has been chosen yet, and the node
        /// came from an extrusion that is not an extrude-and-cut, it can prepend an "Extrusion
        /// Path" built from the rail and select it. With includeMainAxes it finally prepends the
        /// axes, giving the order X, Y, Z, extrusion path, curves. sel_path may remain null.
        /// </summary>
        public static void FindSegmentPaths(CAD3DGraph graph, GeometryNode sel_gn, out ObservableCollection<SegmentPath> seg_paths, out SegmentPath sel_path, bool includeMainAxes = true)
        {
            sel_path = null;

            // See if an existing path has been selected.
            var pathOb = TryGetPathFromGeometry(sel_gn);

            // Find all potential paths.
            var pathnodes = graph.GeometryNodesCurves.Cast<GeometryNode>().Where(gn => gn.CleanEntity is ICurve);
            seg_paths = new ObservableCollection<SegmentPath>(pathnodes.Select(gn => new SegmentPath(gn.Name, (gn.CleanEntity as ICurve), gn)));

            // Stage the path selection so it tracks what selection was already made.
            foreach (var path in seg_paths)
            {
                // An exact match wins and ends the loop. Otherwise each selected curve node
                // overwrites sel_path, so the last selected one seen is kept unless a later exact
                // match replaces it.
                if (path.PathNode == pathOb)
                {
                    sel_path = path;
                    break;
                }
                if (path.PathNode.IsSelected)
                {
                    sel_path = path;
                }
            }

            if (sel_gn != null)
            {
                // The bounding box is refreshed before BoxMin and BoxMax are read, because the
                // axis paths below take their extents from it.
                Geometer.UpdateBoundingBox(sel_gn.CleanEntity);
                Point3D _min = sel_gn.CleanEntity.BoxMin;
                Point3D _max = sel_gn.CleanEntity.BoxMax;

                if (sel_path == null && sel_gn.ParentOperation is ExtrusionNode && !(sel_gn.ParentOperation is ExtrudeAndCutNode))
                {
                    ExtrusionNode exnode = sel_gn.ParentOperation as ExtrusionNode;

                    // Get the extrusion's plane from either a surface profile or a closed curve profile.
                    Plane extPlane = null;
                    if (exnode.Profile.CleanEntity is ICurve)
                    {
                        // Use the closed curve's defining points.
                        var lpath = ((exnode.Profile.CleanEntity as ICurve).ToLinearPath() as LinearPath);
                        // If ToLinearPath does not give a LinearPath, or it has no vertices, no
                        // plane is fitted and no extrusion path is added.
                        extPlane = lpath?.Vertices != null ? Utility.FitPlane(lpath.Vertices) : null;
                    }
                    else if (Geometer.IsOpenSurface(exnode.Profile.CleanEntity))
                    {
                        // Use the surface's vertex points.
                        var mesh = Geometer.ConvertToMesh(exnode.Profile.CleanEntity, null);
                        extPlane = mesh != null ? Utility.FitPlane(mesh.Vertices) : null;
                    }

                    // Check to see if there is an extrusion path. If the extrusion plane isn't defined, this is likely not
                    // set up in a valid way for offset paths anyway.
                    Line rail = exnode.RailEntity;
                    // Both the rail and a fitted plane are needed. Without either one, the list
                    // keeps only curves and axes.
                    if (rail != null && extPlane != null)
                    {
                        var planeNormal = new Vector3D(extPlane.AxisZ.X, extPlane.AxisZ.Y, extPlane.AxisZ.Z);
                        seg_paths.Insert(0, SegmentPath.Direction("Extrusion Path", rail.StartPoint, rail.EndPoint, planeNormal));
                        sel_path = seg_paths[0];
                    }
                }

                if (includeMainAxes)
                {
                    // Each axis path runs along a world axis through the origin and spans only
                    // that coordinate of the box. For example, Z from 2 to 8 gives a path from
                    // (0,0,2) to (0,0,8).
                    seg_paths.Insert(0, SegmentPath.ZAxis(new Point3D(0, 0, _min.Z), new Point3D(0, 0, _max.Z)));
                    seg_paths.Insert(0, SegmentPath.YAxis(new Point3D(0, _min.Y, 0), new Point3D(0, _max.Y, 0)));
                    seg_paths.Insert(0, SegmentPath.XAxis(new Point3D(_min.X, 0, 0), new Point3D(_max.X, 0, 0)));
                }
            }
        }



        /// <summary>
        /// Opens the segmenter window for the chosen geometry and path. While it is open,
        /// ActiveOperation is "Segmenter", which disables the Idle-gated commands. Every exit path
        /// sets the operation back: no geometry, closing without a result, a failed async start,
        /// and the worker's completion handler.
        /// </summary>
        private void OnSegment(object parameter)
        {
            Project pp;
            CommandList.GetCommandParameterActiveObject(false, parameter, out pp);

            var graph = (pp as ICAD3DProject).GeomGraph;

            // Mark the project as busy while the segmenter is open.
            pp.ActiveOperation = "Segmenter";

            // setup the initial selected geometry
            ObservableCollection<GeometryNode> geomOptions;
            GeometryNode sel_gn;
            // Fills the geometry options and may also preselect a node. An empty list ends the
            // command with a message.
            FindSegmentableGeometry(graph, out geomOptions, out sel_gn);
            if (geomOptions.Count == 0)
            {
                MessageBox.Show("You need at least one non-zero volume for segmentation.");
                // This early exit resets the operation; the setter stores an empty name as "Idle",
                // so the other commands that test for "Idle" are enabled again.
                pp.ActiveOperation = "";
                return;
            }
            if (sel_gn == null)
            {
                sel_gn = geomOptions[0];
            }

            // setup the initial selected path
            ObservableCollection<SegmentPath> pathOptions;
            SegmentPath sel_path;
            FindSegmentPaths(graph, sel_gn, out pathOptions, out sel_path);
            // With sel_gn set and includeMainAxes left at its default of true, pathOptions starts
            // with the X axis, so the fallback picks it.
            if (sel_path == null)
            {
                sel_path = pathOptions[0];
            }

            // Deselect all geometry options that aren't the default selection. This was inherited from 
            // the previous selection, and we'll only allow the default selection to be selectable.
            foreach (var node in graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().ToList())
            {
                // Only the chosen geometry and the node of the chosen path stay selected. The loop
                // runs over a ToList copy, so any change that deselection makes to
                // SelectedGeometry cannot disturb it.
                if (node != sel_gn && node != sel_path.PathNode)
                    node.IsSelected = false;
            }

            // The window is owned by the main window, receives the graph's GlobalOffset, and is
            // registered with the project as a modeless window.
            SegmenterWindow tsWin = new SegmenterWindow(Application.Current.MainWindow, graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(pp, tsWin);

            // Keeps the graph selection in step with the window. It deselects the old node,
            // switches to the path derived from the new node when there is one, and rebuilds the
            // axis cut lines after that path change. It then selects the new node.
            tsWin.SelectedGeometryChanged += (sender, args) =>
            {
                var old_gn = args.OldValue as GeometryNode;
                if (old_gn != null)
                    old_gn.IsSelected = false;

                var new_gn = args.NewValue as GeometryNode;

                var pathOb = TryGetPathFromGeometry(new_gn);
                if (pathOb != null)
                {
                    tsWin.SelectedPath = new SegmentPath(pathOb.Name, (pathOb.CleanEntity as ICurve), pathOb);
                }
                tsWin.CreateAxisCutLines();

                if (new_gn != null)
                    new_gn.IsSelected = true;
            };

            // Mirrors path changes in the graph selection. Paths whose PathNode is null are
            // skipped on both sides.
            tsWin.SelectedPathChanged += (sender, args) =>
            {
                var old_gn = args.OldValue as SegmentPath;
                if (old_gn != null && old_gn.PathNode != null)
                    old_gn.PathNode.IsSelected = false;

                var new_gn = args.NewValue as SegmentPath;
                if (new_gn != null && new_gn.PathNode != null)
                    new_gn.PathNode.IsSelected = true;
            };

            // Kept in a variable so the Closing handler can unsubscribe exactly this delegate from
            // DataChanged.
            EventHandler preview_handler = (sender, args) =>
            {
                graph.TemporaryGeom.SetPreview(tsWin.Preview);
            };

            // The selected geometry and rail are captured before the preview ends. Every branch
            // below leads to ActiveOperation returning to "Idle", either directly or in
            // workerCompleted.
            tsWin.Closing += (sender, e) =>
            {
                var geomNode = tsWin.SelectedGeometry;
                var railNode = tsWin.SelectedPath.PathNode;

                graph.TemporaryGeom.EndPreview();
                tsWin.DataChanged -= preview_handler;
                
                if (tsWin.ModelessResult)
                {
                    // Copies the lengths into a list of doubles, in the window's order.
                    var seg_lens = new List<double>(tsWin.SegmentLengths.Count);
                    foreach (var len in tsWin.SegmentLengths)
                        seg_lens.Add(len.Length);

                    // The final argument is true only when there is more than one length and the
                    // first entry's LastSegment flag is set. With only the initial entry (0.0,
                    // true), it is false.
                    var action = new SegmentGeomAction(graph, geomNode, railNode, tsWin.SelectedPath, seg_lens,
                        tsWin.SegmentLengths.Count > 1 && tsWin.SegmentLengths[0].LastSegment)
                    {
                        RemoveProps = graph.DetachPropertyApplicatorNodeOnGeomOperation,
                    };
                    // Enables interruption so that the cancel handler passed to DoActionAsync can
                    // stop the segmentation.
                    action.GeomArgs.EnableInterrupt(true);

                    // Set up the OnCompleted handler for the thread where the partitioning is occurring.
                    EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> workerCompleted = (bw, unused) =>
                    {
                        // Runs when the background work finishes. Success deselects the geometry
                        // and the rail, and a failure shows the interpreted error. The operation
                        // is reset to Idle even when the Result is not an AsyncActionArg.
                        if ((bw as RFCBackgroundWorker)?.Result is AsyncActionArg actionResult)
                        {
                            if (actionResult.Success)
                            {
                                // Success, no biggie. Deselect the selected geometries when the segmentation
                                // is successful.
                                geomNode.IsSelected = false;
                                if (railNode != null)
                                    railNode.IsSelected = false;
                            }
                            else
                            {
                                MessageBox.Show(actionResult.Interpret("Error segmenting geometry"));
                            }
                        }
                        pp.ActiveOperation = "Idle";
                    };

                    // Start up the partitioner.
                    if (!pp.UndoRedoManager.DoActionAsync(
                        action, pp.LongActionHandler,
                        workerCompleted, action.GeomArgs.CancelHandler(), "Segmenting Geometry", true, true))
                    {
                        // When DoActionAsync returns false, the error is shown and the operation
                        // is reset here.
                        MessageBox.Show("Error segmenting geometry");
                        pp.ActiveOperation = "Idle";
                    }
                }
                else
                {
                    // Cancelled without right-clicking to finish processing. We need to make sure to leave the state back to Idle.
                    pp.ActiveOperation = "Idle";
                }
            };

            // Setup initial values
            tsWin.GeometryOptions = geomOptions;
            // The handlers above are attached before these assignments, so any change events these
            // setters raise reach them.
            tsWin.SelectedGeometry = sel_gn;
            tsWin.PathOptions = pathOptions;
            tsWin.SelectedPath = sel_path;
            tsWin.SegmentLengths = new ObservableCollection<SegmentLength>();
            // The window starts with a single SegmentLength of 0.0 whose flag is true.
            tsWin.SegmentLengths.Add(new SegmentLength(0.0, true));
            // The preview is set once for the initial state. Later changes reach it through
            // preview_handler.
            graph.TemporaryGeom.SetPreview(tsWin.Preview);
            tsWin.DataChanged += preview_handler;
            // Show is non-modal, so this method returns at once. The rest of the work happens in
            // the Closing handler.
            tsWin.Show();
        }

        #endregion

        #region DeleteGeometry Commands

        /// <summary>
        /// Gets the DeleteGeometryCommand which defines the action to be taken,
        /// when the menu item is clicked.
        /// </summary>
        public ICommand DeleteGeometryCommand
        {
            get
            {
                if (_deleteGeometryCommand == null)
                {
                    _deleteGeometryCommand = new RelayCommand((p) => this.OnDeleteGeometry(p), (p) => this.CanDeleteGeometry(p));
                }
                return _deleteGeometryCommand;
            }
        }
        private RelayCommand _deleteGeometryCommand;

        /// <summary>
        /// Enabled when the project is Idle and anything at all is selected, not only
        /// GeometryNodes.
        /// </summary>
        private bool CanDeleteGeometry(object parameter)
        {
            bool isEnabled = false;
            Project activeProject;

            if (CommandList.GetCommandParameterActiveObject<Project>(true, parameter, out activeProject))
            {
                CAD3DGraph _graph = (activeProject as ICAD3DProject).GeomGraph;
                if (activeProject.ActiveOperation == "Idle")
                {
                    isEnabled = _graph.GeometryDisplayControl.SelectedGeometry.Count > 0;
                }
            }

            return isEnabled;
        }
        private void OnDeleteGeometry(object parameter)
        {
            Project pp;
            // Repeats the project, graph and Idle checks, because the action may be invoked
            // without CanDeleteGeometry having run. The selected nodes come from
            // GeometryNodeEnumerator filtered by IsSelected.
            if (CommandList.GetCommandParameterActiveObject<Project>(false, parameter, out pp) && pp is ICAD3DProject cad && cad?.GeomGraph != null && pp.ActiveOperation == "Idle")
            {
                // Get the selected nodes.
                var selectedNodes = cad.GeomGraph.GeometryNodeEnumerator.Where(n => n.IsSelected).Cast<CAD3DNode>().ToList();

                // Disallow deletion of nodes of the IUserNonDeletable type.
                var lockedNodes = selectedNodes.Where(n => n is IUserNonDeletable).ToList();
                // Lists at most seven locked names, followed by "..." when there are more. For
                // example, nine locked nodes give seven names and an ellipsis. The unlocked nodes
                // are still deleted afterwards.
                if (lockedNodes.Any())
                {
                    string errMsg = "These entities cannot be deleted" + Environment.NewLine + Environment.NewLine;
                    int maxNamesWarn = 7;
                    for (int k = 0; k < Math.Min(lockedNodes.Count(), maxNamesWarn); k++)
                        errMsg += lockedNodes[k].Name + Environment.NewLine;
                    if (lockedNodes.Count > maxNamesWarn)
                        errMsg += "..." + Environment.NewLine;

                    MessageBox.Show(errMsg, "Delete Error", MessageBoxButton.OK);
                }

                var unlockedNodes = selectedNodes.Where(n => !(n is IUserNonDeletable)).ToList();
                UndoableDeleteMultipleGeometries(cad, unlockedNodes);
            }
        }

        /// <summary>
        /// Provided for a way for derived classes that use Multi-select to use the same
        /// code between themselves to try to delete the selected geometry.
        /// </summary>
        /// <param name="proj">Current project/document that is open.</param>
        /// <param name="nodes">Set of nodes to delete.</param>
        public virtual bool UndoableDeleteMultipleGeometries(ICAD3DProject proj, List<CAD3DNode> nodes)
        {
            // Returns true only when a DeleteMultipleNodesAction is created, reports IsOK, and is
            // accepted by DoAction. If the project, graph or Idle checks fail, it returns false
            // without any message. Once past that guard and the null checks, every failure is
            // shown in one message box.
            bool success = false;
            if (proj != null && proj is Project && proj.GeomGraph != null && proj.ActiveOperation == "Idle")
            {
                UndoRedoManager _undoRedoManager = (proj as Project).UndoRedoManager;

                if (nodes != null && _undoRedoManager != null)
                {
                    string eMsg = "";
                    bool rtn = true;

                    // The "as" cast gives null for any other action type, and that is handled
                    // below as a failure.
                    DeleteMultipleNodesAction delAction = proj.GeomGraph.DeleteMultipleNodesAction(nodes) as DeleteMultipleNodesAction;

                    if (delAction != null)
                    {
                        if (delAction.IsOK)
                        {
                            rtn = _undoRedoManager.DoAction(delAction);

                            // A DoAction failure reports the action's Log. A failed IsOK check
                            // reports ErrorMsg instead.
                            if (!rtn) eMsg = delAction.Log;
                        }
                        else
                        {
                            rtn = false;
                            eMsg = delAction.ErrorMsg;
                        }
                    }
                    else
                        rtn = false;

                    success = rtn;

                    if (!rtn)
                        MessageBox.Show(eMsg, "Delete Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            return success;
        }

        #endregion

        #region DiscardGeometry Command

        /// <summary>
        /// Gets the DiscardGeometryCommand which defines the action to be taken,
        /// when the menu item is clicked.
        /// </summary>
        public ICommand DiscardGeometryCommand
        {
            get
            {
                if (_discardGeometryCommand == null)
                {
                    _discardGeometryCommand = new RelayCommand((p) => this.OnDiscardGeometry(p), (p) => this.CanDiscardGeometry(p));
                }
                return _discardGeometryCommand;
            }
        }
        private RelayCommand _discardGeometryCommand;

        /// <summary>
        /// Enabled when the project is Idle and any selected item passes
        /// isSelectedGeometryDiscardable. It also sets the button's transient hint: empty when
        /// enabled, and an explanation whenever the command is disabled, including when the project
        /// is not Idle.
        /// </summary>
        private bool CanDiscardGeometry(object parameter)
        {
            bool isEnabled = false;
            Project activeProject;

            if (CommandList.GetCommandParameterActiveObject<Project>(true, parameter, out activeProject))
            {
                CAD3DGraph geom_graph = (activeProject as ICAD3DProject).GeomGraph;
                if (activeProject.ActiveOperation == "Idle")
                {
                    // Discardable geometry must be:
                    // A.) geometry node
                    // B.) unlocked
                    // C.) a construction geometry
                    // D.) have a parent operation added
                    isEnabled = geom_graph.GeometryDisplayControl.SelectedGeometry.Any(wrapper => isSelectedGeometryDiscardable(geom_graph, wrapper, out var _));
                }

                UICommandParameter uiCmdParam = (UICommandParameter)parameter;
                // A null parameter skips the hint update.
                if (uiCmdParam != null)
                {
                    if (isEnabled)
                        uiCmdParam.Sender.ButtonUICommand.TransientMessage = "";
                    else
                        uiCmdParam.Sender.ButtonUICommand.TransientMessage = "To enable, select entities with a Role of Construction";
                }
            }

            return isEnabled;
        }
        private void OnDiscardGeometry(object parameter)
        {
            Project activeProject;
            CommandList.GetCommandParameterActiveObject<Project>(false, parameter, out activeProject);

            var geom_graph = (activeProject as ICAD3DProject).GeomGraph;
            // collect all selected nodes
            var list_nodes = geom_graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Where(wrapper => isSelectedGeometryDiscardable(geom_graph, wrapper, out var _)).ToList();

            // check for sim applicators purple nodes
            if (!DiscardedOperationNode.DiscardedExternalPiecesCheck(geom_graph, list_nodes, out string errMsg))
            {
                MessageBox.Show(errMsg);
                return;
            }

            // discard
            DiscardNodesAction discardAction = new DiscardNodesAction(geom_graph, list_nodes);
            // On failure the header gives the full ErrorSet count, but at most five entries are
            // listed, each with its optional reason, before "...". For example, eight errors
            // produce a header of 8 with five names.
            if (!activeProject.UndoRedoManager.DoAction(discardAction))
            {
                if (discardAction.ErrorSet.Any())
                {
                    string msg = "Error discarding " + discardAction.ErrorSet.Count + " entities:";
                    int ml = 5;
                    int m = 0;
                    foreach (var set in discardAction.ErrorSet)
                    {
                        msg += Environment.NewLine + set.Item1.Name;
                        if (!string.IsNullOrEmpty(set.Item2))
                            msg += ": " + set.Item2;
                        m++;
                        if (m == ml)
                        {
                            msg += Environment.NewLine + "...";
                            break;
                        }
                    }
                    MessageBox.Show(msg);
                }

            }
        }

        /// <summary>
        /// Checks if the <paramref name="wrapper"/> can be discarded from the
        /// use of <paramref name="graph"/>,
        /// </summary>
        /// <param name="graph">Graph that contains <paramref name="wrapper"/></param>
        /// <param name="wrapper">Entity (wrapper) that may be discarded</param>
        /// <param name="errMsg">Message useful for determining why entity cannot be discarded</param>
        /// <returns>
        /// True if a valid wrapper and valid use case for removing the wrapper's node.
        /// False otherwise, with <paramref name="errMsg"/> gives a user-accessible
        /// message for error information.
        /// </returns>
        private static bool isSelectedGeometryDiscardable(CAD3DGraph graph, IViewIndependentEntityWrapper wrapper, out string errMsg)
        {
            // Anything other than a GeometryNode is rejected with a fixed message. For a
            // GeometryNode, the result and the message come from the graph's canDiscardFast.
            bool discardable = false;

            if (wrapper is GeometryNode geomNode)
                discardable = graph.canDiscardFast(geomNode, out errMsg); // Use fast verions since we're checking front end options
            else
                errMsg = "The selected geometry is not an entity.";

            return discardable;
        }

        #endregion

        #region ExtrudeGeom Command

        /// <summary>
        /// Gets the ExtrudeGeomCommand which defines the action to be taken,
        /// when the menu item is clicked.
        /// </summary>
        public ICommand ExtrudeGeomCommand
        {
            get
            {
                if (_extrudeGeomCommand == null)
                {
                    _extrudeGeomCommand = new RelayCommand((p) => this.OnExtrudeGeom(p), (p) => this.CanExtrudeGeom(p));
                }
                return _extrudeGeomCommand;
            }
        }
        private RelayCommand _extrudeGeomCommand;

        /// <summary>
        /// Enabled when the project is Idle, the graph holds at least one curve or surface node,
        /// and at least one selected GeometryNode's CleanEntity is an open surface or a contour.
        /// </summary>
        private bool CanExtrudeGeom(object parameter)
        {
            bool isEnabled = false;
            Project activeProject;

            if (CommandList.GetCommandParameterActiveObject<Project>(true, parameter, out activeProject))
            {
                if (activeProject.ActiveOperation == "Idle")
                {
                    var graph = (activeProject as ICAD3DProject).GeomGraph;
                    var hasSelectedGeom = (graph.GeometryDisplayControl.SelectedGeometry.Any()

                            && graph.GeometryDisplayControl.SelectedGeometry.Any(g => g is GeometryNode && (Geometer.IsOpenSurface((g as GeometryNode).CleanEntity) || Geometer.IsContour((g as GeometryNode).CleanEntity)))
                            );
                    // The non-short-circuit & gives the same result as && here, because both sides
                    // are plain booleans that have already been computed.
                    isEnabled = (!graph.GeometryNodesCurves.IsEmpty || !graph.GeometryNodesSurfaces.IsEmpty) & hasSelectedGeom;
                }
            }
            return isEnabled;
        }


        #endregion
    }
}
