/*
 * Runs the subtract, intersect and split operations on closed geometry, plus an interactive
 * freehand transform and the availability check for translation. Each Can method allows its
 * command only while the project's ActiveOperation is "Idle" and the current selection fits the
 * command. Each boolean handler builds candidate lists from the graph, opens a window preselected
 * from the current selection, and mirrors the window's picks onto the nodes' IsSelected. Closing
 * that window with a positive result runs an undoable action asynchronously, with ActiveOperation
 * holding the operation's name until completion sets it back to "Idle". The freehand handler
 * enables the object manipulator, keeps the target nodes in _GeometryNodesToTransform, and
 * subscribes Done and Cancel handlers; the Done handler applies the transform, and both handlers
 * clean up and unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LORRAVIA.UserInterface;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using devDept.Geometry;
using System.Collections;
using Entity = devDept.Eyeshot.Entities.Entity;

namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {
        /// <summary>
        /// Lets the user subtract one closed, non-external, unconstrained solid from another, then
        /// runs a DifferenceGeomAction in the background.
        /// </summary>
        private void OnDifferenceGeom(object parameter)
        {
            Project proj;
            // The boolean result of the lookup is ignored, so proj is used below without a null
            // check.
            GetCommandParameterActiveObject(false, parameter, out proj);

            CAD3DGraph graph = (proj as ICAD3DProject).GeomGraph;

            // This is a deferred query, and each collection constructor below enumerates it
            // separately. The volume list and the splitter list therefore hold the same nodes in
            // the same order, and the user picks both from one pool.
            var solids = graph.GeometryNodeEnumerator.Where(
                gn => !CAD3DGraph.GetIsExternalPiece(gn)
                && (gn?.CleanEntity)?.IsClosedSurface() == true
                && !CAD3DGraph.IsConstrained(gn));
            var allVolumesList = new ObservableCollection<GeometryNode>(solids);
            var allSplittersList = new ObservableCollection<GeometryNode>(solids);

            // Both lists come from the same query, so their counts are equal. A single qualifying
            // solid passes this check, and the fallback below then assigns that node as both
            // volume and splitter.
            if (allVolumesList.Count == 0 || allSplittersList.Count == 0)
            {
                MessageBox.Show(@"You need one closed (non-external) volume and one other closed cutting (non-external) object to subtract.");
                return;
            }
            // The window receives the graph's GlobalOffset and is registered with the workspace as
            // a modeless window before its lists are filled.
            var win = new DifferenceWindow(Application.Current.MainWindow, graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllVolumesList = allVolumesList;
            win.AllSplittersList = allSplittersList;
            // Keeps node highlighting in step with the window: when a pick changes, the previous
            // node is deselected and the new node is selected.
            void selectionChangedEventHandler(object sender, PropertyChangedExtendedEventArgs args)
            {
                var oldGeom = args.OldValue as GeometryNode;
                if (oldGeom != null) oldGeom.IsSelected = false;
                var newGeom = args.NewValue as GeometryNode;
                if (newGeom != null) newGeom.IsSelected = true;
            }
            // The default volume is the first node, in list order, that is already selected, or
            // the first candidate if none is selected.
            bool selectedVolumeFound = false;
            foreach (GeometryNode volume in allVolumesList)
            {
                if (volume.IsSelected)
                {
                    win.SelectedVolume = volume;
                    selectedVolumeFound = true;
                    break;
                }
            }
            if (!selectedVolumeFound) win.SelectedVolume = allVolumesList[0];

            // The default splitter is the first selected node other than the volume. For example,
            // with list [A, B, C] and B and C selected, the volume is B and the splitter is C.
            bool selectedSplitterFound = false;
            foreach (GeometryNode splitter in allSplittersList)
            {
                if (splitter.IsSelected && splitter != win.SelectedVolume)
                {
                    win.SelectedSplitter = splitter;
                    selectedSplitterFound = true;
                    break;
                }
            }
            // With nothing usable selected, the first candidate is taken unless it is already the
            // volume, in which case the second is taken. For example, with [A, B] and no
            // selection, the volume is A and the splitter is B.
            if (!selectedSplitterFound)
            {
                if (allSplittersList[0] == win.SelectedVolume)
                {
                    if (1 < allSplittersList.Count)
                        win.SelectedSplitter = allSplittersList[1];
                    else win.SelectedSplitter = allSplittersList[0];
                }
                else win.SelectedSplitter = allSplittersList[0];
            }

            // After this pass, only the chosen volume and splitter are selected; every other
            // candidate is deselected.
            foreach (GeometryNode g in allVolumesList)
            {
                if (g == win.SelectedVolume || g == win.SelectedSplitter) g.IsSelected = true;
                else g.IsSelected = false;
            }
            foreach (GeometryNode g in allSplittersList)
            {
                if (g == win.SelectedVolume || g == win.SelectedSplitter) g.IsSelected = true;
                else g.IsSelected = false;
            }
            // The handlers are attached only after the initial picks are assigned, so setting
            // those defaults does not run selectionChangedEventHandler.
            win.SelectedVolumeChanged += selectionChangedEventHandler;
            win.SelectedSplitterChanged += selectionChangedEventHandler;

            // The window's final picks are read when it closes; nothing runs unless ModelessResult
            // is true.
            win.Closing += (sender, args) =>
            {
                if (win.ModelessResult)
                {
                    // The window's ReverseSplitterNormals flag is passed through to the action.
                    var gDif = new DifferenceGeomAction(graph, win.SelectedVolume, win.SelectedSplitter, win.ReverseSplitterNormals);
                    // Interrupts are enabled so that the CancelHandler given to DoActionAsync can
                    // stop the running action.
                    gDif.GeomArgs.EnableInterrupt(true);

                    EventHandler<RunWorkerCompletedEventArgs> diffGeomActionCompleted = (bw, unused) =>
                    {
                        // The worker's Result is expected to be an AsyncActionArg. When it is not,
                        // no message is shown and only the operation mark is reset.
                        AsyncActionArg args = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                        if (args != null)
                        {
                            String exitMessage = null;
                            // On success, the two inputs are deselected. An Error or Cancelled
                            // exit gets a fixed message, and any other failure shows the action's
                            // Log.
                            if (args.Success)
                            {
                                win.SelectedVolume.IsSelected = false;
                                win.SelectedSplitter.IsSelected = false;
                            }
                            else if (args.ExitState == ExitState.Error)
                            {
                                exitMessage = "Geometry could not be subtracted by the cutter";
                            }
                            else if (args.ExitState == ExitState.Cancelled)
                            {
                                exitMessage = "Operation cancelled";
                            }
                            else exitMessage = "Error intersecting geometries\n" + gDif.Log;
                            if (!String.IsNullOrEmpty(exitMessage)) MessageBox.Show(exitMessage);
                        }
                        // This reset runs for every outcome, so the Can methods, which require
                        // "Idle", become available again.
                        proj.ActiveOperation = "Idle";
                    };

                    // The mark is set before scheduling, so the Idle checks in the Can methods
                    // block other commands while the subtraction runs.
                    proj.ActiveOperation = "DifferenceGeom";
                    // When DoActionAsync returns false, the mark is reset here so that commands
                    // are not left disabled.
                    if (!proj.UndoRedoManager.DoActionAsync(gDif, proj.LongActionHandler,
                        diffGeomActionCompleted, gDif.GeomArgs.CancelHandler(),
                        "Subtract Geometry", allowProgress: true, allowCancel: true))
                        proj.ActiveOperation = "Idle";
                }
            };
            // Modal display: this call returns only after the window closes, by which point the
            // Closing handler has already scheduled the action.
            win.ShowDialog();
        }



        /// <summary>
        /// IntersectionGeomCommand
        /// </summary>
        public ICommand IntersectionGeomCommand
        {
            // The RelayCommand is created on first access, and the same instance is returned
            // afterwards.
            get
            {
                if (_intersectionGeomCommand == null)
                {
                    _intersectionGeomCommand = new RelayCommand(
                        p => OnIntersectionGeom(p),
                        p => CanIntersectionGeom(p)
                        );
                }
                return _intersectionGeomCommand;
            }
        }
        /// <summary>
        /// Allows intersection only when exactly two items are selected and both are closed
        /// surfaces that are not external pieces. For example, three selected solids give false.
        /// </summary>
        private bool CanIntersectionGeom(object parameter)
        {
            Project proj;
            // The || short-circuits, so proj is not dereferenced when the lookup fails.
            if (!GetCommandParameterActiveObject(true, parameter, out proj) || !"Idle".Equals(proj.ActiveOperation))
                return false;
            // The closed check reads the item's ViewIndependentNode.CleanEntity, while the
            // external check casts the item itself to GeometryNode.
            IReadOnlyCollection<IViewIndependentEntityWrapper> selectedItems = (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry;
            if (selectedItems.Count == 2)
                return selectedItems.All(g => ((g as ISelectableEntityModel)?.ViewIndependentNode?.CleanEntity)?.IsClosedSurface() == true && !CAD3DGraph.GetIsExternalPiece(g as GeometryNode));
            else return false;
        }
        private void OnIntersectionGeom(object parameter)
        {
            Project proj;
            GetCommandParameterActiveObject(false, parameter, out proj);

            CAD3DGraph graph = (proj as ICAD3DProject).GeomGraph;

            // Unlike the difference candidates, these are not filtered on IsConstrained.
            var allSolidsList = new ObservableCollection<GeometryNode>(graph.GeometryNodeEnumerator.Where(gn =>
                !CAD3DGraph.GetIsExternalPiece(gn) && (gn?.CleanEntity)?.IsClosedSurface() == true));

            // With at least two candidates, the fallback below always finds a second node that
            // differs from the first pick.
            if (allSolidsList.Count <= 1)
            {
                MessageBox.Show(@"You need at least two closed objects (non-external) to intersect.");
                return;
            }
            var win = new IntersectionWindow(Application.Current.MainWindow, graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllSolidsList = allSolidsList;
            void selectionChangedEventHandler(object sender, PropertyChangedExtendedEventArgs args)
            {
                var oldGeom = args.OldValue as GeometryNode;
                if (oldGeom != null) oldGeom.IsSelected = false;
                var newGeom = args.NewValue as GeometryNode;
                if (newGeom != null) newGeom.IsSelected = true;
            }
            // The first pick is the first selected candidate, or the first candidate if none is
            // selected.
            bool volume0Found = false;
            foreach (GeometryNode volume in allSolidsList)
            {
                if (volume.IsSelected)
                {
                    win.SelectedVolume0 = volume;
                    volume0Found = true;
                    break;
                }
            }
            if (!volume0Found) win.SelectedVolume0 = allSolidsList[0];
            // The second pick is the first selected candidate other than the first pick. For
            // example, with [A, B, C] and only C selected, the picks are C and A.
            bool volume1Found = false;
            foreach (GeometryNode volume in allSolidsList)
            {
                if (volume.IsSelected && volume != win.SelectedVolume0)
                {
                    win.SelectedVolume1 = volume;
                    volume1Found = true;
                    break;
                }
            }
            if (!volume1Found)
            {
                if (allSolidsList[0] == win.SelectedVolume0)
                {
                    if (1 < allSolidsList.Count)
                        win.SelectedVolume1 = allSolidsList[1];
                    else win.SelectedVolume1 = allSolidsList[0];
                }
                else win.SelectedVolume1 = allSolidsList[0];
            }

            // Only the two picks remain selected, so the viewport shows exactly what will be
            // intersected.
            foreach (GeometryNode g in allSolidsList)
            {
                if (g == win.SelectedVolume0 || g == win.SelectedVolume1) g.IsSelected = true;
                else g.IsSelected = false;
            }

            // Subscribed after the defaults are assigned, so those assignments do not deselect
            // anything through the handler.
            win.SelectedVolume0Changed += selectionChangedEventHandler;
            win.SelectedVolume1Changed += selectionChangedEventHandler;

            win.Closing += (sender, args) =>
            {
                if (win.ModelessResult)
                {
                    // Uses the window's two picks as they stand when the window closes.
                    var gInt = new IntersectGeomAction(graph, win.SelectedVolume0, win.SelectedVolume1);
                    gInt.GeomArgs.EnableInterrupt(true);

                    EventHandler<RunWorkerCompletedEventArgs> intGeomActionCompleted =
                        (bw, unused) =>
                        {
                            AsyncActionArg args = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                            // if the action was not cancelled/aborted then we can complete the action
                            if (args != null)
                            {
                                String exitMessage = null;
                                if (args.Success)
                                {
                                    // deselect them afterwards
                                    win.SelectedVolume0.IsSelected = false;
                                    win.SelectedVolume1.IsSelected = false;
                                }
                                else if (args.ExitState == ExitState.Error)
                                {
                                    // An Error exit from this action is reported to the user as
                                    // the volumes not intersecting.
                                    exitMessage = "Geometries do not intersect";
                                }
                                else if (args.ExitState == ExitState.Cancelled)
                                {
                                    exitMessage = "Operation cancelled";
                                }
                                else exitMessage = "Error intersecting geometries\n" + gInt.Log;
                                if (!String.IsNullOrEmpty(exitMessage)) MessageBox.Show(exitMessage);
                            }
                            // This runs on every completion, so the Idle gate reopens whether the
                            // action succeeded, failed or was cancelled.
                            proj.ActiveOperation = "Idle";
                        };

                    // The operation name blocks the other commands until completion or a failed
                    // schedule resets it.
                    proj.ActiveOperation = "IntersectGeom";
                    if (!proj.UndoRedoManager.DoActionAsync(gInt, proj.LongActionHandler,
                        intGeomActionCompleted, gInt.GeomArgs.CancelHandler(),
                        "Intersect Geometries", allowProgress: true, allowCancel: true))
                        proj.ActiveOperation = "Idle";
                }
            };
            win.ShowDialog();
        }



        /// <summary>
        /// SplitGeomCommand
        /// </summary>
        public ICommand SplitGeomCommand
        {
            // Lazily created, and reused on later reads.
            get
            {
                if (_splitGeomCommand == null)
                {
                    _splitGeomCommand = new RelayCommand(
                        p => OnSplitGeom(p),
                        p => CanSplitGeom(p)
                        );
                }
                return _splitGeomCommand;
            }
        }
        /// <summary>
        /// Allows splitting when at least one selected item is a closed surface and no selected
        /// item is an external piece or a BoreholeSurfaceNode. For example, a closed solid plus an
        /// open sheet gives true, and adding a borehole surface gives false.
        /// </summary>
        private bool CanSplitGeom(object parameter)
        {
            Project proj;
            if (!GetCommandParameterActiveObject(true, parameter, out proj) || !"Idle".Equals(proj.ActiveOperation))
                return false;
            IReadOnlyCollection<IViewIndependentEntityWrapper> selectedItems = (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry;
            if (selectedItems.Any(g => ((g as ISelectableEntityModel)?.ViewIndependentNode?.CleanEntity)?.IsClosedSurface() == true))
                return selectedItems.All(g => !CAD3DGraph.GetIsExternalPiece(g as GeometryNode) && !(g is BoreholeSurfaceNode));
            else return false;
        }
        private void OnSplitGeom(object parameter)
        {
            Project proj;
            GetCommandParameterActiveObject(false, parameter, out proj);

            CAD3DGraph graph = (proj as ICAD3DProject).GeomGraph;

            // Volumes must be closed, non-external and not borehole surfaces.
            var allVolumesList = new ObservableCollection<GeometryNode>(graph.GeometryNodeEnumerator.Where(gn =>
                !CAD3DGraph.GetIsExternalPiece(gn) && (gn?.CleanEntity)?.IsClosedSurface() == true && !(gn is BoreholeSurfaceNode)));
            // Splitters need only non-null Ts and Vs on Sub.Mesh, so open surfaces qualify as
            // cutters alongside closed ones.
            var allSplittersList = new ObservableCollection<GeometryNode>(graph.GeometryNodeEnumerator.Where(gn =>
                !CAD3DGraph.GetIsExternalPiece(gn) && gn?.Sub?.Mesh?.Ts != null && gn?.Sub?.Mesh?.Vs != null && !(gn is BoreholeSurfaceNode)));

            // This check requires one volume and one splitter, but not two distinct nodes.
            if (allVolumesList.Count == 0 || allSplittersList.Count == 0)
            {
                MessageBox.Show(@"You need at least one closed volume and one cutting object to split.");
                return;
            }

            var win = new SplitWindow(Application.Current.MainWindow, graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllVolumesList = allVolumesList;
            win.AllSplittersList = allSplittersList;
            void selectionChangedEventHandler(object sender, PropertyChangedExtendedEventArgs args)
            {
                var oldGeom = args.OldValue as GeometryNode;
                if (oldGeom != null) oldGeom.IsSelected = false;
                var newGeom = args.NewValue as GeometryNode;
                if (newGeom != null) newGeom.IsSelected = true;
            }
            bool selectedVolumeFound = false;
            foreach (GeometryNode volume in allVolumesList)
            {
                if (volume.IsSelected)
                {
                    win.SelectedVolume = volume;
                    selectedVolumeFound = true;
                    break;
                }
            }
            // The default volume is the first selected volume, or the first volume.
            if (!selectedVolumeFound) win.SelectedVolume = allVolumesList[0];

            // The default splitter is the first selected splitter that is not the chosen volume.
            bool selectedSplitterFound = false;
            foreach (GeometryNode splitter in allSplittersList)
            {
                if (splitter.IsSelected && splitter != win.SelectedVolume)
                {
                    win.SelectedSplitter = splitter;
                    selectedSplitterFound = true;
                    break;
                }
            }
            // If the first splitter is the volume and no other splitter exists, the same node is
            // assigned to both picks.
            if (!selectedSplitterFound)
            {
                if (allSplittersList[0] == win.SelectedVolume)
                {
                    if (1 < allSplittersList.Count)
                        win.SelectedSplitter = allSplittersList[1];
                    else win.SelectedSplitter = allSplittersList[0];
                }
                else win.SelectedSplitter = allSplittersList[0];
            }

            // Candidates can appear in both lists, so each list is walked to leave only the two
            // picks selected.
            foreach (GeometryNode g in allVolumesList)
            {
                if (g == win.SelectedVolume || g == win.SelectedSplitter) g.IsSelected = true;
                else g.IsSelected = false;
            }
            foreach (GeometryNode g in allSplittersList)
            {
                if (g == win.SelectedVolume || g == win.SelectedSplitter) g.IsSelected = true;
                else g.IsSelected = false;
            }
            // Attached after the defaults, so changes the user makes in the window move the
            // highlight from the old node to the new one.
            win.SelectedVolumeChanged += selectionChangedEventHandler;
            win.SelectedSplitterChanged += selectionChangedEventHandler;

            win.Closing += (sender, args) =>
            {
                if (win.ModelessResult)
                {
                    // No normal-reversal option is passed here, unlike the difference action.
                    var gSplit = new SplitGeomAction(graph, win.SelectedVolume, win.SelectedSplitter);
                    gSplit.GeomArgs.EnableInterrupt(true);

                    EventHandler<RunWorkerCompletedEventArgs> splitGeomActionCompleted =
                    (bw, unused) =>
                    {
                        AsyncActionArg args = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                        // if the action was not cancelled/aborted then we can complete the action
                        if (args != null)
                        {
                            String exitMessage = null;
                            if (args.Success)
                            {
                                // deselect them afterwards
                                win.SelectedVolume.IsSelected = false;
                                win.SelectedSplitter.IsSelected = false;
                            }
                            else if (args.ExitState == ExitState.Error)
                            {
                                // An Error exit means the cutter could not divide the volume;
                                // other non-success exits below show the action's Log.
                                exitMessage = "Geometry could not be split by the selected cutter";
                            }
                            else if (args.ExitState == ExitState.Cancelled)
                            {
                                exitMessage = "Operation cancelled";
                            }
                            else exitMessage = "Error splitting geometries\n" + gSplit.Log;
                            if (!String.IsNullOrEmpty(exitMessage)) MessageBox.Show(exitMessage);
                        }
                        proj.ActiveOperation = "Idle";
                    };

                    // This name holds until the completion handler or a failed schedule restores
                    // "Idle".
                    proj.ActiveOperation = "SplitGeom";
                    if (!proj.UndoRedoManager.DoActionAsync(gSplit, proj.LongActionHandler,
                        splitGeomActionCompleted, gSplit.GeomArgs.CancelHandler(),
                        "Split Geometries", allowProgress: true, allowCancel: true))
                        proj.ActiveOperation = "Idle";
                }
            };
            win.ShowDialog();
        }

        /// <summary>
        /// FreehandManipulationCommand
        /// </summary>
        public ICommand FreehandManipulationCommand
        {
            // Created once on first access.
            get
            {
                if (_freehandManipulationCommand == null)
                {
                    _freehandManipulationCommand = new RelayCommand(
                        p => OnFreehandManipulation(p),
                        p => CanFreehandManipulation(p)
                        );
                }
                return _freehandManipulationCommand;
            }
        }
        /// <summary>
        /// Allows the command when the CAD project exists and is Idle, every selected GeometryNode
        /// passes CanManipulateGeometryOfNode, and at least one selected item is at ENTITY level.
        /// An empty selection passes the loop but fails the Any check, so it gives false.
        /// </summary>
        private bool CanFreehandManipulation(object parameter)
        {
            var res = false;
            CADDocumentViewModel cadDocument;
            if (GetCommandParameterActiveObject(true, parameter, out cadDocument))
            {
                if (cadDocument.CADProj != null && cadDocument.CADProj.ActiveOperation == "Idle")
                {
                    CAD3DGraph graph = cadDocument.CADProj.GeomGraph;
                    res = true;

                    // Selected items that are not GeometryNode are skipped by this loop, but they
                    // still count toward the ENTITY-level check below.
                    foreach (var selectedObject in graph.GeometryDisplayControl.SelectedGeometry)
                    {
                        if (selectedObject is GeometryNode geomNode)
                        {
                            if (!CanManipulateGeometryOfNode(geomNode))
                            {
                                res = false;
                                break;
                            }
                        }
                    }
                    if(res)
                    {
                        return graph.GeometryDisplayControl.SelectedGeometry.Any(n => n.EntityLevel == EntityLevel.ENTITY);
                    }
                }
            }
            return res;
        }
        private void OnFreehandManipulation(object parameter)
        {
            CADDocumentViewModel cadDocument;
            GetCommandParameterActiveObject(false, parameter, out cadDocument);

            CAD3DGraph geom_graph = cadDocument.CADProj.GeomGraph;
            // Keeps only the selected geometry nodes that the graph reports as transformable.
            // Anything else is dropped, and the message below is shown if nothing remains.
            var nodes = geom_graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Where(n => geom_graph.CanTransformNode(n)).ToList();
            if (nodes != null && nodes.Count() > 0)
            {
                // Enable object manipulator.
                EyeshotContainerViewModel eyeshotContainer = cadDocument.EyeshotContainer;
                var viewport = cadDocument.CADProjectViewContext.ViewportLayout;
                Render.CursorLabel label = viewport.CursorLabel;

                // Marks the render entities of the selected nodes as selected in the viewport
                // before the manipulator is enabled.
                foreach (var renderEntity in viewport.Entities)
                {
                    if (renderEntity.EntityData is IGeometryNodeWrapper nWrapper && nWrapper.GeometryNode.IsSelected == true)
                        renderEntity.Selected = true;
                }

                eyeshotContainer.EyeshotHost.EnableObjectManipulator(null, true);
                // While this name is set, the Idle checks keep other commands disabled. The Done
                // and Cancel handlers act only when they find this value.
                cadDocument.Proj.ActiveOperation = "FreeHandObjectManipulation";
                label.ShowSuffix = true;
                label.Suffix = "Drag arrows/arcs/sphere." + Environment.NewLine + "Right mouse click when done.";
                // The nodes are stored because both selections are cleared next; the Done handler
                // reads this list to know what to transform.
                this._GeometryNodesToTransform = nodes;

                // Clear selection, otherwise there's a visual confusion, since blue handler acts both as an handler and as a selection marker.
                viewport.Entities.ClearSelection();
                // The graph selection is cleared as well as the viewport selection.
                geom_graph.GeometryDisplayControl.ClearSelection(this);

                // These subscriptions tie the menu's Done and Cancel to this session; each handler
                // removes both when it runs.
                CommandList.DoneMenuEventHandler += OnFreehandManipulationDone;
                CommandList.CancelMenuEventHandler += OnFreehandManipulationCancel;
            }
            else
            {
                MessageBox.Show("Can only transform geometry. Please select geometry (not supports, loads, restraints etc..)");
            }
        }

        /// <summary>
        /// Applies the manipulator's transformation to the stored nodes as one undoable action,
        /// then ends the session.
        /// </summary>
        private void OnFreehandManipulationDone(object sender, DoneCancelMenuEventArgs e)
        {
            CADDocumentViewModel cadDocument;
            GetCommandParameterActiveObject(false, e.parameter, out cadDocument);

            CADProjectViewContext projectContext = cadDocument.CADProjectViewContext;
            Project cad3DDocument = projectContext.CAD3DProject;
            CAD3DGraph geom_graph = cadDocument.CADProj.GeomGraph;
            

            // If the operation mark has changed, the transform is skipped and only the label, the
            // stored list and the subscriptions are reset.
            if (cad3DDocument.ActiveOperation == "FreeHandObjectManipulation")
            {
                // Retrieve transformation from the object manipulator
                Transformation transformation = projectContext.ViewportLayout.ObjectManipulator.Transformation;
                // Retrieve geometry nodes from entities
                IList<GeometryNode> nodes = this._GeometryNodesToTransform;
                // The stored nodes are added back to the graph selection before the action runs;
                // that selection is cleared again after the action.
                foreach (var node in _GeometryNodesToTransform)
                    geom_graph.GeometryDisplayControl.addNodeToSelection(node, sender);
               

                if (nodes.Any())
                {
                    // Each node is wrapped in an ObservableIndexedGeometryNode with only Node set.
                    // The wrappers go into a new list, so clearing _GeometryNodesToTransform later
                    // does not empty the list handed to the action.
                    List<ObservableIndexedGeometryNode> nodelist = new List<ObservableIndexedGeometryNode>(nodes.Count);
                    foreach (var node in nodes)
                    {
                        ObservableIndexedGeometryNode indexedNode = new ObservableIndexedGeometryNode();
                        indexedNode.Node = node;
                        nodelist.Add(indexedNode);
                    }

                    // Unlike the boolean commands, this action runs synchronously through
                    // DoAction. A false result shows the node count and the Log, for example
                    // "Error transforming 3 objects".
                    UndoableAction transformAction = new TransformGeomAction(geom_graph, transformation, nodelist, null, null);
                    if (!cad3DDocument.UndoRedoManager.DoAction(transformAction))
                    {
                        MessageBox.Show("Error transforming " + Convert.ToString(nodes.Count) + " objects\n\n" + transformAction.Log);
                    }
                }
                cadDocument.EyeshotContainer.EyeshotHost.FinishObjectManipulator();
                projectContext.ViewportLayout.Entities.ClearSelection();
                geom_graph.GeometryDisplayControl.ClearSelection(sender);
                cad3DDocument.ActiveOperation = "";
            }
            // The cursor hint is cleared whether or not the transform ran.
            projectContext.ViewportLayout.CursorLabel.ShowSuffix = false;
            projectContext.ViewportLayout.CursorLabel.Suffix = "";
            // The list instance is kept and emptied, so the next session starts with no nodes.
            _GeometryNodesToTransform.Clear();
            // Both handlers are removed, so repeated sessions do not stack subscriptions, and a
            // later Done or Cancel does not call into a finished session.
            CommandList.DoneMenuEventHandler -= OnFreehandManipulationDone;
            CommandList.CancelMenuEventHandler -= OnFreehandManipulationCancel;

        }
        /// <summary>
        /// Ends the session without applying the manipulator's transformation, so no action is
        /// recorded for undo.
        /// </summary>
        private void OnFreehandManipulationCancel(object sender, DoneCancelMenuEventArgs e)
        {
            CADDocumentViewModel cadDocument;
            GetCommandParameterActiveObject(false, e.parameter, out cadDocument);

            CADProjectViewContext projectContext = cadDocument.CADProjectViewContext;
            Project cad3DDocument = projectContext.CAD3DProject;
            CAD3DGraph geom_graph = cadDocument.CADProj.GeomGraph;

            // Cleanup of the manipulator and selection happens only while this operation is
            // active; the label, list and subscriptions are reset in every case.
            if (cad3DDocument.ActiveOperation == "FreeHandObjectManipulation")
            {
                // Disable editing, discard everything
                cadDocument.EyeshotContainer.EyeshotHost.FinishObjectManipulator();
                projectContext.ViewportLayout.Entities.ClearSelection();
                geom_graph.GeometryDisplayControl.ClearSelection(sender);
                cad3DDocument.ActiveOperation = "";
            }
            projectContext.ViewportLayout.CursorLabel.ShowSuffix = false;
            projectContext.ViewportLayout.CursorLabel.Suffix = "";
            _GeometryNodesToTransform.Clear();
            CommandList.DoneMenuEventHandler -= OnFreehandManipulationDone;
            CommandList.CancelMenuEventHandler -= OnFreehandManipulationCancel;
        }

        #region Commands for TranslateGeom

        /// <summary>
        /// TranslateGeomCommand
        /// </summary>
        public ICommand TranslateGeomCommand
        {
            // Built on first access, with execution gated by CanTranslateGeom.
            get
            {
                if (_translateGeomCommand == null)
                {
                    _translateGeomCommand = new RelayCommand(
                        p => OnTranslateGeom(p),
                        p => CanTranslateGeom(p)
                        );
                }
                return _translateGeomCommand;
            }
        }
        /// <summary>
        /// Uses the same rules as CanFreehandManipulation but works from the Project itself: Idle,
        /// every selected GeometryNode manipulable, and at least one ENTITY-level item selected.
        /// </summary>
        private bool CanTranslateGeom(object parameter)
        {
            var res = false;
            Project proj;
            if (GetCommandParameterActiveObject(true, parameter, out proj))
            {
                if (proj.ActiveOperation == "Idle")
                {
                    CAD3DGraph graph = (proj as ICAD3DProject).GeomGraph;
                    res = true;

                    foreach (var selectedObject in graph.GeometryDisplayControl.SelectedGeometry)
                    {
                        if (selectedObject is GeometryNode geomNode)
                        {
                            if (!CanManipulateGeometryOfNode(geomNode))
                            {
                                res = false;
                                break;
                            }
                        }
                    }
                    if (res)
                    {
                        // Reached only when no selected GeometryNode failed
                        // CanManipulateGeometryOfNode, so the result depends on an ENTITY-level
                        // item being present.
                        return graph.GeometryDisplayControl.SelectedGeometry.Any(n => n.EntityLevel == EntityLevel.ENTITY);
                    }
                }
            }
            return res;
        }
        #endregion
    }
}
