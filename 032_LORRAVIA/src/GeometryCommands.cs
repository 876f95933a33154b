/*
 * Builds and exposes the geometry commands of a CAD project, mainly those that create, set, clear,
 * divide and simplify the "External" box around the model. Each command property creates its
 * RelayCommand or UICommand on first access and keeps it in a backing field. Every Can* method
 * resolves the command parameter to a project or view model and requires its ActiveOperation to be
 * "Idle". Create External sizes a default box from the graph, shows a modeless window whose
 * property changes drive a live preview, and on close adds a mesh node and then marks it External
 * through the undo manager. Subclasses supply the roles, the mesher, the node-manipulation rule
 * and the viewport hooks.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using MathNet.Numerics;
using devDept.Eyeshot;
using Environment = System.Environment;
using System.Xml.Linq;
#pragma warning disable
namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {
        #region Member Variables
        /// <summary>
        /// Stored in Project.ActiveOperation while the create-external window is open, so every
        /// Can* check for "Idle" fails during that time.
        /// </summary>
        public const string CREATE_EXTERNAL_OP = "Create External";
        /// <summary>
        /// Backing field for CreateExternalCommand, created on first access of the property.
        /// </summary>
        RelayCommand _createExternalCommand;

        private IList<GeometryNode> _GeometryNodesToTransform = new List<GeometryNode>();

        /// <summary>
        /// The GeometryNode test comes first, so the IEntityContainer cast only runs on
        /// GeometryNode items and cannot fail on other wrapper types; it matches nodes whose entity
        /// is a curve.
        /// </summary>
        private readonly Func<IViewIndependentEntityWrapper, bool> fromContoursGeomSelection = g => g is GeometryNode && ((IEntityContainer)g).Entity is ICurve;
        #endregion
        #region Initialization
        /// <summary>
        /// Keeps no state of its own and passes the workspace to the UICommandList base.
        /// </summary>
        public GeometryCommands(Workspace ws) : base(ws) { }
        #endregion
        #region Utilities        
        /// <summary>
        /// Computes min/max corners for a new External box from the volume and borehole leaves
        /// whose role is one of the subclass's roles to consider. If nothing is found, it can fall
        /// back to construction nodes, and then to a 0..10 cube. If any entity used is an open
        /// surface, the box is padded and flattened boxes are thickened. forceUseCorners becomes
        /// true only when construction nodes are used. useConstructionNodesOverride skips the
        /// prompt when it is not null.
        /// </summary>
        public void GetDefaultExternalBoxDimensions(CAD3DGraph graph, out Point3D min, out Point3D max, out bool forceUseCorners, bool? useConstructionNodesOverride = null)
        {
            // The inverted sentinels let any real point shrink min and grow max. A coordinate
            // still at its sentinel afterwards is treated below as "no geometry found".
            min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
            forceUseCorners = false;
            var roles_to_consider = new List<string>();
            // Only the roles to consider are needed here, so the expansion roles and the default
            // role are discarded.
            SetupCreateExternalRoles(out roles_to_consider, out _, out _);

            bool includes_open_surface = false;

            IEnumerable<GeometryNode> gnodes = graph.getVolumeAndBoreholeLeaves();
            List<Entity> entities = new List<Entity>();

            foreach (GeometryNode gn in gnodes)
            {
                if (roles_to_consider.Contains(gn.Role))
                {
                    entities.Add(gn.CleanEntity);
                    // The flag is OR-accumulated, so one open surface among the entities is enough
                    // to trigger the padding step below.
                    includes_open_surface |= Geometer.IsOpenSurface(gn.CleanEntity);
                }
            }

            Custom.BoundingBoxOfEntities(entities, ref min, ref max);

            // If there is no geometry, check for any construction nodes.
            if (min.X == double.MaxValue)
            {
                // Filters the same leaf set again, this time by the construction role instead of
                // the considered roles.
                var con_gns = gnodes.Where(gn => gn.Role == CAD3DGraph.CONSTRUCTION_ROLE);
                if (con_gns.Any())
                {
                    // A null override shows a Yes/No prompt whose default answer is Yes. A true or
                    // false override decides without asking.
                    bool? usenodes = useConstructionNodesOverride;
                    if(usenodes == null)
                        usenodes = DXMessageBox.Show(Application.Current.MainWindow, "Would you like to size the External Box using the Construction entities?", "Create External Box", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)== MessageBoxResult.Yes; 
                    if(usenodes.Value)
                    { 
                        // Set before the box is recomputed, so the caller is told to use corners
                        // even if the construction entities add no extent.
                        forceUseCorners = true;
                        foreach (GeometryNode gn in con_gns)
                        {
                            entities.Add(gn.CleanEntity);
                            includes_open_surface |= Geometer.IsOpenSurface(gn.CleanEntity);
                        }
                        // Recomputes the box over every collected entity, reusing the same min and
                        // max references.
                        Custom.BoundingBoxOfEntities(entities, ref min, ref max);
                    }
                }
            }

            // If there is still no geometry then just use a default dimension.
            if (min.X == double.MaxValue || min.Y == double.MaxValue || min.Z == double.MaxValue)
            {
                min.X = min.Y = min.Z = 0;
            }
            if (max.X == double.MinValue || max.Y == double.MinValue || max.Z == double.MinValue)
            {
                max.X = max.Y = max.Z = 10;
            }

            // Example: min (0,0,0), max (100,100,10) gives center (50,50,5) and delta = 0.05 *
            // 70.89 ≈ 3.54.
            if (includes_open_surface)
            {
                var center = (max + min) / 2.0;

                var delta = center.DistanceTo(min) * 0.05;
                // X and Y move inward by delta while Z moves outward. In the example, min becomes
                // (3.54,3.54,-3.54) and max becomes (96.46,96.46,13.54).
                min.X += delta;
                min.Y += delta;
                min.Z -= delta;
                max.X -= delta;
                max.Y -= delta;
                max.Z += delta;

                var dx = Math.Abs(max.X - min.X);
                var dy = Math.Abs(max.Y - min.Y);
                var dz = Math.Abs(max.Z - min.Z);
                // If the height is less than half the smaller lateral side, Z is reset around the
                // unchanged center. In the example, dz 17.09 < 46.46, so Z runs from 5 - 23.23 =
                // -18.23 to 28.23.
                var minLateral = 0.5 * Math.Min(dx, dy);
                if (dz < minLateral)
                {
                    min.Z = center.Z - minLateral / 2;
                    max.Z = center.Z + minLateral / 2;
                }
            }
        }
        #endregion

        /// <summary>
        /// Launches the create external dialog box
        /// </summary>
        public ICommand CreateExternalCommand { get { return _createExternalCommand ?? (_createExternalCommand = new RelayCommand(p => OnCreateExternal(p), p => CanCreateExternal(p))); } }
        /// <summary>
        /// Requires the parameter to resolve to a CADDocumentViewModel, an idle project, and a
        /// geometry graph with no external piece yet.
        /// </summary>
        private bool CanCreateExternal(object parameter)
        {
            bool can = false;
            CADDocumentViewModel cadViewModel;
            if (CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(Reject: true, parameter, out cadViewModel))
            {
                can = cadViewModel.Proj.ActiveOperation == "Idle"
                    && !cadViewModel.CADProj.GeomGraph.HasAnyExternalPiece;
            }
            return can;
        }
        /// <summary>
        /// Opens the modeless create-external window and wires its PropertyChanged and Closed
        /// handlers. The method returns right away, and the box is created only in the Closed
        /// handler. PreActions, when given, are attached to the set-external action, not to the box
        /// creation.
        /// </summary>
        protected virtual void OnCreateExternal(object parameter, List<UndoableAction> PreActions = null)
        {
            if (CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(Reject: false, parameter, out var view))
            {
                CAD3DGraph geom_graph = view.CADProj.GeomGraph;
                Project p = view.Proj;
                var cam = view.CADProjectViewContext.ViewportLayout;
                // Only default_role is used afterwards, as the role of the new box node.
                SetupCreateExternalRoles(out var roles_to_consider, out var roles_for_expansion, out var default_role);
                p.ActiveOperation = CREATE_EXTERNAL_OP;
                // No override is passed, so the construction-node prompt can appear here while the
                // operation is already active.
                GetDefaultExternalBoxDimensions(geom_graph, out Point3D min, out Point3D max, out bool forceUseCorners);
                Point3D default_expansion = ((ICAD3DProject)p).ExternalExpansionFactorDefault;
                CreateExternalWindow win = new CreateExternalWindow(Application.Current.MainWindow, geom_graph.GlobalOffset, min, max, forceUseCorners, default_expansion, geom_graph);
                string tempName = "External Preview";
                // The same temporary name labels the preview tuple built in the PropertyChanged
                // handler.
                BoxHelperCommands.BeginBoxResizing(win, null, tempName, true);
                ResetViewportsAfterCreatePreview(view);
                win.PropertyChanged += (sender, args) =>
                {
                    // A fresh list on each change means the preview is replaced by the current box
                    // only, or cleared when no preview entity exists.
                    List<Tuple<Entity, string, PropertyData, LabelModel>> additionalPreviewItems = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    var _boxDraggingControl = view.BoxDraggingCtrl;
                    // Changes are ignored while the window is hidden or while the dragging control
                    // reports IndexLocked, leaving the preview as it is.
                    if (!win.IsVisible || _boxDraggingControl.IndexLocked)
                        return;
                    // Dimension mode derives corners from center ± half sizes. For example, center
                    // (0,0,0) with L 10, W 4, H 2 gives (-5,-2,-1) and (5,2,1). Zero extent on any
                    // axis stops the update.
                    if (win.SelectedDefinitionMethod == CreateExternalWindow.eExternalDefinitionMethods.DEFINED_BY_DIMENSIONS)
                    {
                        var diag = new Vector3D(win.BoxLength / 2.0, win.BoxWidth / 2.0, win.BoxHeight / 2.0);
                        win.Corner0 = win.Center - diag;
                        win.Corner1 = win.Center + diag;
                        if (win.Corner0.X == win.Corner1.X || win.Corner0.Y == win.Corner1.Y || win.Corner0.Z == win.Corner1.Z)
                            return;
                    }
                    else if (win.SelectedDefinitionMethod == CreateExternalWindow.eExternalDefinitionMethods.DEFINED_BY_TWO_CORNERS)
                    {
                        // Corner mode derives center and sizes instead. For example, corners
                        // (2,0,0) and (-4,6,3) give center (-1,3,1.5) and sizes 6, 6, 3.
                        win.Center = 0.5 * (win.Corner0 + win.Corner1);
                        win.BoxLength = Math.Abs(win.Corner1X - win.Corner0X);
                        win.BoxWidth = Math.Abs(win.Corner1Y - win.Corner0Y);
                        win.BoxHeight = Math.Abs(win.Corner1Z - win.Corner0Z);
                        if (win.Corner0.X == win.Corner1.X || win.Corner0.Y == win.Corner1.Y || win.Corner0.Z == win.Corner1.Z)
                            return;
                    }
                    else
                    {
                        // In the remaining mode only the expansion factors are checked, and any
                        // factor ≤ 0 stops the update.
                        if (win.ExpansionFactorX <= 0 || win.ExpansionFactorY <= 0 || win.ExpansionFactorZ <= 0)
                            return;
                    }
 
                    Transformation rotation = null;
                    // A change to one of the angle properties rebuilds the rotation from all three
                    // angles. Any other change keeps the control's current rotation (null if it
                    // has none) and applies the corners to it.
                    if (args.PropertyName == nameof(win.XDegrees) || args.PropertyName == nameof(win.YDegrees) || args.PropertyName == nameof(win.ZDegrees))
                    {
                        rotation = BoxHelperCommands.CreateRotation(win.XDegrees, win.YDegrees, win.ZDegrees);
                        BoxHelperCommands.SetRotation(rotation);
                    }
                    else
                    {
                        // The clone means the rotation passed back to SetCornersKeepAxes is not
                        // the instance the control already holds.
                        rotation = _boxDraggingControl.Rotation?.Clone() as Transformation;
                        _boxDraggingControl.SetCornersKeepAxes(win.Corner0, win.Corner1, rotation);
                    }

                    Entity preview = _boxDraggingControl.Preview;
                    if (preview != null)
                    {
                        // The preview uses the graph's current default property and no label
                        // model.
                        additionalPreviewItems.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, tempName, geom_graph.GetCurrentDefaultProperty(), null));
                        _boxDraggingControl.NearestCornerOrCenter(); 
                    }
                    // set preview now
                    geom_graph.TemporaryGeom.SetPreview(additionalPreviewItems);
                };
                // CloseBoxResizing runs on every close, including a cancel, and the box is only
                // added when ModelessResult is true.
                win.Closed += (sender, args) =>
                {
                    Entity box = BoxHelperCommands.CloseBoxResizing(win, win.Corner0, win.Corner1, out var primitive_params);
                    if (win.ModelessResult)
                    {
                        // A null mesh means the box could not be meshed, and the handler stops
                        // before any undo action is done.
                        Mesh meshEnt = Geometer.ConvertToMesh(box);
                        if (meshEnt == null)
                        {
                            MessageBox.Show("Error creating external box. Parameters are ill-defined?\n\n");
                            return;
                        }
                        // The box becomes a node named "External" with the subclass default role,
                        // with the mesh as its clean entity and no original entity.
                        AddPrimitiveGeomAction action = new AddPrimitiveGeomAction(geom_graph, "External", origEntity: null, cleanEntity: meshEnt, default_role, paramters: null);
                        if (p.UndoRedoManager.DoAction(action))
                        {
                            ResetViewportsAfterCreateBox(view);
                            // The set-external action runs only after the add action succeeded,
                            // and it targets the node that the add action created.
                            UndoableAction setExternal = geom_graph.CreateSetExternalAction(p, (GeometryNode)action.NewNode, true);
                            if (PreActions != null)
                                setExternal.PreActions = PreActions;
                            if (!p.UndoRedoManager.DoAction(setExternal))
                            {
                                MessageBox.Show("Error setting External.\n\n" + setExternal.Log);
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error creating box. Is box degenerate (has no volume)?\n\n" + action.Log);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Hook run right after box resizing starts; it does nothing unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual void ResetViewportsAfterCreatePreview(CADDocumentViewModel view)
        { }

        /// <summary>
        /// Hook run after the box node is added and before it is set as External; it does nothing
        /// by default.
        /// </summary>
        protected virtual void ResetViewportsAfterCreateBox(CADDocumentViewModel view)
        { }

        protected UICommand _createExternalFromSurfaceCommand;
        /// <summary>
        /// Created on first access with the workspace context and the command name string.
        /// </summary>
        public virtual ICommand CreateExternalFromSurfaceCommand { get { return _createExternalFromSurfaceCommand ?? (_createExternalFromSurfaceCommand = new CreateExternalFromSurfaceUIC(WorkspaceContext, "CreateExternalFromSurfaceCommand")); } }

        protected UICommand _createVolumeFromSurfaceCommand;
        public virtual ICommand CreateVolumeFromSurfaceCommand { get { return _createVolumeFromSurfaceCommand ?? (_createVolumeFromSurfaceCommand = new CreateVolumeFromSurfaceUIC(WorkspaceContext, "CreateVolumeFromSurfaceCommand")); } }

        /// <summary>
        /// Subclasses provide the roles that size the default box, the roles used for expansion,
        /// and the role given to a newly created External box.
        /// </summary>
        protected abstract void SetupCreateExternalRoles(out List<string> roles_to_consider, out List<string> roles_for_expansion, out string default_role);

        protected abstract IV1BCMesher GetV1BCMesher();

        #region ExtendExternal
        /// <summary>
        /// Passed as the name of the extend-external UICommand.
        /// </summary>
        public const string EXTEND_EXTERNAL = "Extending External";
        protected UICommand _extendExternalCommand;
        public virtual ICommand ExtendExternalCommand { get { return _extendExternalCommand ?? (_extendExternalCommand = new ExtendExternalUIC(WorkspaceContext, EXTEND_EXTERNAL)); } }
        #endregion

        RelayCommand _setExternalCommand;
        public ICommand SetExternalCommand { get { return _setExternalCommand ?? (_setExternalCommand = new RelayCommand(p => OnSetExternal(p), p => CanSetExternal(p))); } }
        /// <summary>
        /// Enabled only for exactly one selected GeometryNode that has a geometry role, is not
        /// already an external piece, is a closed surface, and has no child operations other than
        /// property applicators. For example, a node whose only children are property applicators
        /// qualifies.
        /// </summary>
        protected virtual bool CanSetExternal(object parameter)
        {
            bool can = false;
            if (CommandList.GetCommandParameterActiveObject<Project>(Reject: true, parameter, out Project proj))
            {
                CAD3DGraph g = ((ICAD3DProject)proj).GeomGraph;
                if (proj.ActiveOperation == "Idle" && g.GeometryDisplayControl.SelectedGeometry.Count() == 1)
                {
                    var gn = g.GeometryDisplayControl.SelectedGeometry.First() as GeometryNode;
                    if (gn != null && CAD3DGraph.IsGeometryRole(gn.Role) && !CAD3DGraph.GetIsExternalPiece(gn) && Geometer.IsClosedSurface(gn.CleanEntity))
                    {
						can = gn.Children.Count(on => !(on is PropertyApplicatorNode)) == 0;
                    }
                }
            }
            return can;
        }
        /// <summary>
        /// Relies on CanSetExternal having passed, since it uses the first selected item directly.
        /// The selection is cleared only when the action succeeds.
        /// </summary>
        protected virtual void OnSetExternal(object parameter, List<UndoableAction> PreActions = null)
        {
            CommandList.GetCommandParameterActiveObject<Project>(Reject: false, parameter, out Project proj);
            CAD3DGraph g = ((ICAD3DProject)proj).GeomGraph;
            GeometryNode newExt = g.GeometryDisplayControl.SelectedGeometry.First() as GeometryNode;
            SetExternalAction action = g.CreateSetExternalAction(proj, newExt, true);
            if (PreActions != null)
                action.PreActions = PreActions;
            if (proj.UndoRedoManager.DoAction(action))
            {
                g.GeometryDisplayControl.ClearSelection(this);
            }
        }

        RelayCommand _clearExternalCommand;
        public ICommand ClearExternalCommand { get { return _clearExternalCommand ?? (_clearExternalCommand = new RelayCommand(p => OnClearExternal(p), p => CanClearExternal(p))); } }
        /// <summary>
        /// Enabled when the project is idle and the graph currently has an External.
        /// </summary>
        protected virtual bool CanClearExternal(object parameter)
        {
            bool can = false;
            if (CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(Reject: true, parameter, out CADDocumentViewModel cadDocumentViewModel))
            {
                Project proj = cadDocumentViewModel.Proj;
                CAD3DGraph g = ((ICAD3DProject)proj).GeomGraph;
                if (proj.ActiveOperation == "Idle")
                {
                    can = g.External != null;
                }
            }
            return can;
        }
        /// <summary>
        /// Passing null as the node to CreateSetExternalAction makes it the clearing action; the
        /// DoAction result is not checked.
        /// </summary>
        private void OnClearExternal(object parameter)
        {
            if (CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(Reject: false, parameter, out CADDocumentViewModel cadDocumentViewModel))
            {
                Project proj = cadDocumentViewModel.Proj;
                CAD3DGraph g = ((ICAD3DProject)proj).GeomGraph;
                proj.UndoRedoManager.DoAction(g.CreateSetExternalAction(proj, null, true));
            }
        }

        /// <summary>
        /// Passed as the name of the partition UICommand.
        /// </summary>
        public const string PARTITION_EXTERNAL = "PartitionExternal";
        UICommand _partitionExternalCommand;
        /// <summary>
        /// Region directives do not separate members, so this attribute applies to the
        /// PartitionExternalCommand property below.
        /// </summary>
        [URL("geology\\geometry\\divide_un-divide_all_geometry.htm")]
        #region PartitionExternalCommand
        public ICommand PartitionExternalCommand { get { return _partitionExternalCommand ?? (_partitionExternalCommand = new PartitionExternalUIC(WorkspaceContext, PARTITION_EXTERNAL)); } }
        #endregion PartitionExternalCommand

        RelayCommand _unpartitionExternalCommand;
        #region UnPartitionExternalCommand
        public ICommand UnPartitionExternalCommand { get { return _unpartitionExternalCommand ?? (_unpartitionExternalCommand = new RelayCommand(p => OnUnPartitionExternal(p), p => CanUnPartitionExternal(p))); } }
        /// <summary>
        /// The `as` cast with a null check disables the command for projects that are not
        /// ICAD3DProject, and the external must already be divided.
        /// </summary>
        private bool CanUnPartitionExternal(object parameter)
        {
            bool can = false;
            if (CommandList.GetCommandParameterActiveObject<Project>(Reject: true, parameter, out Project proj))
            {
                var geom = (proj as ICAD3DProject)?.GeomGraph;
                can = proj.ActiveOperation == "Idle" && geom != null && geom.IsExternalDivided;
            }
            return can;
        }
        /// <summary>
        /// Returns the undo manager's result and shows a message when it fails.
        /// </summary>
        protected virtual bool OnUnPartitionExternal(object parameter)
        {
            CommandList.GetCommandParameterActiveObject<Project>(Reject: false, parameter, out Project proj);
            UnPartitionExternalAction action = new UnPartitionExternalAction(((ICAD3DProject)proj).GeomGraph);
            bool result = proj.UndoRedoManager.DoAction(action);
            if (!result)
            {
                MessageBox.Show("Could not Un-Divide geometry.");
            }
            return result;
        }
        #endregion UnPartitionExternalCommand

        RelayCommand _cleanGeometryHistoryCommand;
        public ICommand CleanGeometryHistoryCommand { get { return _cleanGeometryHistoryCommand ?? (_cleanGeometryHistoryCommand = new RelayCommand(p => OnCleanGeometryHistory(p), p => CanCleanGeometryHistory(p))); } }
        /// <summary>
        /// The parameter must be an ICAD3DProject that is also a Project whose operation is idle.
        /// </summary>
        private bool CanCleanGeometryHistory(object parameter)
        {
            bool can = false;
            if (CommandList.GetCommandParameterActiveObject<ICAD3DProject>(Reject: true, parameter, out ICAD3DProject proj))
            {
                if (proj is Project p && p.ActiveOperation == "Idle")
                {
                    can = true;
                }
            }
            return can;
        }
        /// <summary>
        /// Marks the operation, asks for confirmation (default No), then runs the graph
        /// simplification asynchronously with no progress bar or cancel. ActiveOperation is reset
        /// either here or in the worker's completion handler, never both.
        /// </summary>
        private void OnCleanGeometryHistory(object parameter)
        {
            CommandList.GetCommandParameterActiveObject(Reject: false, parameter, out ICAD3DProject proj);
            Project project = (Project)proj;
            project.ActiveOperation = "CleanGeometryHistory";
            
            bool show_ex_proj_msg = true;
            // Read before the dialog, so the decision to add the external simplification depends
            // on the graph state at this moment.
            bool hasExternalSubtree = proj.GeomGraph.ExternalSubTreeExists;
            
            MessageBoxResult res = MessageBox.Show(Application.Current.MainWindow, "Cleaning the history can improve performance for large projects. This will prevent you from using the originally imported or created versions of your geometry (before operations like Translate, Simplify, etc). Would you like to continue?", "Clean Geometry History?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            bool workerMayChangeOperation = false;
            if (res == MessageBoxResult.Yes)
            {
                if (show_ex_proj_msg)
                {
                    List<GeometryNode> candidates = GeometryProcessingHistory.getNodesWithRemovableGeometryProcessingHistory(proj.GeomGraph);

                    // Simplifies the removable-history candidates outside the External subtree,
                    // using the project location.
                    UndoableAction simplifyAction = new NonExternalGraphSimplificationAction(candidates, proj.GeomGraph, project.Location);
                    
                    if (hasExternalSubtree)
                    {
                        UndoableAction usaction = new ExternalGraphSimplificationAction(proj.GeomGraph);
                        // The External subtree is simplified as a post action of the same undoable
                        // action.
                        simplifyAction.PostActions.Add(usaction);
                    }

                    // From here on, the completion handler is responsible for resetting
                    // ActiveOperation.
                    workerMayChangeOperation = true;
                    EventHandler<RunWorkerCompletedEventArgs> workerCompleted = (sender, args) =>
                    {
                        if (sender is RFCBackgroundWorker b)
                        {
                            // The failure message appears only when the result is an
                            // AsyncActionArg with Success false; any other result takes the
                            // success branch.
                            if (b.Result is AsyncActionArg w && !w.Success)
                            {
                                MessageBox.Show("Failed to clean geometry history." + (string.IsNullOrEmpty(simplifyAction.Log) ? "" : Environment.NewLine + Environment.NewLine + simplifyAction.Log));
                            }
                            else
                            {
                                // The save prompt is deferred by 50 ms through a one-shot timer
                                // that stops on its first tick, so it opens after the completion
                                // handler has returned.
                                System.Windows.Threading.DispatcherTimer dispatcher_timer = new System.Windows.Threading.DispatcherTimer();
                                dispatcher_timer.Tick += (_, __) =>
                                {
                                    dispatcher_timer.Stop();
                                    if (MessageBox.Show(Application.Current.MainWindow, "Optimizing for file size can significantly decrease the amount space a project takes up on disk. This does not affect the contents of project.", "Save and optimize for file size?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                    {
                                        WorkspaceContext.persistence_commands.Save(WorkspaceContext, project, false, true);
                                    }
                                };
                                dispatcher_timer.Interval = new TimeSpan(0, 0, 0, 0, 50 /*MilliSeconds*/);
                                dispatcher_timer.Start();
                            }
                        }
                        // Runs for every completion, whether or not the sender is an
                        // RFCBackgroundWorker.
                        project.ActiveOperation = "";
                    };
                    project.UndoRedoManager.DoActionAsync(simplifyAction, project.LongActionHandler,
                        workerCompleted, (CancelEventHandler)null, "Cleaning geometry history", allowProgress: false, allowCancel: false);
                }
            }

            // Reached without async work when the user answers No, so the operation is reset here.
            if (!workerMayChangeOperation)
                project.ActiveOperation = "";
        }

        #region Collapse External Boundaries
        private UICommand _collapse_external_boundaries_command;
        public ICommand CollapseExternalBoundariesCommand { get { return _collapse_external_boundaries_command ?? (_collapse_external_boundaries_command = new CollapseExternalBoundariesUIC(WorkspaceContext)); } }
        #endregion

        #region Discard Isolated
        private UICommand _discard_isolated_command;
        public ICommand DiscardIsolatedCommand { get { return _discard_isolated_command ?? (_discard_isolated_command = new DiscardIsolatedUIC(WorkspaceContext)); } }
        #endregion

        #region Segmenter
        RelayCommand _segmenterCommand;
        public ICommand SegmenterCommand { get { return _segmenterCommand ?? (_segmenterCommand = new RelayCommand(p => OnSegment(p), p => CanSegment(p))); } }

        /// <summary>
        /// Enabled when the project is idle, the graph has volumes, and at least one selected item
        /// is a GeometryNode.
        /// </summary>
        private bool CanSegment(object parameter)
        {
            if (!CommandList.GetCommandParameterActiveObject(Reject: true, parameter, out Project proj))
                return false;
            var graph = ((ICAD3DProject)proj).GeomGraph;
            if ("Idle".Equals(proj.ActiveOperation) && !graph.GeometryNodesVolumes.IsEmpty)
                return graph.GeometryDisplayControl.SelectedGeometry.Any(g => g is GeometryNode);
            return false;
        }

        /// <summary>
        /// Returns a sweep's rail when the geometry's parent operation is a SweepNode. Otherwise it
        /// returns the first child of the geometry's ReprofileNode child, or null if there is none.
        /// SingleOrDefault throws if there are two or more ReprofileNode children.
        /// </summary>
        public static GeometryNode TryGetPathFromGeometry(GeometryNode geometry)
        {
            if (geometry == null)
                return null;

            GeometryNode pathNode = null;
            var sweepNode = geometry.ParentOperation as SweepNode;
            if (sweepNode == null)
            {
                //if the geometry has been reprofiled then walk their children to find a 'rail' geometry of a sweep operation
                var reprofileNode = (ReprofileNode)geometry.Children.SingleOrDefault(op => op is ReprofileNode);
                if (reprofileNode != null)
                {
                    pathNode = (GeometryNode)reprofileNode.Children[0];
                }
            }
            else
            {
                pathNode = sweepNode.Rail;
            }

            return pathNode;
        }

        /// <summary>
        /// Collects the closed-surface volumes into an observable collection, and sel_gn is the
        /// first selected one in that order. Both outputs stay null when there are no such volumes.
        /// </summary>
        public static void FindSegmentableGeometry(CAD3DGraph graph, out System.Collections.ObjectModel.ObservableCollection<GeometryNode> seg_gns, out GeometryNode sel_gn)
        {
            seg_gns = null;
            sel_gn = null;
            var gns = graph.GeometryNodesVolumes.Cast<GeometryNode>().Where(gn => Geometer.IsClosedSurface(gn.CleanEntity));
            if (gns == null || !gns.Any())
                return;
            seg_gns = new System.Collections.ObjectModel.ObservableCollection<GeometryNode>(gns);
            foreach (GeometryNode gn in gns)
                if (gn.IsSelected)
                {
                    sel_gn = gn;
                    break;
                }
        }
        #endregion Segmenter

        #region "geometry"

        #region Extrapolation
        #endregion Extrapolation

        #region Copy
        #endregion

        #region Delete
        /// <summary>
        /// Subclasses decide whether a node's geometry may be edited.
        /// </summary>
        protected abstract bool CanManipulateGeometryOfNode(GeometryNode n);
        #endregion

        #region Discard
        #endregion Discard

        #region Extrude
        #endregion Extrude

        #region Loft
        RelayCommand _loftGeomCommand;
        #endregion Loft

        #region Section
        RelayCommand _sectionCommand;
        #endregion Section

        #region ReverseCurve
        #endregion ReverseCurve

        #region ExtractBoundingCurve
        #endregion ExtractBoundingCurve

        #region Union
        #endregion

        #region Difference
        #endregion

        #region Intersection
        RelayCommand _intersectionGeomCommand;
        #endregion

        #region Split
        RelayCommand _splitGeomCommand;
        #endregion Split

        #region FreehandManipulation
        RelayCommand _freehandManipulationCommand;
        #endregion FreehandManipulation

        #region TranslateAlongAxis

        /// <summary>
        /// Operation name constant for translating geometry.
        /// </summary>
        public const string TranslateGeom = "Translate Geometry";
        RelayCommand _translateGeomCommand;
        #endregion

        #region SnapGeom

        /// <summary>
        /// Operation name constant for snapping geometry.
        /// </summary>
        public const string SnapGeom = "Snap Geometry";
        RelayCommand _snapGeomCommand;
        #endregion

        #region RotateAlongAxis
        RelayCommand _rotateGeomCommand;
        #endregion RotateAlongAxis
        #region ScaleAlongAxis
        RelayCommand _scaleGeomCommand;
        #endregion ScaleAlongAxis

        #region ConvertPolylineToPolygon
        RelayCommand _CreatePolygonsFromPolylinesCommand;
        #endregion ConvertPolylineToPolygon

        #region CopyMultipleGeomCommand
        RelayCommand _copyMultipleGeomCommand;
        #endregion CopyMultipleGeomCommand

        #region RevolveGeomCommand
        RelayCommand _revolveGeomCommand;
        #endregion RevolveGeomCommand

        #region EditCoordGeom
        RelayCommand _editCoordGeomCommand;
        #endregion EditCoordGeom

        #region Repair and Remesh
        /// <summary>
        /// Mixes RelayCommand fields, which wrap delegates, with UICommand fields, which hold
        /// command objects such as the *UIC types created above.
        /// </summary>
        private RelayCommand _geometryRepairCommand;
        private RelayCommand _collapseSmallVolumesCommand;
        private UICommand _remesh_command;
        private RelayCommand _simplifyTriangulationCommand;
        private UICommand _merge_command;
        private UICommand _create_volume_command;
        private UICommand _convex_hull_command;
        private UICommand _split_disjoint_surface_command;
        private UICommand _split_nonmanifold_surface_command;
        #endregion

        #region Add Surface

        /// <summary>
        /// Three backing fields declared together for the add-surface commands.
        /// </summary>
        private RelayCommand _addSurfaceByLocation, _addSurfaceFromExisting, _addSurfaceFromExistingContours;

        #endregion

        #region ShrinkwrapToExternal
        /// <summary>
        /// UICommand backing field for the shrink-wrap command.
        /// </summary>
        private UICommand _shrink_wrap_command;
        #endregion

        #endregion
    }
}
