/*
 * Exposes the 2D geometry editing commands as WPF ICommand objects, each created lazily and
 * pairing an execute method with an enabling check. The checks read either the command parameter,
 * through helpers from the CommandList base, or the active project and document view of
 * Workspace.This, and most require the project to be idle. Execute methods do one of two things.
 * Some start an interactive event handler on the active view context, which then collects clicks
 * and selections. Others build an undoable action and pass it to the project's ActionManager.
 * Modal dialogs collect extra input for DXF import, boundary conversion and load definition, while
 * coordinate editing uses a modeless window whose Closing handler commits the change and restores
 * view state.
 */
namespace LORRAVIA
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using LORRAVIA.AppActions;
    using SimpleDXF;

    /// <summary>
    /// Holds the geometry command set for one workspace, which is passed to the CommandList base on
    /// construction.
    /// </summary>
    public class CAD2DGeometryCommands : CommandList
    {
        /// <summary>
        /// Backing fields for the command properties. Each stays null until its property is first
        /// read, then holds the one RelayCommand that every later read returns, so bindings share a
        /// single instance.
        /// </summary>
        private RelayCommand _drawPolylineCommand;
        private RelayCommand _drawPolygonCommand;
        private RelayCommand _performanceTestCommand;
        private RelayCommand _viewportTestDialogCommand;

        private RelayCommand _DeleteAllGeometryCommand;
        private RelayCommand _DeleteSelectedGeometryCommand;

        private RelayCommand _EditCoordinatesCommand;

        private RelayCommand _addWaterTableCommand;
        private RelayCommand _addExternalCommand;
        private RelayCommand _addMaterialBoundaryCommand;
        private RelayCommand _addExcavationBoundaryCommand;
        private RelayCommand _translateGeometryCommand;
        private RelayCommand _translatePolylinesCommand;
        private RelayCommand _translateWaterTablesCommand;
        private RelayCommand _translateToEndCommand;
        private RelayCommand _translateAlongVectorCommand;

        private RelayCommand _moveVertexCommand;
        private RelayCommand _moveVerticesCommand;
        private RelayCommand _moveLineToVertexCommand;

        private RelayCommand _doneSelectionCommand;

        private RelayCommand _ImportDXFCommand;

        private RelayCommand _ConvertBoundaryCommand;

        private RelayCommand _drawLoadCommand;
        private RelayCommand _setLoadFromSelectionCommand;

        private RelayCommand _moveFirstPointOfBoundaryApplicationCommand;
        private RelayCommand _moveSecondPointOfBoundaryApplicationCommand;

        /// <summary>
        ///   Creates an instance of the class.
        /// </summary>
        /// <param name="ws">A <see cref="Workspace"/> object.</param>
        public CAD2DGeometryCommands(Workspace ws) : base(ws) { }

        private bool CanDrawPolyline(object parameter)
        {
            // The helper resolves the parameter to the active document view model, and its return
            // value says whether that worked; failure disables the command.
            if (!GetCommandParameterActiveObject(true,
                                                 parameter,
                                                 out CAD2DDocumentViewModel document)) return false;

            // Enabled only when the operation name is exactly "Idle", so drawing cannot start
            // while another interactive operation is running.
            return document.Proj.ActiveOperation == "Idle";
        }

        /// <summary>
        /// Shared by the polyline and polygon commands. forPolygon is handed to the drawing
        /// handler, which takes over mouse input once StartActions is called.
        /// </summary>
        private void OnDrawPolyline(object parameter, bool forPolygon)
        {
            if (!GetCommandParameterActiveObject(false,
                                                 parameter,
                                                 out CAD2DDocumentViewModel document)) return;

            // Returns before this line when the parameter does not resolve to a document, so no
            // handler is started.
            new DrawPolylineEventHandler(document.CADProjectViewContext, forPolygon).StartActions();
        }

        public ICommand DrawPolylineCommand
        {
            get
            {
                if (_drawPolylineCommand == null)
                {
                    // The lambda fixes forPolygon to false; DrawPolygonCommand reuses the same two
                    // methods with true.
                    _drawPolylineCommand = new RelayCommand((p) => OnDrawPolyline(p, false), (p) => CanDrawPolyline(p));
                }

                return _drawPolylineCommand;
            }
        }

        public ICommand DrawPolygonCommand
        {
            get
            {
                if (_drawPolygonCommand == null)
                {
                    _drawPolygonCommand = new RelayCommand((p) => OnDrawPolyline(p, true), (p) => CanDrawPolyline(p));
                }

                return _drawPolygonCommand;
            }
        }

        public ICommand PerformanceTestCommand
        {
            get
            {
                if (_performanceTestCommand == null)
                {
                    _performanceTestCommand = new RelayCommand((p) => OnPerformanceTest(p), (p) => CanPerformanceTest(p));
                }

                return _performanceTestCommand;
            }
        }

        private bool CanPerformanceTest(object parameter)
        {
            // Enabled for any valid workspace parameter, whatever the project state.
            return AssertValidCommandParameter(parameter, UICommandParameterType.WORKSPACE);
        }

        private void OnPerformanceTest(object parameter)
        {
            // Stress test that builds 1000 open two-point polylines and adds them with a single
            // AddNodesAction, so one undo removes them all.
            if (!GetCommandParameterActiveObject(false, parameter, out ICAD2DStagedProject project)) return;

            Random random = new Random(); 
            List<CADNode> addedNodes = new List<CADNode>();
            for (int i=0; i<1000; i++)
            {
                // Each coordinate is NextDouble()*1000-500, so points fall in [-500, 500) on both
                // axes; a draw of 0.25 gives -250.
                LORRAVIA2DPoint randPoint = new LORRAVIA2DPoint(random.NextDouble() * 1000 - 500, random.NextDouble() * 1000 - 500);
                LORRAVIA2DPoint randPoint2 = new LORRAVIA2DPoint(random.NextDouble() * 1000 - 500, random.NextDouble() * 1000 - 500);
                // The index is offset by one, so the names run from "node 1" to "node 1000".
                Polyline2DNode node = new Polyline2DNode(new Intersecting2DPolyline(new List<LORRAVIA2DPoint>() { randPoint, randPoint2 }, false), string.Format("node {0}", i + 1), project);
                addedNodes.Add(node);
            }

            project.ActionManager.Do(new AddNodesAction(project, addedNodes, project.Database));

            foreach(CADNode node in addedNodes)
            {
                // After the action runs, each node is fetched again from the database by UID and
                // gets "c" appended to its name, so "node 7" becomes "node 7c".
                project.Database.GetNode(node.UID).Name += "c";
            }
        }

        public ICommand ViewportTestDialogCommand
        {
            get
            {
                if (_viewportTestDialogCommand == null)
                {
                    _viewportTestDialogCommand = new RelayCommand((p) => OnViewportTestDialog(p), (p) => CanViewportTestDialog(p));
                }

                return _viewportTestDialogCommand;
            }
        }

        private bool CanViewportTestDialog(object parameter)
        {
            // Always enabled, since the dialog needs no project or parameter.
            return true;
        }

        private void OnViewportTestDialog(object parameter)
        {
            // Opened modelessly, so the call returns at once and no result is read.
            ViewportTestDialog dlg = new ViewportTestDialog();
            dlg.Show();
        }

        public ICommand DeleteAllGeometryCommand
        {
            get
            {
                if (_DeleteAllGeometryCommand == null)
                {
                    _DeleteAllGeometryCommand = new RelayCommand((p) => OnDeleteAllGeometry(p), (p) => CanDeleteAllGeometry(p));
                }

                return _DeleteAllGeometryCommand;
            }
        }

        private bool CanDeleteAllGeometry(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out ICAD2DStagedProject project)) return false;

            CAD2DProject _proj = project as CAD2DProject;
            // Enabled when at least one Polyline2DNode exists. Because of the null-conditional, a
            // null node list also disables the command, since null > 0 evaluates to false.
            return (_proj.Database.GetNodes(typeof(Polyline2DNode), true)?.Count > 0);
        }

        private void OnDeleteAllGeometry(object parameter)
        {
            if (!GetCommandParameterActiveObject(false,
                                                 parameter,
                                                 out ICAD2DStagedProject project)) return;

            CAD2DProject _proj = project as CAD2DProject;

            // Uses the same query as the enabling check, and deletes every polyline in one
            // DeleteNodesAction so the removal is a single undo step.
            List<CADNode> all = project.Database.GetNodes(typeof(Polyline2DNode), true);
            DeleteNodesAction action = new DeleteNodesAction(project, all, _proj.Database);
            _proj.ActionManager.Do(action);
        }

        public ICommand DeleteSelectedGeometryCommand
        {
            get
            {
                if (_DeleteSelectedGeometryCommand == null)
                {
                    _DeleteSelectedGeometryCommand = new RelayCommand((p) => OnDeleteSelectedGeometry(p), (p) => CanDeleteSelectedGeometry(p));
                }

                return _DeleteSelectedGeometryCommand;
            }
        }

        private bool CanDeleteSelectedGeometry(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel document)) return false;

            // Enabled as soon as any selected node is a Polyline2DNode.
            return document.CADProjectViewContext.Selection.IsAnyNodeSelected(node => node is Polyline2DNode);
        }

        private void OnDeleteSelectedGeometry(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out CAD2DDocumentViewModel document)) return;

            CAD2DProject project = document.CADProj as CAD2DProject;

            // Every selected node goes to DeleteNodesAction, whatever its type; the enabling check
            // only requires that one of them be a polyline.
            List<CADNode> toDelete = document.CADProjectViewContext.Selection.GetSelectedNodes().ConvertAll(x => x as CADNode);
            DeleteNodesAction action = new DeleteNodesAction(document.CADProj, toDelete, project.Database);
            project.ActionManager.Do(action);
            // Cleared after the action runs, so the selection no longer refers to nodes that were
            // just removed.
            document.CADProjectViewContext.Selection.ClearSelection();
        }

        public ICommand EditCoordinatesCommand
        {
            get
            {
                if (_EditCoordinatesCommand == null)
                {
                    _EditCoordinatesCommand = new RelayCommand((p) => OnEditCoordinates(p), (p) => CanEditCoordinates(p));
                }

                return _EditCoordinatesCommand;
            }
        }

        private bool CanEditCoordinates(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel document)) return false;

            // Uses the same rule as selected-geometry deletion: at least one selected
            // Polyline2DNode.
            return document.CADProjectViewContext.Selection.IsAnyNodeSelected(node => node is Polyline2DNode);
        }

        private void OnEditCoordinates(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out CAD2DDocumentViewModel viewModel)) return;

            CAD2DProject project = viewModel.CADProj as CAD2DProject;

            // Only the first selected node is edited. If it is not a Polyline2DNode, nothing
            // happens, even when other selected nodes are polylines.
            CAD2DGeometryNode node = viewModel.CADProjectViewContext.Selection.GetSelectedNodes().First();
            Polyline2DNode polyNode = node as Polyline2DNode;
            if (polyNode != null)
            {
                // Switches the view to a temporary vertex selection mode and hides the bounds
                // rectangle, saving its previous value. The Closing handler below undoes both, so
                // the two parts must stay paired.
                viewModel.CADProjectViewContext.Selection.ClearSelection();
                viewModel.CADProjectViewContext.Selection.SetTemporarySelectionMode(eSelectionMode.SelectVertices);
                bool oldDrawBoundsRect = viewModel.CADProjectViewContext.DisplaySettings.DrawBoundsRect;
                viewModel.CADProjectViewContext.DisplaySettings.DrawBoundsRect = false;

                // The list is read from the polyline itself, and for polygons its last point is
                // removed before the list reaches the dialog. The same list is later given to
                // EditCoordinatesAction as the previous coordinates.
                List<LORRAVIA2DPoint> oldCoordinates = polyNode.Polyline.Points;
                if(polyNode.Polyline.IsPolygon)
                {
                    oldCoordinates.RemoveLast();
                }

                // A preview copy is shown as temporary geometry; the real node stays untouched
                // until the dialog is accepted.
                Polyline2DNode previewNode = polyNode.CreateNodeToPreview();
                viewModel.CADProjectViewContext.CADProject.TemporaryGeometry.AddTemporaryNode(previewNode, true);

                // Turns on vertex labels in every view of the preview node that uses polygon
                // display settings, so table rows can be matched to vertices on screen.
                foreach(CAD2DNodeViewModel viewNode in viewModel.CADProjectViewContext.ViewModelContainer.GetNodeViews(previewNode))
                {
                    if (viewNode.entDisplaySettings is PolyDisplaySettings)
                    {
                        ((PolyDisplaySettings)viewNode.entDisplaySettings).showVertexLabels = true;
                    }
                }

                // The window is modeless: Show returns at once and all follow-up work lives in the
                // Closing handler.
                Polyline2DEditWindow dlg = new Polyline2DEditWindow(Application.Current.MainWindow, oldCoordinates, previewNode, viewModel.CADProjectViewContext.Selection);
                dlg.Show();
                dlg.Closing += (sender, args) =>
                {
                    // Only an accepted dialog produces an EditCoordinatesAction, which makes the
                    // edit undoable; cancelling leaves the node unchanged.
                    if (dlg.ModelessResult)
                    {
                        List<LORRAVIA2DPoint> newPoints = dlg.Points;
                        EditCoordinatesAction action = new EditCoordinatesAction(viewModel.CADProj, polyNode, oldCoordinates, newPoints);
                        project.ActionManager.Do(action);
                    }

                    // This cleanup runs on every close, accepted or not. It removes the temporary
                    // preview, restores the saved bounds-rectangle flag and selection mode, and
                    // empties the selection.
                    viewModel.CADProjectViewContext.CADProject.TemporaryGeometry.ClearTemporaryGeometry(true);
                    viewModel.CADProjectViewContext.DisplaySettings.DrawBoundsRect = oldDrawBoundsRect;
                    viewModel.CADProjectViewContext.Selection.RestoreSelectionMode();
                    viewModel.CADProjectViewContext.Selection.ClearSelection();
                };

            }

        }

        public ICommand AddWaterTableCommand
        {
            get
            {
                if (_addWaterTableCommand == null)
                {
                    _addWaterTableCommand = new RelayCommand((a) => { OnAddWaterTable(a); }, (a) => { return CanAddWaterTable(a); });
                }
                return _addWaterTableCommand;
            }
        }

        private bool CanAddWaterTable(object a)
        {
            // Ignores the parameter and reads the active project from Workspace.This. Enabled only
            // when that project is a CAD2DProject and is idle.
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            return _proj != null && _proj.IsIdleOperation;
        }

        private void OnAddWaterTable(object a)
        {
            // The context is cast without null checks; a context that is not a
            // CAD2DProjectViewContext throws InvalidCastException. The event handler then drives
            // interactive placement.
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new AddWaterTableEventHandler(context).StartActions();
        }

        public ICommand AddExternalCommand
        {
            get
            {
                if (_addExternalCommand == null)
                {
                    _addExternalCommand = new RelayCommand((a) => { OnAddExternal(a); }, (a) => { return CanAddExternal(a); });
                }
                return _addExternalCommand;
            }
        }

        private bool CanAddExternal(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Disabled once the database holds any ExternalNode, so this command can add at most
            // one.
            return _proj != null && _proj.IsIdleOperation && !_proj.Database.ContainsAnyNodes(typeof(ExternalNode), true);
        }

        private void OnAddExternal(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new AddExternalEventHandler(context).StartActions();
        }


        public ICommand AddMaterialBoundaryCommand
        {
            get
            {
                if (_addMaterialBoundaryCommand == null)
                {
                    _addMaterialBoundaryCommand = new RelayCommand((a) => { OnAddMaterialBoundary(a); }, (a) => { return CanAddMaterialBoundary(a); });
                }
                return _addMaterialBoundaryCommand;
            }
        }

        private bool CanAddMaterialBoundary(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Same rule as the water-table command: an idle 2D project is all that is needed.
            return _proj != null && _proj.IsIdleOperation;
        }

        private void OnAddMaterialBoundary(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new AddMaterialBoundaryEventHandler(context).StartActions();
        }


        public ICommand AddExcavationBoundaryCommand
        {
            get
            {
                if (_addExcavationBoundaryCommand == null)
                {
                    _addExcavationBoundaryCommand = new RelayCommand((a) => { OnAddExcavationBoundary(a); }, (a) => { return CanAddExcavationBoundary(a); });
                }
                return _addExcavationBoundaryCommand;
            }
        }

        private bool CanAddExcavationBoundary(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Needs only an idle 2D project; no existing geometry is required.
            return _proj != null && _proj.IsIdleOperation;
        }

        private void OnAddExcavationBoundary(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new AddExcavationBoundaryEventHandler(context).StartActions();
        }

        public ICommand TranslateGeometryCommand
        {
            get
            {
                if (_translateGeometryCommand == null)
                {
                    _translateGeometryCommand = new RelayCommand((a) => { OnTranslateGeometry(a); }, (a) => { return CanTranslateGeometry(a); });
                }
                return _translateGeometryCommand;
            }
        }

        private bool CanTranslateGeometry(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Enabled when some node implementing ITranslateable exists in the database.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(ITranslateable), true);
        }

        private void OnTranslateGeometry(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            // Unlike the other handlers here, this one is built from the project and the inner
            // view context separately rather than from the whole view context.
            new NodeTranslateEventHandler(context.CAD2DProject, context.viewContext).StartActions();
        }

        public ICommand TranslatePolylinesCommand
        {
            get
            {
                if (_translatePolylinesCommand == null)
                {
                    _translatePolylinesCommand = new RelayCommand((a) => { OnTranslatePolylines(a); }, (a) => { return CanTranslatePolylines(a); });
                }
                return _translatePolylinesCommand;
            }
        }

        private bool CanTranslatePolylines(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Polyline translation needs at least one Polyline2DNode.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(Polyline2DNode), true);
        }

        private void OnTranslatePolylines(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new TranslatePolylinesEventHandler(context).StartActions();
        }

        public ICommand TranslateWaterTablesCommand
        {
            get
            {
                if (_translateWaterTablesCommand == null)
                {
                    _translateWaterTablesCommand = new RelayCommand((a) => { OnTranslateWaterTables(a); }, (a) => { return CanTranslateWaterTables(a); });
                }
                return _translateWaterTablesCommand;
            }
        }

        private bool CanTranslateWaterTables(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Queries water tables with false as the second argument, whereas the polyline and
            // ITranslateable checks pass true.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(WaterTableNode), false);
        }

        private void OnTranslateWaterTables(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new TranslateWaterTablesEventHandler(context).StartActions();
        }

        public ICommand TranslateToEndCommand
        {
            get
            {
                if (_translateToEndCommand == null)
                {
                    _translateToEndCommand = new RelayCommand((a) => { OnTranslateToEnd(a); }, (a) => { return CanTranslateToEnd(a); });
                }
                return _translateToEndCommand;
            }
        }

        private bool CanTranslateToEnd(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Shares the enabling rule of TranslateGeometryCommand; only the event handler
            // differs.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(ITranslateable), true);
        }

        private void OnTranslateToEnd(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new TranslateToEndEventHandler(context).StartActions();
        }

        public ICommand TranslateAlongVectorCommand
        {
            get
            {
                if (_translateAlongVectorCommand == null)
                {
                    _translateAlongVectorCommand = new RelayCommand((a) => { OnTranslateAlongVector(a); }, (a) => { return CanTranslateAlongVector(a); });
                }
                return _translateAlongVectorCommand;
            }
        }

        private bool CanTranslateAlongVector(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Same rule again; the handler gets its vector interactively.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(ITranslateable), true);
        }

        private void OnTranslateAlongVector(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new TranslateAlongVectorEventHandler(context).StartActions();
        }



        public ICommand MoveVertexCommand
        {
            get
            {
                if (_moveVertexCommand == null)
                {
                    _moveVertexCommand = new RelayCommand((a) => { OnMoveVertex(a); }, (a) => { return CanMoveVertex(a); });
                }
                return _moveVertexCommand;
            }
        }

        private bool CanMoveVertex(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Vertex editing needs at least one polyline to pick from.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(Polyline2DNode), true);
        }

        private void OnMoveVertex(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new MoveVertexEventHandler(context).StartActions();
        }

        public ICommand MoveVerticesCommand
        {
            get
            {
                if (_moveVerticesCommand == null)
                {
                    _moveVerticesCommand = new RelayCommand((a) => { OnMoveVertices(a); }, (a) => { return CanMoveVertices(a); });
                }
                return _moveVerticesCommand;
            }
        }

        private bool CanMoveVertices(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Same rule as single-vertex moving.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(Polyline2DNode), true);
        }

        private void OnMoveVertices(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new MoveVerticesEventHandler(context).StartActions();
        }

        public ICommand MoveLineToVertexCommand
        {
            get
            {
                if (_moveLineToVertexCommand == null)
                {
                    _moveLineToVertexCommand = new RelayCommand((a) => { OnMoveLineToVertex(a); }, (a) => { return CanMoveLineToVertex(a); });
                }
                return _moveLineToVertexCommand;
            }
        }

        private bool CanMoveLineToVertex(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Needs more than one polyline: with exactly one, GetNumberOfNodes returns 1 and the
            // command stays disabled.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.GetNumberOfNodes(typeof(Polyline2DNode), true) > 1;
        }

        private void OnMoveLineToVertex(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            new MoveLineToVertexEventHandler(context).StartActions();
        }

        public ICommand DoneSelectionCommand
        {
            get
            {
                if (_doneSelectionCommand == null)
                {
                    _doneSelectionCommand = new RelayCommand((a) => { OnDoneSelection(a); }, (a) => { return CanFinishSelection(a); });
                }
                return _doneSelectionCommand;
            }
        }

        private bool CanFinishSelection(object a)
        {
            // Enabled only while the active view's current event is a SelectionBasedEventHandler
            // whose current stage has something selected. Any missing link in that chain returns
            // false.
            CAD2DProjectViewContext _context = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            if (_context != null)
            {
                SelectionBasedEventHandler _h = _context.getCurrentEvent() as SelectionBasedEventHandler;
                if (_h != null)
                {
                    if (_h.GetCurrentStageSelection().AnythingSelected())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void OnDoneSelection(object a)
        {
            CAD2DProjectViewContext _context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            // Ends the selection stage by feeding a simulated Return key press to the current
            // event, the same path a real key press takes.
            _context.getCurrentEvent().ProcessAndAddEvent(new KeyClickAction(Key.Return));
        }

        public ICommand ImportDXFCommand {
            get
            {
                if (_ImportDXFCommand == null)
                {
                    _ImportDXFCommand = new RelayCommand((p) => OnImportDXF(p), (p) => CanImportDXF(p));
                }

                return _ImportDXFCommand;
            }
        }

        private bool CanImportDXF(object parameter)
        {
            // Enabled for any valid workspace parameter; whether the file holds usable polylines
            // is only known after reading it.
            return AssertValidCommandParameter(parameter, UICommandParameterType.WORKSPACE);
        }

        /// <summary>
        /// Reads a chosen DXF file into one colored point list per polyline and lets the user map
        /// layers to boundary types. It then adds the resulting nodes as one undo step and, if
        /// asked, shifts them to the origin in a second step.
        /// </summary>
        private void OnImportDXF(object parameter)
        {
            if (!GetCommandParameterActiveObject(false, parameter, out ICAD2DStagedProject project)) return;

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = false,
                Filter = "DXF Files|*.dxf"
            };

            bool? result = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, and both null and false are treated as a cancel.
            if (result == null || result == false) return;

            List<DxfLayer> layers = new List<DxfLayer>();

            SimpleDXF.Document dxfDoc = new SimpleDXF.Document(openFileDialog.FileName);

            // The whole file is read before any layer entry is built.
            dxfDoc.Read();

            foreach (SimpleDXF.Polyline poly in dxfDoc.Polylines)
            {
                // The library converts each polyline to a vertex list, which is flattened into
                // alternating X and Y values, so (1,2),(3,4) becomes 1,2,3,4.
                List<SimpleDXF.Vector2d> ptList = SimpleDXF.VertexConverter.GetPolyVertexes(poly, 48);

                List<double> pointCoordinates = new List<double>();
                foreach (SimpleDXF.Vector2d v in ptList)
                {
                    pointCoordinates.Add(v.X);
                    pointCoordinates.Add(v.Y);
                }

                // The color comes from the layer that the polyline names. It stays black if no
                // layer matches, the index is -1, or the conversion throws.
                SimpleDXF.Layer polylayer = dxfDoc.Layers.Find(x => x.Name == poly.Layer);
                int colorIndex = -1;

                System.Windows.Media.Color color = Colors.Black;
                if (polylayer != null)
                {
                    colorIndex = polylayer.ColorIndex;
                    if (colorIndex != -1)
                    {
                        try
                        {
                            // (byte)colorIndex keeps only the low 8 bits of the index, and any
                            // exception from the conversion is swallowed.
                            uint colorInt = SimpleDXF.AciColor.ACItoARGB((byte)colorIndex);
                            // Unpacks the 32-bit ARGB value byte by byte: bits 24-31 are alpha,
                            // 16-23 red, 8-15 green and 0-7 blue, so 0xFF00FF00 gives opaque
                            // green.
                            color = System.Windows.Media.Color.FromArgb((byte)((colorInt & 0xFF000000) >> 24), (byte)((colorInt & 0x00FF0000) >> 16), (byte)((colorInt & 0x0000FF00) >> 8), (byte)(colorInt & 0x000000FF));
                        }
                        catch (Exception) { }
                    }
                }
                // One entry is produced per polyline, so a DXF layer holding three polylines
                // yields three entries with the same name.
                layers.Add(new SimpleDXF.DxfLayer(poly.Layer, pointCoordinates, color));
            }

            // A file without polylines ends the command before the mapping dialog opens.
            if (layers.Count == 0) return;


            DXFImportWindow dlg = new DXFImportWindow(Application.Current.MainWindow, ((CAD2DWorkspace)Workspace.This).allPossibleBoundaryTypes, layers);

            dlg.ShowDialog();

            if (dlg.ModelessResult)
            {
                List<CADNode> toAdd = new List<CADNode>();
                foreach (DxfImportHelper dih in dlg.importLayers)
                {
                    // Only groups mapped to a type other than NO_ASSIGNMENT produce nodes.
                    if (dih.boundaryType != BoundaryTypeHelper.NO_ASSIGNMENT)
                    {
                        foreach (DxfLayer layer in dih.layers)
                        {
                            List<LORRAVIA2DPoint> pointList = layer.LORRAVIA2DPoints();
                            Type nodeTypeForBT = dih.boundaryType.nodeTypeToCreate;
                            // The project chooses the node class from the boundary type and may
                            // return null; such layers are skipped.
                            CAD2DGeometryNode node = ((CAD2DProject)project).GetNew2DGeometryNode(nodeTypeForBT, pointList, project, layer.layerName);
                            if (node != null)
                            {
                                toAdd.Add(node);
                            }
                        }
                    }
                }

                // All created nodes go into one AddNodesAction, and nothing is recorded when none
                // were created.
                if (toAdd.Count > 0)
                {
                    AddNodesAction action = new AddNodesAction(project, toAdd, ((CAD2DProject)project).Database);
                    project.ActionManager.Do(action);

                    // Moving to the origin is a separate TranslateAction, so undo reverses the
                    // move and the import as two steps.
                    if (dlg.moveToOrigin)
                    {
                        // Merges the extents of the polyline nodes among those added; other node
                        // types do not affect the rectangle.
                        LORRAVIA2DRect rect = new LORRAVIA2DRect(true);
                        foreach (CADNode node in toAdd)
                        {
                            Polyline2DNode polyNode = node as Polyline2DNode;
                            if (polyNode != null)
                            {
                                rect.ExpandToContain(polyNode.Polyline.GetExtents());
                            }
                        }

                        if (rect.IsValidRect())
                        {
                            // The vector runs from the bottom-left corner to (0,0). A corner at
                            // (120, -40) gives a shift of (-120, 40), which puts the geometry's
                            // lower left at the origin.
                            LORRAVIA2DVector translation = new LORRAVIA2DVector(rect.BottomLeft(), new LORRAVIA2DPoint(0, 0));

                            // Every added node, polyline or not, is cast to ITranslateable and
                            // shifted by the same vector.
                            TranslateAction translateAction = new TranslateAction(project, toAdd.Cast<ITranslateable>(), translation, false);
                            project.ActionManager.Do(translateAction);
                        }
                    }
                }
            }
        }

        public ICommand ConvertBoundaryCommand
        {
            get
            {
                if (_ConvertBoundaryCommand == null)
                {
                    _ConvertBoundaryCommand = new RelayCommand((p) => OnConvertBoundary(p), (p) => CanConvertBoundary(p));
                }

                return _ConvertBoundaryCommand;
            }
        }

        private bool CanConvertBoundary(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel document)) return false;

            // Enabled whenever anything is selected, with no check on node type.
            return document.CADProjectViewContext.Selection.IsAnyNodeSelected();
        }

        private void OnConvertBoundary(object parameter)
        {
            if (!GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel document)) return;

            CAD2DProject project = document.CADProj as CAD2DProject;

            // The whole selection is converted, whatever the mix of node classes.
            List<CADNode> toConvert = document.CADProjectViewContext.Selection.GetSelectedNodes().ConvertAll(x => x as CADNode);

            List<BoundaryTypeHelper> possibleTypesToConvertTo = ((CAD2DWorkspace)Workspace.This).allPossibleBoundaryTypes.ToList();

            foreach (CADNode node in toConvert)
            {
                Type nodeType = node.GetType();
                // For each selected node, removes the boundary types that would create that node's
                // own class. A selection mixing two classes therefore removes both targets from
                // the list.
                possibleTypesToConvertTo.RemoveAll(x => { return x.nodeTypeToCreate == nodeType; });
            }

            ConvertBoundaryWindow dlg = new ConvertBoundaryWindow(Application.Current.MainWindow, possibleTypesToConvertTo);

            dlg.ShowDialog();

            // The selection is cleared once the dialog closes, whether or not a type was chosen.
            document.CADProjectViewContext.Selection.ClearSelection();

            if (dlg.ModelessResult)
            {
                BoundaryTypeHelper _btSelected = dlg.boundaryType;
                Type _appTypeCreated = _btSelected.nodeTypeToCreate;
                ConvertNodesAction action = new ConvertNodesAction(document.CADProj, _appTypeCreated, _btSelected.boundaryTypeName, project, toConvert, project.Database);
                // Do returns false when the conversion is rejected, and the action's rule error
                // messages are then shown in the view.
                if (!project.ActionManager.Do(action))
                {
                    document.CADProjectViewContext.viewContext.ShowErrorMessages(action.RuleErrorMessages, false, false, true);
                }
            }
        }

        /// <summary>
        /// Asks for a new load through a modal dialog offering line, distributed, triangular and
        /// induced loads, together with how many of each already exist. Returns the new LoadNode,
        /// or null when the dialog is not accepted; both load commands below rely on that null.
        /// </summary>
        protected static LoadNode getLoadNodeToAdd(CAD2DProjectViewContext projectViewContext)
        {
            List<LoadDefinitionWindow.eLoadType> allowableTypes = new List<LoadDefinitionWindow.eLoadType>();
            allowableTypes.Add(LoadDefinitionWindow.eLoadType.LineLoad);
            allowableTypes.Add(LoadDefinitionWindow.eLoadType.DistributedLoad);
            allowableTypes.Add(LoadDefinitionWindow.eLoadType.TriangularLoad);
            allowableTypes.Add(LoadDefinitionWindow.eLoadType.InducedLoad);

            Dictionary<LoadDefinitionWindow.eLoadType, int> loadCounts = new Dictionary<LoadDefinitionWindow.eLoadType, int>();

            // Counts are taken with false as the second argument, like the water-table query.
            loadCounts[LoadDefinitionWindow.eLoadType.LineLoad] = projectViewContext.CAD2DProject.Database.GetNumberOfNodes(typeof(LineLoadNode), false);
            loadCounts[LoadDefinitionWindow.eLoadType.DistributedLoad] = projectViewContext.CAD2DProject.Database.GetNumberOfNodes(typeof(DistributedLoadNode), false);
            loadCounts[LoadDefinitionWindow.eLoadType.TriangularLoad] = projectViewContext.CAD2DProject.Database.GetNumberOfNodes(typeof(TriangularLoadNode), false);
            loadCounts[LoadDefinitionWindow.eLoadType.InducedLoad] = projectViewContext.CAD2DProject.Database.GetNumberOfNodes(typeof(InducedLoadNode), false);

            LoadDefinitionWindow dlg = new LoadDefinitionWindow(allowableTypes, loadCounts);
            dlg.ShowDialog();
            if (dlg.ModelessResult)
            {
                // The node is built by the dialog against the staged project of the given view
                // context.
                return dlg.GetNewLoadNode(projectViewContext.CADStagedProject);
            }
            return null;
        }

       

        public ICommand DrawLoadCommand
        {
            get
            {
                if (_drawLoadCommand == null)
                {
                    _drawLoadCommand = new RelayCommand((a) => { OnDrawLoad(a); }, (a) => { return CanDrawLoad(a); });
                }
                return _drawLoadCommand;
            }
        }

        private bool CanDrawLoad(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Loads need at least one polyline to attach to.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(Polyline2DNode), true);
        }

        private void OnDrawLoad(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            // A null result means the dialog was cancelled, and no handler starts.
            LoadNode loadNode = getLoadNodeToAdd(context);

            if (loadNode != null)
            {
                DrawLoadEventHandler handler = null;

                // Chooses the handler by load class. LineLoadNode gets the line handler; every
                // other load from the dialog, including triangular and induced ones, gets the
                // distributed handler.
                if (loadNode is LineLoadNode)
                {
                    handler = new DrawLineLoadEventHandler(loadNode, context.CAD2DProject, context.viewContext);
                }
                else
                {
                    handler = new DrawDistributedLoadEventHandler(loadNode, context.CAD2DProject, context.viewContext);
                }

                handler.StartActions();
            }
        }

        public ICommand SetLoadFromSelectionCommand
        {
            get
            {
                if (_setLoadFromSelectionCommand == null)
                {
                    _setLoadFromSelectionCommand = new RelayCommand((a) => { OnSetLoadFromSelection(a); }, (a) => { return CanSetLoadFromSelection(a); });
                }
                return _setLoadFromSelectionCommand;
            }
        }

        private bool CanSetLoadFromSelection(object a)
        {
            CAD2DProject _proj = Workspace.This?.ActiveProject as CAD2DProject;
            // Shares the enabling rule of DrawLoadCommand.
            return _proj != null && _proj.IsIdleOperation && _proj.Database.ContainsAnyNodes(typeof(Polyline2DNode), true);
        }

        private void OnSetLoadFromSelection(object a)
        {
            CAD2DProjectViewContext context = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;
            // Uses the same dialog as drawing, but the load is then placed by a handler that works
            // from selections.
            LoadNode loadNode = getLoadNodeToAdd(context);
            if (loadNode != null)
            {
                new AddLoadFromSelectionsEventHandler(loadNode, context.CAD2DProject, context.viewContext).StartActions();
            }
        }

        public ICommand MoveFirstPointOfBoundaryApplicationCommand
        {
            get
            {
                if (_moveFirstPointOfBoundaryApplicationCommand == null)
                {
                    _moveFirstPointOfBoundaryApplicationCommand = new RelayCommand((a) => { OnMoveFirstPointOfBoundaryApplicationCommand(a); }, (a) => { return CanMoveFirstPointOfBoundaryApplicationCommand(a); });
                }
                return _moveFirstPointOfBoundaryApplicationCommand;
            }
        }

        private bool CanMoveFirstPointOfBoundaryApplicationCommand(object a)
        {
            CAD2DProjectViewContext viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            if (viewContext != null)
            {
                List<CAD2DGeometryNode> selections = viewContext.Selection.GetSelectedNodes();
                // Requires an idle project and exactly one selected node, which must be a
                // BoundaryApplicationNode.
                return viewContext.CAD2DProject.IsIdleOperation && selections.Count() == 1 && selections.First() is BoundaryApplicationNode;
            }

            return false;
        }

        private void OnMoveFirstPointOfBoundaryApplicationCommand(object a)
        {
            CAD2DProjectViewContext viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            if (viewContext != null)
            {
                BoundaryApplicationNode appNode = viewContext.Selection.GetSelectedNodes().FirstOrDefault() as BoundaryApplicationNode;
                if (appNode != null)
                {
                    // Passes true to edit the first point. The prompt reads "Editing location" for
                    // a point application and "Editing first point" otherwise.
                    new MoveBoundaryApplicationEndPointsEventHandler(viewContext.CAD2DProject, viewContext.viewContext, appNode, true, appNode.ApplicationDefinition is PointBoundaryApplication ? "Editing location" : "Editing first point").StartActions();
                }
            }
        }

        public ICommand MoveSecondPointOfBoundaryApplicationCommand
        {
            get
            {
                if (_moveSecondPointOfBoundaryApplicationCommand == null)
                {
                    _moveSecondPointOfBoundaryApplicationCommand = new RelayCommand((a) => { OnMoveSecondPointOfBoundaryApplicationCommand(a); }, (a) => { return CanMoveSecondPointOfBoundaryApplicationCommand(a); });
                }
                return _moveSecondPointOfBoundaryApplicationCommand;
            }
        }

        private bool CanMoveSecondPointOfBoundaryApplicationCommand(object a)
        {
            CAD2DProjectViewContext viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            if (viewContext != null)
            {
                // An operation already in progress disables the command before the selection is
                // examined.
                if (!viewContext.CAD2DProject.IsIdleOperation)
                {
                    return false;
                }

                // Enabled when any selected node is a BoundaryApplicationNode, so more than one
                // selected node is allowed here, unlike the first-point check.
                return viewContext.Selection.GetSelectedNodes().Any((n) => n is BoundaryApplicationNode);
            }

            return false;
        }

        private void OnMoveSecondPointOfBoundaryApplicationCommand(object a)
        {
            CAD2DProjectViewContext viewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            if (viewContext != null)
            {
                // Only the first selected node is used, and nothing starts when that node is not a
                // BoundaryApplicationNode.
                BoundaryApplicationNode appNode = viewContext.Selection.GetSelectedNodes().FirstOrDefault() as BoundaryApplicationNode;
                if (appNode != null)
                {
                    // Passes false to edit the second point, with the same point-application
                    // prompt rule as the first-point command.
                    new MoveBoundaryApplicationEndPointsEventHandler(viewContext.CAD2DProject, viewContext.viewContext, appNode, false, appNode.ApplicationDefinition is PointBoundaryApplication ? "Editing location" : "Editing second point").StartActions();
                }
            }
        }
    }
}
