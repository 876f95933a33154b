/*
 * Implements four geometry-tree commands: revolving planar curves or surfaces into solids, editing
 * polyline vertices, repairing entities, and previewing clusters of selected volumes as boxes.
 * Each interactive command follows the same pattern. It sets proj.ActiveOperation, opens a
 * modeless window registered with the workspace, and attaches every event handler before calling
 * Show. The real change then happens in the window's Closing handler or repair events, through an
 * UndoableAction run by the project's UndoRedoManager. The ActiveOperation string is state shared
 * across commands: the repair and collapse commands are enabled only when it equals "Idle".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;

using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;

using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// List of commands that apply to the Geometry subset of the Pieces project tree
    /// </summary>
    public abstract partial class GeometryCommands : UICommandList
    {
        #region Revolve

        /// <summary>
        /// Checks the selection, collects the revolve candidates and opens RevolveWindow with a
        /// preview built from its initial values. The preview is rebuilt on every DataChanged. If
        /// the window closes with ModelessResult set, RevolveGeomAction runs with the window's
        /// final values.
        /// </summary>
        private void OnRevolveGeom(object parameter)
        {
            CAD3DProject proj;
            CommandList.GetCommandParameterActiveObject(false, parameter, out proj);
            CAD3DGraph geom_graph = proj.GeomGraph;

            // Needs at least one selected node that is a planar curve or planar open surface.
            // Otherwise the method returns before ActiveOperation is touched.
            if (!geom_graph.GeometryDisplayControl.SelectedGeometry.Any(ew => ew is GeometryNode n &&
           (Geometer.IsCurvePlanar(n.CleanEntity) || n.IsOpenSurfacePlanar)))
            {
                MessageBox.Show("Please select at least one planar curve or planar surface for revolving.");
                return;
            }

            // Curve candidates must have a planar ICurve as their clean entity, with a length
            // above zero, so zero-length curves are dropped here.
            var curveGeoms = from gn in geom_graph.GeometryNodesCurves.Cast<GeometryNode>()
                                 where (gn.CleanEntity is ICurve) && Geometer.IsCurvePlanar(gn.CleanEntity) && (gn.CleanEntity as ICurve).Length() > 0
                                 select gn;
            // Surface candidates must be open and planar. Curves are concatenated first, so
            // revolveCandidates[0] is a curve whenever any curve qualifies.
            var surfaceGeoms = from gn in geom_graph.GeometryNodesSurfaces.Cast<GeometryNode>()
                                           where Geometer.IsOpenSurface(gn.CleanEntity) && gn.IsOpenSurfacePlanar
                                           select gn;
            var revolveCandidates = new ObservableCollection<GeometryNode>(Enumerable.Concat(curveGeoms, surfaceGeoms));
            
            // The selection check above does not apply the zero-length or graph-membership
            // filters, so this list can still be empty.
            if (revolveCandidates.Count == 0)
            {
                MessageBox.Show("You need at least one planar curve object for revolving.");
                proj.ActiveOperation = "";
                return;
            }
            // Cleared back to "" in the Closing handler, whether the user accepts or cancels.
            proj.ActiveOperation = "Revolve";
            var selCurve = revolveCandidates.Where(w => w.IsSelected).ToList();

            // The window gets the whole current selection, not only the filtered candidates.
            var revolveWin = new RevolveWindow(Application.Current.MainWindow, geom_graph.GlobalOffset, geom_graph.GeometryDisplayControl.SelectedGeometry.ToArray(), false);
            WorkspaceContext.AddModelessWindow(proj, revolveWin);

            // Fires when a list entry's Node is swapped. It deselects the old node and selects the
            // new one, so IsSelected in the scene follows the window's list.
            PropertyChangedExtendedEventHandler revolveEntityChangedHandler = new PropertyChangedExtendedEventHandler((sender, args) =>
            {
                if (args.PropertyName == "Node")
                {
                    GeometryNode change = (GeometryNode)args.OldValue;
                    if (change != null)
                        change.IsSelected = false;
                    GeometryNode val = (GeometryNode)args.NewValue;
                    if (val != null)
                        val.IsSelected = true;
                }
            });

            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // Attached before any item is added, so the initial adds below also select their nodes
            // and subscribe the Node handler. Removed entries are deselected and unsubscribed.
            selGeomList.CollectionChanged += ((sender, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (ObservableIndexedGeometryNode entity in args.OldItems)
                    {
                        entity.Node.IsSelected = false;
                        entity.PropertyChangedExtended -= revolveEntityChangedHandler;
                    }
                }
                if (args.NewItems != null)
                {
                    foreach (ObservableIndexedGeometryNode entity in args.NewItems)
                    {
                        entity.Node.IsSelected = true;
                        entity.PropertyChangedExtended += revolveEntityChangedHandler;
                    }
                }
            });

            foreach (GeometryNode gn in selCurve)
            {
                ObservableIndexedGeometryNode gwrap = new ObservableIndexedGeometryNode
                {
                    Node = gn
                };
                // Every selected candidate passes this test, because both candidate filters
                // already required planarity.
                if (Geometer.IsCurvePlanar(gn.CleanEntity) || gn.IsOpenSurfacePlanar)
                    selGeomList.Add(gwrap);
            }
            // When no candidate was selected, the list falls back to the first candidate. The Add
            // triggers CollectionChanged, which selects that node.
            if (selGeomList.Count == 0)
            {
                ObservableIndexedGeometryNode gwrap = new ObservableIndexedGeometryNode
                {
                    Node = revolveCandidates[0]
                };
                selGeomList.Add(gwrap);
            }
            revolveWin.AllEntitiesList = revolveCandidates;
            revolveWin.RevolveEntityList = selGeomList;

            // The initial preview is built from the window's starting values before the window is
            // shown.
            List<Tuple<Entity, string, PropertyData, LabelModel>> pieces = new List<Tuple<Entity, string, PropertyData, LabelModel>>(selGeomList.Count);
            double maxSize = 0;
            for (int i = 0; i < selGeomList.Count; i++)
            {
                var sel = selGeomList[i];
                // Angles arrive in degrees and are converted to radians. For example, a delta of
                // 90 becomes π/2 ≈ 1.5708.
                Entity geom = RevolveNode.RevolvedSolid(sel.Node.CleanEntity, Convert.ToDouble(revolveWin.startAngleVal) * Math.PI / 180,
                    Convert.ToDouble(revolveWin.deltaAngleVal) * Math.PI / 180, revolveWin.revolvingAxis, revolveWin.center,
                    Convert.ToInt32(revolveWin.slicesVal), Convert.ToDouble(revolveWin.toleranceVal));

                // Null results are skipped but i still advances, so labels can have gaps, such as
                // "Revolve 0 Preview" followed by "Revolve 2 Preview".
                if (geom != null)
                {
                    pieces.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(geom, "Revolve " + i.ToString() + " Preview", geom_graph.GetDefaultProperty(sel.Node), null));
                    // maxSize keeps the largest bounding-box dimension among all revolved solids,
                    // so the axis line reaches past every piece.
                    if (geom.BoxSize.Max > maxSize)
                        maxSize = geom.BoxSize.Max;
                }
            }

            // The axis line spans center ± maxSize·axis. With center (0,0,0), axis (0,0,1) and
            // maxSize 10, it runs from (0,0,-10) to (0,0,10). If no solid was produced, maxSize
            // stays 0 and the line collapses to the center point.
            Line revolveLine = new Line(new devDept.Geometry.Point3D(revolveWin.center.X - maxSize * revolveWin.revolvingAxis.X, revolveWin.center.Y - maxSize * revolveWin.revolvingAxis.Y, revolveWin.center.Z - maxSize * revolveWin.revolvingAxis.Z),
                new devDept.Geometry.Point3D(revolveWin.center.X + maxSize * revolveWin.revolvingAxis.X, revolveWin.center.Y + maxSize * revolveWin.revolvingAxis.Y, revolveWin.center.Z + maxSize * revolveWin.revolvingAxis.Z));
            pieces.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(revolveLine, "Revolving Axis", geom_graph.GetDefaultProperty("Black", System.Windows.Media.Colors.Black), null));

            // The initial call passes true as the second argument, while the DataChanged refresh
            // passes false.
            geom_graph.TemporaryGeom.SetPreview(pieces, true, true, null, false, null, false, false, 0.15, false, 2);

            // Every change in the window rebuilds the whole preview from its current values and
            // from selGeomList, which the window may have edited.
            revolveWin.DataChanged += ((sender, args) =>
            {
                RevolveWindow win = sender as RevolveWindow;
                //The Geometry only works with a slice value greateer than 1. If less than 1, we can not preview
                if (win.slicesVal <= 1)
                    return;

                // The list is rebuilt from scratch each time, so entries removed from the window
                // disappear from the preview.
                List<Tuple<Entity, string, PropertyData, LabelModel>> pieces_data = new List<Tuple<Entity, string, PropertyData, LabelModel>>(selGeomList.Count);

                double localMaxSize = 0;
                for (int i = 0; i < selGeomList.Count; i++)
                {
                    var sel = selGeomList[i];

                    Entity geom = RevolveNode.RevolvedSolid(sel.Node.CleanEntity, Convert.ToDouble(win.startAngleVal) * Math.PI / 180, Convert.ToDouble(win.deltaAngleVal) * Math.PI / 180,
                        win.revolvingAxis, win.center, Convert.ToInt32(win.slicesVal), Convert.ToDouble(win.toleranceVal));

                    if (geom != null)
                    {

                        Tuple<Entity, string, PropertyData, LabelModel> piece = Tuple.Create<Entity, string, PropertyData, LabelModel>(geom, "Revolve " + i.ToString() + " Preview",
                            geom_graph.GetDefaultProperty(sel.Node), null);

                        pieces_data.Add(piece);

                        if (geom.BoxSize.Max > localMaxSize)
                            localMaxSize = geom.BoxSize.Max;
                    }
                }

                // Uses the same axis formula as the initial preview, sized by this refresh's
                // localMaxSize.
                var revolveLine = new Line(new devDept.Geometry.Point3D(win.center.X - localMaxSize * win.revolvingAxis.X, revolveWin.center.Y - localMaxSize * win.revolvingAxis.Y, win.center.Z - localMaxSize * win.revolvingAxis.Z),
                    new devDept.Geometry.Point3D(win.center.X + localMaxSize * win.revolvingAxis.X, revolveWin.center.Y + localMaxSize * win.revolvingAxis.Y, win.center.Z + localMaxSize * win.revolvingAxis.Z));
                pieces_data.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(revolveLine, "Revolving Axis", geom_graph.GetDefaultProperty("Black", System.Windows.Media.Colors.Black), null));

                geom_graph.TemporaryGeom.SetPreview(pieces_data, false, true, null, false, null, false, false, 0.15, false, 2);
            });

            // The order matters here: entry handlers are unsubscribed and the preview is ended
            // before any action runs. The action then runs only if the window reports
            // ModelessResult.
            revolveWin.Closing += ((sender, args) =>
            {
                foreach (var e in selGeomList)
                    e.PropertyChangedExtended -= revolveEntityChangedHandler;

                geom_graph.TemporaryGeom.EndPreview();
                if ((sender as RevolveWindow).ModelessResult)
                {
                    // Final values are read from the window again at close time, so they reflect
                    // the user's last edits rather than the preview's.
                    double startAngle = Convert.ToDouble(revolveWin.startAngleVal) * Math.PI / 180;
                    double deltaAngle = Convert.ToDouble(revolveWin.deltaAngleVal) * Math.PI / 180;
                    devDept.Geometry.Vector3D revolvingAxis = revolveWin.revolvingAxis;
                    devDept.Geometry.Point3D center = revolveWin.center;
                    int slices = Convert.ToInt32(revolveWin.slicesVal);
                    double tolerance = Convert.ToDouble(revolveWin.toleranceVal);
                    // selGeomList.ToList() hands the action its own list, so later changes to the
                    // observable collection do not reach it.
                    UndoableAction action = new RevolveGeomAction(geom_graph, selGeomList.ToList(), startAngle, deltaAngle, revolvingAxis, center, slices, tolerance);

                    // On success the revolved source nodes are deselected. On failure they stay
                    // selected and the action's log is shown.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        foreach (var e in selGeomList)
                            e.Node.IsSelected = false;
                    }
                    else
                        MessageBox.Show("Error revolving " + selGeomList.Count + " curves\n\n" + action.Log);
                      
                }

                // Runs for both accept and cancel, releasing the operation lock.
                proj.ActiveOperation = "";
            });

            // Show is modeless, so the method returns at once and all further work happens in the
            // handlers above.
            revolveWin.Show();
        }
        #endregion

        #region Edit Coordinate Geometry
        /// <summary>
        /// The edit coordinate geometry command
        /// <para>Opens the polyline editor for the first selected polyline geometry.</para>
        /// </summary>
        public ICommand EditCoordGeomCommand
        {
            // The RelayCommand is created lazily on first access and reused afterwards.
            get
            {
                if (_editCoordGeomCommand == null)
                {
                    _editCoordGeomCommand = new RelayCommand(
                        p => OnEditCoordGeom(p),
                        p => CanEditCoordGeom(p));
                }
                return _editCoordGeomCommand;
            }
        }

        /// <summary>
        /// Return true if the command can execute.
        /// </summary>
        /// <param name="parameter">The parameter used when the command was invoked</param>
        /// <returns></returns>
        private bool CanEditCoordGeom(object parameter)
        {
            // Enablement depends only on the parameter type. The selection checks happen in
            // OnEditCoordGeom.
            return CommandList.AssertValidCommandParameter(parameter, UICommandParameterType.ActiveDragDropControl);
        }

        /// <summary>
        /// Executes the command to edit the coordinates of the selected polyline geometry
        /// </summary>
        /// <param name="parameter">The parameter used when the command was invoked</param>
        private void OnEditCoordGeom(object parameter)
        {
            CADDocumentViewModel viewModel;
            CommandList.GetCommandParameterActiveObject(false, parameter, out viewModel);

            //editing is only availble for one node at a time
            ActivePieces piecesCtrl = viewModel.CADProj.GeomGraph.GeometryDisplayControl;
            // Only the first selected item is considered. The method does nothing, with no
            // message, when the selection is empty, is not a PrimitiveGeomNode, or is not a
            // LinearPath.
            if (piecesCtrl.SelectedGeometry.Count == 0)
                return;

            var primitiveNode = piecesCtrl.SelectedGeometry.First() as PrimitiveGeomNode;

            if (primitiveNode == null) return;

            if (primitiveNode.CleanEntity is LinearPath)
                editPolylineGeometry(WorkspaceContext, viewModel, primitiveNode);
        }

        /// <summary>
        /// Opens PolylineEditWindow on the node's Entity. When the window closes with
        /// ModelessResult, the new vertices and UV settings are applied through an undoable
        /// EditPrimitiveGeomAction. It is static and takes the workspace as a parameter, so it can
        /// be called without a command instance.
        /// </summary>
        public static void editPolylineGeometry(Workspace workspace, CADDocumentViewModel viewModel, PrimitiveGeomNode node)
        {
            // When the node has no PolylineParameters, a default of (false, null) is used, so the
            // polyline is treated as non-planar with no drawing plane.
            var oldParam = node.GeometryPrimitiveParameters as PolylineParameters;

            //get planar info of geom
            if (oldParam == null)
                oldParam = new PolylineParameters(false, null);

            viewModel.Proj.ActiveOperation = "EditPolyline";

            // A drawing plane is passed only when the stored parameters mark the polyline as
            // planar.
            PolylineEditWindow editWin = new PolylineEditWindow(Application.Current.MainWindow, viewModel.CADProj.GeomGraph.GlobalOffset,
                node.Entity as LinearPath, oldParam.PlanarPolyline, oldParam.PlanarPolyline ? oldParam.DrawingPlane : null, viewModel.CADProjectViewContext.ViewportLayout,
                false, "", "", "");
            workspace.AddModelessWindow(viewModel.Proj, editWin);

            // The clean entity is cloned before the window opens, which gives the undo action the
            // state from before the edit.
            Entity oldEntity = (Entity)node.CleanEntity.Clone();
            editWin.Closing += ((sender, args) =>
            {
                var win = sender as PolylineEditWindow;

                if (win.ModelessResult)
                {
                    // The new polyline is a clone of node.Entity with its vertices replaced by the
                    // window's points. UV mode and plane from the window become the new
                    // parameters.
                    LinearPath newPolyline = node.Entity.Clone() as LinearPath;
                    newPolyline.Vertices = win.Points.ToArray();
                    PolylineParameters newParam = new PolylineParameters(win.EnableUVMode, win.UVPlane);

                    // Both new and old entities and parameters are passed, so undo can restore the
                    // vertices and the planar settings together.
                    UndoableAction action = new EditPrimitiveGeomAction(node, newPolyline, oldEntity, newParam, oldParam, viewModel.CADProj.GeomGraph.getNotifyUpdateOnOriginalFromClean);

                    if (!viewModel.Proj.UndoRedoManager.DoAction(action))
                        MessageBox.Show("Error editing geometry\n\n" + action.Log);
                }
                
                // Vertex labels are removed and the operation is cleared for both accept and
                // cancel.
                win.RemoveVertexIndexLabels();
                viewModel.Proj.ActiveOperation = "";
            });

            editWin.Show();
        }
        #endregion

        #region Edit Geometry
        /// <summary>
        /// The edit geometry repair command
        /// <para>Enabled when the entity can be repaired. Launches the Entity Repairer window.</para>
        /// </summary>
        public ICommand GeometryRepairCommand
        {
            get
            {
                if (_geometryRepairCommand == null) 
                    _geometryRepairCommand = new RelayCommand(
                        p => OnGeometryRepair(p), 
                        p => CanGeometryRepair(p));

                // Lazily created once, like the other command properties.
                return _geometryRepairCommand;
            }
        }

        /// <summary>
        /// A node qualifies for repair when it is not an External-volume piece, its role is
        /// Construction, Geology or Excavation, and it has a clean entity. Both CanGeometryRepair
        /// and OnGeometryRepair use this same filter.
        /// </summary>
        public bool canRepairGeometryNode(GeometryNode gn)
        {
            return !CAD3DGraph.GetIsExternalPiece(gn) &&
                (gn.Role == CAD3DGraph.CONSTRUCTION_ROLE || gn.Role == CAD3DGraph.GEOLOGY_ROLE || gn.Role == CAD3DGraph.EXCAVATION_ROLE) &&
                gn.CleanEntity != null;
        }

        /// <summary>
        /// Return true if the command can execute. Geometry Repair can be done when no other operation is active
        /// and at least one selected node is not a piece of the External volume, has a Construction, Geology or Excavation role and has a Clean Entity.
        /// </summary>
        /// <param name="parameter">The parameter used when the command was invoked</param>
        /// <returns></returns>
        private bool CanGeometryRepair(object parameter)
        {
            Project project;
            if (!CommandList.GetCommandParameterActiveObject(true, parameter, out project))
                return false;
            var graph = (project as ICAD3DProject).GeomGraph;

            // Uses an exact, case-sensitive comparison against "Idle".
            bool canFix = "Idle".Equals(project.ActiveOperation);
            // OfType skips any selected item that is not a GeometryNode.
            return canFix && graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Any(gn => canRepairGeometryNode(gn));
        }

        /// <summary>
        /// Executes the command to Edit the geometry repair
        /// </summary>
        /// <param name="parameter">The parameter used when the command was invoked</param>
        private void OnGeometryRepair(object parameter)
        {
            Project proj;
            CommandList.GetCommandParameterActiveObject(false, parameter, out proj);
            var graph = (proj as ICAD3DProject).GeomGraph;

            // Set before validation and reset to "Idle" if no node qualifies.
            proj.ActiveOperation = "GeometryRepair";

            var sel_gns = graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>()
                .Where(gn => canRepairGeometryNode(gn)).ToList();
            if (!sel_gns.Any())
            {
                MessageBox.Show("You need at least one entity to repair. You can not repair an entity that is a piece of the External volume. You can only repair entities with a Role of Construction, Geology, or Excavation.");
                proj.ActiveOperation = "Idle";
                return;
            }

            // Creates one view model per qualifying node. Id is the node's position in sel_gns,
            // and ParentNodeID links back to the node's UID.
            List <GeometryImportEntityViewModel> entities = new List<GeometryImportEntityViewModel>(sel_gns.Count);
            for (int i = 0; i < sel_gns.Count; i++)
            {
                var gn = sel_gns[i];
                GeometryImportEntityViewModel ent = new GeometryImportEntityViewModel(null, null);
                // The repair window works on a clone, so the graph's entity is not changed until a
                // repair action runs.
                Entity geom = (Entity)gn.CleanEntity.Clone();
                // Entities implementing IFace are converted to a mesh before being handed to the
                // repairer.
                if (geom is IFace)
                    ent.ent = Geometer.ConvertToMesh(geom, null, false);
                else
                    ent.ent = geom; //if this object needs to be converted to use e.g. entSpacingTolerance, it will be clone in the Entity Repairer. Pieces could be a CurveComposite, LinearPath
                ent.ent.Regen(0);

                ent.EntityName = gn.Name;
                ent.Id = i;
                ent.ParentNodeID = gn.UID;

                //in case we need to import this entity into the model, we need to know what usage to give it
                bool skipTransparent = true;
                // With skipTransparent set to true, Excavation maps to EXCAVATION_SURFACE and
                // Geology maps to GEOLOGY_SURFACE.
                if (gn.Role == CAD3DGraph.CONSTRUCTION_ROLE)
                    ent.Usage = UsageEnum.OTHER;
                else if (gn.Role == CAD3DGraph.EXCAVATION_ROLE)
                    ent.Usage = skipTransparent ? UsageEnum.EXCAVATION_SURFACE : UsageEnum.EXCAVATION_VOLUME;
                else if (gn.Role == CAD3DGraph.GEOLOGY_ROLE)
                    ent.Usage = skipTransparent ? UsageEnum.GEOLOGY_SURFACE : UsageEnum.GEOLOGY_VOLUME;
                else
                    ent.Usage = UsageEnum.OTHER;

                if (ent != null)
                    entities.Add(ent);
            }

            // The window receives the project's LongActionHandler so its requests can run as
            // background actions.
            var win = new GeometryRepairWindow(Application.Current.MainWindow, proj.LongActionHandler, graph.GlobalOffset, graph.GeomSettings, entities);
            WorkspaceContext.AddModelessWindow(proj, win);

            RepairGeometryEventHandler remeshAndRepairAllGeometryHandler = (sender, e) =>
            {
                UndoableAction action = new GeometryRemeshAndRepairAllAsyncAction(e.GeomSettings, graph, e.TodoList);
                EventHandler<RunWorkerCompletedEventArgs> remeshRepairActionComplete = (completeSender, completeArgs) =>
                {
                    // Result is read as bool?, so only an explicit false shows the error. A null
                    // or true result shows nothing.
                    bool? re_result = ((RFCBackgroundWorker)completeSender).Result as bool?;
                    if (re_result.HasValue && re_result.Value == false)
                        MessageBox.Show("Error re-triangulating and repairing geometry.\n\n" + action.Log);
                    // The window is notified through e.OnComplete before textures are copied onto
                    // the fixed nodes.
                    e.OnComplete(completeSender, completeArgs);
                    OnApplyTextureOnFixedNodes((proj as CAD3DProject), e.TodoList);
                };
                return proj.UndoRedoManager.DoActionAsync(action, proj.LongActionHandler, remeshRepairActionComplete, cancellationSource: null, "Re-Triangulate + Repair All", allowProgress: true, allowCancel: true);
            };
            win.entity_repairer.RemeshAndRepairAllGeometryEvent += remeshAndRepairAllGeometryHandler;

            // Handles "Repair Selected" the same way as repair-all, but without re-triangulation.
            RepairGeometryEventHandler repairSelectedGeometryHandler = (sender, e) =>
            {
                UndoableAction action = new GeometryRepairAsyncAction(e.GeomSettings, graph, e.TodoList);
                EventHandler<RunWorkerCompletedEventArgs> repairActionComplete = (completeSender, completeArgs) =>
                {
                    // A false result shows the action's log before the window is notified.
                    bool? r_result = (bool?)((RFCBackgroundWorker)completeSender).Result;
                    if (!r_result.Value)
                        MessageBox.Show("Error repairing geometry.\n\n" + action.Log);
                    e.OnComplete(completeSender, completeArgs);
                    OnApplyTextureOnFixedNodes((proj as CAD3DProject), e.TodoList);
                };
                return proj.UndoRedoManager.DoActionAsync(action, proj.LongActionHandler, repairActionComplete, cancellationSource: null, "Repair Selected", allowProgress: true, allowCancel: true);
            };
            win.entity_repairer.RepairSelectedGeometryEvent += repairSelectedGeometryHandler;
            

            // Closing deselects every node that was sent to the repairer. ActiveOperation is
            // cleared only when no other Closing handler has cancelled the close, but the nodes
            // are deselected either way.
            win.Closing += ((sender, e) =>
            {
                foreach (var n in sel_gns)
                    n.IsSelected = false;
                if (!e.Cancel)
                    proj.ActiveOperation = "";
            });

            win.Show();
        }

        /// <summary>
        /// For each entity that has a valid FixedID, this finds the repaired node and the original
        /// node and copies the original's texture onto the repaired node when applicable. The
        /// texture folder output is not used here.
        /// </summary>
        private void OnApplyTextureOnFixedNodes(CAD3DProject project, IList<EntityToFix> entitiesToFix)
        {
            foreach (var entity in entitiesToFix)
            {
                if (entity.hasValidFixedID())
                {
                    // Both lookups use "as", so either node can be null if the ID is missing or
                    // not a GeometryNode.
                    var fixedEntity = project.GeomGraph.getNodeFromID(entity.FixedID) as GeometryNode;
                    var originalEntity = project.GeomGraph.getNodeFromID(entity.ID) as GeometryNode;
                    string textureFolder = null;
                    TexturesApplyUtility.ApplyTextureFromParentIfApplicable(project, fixedEntity, originalEntity, out textureFolder, false);
                }
            }
        }

        #endregion

        #region Collapse Small Volumes
        public ICommand CollapseSmallVolumesCommand
        {
            get
            {
                if (_collapseSmallVolumesCommand == null)
                    _collapseSmallVolumesCommand = new RelayCommand(
                        p => OnCollapseSmallVolumes(p),
                        p => CanCollapseSmallVolumes(p));

                // Lazily created once and reused.
                return _collapseSmallVolumesCommand;
            }
        }

        /// <summary>
        /// Return true if the command can execute. Collapse Small Volumes can be done when no other operation is active and the External volume is divided
        /// </summary>
        /// <param name="parameter">The parameter used when the command was invoked</param>
        /// <returns></returns>
        private bool CanCollapseSmallVolumes(object parameter)
        {
            Project project;
            if (!CommandList.GetCommandParameterActiveObject(true, parameter, out project))
                return false;
            var graph = (project as ICAD3DProject).GeomGraph;

            bool canFix = "Idle".Equals(project.ActiveOperation);
            // Enabled only when no operation is active and the graph reports the External volume
            // as divided.
            return canFix && graph.IsExternalDivided;
        }

        /// <summary>
        /// Clusters the selected nodes with graph.createClusters. For each cluster, it builds a
        /// ClusterEntity box covering the bounding boxes of the cluster's members. It returns an
        /// empty list when no clusterer is produced, and each piece has no property data or label.
        /// </summary>
        private static List<Tuple<Entity, string, PropertyData, LabelModel>> createClusterEntitiesForSelected(CAD3DGraph graph)
        {
            var pieces = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

            Predicate<GeometryNode> p = gn => gn.IsSelected;
            Dictionary<int, GeometryNode> indexKey;
            // indexKey maps the clusterer's integer indices back to graph nodes.
            OpticsClustering clusterer = graph.createClusters(p, out indexKey);
            if (clusterer != null)
            {
                var indices = clusterer.ClusterIndices;
                //create a preview box entity for each cluster in each fusedof Entities
                for (int i = 0; i < indices.Count; i++)
                {
                    var cluster = indices[i]; //this is a list of g3 node indices
                    //add the boundign box entity of these pairs of pieces for preview
                    Point3D box_min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                    // Both corners start at inverted extremes, so the first member sets them. If
                    // no index in a cluster resolves, the box stays at MaxValue/MinValue.
                    Point3D box_max = new Point3D(double.MinValue, double.MinValue, double.MinValue);

                    // The set stops a node from being counted twice. Unresolved indices are
                    // skipped, so the item count can be smaller than the cluster size.
                    var geomsInCluster = new HashSet<GeometryNode>();
                    foreach (var indexInCluster in cluster)
                    {
                        GeometryNode gn;
                        if (indexKey.TryGetValue(indexInCluster, out gn) && !geomsInCluster.Contains(gn))
                        {
                            geomsInCluster.Add(gn);

                            // Computes a missing bounding box on demand before it is read.
                            if (gn.CleanEntity.BoxMin == null)
                                gn.CleanEntity.UpdateBoundingBox(new TraversalParams()); //for Surface Nodes, it will be in clean entity already

                            // The box grows per axis. For example, members (0,0,0)-(1,1,1) and
                            // (2,-1,0)-(3,0,2) give a box from (0,-1,0) to (3,1,2).
                            if (gn.CleanEntity.BoxMin.X < box_min.X)
                                box_min.X = gn.CleanEntity.BoxMin.X;
                            if (gn.CleanEntity.BoxMin.Y < box_min.Y)
                                box_min.Y = gn.CleanEntity.BoxMin.Y;
                            if (gn.CleanEntity.BoxMin.Z < box_min.Z)
                                box_min.Z = gn.CleanEntity.BoxMin.Z;

                            if (box_max.X < gn.CleanEntity.BoxMax.X)
                                box_max.X = gn.CleanEntity.BoxMax.X;
                            if (box_max.Y < gn.CleanEntity.BoxMax.Y)
                                box_max.Y = gn.CleanEntity.BoxMax.Y;
                            if (box_max.Z < gn.CleanEntity.BoxMax.Z)
                                box_max.Z = gn.CleanEntity.BoxMax.Z;
                        }
                    }

                    Entity geom = new ClusterEntity(Geometer.getMeshBox(box_min, box_max));
                    // Numbering is 1-based, giving names such as "Cluster 1 (3 items)".
                    string name = "Cluster " + (i + 1).ToString() + " (" + geomsInCluster.Count.ToString() + " items)";
                    PropertyData propData = null;
                    LabelModel label = null;

                    pieces.Add(Tuple.Create(geom, name, propData, label));
                }
            }

            return pieces;
        }
        #endregion
    }
}
