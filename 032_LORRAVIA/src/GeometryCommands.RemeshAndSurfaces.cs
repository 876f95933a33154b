/*
 * Defines geometry-editing commands for a project's geometry graph: lazily cached command objects,
 * and handlers that open modeless windows to collapse small volumes, simplify triangulations and
 * build surfaces from points or contour curves. Most handlers follow one pattern: read the project
 * from the command parameter, mark its ActiveOperation, and register a window with the workspace.
 * While the window is open, they drive a temporary preview in the graph's TemporaryGeom. When it
 * closes, they end the preview, run an undoable action through the project's UndoRedoManager and
 * clear ActiveOperation. Heavy work runs through the project's LongActionHandler as a worker
 * delegate, and failures are reported with the action's Log. The Can* methods enable the relay
 * commands only when the project is idle and the selection holds suitable geometry nodes.
 */
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.UserInterface;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using UnitParsingConverter;
using devDept.Geometry;
using System.ComponentModel;
using devDept.Eyeshot;
using System.Linq;
using System.Xaml;
using System.Threading;
using EntityOperators;


namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {

        #region Collapse Small Volumes

        /// <summary>
        /// Opens the collapse window over the graph's external volume leaves and keeps the
        /// selection in sync both ways. Viewport picking is forwarded to the window, and the
        /// window's list changes set IsSelected on nodes. Every subscription made here is removed
        /// again on Closing, so a closed window stops receiving graph events.
        /// </summary>
        private void OnCollapseSmallVolumes(object parameter)
        {
            _ = GetCommandParameterActiveObject<Project>(false, parameter, out Project proj);
            var graph = (proj as ICAD3DProject).GeomGraph;
            proj.ActiveOperation = "CollapseSmallVolumes";

            // One list of external leaves seeds both the settings, with LENGTH as the sort method,
            // and the window.
            var externalNodes = graph.getExternalVolumeLeaves();
            var crush_opts = new CollapseSmallVolumeSettings(CollapseSmallVolumeSettings.VolumeSortMethod.LENGTH, externalNodes);

            var crush_small_vol_win = new CollapseSmallVolumesWindow(Application.Current.MainWindow, crush_opts, externalNodes, proj.Units, graph);
            base.WorkspaceContext.AddModelessWindow(proj, crush_small_vol_win);

            // Graph-to-window direction: selection changes and finalized picks in the viewport
            // reach the window's handlers.
            graph.GeometryDisplayControl.SelectionFinalized += crush_small_vol_win.OnGeometryNodesSelectionFinalized;
            graph.GeometryDisplayControl.SelectionChanged += crush_small_vol_win.OnGeometryNodesSelectionChanged;
            // Window-to-graph direction. Reset clears the whole display selection, and Add and
            // Remove toggle IsSelected only on the nodes in the change. Other collection actions
            // change nothing. The preview is ended in every case, so cluster display from an
            // earlier selection does not linger.
            crush_small_vol_win.SelectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        graph.GeometryDisplayControl.ClearSelection(sender);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (var n in args.NewItems.Cast<GeometryNode>())
                            n.IsSelected = true;
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (var n in args.OldItems.Cast<GeometryNode>())
                            n.IsSelected = false;
                        break;
                }
                graph.TemporaryGeom.EndPreview();
            };
            // Builds cluster entities for the currently selected nodes and shows them as the
            // graph's temporary preview, replacing any earlier one.
            crush_small_vol_win.ShowClustersChanged += (sender, args) =>
            {
                List<System.Tuple<Entity, string, PropertyData, LabelModel>> cluster_entities;
                cluster_entities = createClusterEntitiesForSelected(graph);
                graph.TemporaryGeom.SetPreview(cluster_entities, true, false);
            };
            crush_small_vol_win.ClearClusters += (sender, args) =>
            {
                graph.TemporaryGeom.EndPreview();
            };
            crush_small_vol_win.CollapseSelectedVolumes += (sender, args) =>
            {
                // Detaches the graph handlers before the collapse. Selection changes made by the
                // action, and the later deselection of its parents, are then not forwarded into
                // the window while its node list is stale.
                graph.GeometryDisplayControl.SelectionFinalized -= crush_small_vol_win.OnGeometryNodesSelectionFinalized;
                graph.GeometryDisplayControl.SelectionChanged -= crush_small_vol_win.OnGeometryNodesSelectionChanged;
                graph.TemporaryGeom.EndPreview();

                // The leaves are gathered again rather than reusing the initial list, because an
                // earlier collapse in the same window replaces nodes. Only selected leaves are
                // passed, and Distinct drops any duplicates.
                var collapse_action = new FastCollapseVolumeAction(graph,
                                         graph.getExternalVolumeLeaves().Where((gn) => gn.IsSelected).Distinct().ToList())
                {
                    // Whether property applicators are detached follows the graph's own setting
                    // for geometry operations.
                    RemoveProps = graph.DetachPropertyApplicatorNodeOnGeomOperation
                };
                // On success, the operation's parent nodes are deselected. On failure, the
                // action's log is shown. In both cases the handlers are reattached and the window
                // is refreshed afterwards.
                if (proj.UndoRedoManager.DoAction(collapse_action))
                {
                    foreach (var g in collapse_action.Operation.Parents.Cast<GeometryNode>())
                        g.IsSelected = false;
                }
                else
                {
                    MessageBox.Show("Error collapsing geometry.\n\n" + collapse_action.Log);
                }

                graph.GeometryDisplayControl.SelectionFinalized += crush_small_vol_win.OnGeometryNodesSelectionFinalized;
                graph.GeometryDisplayControl.SelectionChanged += crush_small_vol_win.OnGeometryNodesSelectionChanged;
                // Refreshes the window with the leaves as they now stand, which include the
                // collapse result on success.
                crush_small_vol_win.SetWithNewGeometryAfterCollapse(graph.getExternalVolumeLeaves());

            };
            // Detaches both graph handlers and clears ActiveOperation to an empty string when the
            // window closes.
            crush_small_vol_win.Closing += (sender, e) =>
            {
                graph.GeometryDisplayControl.SelectionFinalized -= crush_small_vol_win.OnGeometryNodesSelectionFinalized;
                graph.GeometryDisplayControl.SelectionChanged -= crush_small_vol_win.OnGeometryNodesSelectionChanged;
                proj.ActiveOperation = "";
            };
            crush_small_vol_win.Show();
        }

        #endregion

        #region Recreate Mesh Command

        public ICommand RemeshCommand
        {
            get
            {
                // Created on first access and cached, so every binding to this property shares one
                // command instance.
                if (_remesh_command == null)
                {
                    _remesh_command = new RemeshUIC(base.WorkspaceContext, "Re-Triangulate Geometries");
                }

                return _remesh_command;
            }
        }



        #endregion // Recreate Mesh Command

        #region Simplify Triangulation Command

        public ICommand SimplifyTriangulationCommand
        {
            get
            {
                if (_simplifyTriangulationCommand == null)
                {
                    _simplifyTriangulationCommand = new RelayCommand((p) => OnSimplifyTriangulation(p), (p) => CanSimplifyTriangulation(p));
                }

                return _simplifyTriangulationCommand;
            }
        }

        /// <summary>
        /// True only when ActiveOperation equals "Idle" and at least one item is selected. Every
        /// selected item must also be a modifiable GeometryNode whose CleanEntity is a face, that
        /// is not an external piece, and whose role is construction, geology or excavation.
        /// Example: one geology surface plus one point cloud selected gives false, because All
        /// fails on the cloud.
        /// </summary>
        private bool CanSimplifyTriangulation(object parameter)
        {
            if (!GetCommandParameterActiveObject<Project>(true, parameter, out Project proj)) return false;
            var graph = (proj as ICAD3DProject).GeomGraph;
            if ("Idle".Equals(proj.ActiveOperation) && graph.GeometryDisplayControl.SelectedGeometry.Count > 0)
            {
                return graph.GeometryDisplayControl.SelectedGeometry.All((g) =>
                            g is GeometryNode ngn && GeometryNode.CanGeometryNodeBeModified(ngn) && (g as GeometryNode).CleanEntity is devDept.Eyeshot.Entities.IFace &&
                            !CAD3DGraph.GetIsExternalPiece(ngn) && ((ngn.Role == CAD3DGraph.CONSTRUCTION_ROLE) || (ngn.Role == CAD3DGraph.GEOLOGY_ROLE) || (ngn.Role == CAD3DGraph.EXCAVATION_ROLE)));
            }
            return false;
        }

        /// <summary>
        /// Copies each eligible selected node into an import view model and opens the simplify
        /// window over them. Previews run on a worker, and the accepted result is applied as an
        /// async undoable action.
        /// </summary>
        private void OnSimplifyTriangulation(object parameter)
        {
            _ = GetCommandParameterActiveObject(false, parameter, out Project proj);
            var graph = (proj as ICAD3DProject).GeomGraph;
            proj.ActiveOperation = "SimplifyTriangulation";

            // This filter checks modifiability, face entity and external piece but not role. Nodes
            // of other roles that reach this point get UNASSIGNED usage further below.
            List<GeometryNode> sel_gns = graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Where((g) =>
                                            GeometryNode.CanGeometryNodeBeModified(g) && g.CleanEntity is devDept.Eyeshot.Entities.IFace &&
                                            !CAD3DGraph.GetIsExternalPiece(g)).ToList();
            // With nothing eligible, the user is told why and the project returns to idle before
            // any window opens.
            if (!sel_gns.Any())
            {
                MessageBox.Show("You need at least one triangulated surface to simplify. You can not clean an entity that is a piece of the External volume.");
                proj.ActiveOperation = Project.IDLE_OPERATION;
                return;
            }

            // One view model per node. Id is the node's index in sel_gns, and ParentNodeID ties
            // the copy back to the node's UID.
            var toCleanList = new List<GeometryImportEntityViewModel>(sel_gns.Count);
            for(int i = 0; i < sel_gns.Count; i++)
            {
                var g = sel_gns[i];
                var geomImpEn = new GeometryImportEntityViewModel(null, null);
                // Works on a clone of CleanEntity, so meshing and regenerating here leave the
                // node's own entity untouched. Faces are converted to a mesh, and other entities
                // are used as cloned.
                Entity geomClone = (Entity)g.CleanEntity.Clone();
                if (geomClone is IFace)
                {
                    geomImpEn.ent = geomClone.ConvertToMesh(null, false, true);
                }
                else
                {
                    geomImpEn.ent = geomClone;
                }
                geomImpEn.ent.Regen(0);//only once otherwise this mesh gets downsampled every time GetEnabledEntities() is called
                geomImpEn.EntityName = g.Name;
                geomImpEn.Id = i;
                geomImpEn.ParentNodeID = g.UID;
                // Maps the node role to a usage. Construction gives OTHER, excavation and geology
                // give their surface usages, and any other role gives UNASSIGNED.
                if (g.Role == CAD3DGraph.CONSTRUCTION_ROLE)
                    geomImpEn.Usage = UsageEnum.OTHER;
                else if (g.Role == CAD3DGraph.EXCAVATION_ROLE)
                    geomImpEn.Usage = UsageEnum.EXCAVATION_SURFACE;
                else if (g.Role == CAD3DGraph.GEOLOGY_ROLE)
                    geomImpEn.Usage = UsageEnum.GEOLOGY_SURFACE;
                else
                    geomImpEn.Usage = UsageEnum.UNASSIGNED;
                
                toCleanList.Add(geomImpEn);
            }
            // The window receives the long-action handler, global offset and geometry settings,
            // and then drives previews itself through PreviewEvent.
            var stWin = new SimplifyTriangulationWindow(Application.Current.MainWindow, proj.LongActionHandler, graph.GlobalOffset, graph.GeomSettings, toCleanList);
            base.WorkspaceContext.AddModelessWindow(proj, stWin);

            // Each preview request runs GeometrySimplify.simplify on a worker and returns the
            // result of DoLongActionModeless to the simplifier. The completion handler rewraps the
            // outcome with simplifyArgs as the Result, so the simplifier's OnComplete receives its
            // own request together with the worker's error and cancel state.
            stWin.triangulation_simplifier.PreviewEvent += (sender, simplifyArgs) =>
            {
                DoWorkEventHandler work = (workSender, workArgs) =>
                {
                    RFCBackgroundWorker bw = (RFCBackgroundWorker)workSender;
                    bool should = GeometrySimplify.simplify(simplifyArgs.GeomSettings, simplifyArgs.TodoList, bw);
                    bw.Result = should;//needs to be done on worker thread because of Result.Set
                };
                EventHandler<RunWorkerCompletedEventArgs> comp = (completeSender, completeArgs) =>
                {
                    //make sure triangulation_simplifier knows it is complete on UI Thread owner Thread
                    simplifyArgs.OnComplete.Invoke(completeSender, new RunWorkerCompletedEventArgs(simplifyArgs, completeArgs.Error, completeArgs.Cancelled));
                };
                // Progress is finite and the user may cancel the preview.
                proj.LongActionHandler.SetupLongAction("Simplify Triangulation", is_finite: true, can_cancel: true);
                return proj.LongActionHandler.DoLongActionModeless(work, null, comp);

            };
            //once the confirmation window is closed depending on the Modeless result we will de/activate the OG project
            stWin.Closing += (sender, e) =>
            {
                // A cancelled close does nothing. Otherwise the source nodes are deselected and
                // ActiveOperation is cleared, whether or not the window was accepted. Only an
                // accepted window runs the action.
                if (!e.Cancel)
                {
                    foreach (var g in sel_gns)
                        g.IsSelected = false;

                    if (stWin.ModelessResult)
                    {
                        // Uses the window's current settings and the simplifier's final list of
                        // entities to simplify or copy, not the initial toCleanList.
                        var action = new SimplifyTriangulationAsyncAction(stWin.GeomSettings, graph, stWin.triangulation_simplifier.getEntitiesToSimplifyOrCopy());
                        EventHandler<RunWorkerCompletedEventArgs> comp = (s, args) =>
                        {
                            //here report any error if was not cancelled
                            RFCBackgroundWorker bw = (RFCBackgroundWorker)s;
                            // Only a bool Result is acted on. False shows the action's log, and
                            // true carries textures over to the simplified nodes. Any other
                            // Result, including null, shows nothing.
                            if (bw.Result is bool rv)
                            {
                                if (!rv)
                                {
                                    MessageBox.Show("Error simplifying triangulation.\n\n" + action.Log);
                                }
                                else
                                {
                                    OnApplyTextureOnSimplifieddNodes(proj as CAD3DProject, action.Operation.ToFix);
                                }
                            }
                        };

                        // Runs the action asynchronously under the undo/redo manager with the
                        // project's long-action handler, and comp handles the worker's completion.
                        proj.UndoRedoManager.DoActionAsync(action, proj.LongActionHandler, comp, null, "Simplify Triangulation", true, true);

                    }
                    proj.ActiveOperation = "";
                }
            };
            stWin.Show();
        }

        /// <summary>
        /// Applies the texture of each original node to its simplified result.
        /// </summary>
        private void OnApplyTextureOnSimplifieddNodes(CAD3DProject project, IList<EntityToFix> entitiesToFix)
        {
            // For each entry with a valid fixed ID, both the original node and its simplified
            // result are looked up by ID. The original's texture is then applied to the result.
            // Entries without a valid fixed ID are skipped.
            foreach(var etf in entitiesToFix)
            {
                if (etf.hasValidFixedID())
                {
                    var fixedResultNode = project.GeomGraph.getNodeFromID(etf.FixedID) as GeometryNode;
                    var origNode = project.GeomGraph.getNodeFromID(etf.ID) as GeometryNode;
                    //ensure that origNode does not have any texture applied nor any child with texture applied, because if it was simplified it did now (we want the information to be applied to the last stage)
                    //ensure fixedResultNode had the texture of the orignode correctly applied
                    TexturesApplyUtility.ApplyTextureFromParentIfApplicable(project, fixedResultNode, origNode, out _);
                }

            }
        }
        #endregion // Simplify Triangulation Command

        #region Merge Command

        public ICommand MergeCommand
        {
            get
            {
                // Lazily created and cached like the other command properties.
                if (_merge_command == null)
                {
                    _merge_command = new MergeUIC(base.WorkspaceContext, "Merge Geometries");
                }

                return _merge_command;
            }
        }

        #endregion // Merge Command

        #region Create Volume Commmand

        public ICommand CreateVolumeCommand
        {
            get
            {
                // Lazily created and cached. The caption passed here is the text the command
                // carries.
                if (_create_volume_command == null)
                {
                    _create_volume_command = new CreateVolumeUIC(base.WorkspaceContext, "Form Closed Triangulation");
                }

                return _create_volume_command;
            }
        }

        #endregion // Create Volume Command

        public partial class CreateExternalFromSurfaceUIC : CreateVolumeFromSurfaceUIC
        {
            /// <summary>
            /// Adds nothing to construction and passes the workspace and name to the base command.
            /// </summary>
            public CreateExternalFromSurfaceUIC(Workspace context, string name) : base(context, name)
            {}

            public override bool CanExecute(object parameter)
            {
                // Keeps every rule of the base command, and is also disabled as soon as the graph
                // holds any external piece.
                return base.CanExecute(parameter) && !GeomGraph.HasAnyExternalPiece;
            }
        }

        #region Create Convex Hull Command
        
        public ICommand ConvexHullCommand
        {
            get
            {
                // Lazily created and cached on first access.
                if (_convex_hull_command == null)
                {
                    _convex_hull_command = new ConvexHullUIC(base.WorkspaceContext);
                }

                return _convex_hull_command;
            }
        }

        #endregion // Create Convex Hull Command

        #region Split Disjoint Surface Command

        public ICommand SplitDisjointSurfaceCommand
        {
            get
            {
                // Lazily created and cached on first access.
                if (_split_disjoint_surface_command == null)
                {
                    _split_disjoint_surface_command = new SplitDisjointSurfaceUIC(base.WorkspaceContext);
                }

                return _split_disjoint_surface_command;
            }
        }

        #endregion // Split Disjoint Surface Command

        #region Split Non-Manifold Surface Command
        public ICommand SplitNonManifoldSurfaceCommand
        {
            get
            {
                // Lazily created and cached on first access.
                if (_split_nonmanifold_surface_command == null)
                {
                    _split_nonmanifold_surface_command = new SplitNonManifoldSurfaceUIC(base.WorkspaceContext);
                }

                return _split_nonmanifold_surface_command;
            }
        }

        #endregion // Split Non-Manifold Surface Command

        #region Add Surface By Location Command

        public ICommand AddSurfaceByLocation
        {
            get
            {
                // Lazily created and cached on first access.
                if (_addSurfaceByLocation == null)
                {
                    _addSurfaceByLocation = new RelayCommand((p) => OnAddSurfaceByLocation(p), (p) => CanAddSurfaceByLocation(p));
                }

                return _addSurfaceByLocation;
            }
        }

        /// <summary>
        /// Needs only an idle project and no selection at all, because the surface is built from
        /// points typed into the window.
        /// </summary>
        bool CanAddSurfaceByLocation(object parameter)
        {
            var ret = false;
            if (GetCommandParameterActiveObject<Project>(true, parameter, out Project proj))
            {
                ret = proj.ActiveOperation == Project.IDLE_OPERATION;
            }
            return ret;
        }

        /// <summary>
        /// Opens the points window seeded with a small triangle. Each preview rebuilds a surface
        /// from the window's points on a worker, and an accepted close adds the last successful
        /// build as a new node.
        /// </summary>
        void OnAddSurfaceByLocation(object parameter)
        {

            GetCommandParameterViewModeAndActiveObject<Project>(false, parameter, out string mode, out Project proj);
            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            // The role comes from the view mode when the window opens and is used for the node
            // added on close.
            var role = geom_graph.GetInitialGeometryRole(mode);

            // The seed is a right triangle with unit legs in the XY plane at the origin: (1,0,0),
            // (0,1,0) and (0,0,0).
            List<Point3D> points = new List<Point3D>()
                                    {
                                        new Point3D(1.0,0,0),
                                        new Point3D(0,1.0,0),
                                        new Point3D(0,0,0)
                                    };
            var win = new AddSurfaceFromPointsWindow(Application.Current.MainWindow, proj, proj.Units, points);

            // These locals are shared by the preview and closing handlers. mesh holds the last
            // successful build, and tempMat stays null, so the preview carries no property data.
            PropertyData tempMat = null;
            Mesh mesh = null;
            List<System.Tuple<Entity, string, PropertyData, LabelModel>> newPieces = null;

            win.PreviewUpdate += (object sender, SurfaceFromPointsArguments args, out int pointsAfterSimplification) =>
            {
                // The surface is built through the window's points with its interpolation
                // settings; the preview shows it shifted by the negative global offset, as the
                // model holds it.
                pointsAfterSimplification = win.Points.Count;
                // Clearing mesh first means a failed rebuild leaves nothing to add on close, even
                // if an earlier preview succeeded. Until the build succeeds, the reported count
                // stays at the window's own point count.
                mesh = null;
                Mesh built = null;
                int builtVertexCount = 0;
                DoWorkEventHandler work = (s, e) =>
                {
                    // The worker reads the window's points through its ModelExtractor. It also
                    // captures the built mesh and its vertex count, which are read here once
                    // DoLongAction returns.
                    var points = win.Points.Select(pvm => win.Points.ModelExtractor(pvm)).ToList();
                    built = SurfaceFromPointsOperationNode.BuildSurface(points, args.interpolateOn, args.extrapolateOn,
                        args.interpMethod, args.resolutionType, s as BackgroundWorker, args.pcSimplificationParameters);
                    builtVertexCount = built?.Vertices?.Length ?? 0;
                };
                proj.LongActionHandler.SetupLongAction("Constructing Surface...");
                proj.LongActionHandler.DoLongAction(work, args);
                if (built == null)
                {
                    return false;
                }

                // Example: with a global offset of (1000, 2000, 0), a built vertex at (1005, 2003,
                // 10) becomes (5, 3, 10) in the mesh that is previewed and later added.
                built.Translate(-1 * geom_graph.GlobalOffset);
                mesh = built;
                // The preview gets a clone, so the preview entity and the mesh later handed to the
                // action are never one object.
                newPieces = new List<System.Tuple<Entity, string, PropertyData, LabelModel>>(1)
                {
                    new System.Tuple<Entity, string, PropertyData, LabelModel>((Entity)mesh.Clone(), "Surface", tempMat, null)
                };
                geom_graph.TemporaryGeom.SetPreview(newPieces);
                // Reports the built mesh's vertex count back to the window, in place of the input
                // point count.
                pointsAfterSimplification = builtVertexCount;
                return true;
            };

            win.Closing += (sender, e) =>
            {
                // A surface is added only when the window was accepted and a preview build
                // succeeded. The preview is ended and the project returned to idle in every case,
                // including cancel.
                if (win.ModelessResult && mesh != null)
                {
                    var ao = new AddPrimitiveGeomAction(geom_graph, "surface", null, mesh, role);
                    if (!proj.UndoRedoManager.DoAction(ao))
                    {
                        MessageBox.Show("Failed to construct a surface.\n\n" + ao.Log);
                    }
                }

                geom_graph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = Project.IDLE_OPERATION;
            };

            win.Show();
        }


        #endregion // Add Surface By Location Command

        #region Add Surface From existing geometry
        public ICommand AddSurfaceFromExisting
        {
            get
            {
                if (_addSurfaceFromExisting == null)
                {
                    _addSurfaceFromExisting = new RelayCommand((p) => OnAddSurfaceFromExisting(p), (p) => CanAddSurfaceFromExisting(p));
                }

                return _addSurfaceFromExisting;
            }
        }

        /// <summary>
        /// Enabled when the project is idle and at least one selected item, not necessarily all, is
        /// a modifiable GeometryNode.
        /// </summary>
        bool CanAddSurfaceFromExisting(object parameter)
        {
            if(GetCommandParameterActiveObject<Project>(true, parameter, out Project proj))
            {
                var graph = (proj as ICAD3DProject).GeomGraph;
                if(Project.IDLE_OPERATION.Equals(proj.ActiveOperation) && graph.GeometryDisplayControl.SelectedGeometry.Any())
                {
                    return graph.GeometryDisplayControl.SelectedGeometry.Any((g) => g is GeometryNode ngn && GeometryNode.CanGeometryNodeBeModified(ngn));
                }
            }
            return false;
        }

        /// <summary>
        /// Gathers every vertex of the selected modifiable nodes into world coordinates and opens
        /// the points window with them. Previewing and adding then work as in the add-by-location
        /// command, and the new node replaces the sources in the selection.
        /// </summary>
        void OnAddSurfaceFromExisting(object parameter)
        {
            GetCommandParameterViewModeAndActiveObject<Project>(false, parameter, out string mode, out Project proj);
            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            var role = geom_graph.GetInitialGeometryRole(mode);

            var nodes = geom_graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().Where((g) => GeometryNode.CanGeometryNodeBeModified(g)).ToList();
            
            // The capacity is the sum of the nodes' vertex counts, only a size hint. Point clouds
            // and tessellated faces may add a different number of points.
            var ps = new List<Point3D>(nodes.Select((n) => n.CleanEntity?.Vertices?.Length ?? 0).Sum());
            // These are the nodes' own CleanEntity objects, not copies. They are only read below.
            IEnumerable<Entity> clones = nodes.Select((x) => x.CleanEntity);
            Vector3D offset = geom_graph.GlobalOffset;
            foreach(var e in clones)
            {
                // PointArray is flat x, y, z triples. Example: a length of 6 yields two points,
                // built from entries 0 to 2 and 3 to 5, each shifted by the offset.
                if(e is FastPointCloud fpc)
                {
                    for(int i = 0; i < fpc.PointArray.Length; i+=3)
                    {
                        ps.Add(new Point3D(fpc.PointArray[i] + offset.X, fpc.PointArray[i + 1] + offset.Y, fpc.PointArray[i + 2] + offset.Z));
                    }
                }
                else
                {
                    Point3D[] vs = null;
                    // Faces are tessellated and the mesh vertices used. Other entities contribute
                    // their vertices, and entities with neither contribute no points.
                    if(e is IFace)
                    {
                        vs = e.ConvertToMesh(null, false, false)?.Vertices;
                    }
                    else if(e.Vertices != null)
                    {
                        vs = e.Vertices.WhereInstanced().ToArray();
                    }
                    if(vs != null)
                    {
                        for(int i = 0; i < vs.Length; i++)
                        {
                            // Adding the global offset gives world coordinates in the window. The
                            // preview subtracts the offset again before display.
                            ps.Add(vs[i] + offset);
                        }
                    }
                }
            }

            var win = new AddSurfaceFromPointsWindow(Application.Current.MainWindow, proj, proj.Units, ps);

            PropertyData tempMat = null;
            Mesh mesh = null;
            List<System.Tuple<Entity, string, PropertyData, LabelModel>> newPieces = null;

            win.PreviewUpdate += (object sender, SurfaceFromPointsArguments args, out int pointsAfterSimplification) =>
            {
                // The surface is built through the window's points with its interpolation
                // settings; the preview shows it shifted by the negative global offset, as the
                // model holds it.
                pointsAfterSimplification = win.Points.Count;
                mesh = null;
                Mesh built = null;
                int builtVertexCount = 0;
                DoWorkEventHandler work = (s, e) =>
                {
                    var points = win.Points.Select(pvm => win.Points.ModelExtractor(pvm)).ToList();
                    built = SurfaceFromPointsOperationNode.BuildSurface(points, args.interpolateOn, args.extrapolateOn,
                        args.interpMethod, args.resolutionType, s as BackgroundWorker, args.pcSimplificationParameters);
                    builtVertexCount = built?.Vertices?.Length ?? 0;
                };
                proj.LongActionHandler.SetupLongAction("Constructing Surface...");
                proj.LongActionHandler.DoLongAction(work, args);
                if (built == null)
                {
                    return false;
                }

                built.Translate(-1 * geom_graph.GlobalOffset);
                mesh = built;
                newPieces = new List<System.Tuple<Entity, string, PropertyData, LabelModel>>(1)
                {
                    new System.Tuple<Entity, string, PropertyData, LabelModel>((Entity)mesh.Clone(), "Surface", tempMat, null)
                };
                geom_graph.TemporaryGeom.SetPreview(newPieces);
                pointsAfterSimplification = builtVertexCount;
                return true;
            };

            win.Closing += (sender, e) =>
            {
                
                // On success, the source nodes are deselected and the new node, when the action
                // reports one, is selected in their place. On failure, the action's log is shown.
                // The preview and idle state are reset either way.
                if (win.ModelessResult && mesh != null)
                {
                    var ao = new AddPrimitiveGeomAction(geom_graph, "surface", null, mesh, role);
                    if (proj.UndoRedoManager.DoAction(ao))
                    {
                        foreach(var n in nodes)
                        {
                            n.IsSelected = false;
                        }
                        if (ao.NewNode != null)
                        {
                            ao.NewNode.IsSelected = true;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Failed to construct a surface.\n\n" + ao.Log);
                    }
                }
                geom_graph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = Project.IDLE_OPERATION;
            };

            win.Show();
        }
        #endregion

        #region Add Surface From existing geometry's contours

        public ICommand AddSurfaceFromExistingContours
        {
            get
            {
                // Lazily created and cached on first access.
                if (_addSurfaceFromExistingContours == null)
                {
                    _addSurfaceFromExistingContours = new RelayCommand((p) => OnAddSurfaceFromExistingContours(p), (p) => CanAddSurfaceFromExistingContours(p));
                }

                return _addSurfaceFromExistingContours;
            }
        }

        /// <summary>
        /// Enabled when the project is idle and at least one selected item passes
        /// fromContoursGeomSelection.
        /// </summary>
        private bool CanAddSurfaceFromExistingContours(object parameter)
        {
            if (GetCommandParameterActiveObject<Project>(true, parameter, out Project proj))
            {
                var graph = (proj as ICAD3DProject).GeomGraph;
                if (Project.IDLE_OPERATION.Equals(proj.ActiveOperation) && graph.GeometryDisplayControl.SelectedGeometry.Any())
                {
                    return graph.GeometryDisplayControl.SelectedGeometry.Any(fromContoursGeomSelection);
                }
            }
            return false;
        }

        /// <summary>
        /// Meshes the selected curves into a surface. Previews run as a long action and cache the
        /// mesh. An accepted close hands that mesh, or null when it is out of date, to an async
        /// SurfaceFromContoursAction together with the window's settings.
        /// </summary>
        void OnAddSurfaceFromExistingContours(object parameter)
        {
            _ = GetCommandParameterViewModeAndActiveObject<Project>(false, parameter, out string mode, out Project proj);
            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            // The same predicate as the CanExecute check picks the nodes. Their entities are then
            // taken as curves for the mesher.
            var selectedNodes = geom_graph.GeometryDisplayControl.SelectedGeometry.Where(fromContoursGeomSelection).Select((g) => g as GeometryNode).ToList();

            var curves = selectedNodes.Select((x) => x.Entity as ICurve).ToList();
            IV1BCMesher bcMesher = GetV1BCMesher();

            // go through the points to make the new point in space
            Point3D boxMin = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            Point3D boxMax = new Point3D(double.MinValue, double.MinValue, double.MinValue);
            // The box starts inverted, so the first node's bounds replace it. Example: boxes
            // (0,0,0)-(10,0,0) and (5,5,0)-(12,8,3) merge into (0,0,0)-(12,8,3).
            foreach(var n in selectedNodes)
            {
                boxMin.X = Math.Min(n.BoxMin.X, boxMin.X);
                boxMin.Y = Math.Min(n.BoxMin.Y, boxMin.Y);
                boxMin.Z = Math.Min(n.BoxMin.Z, boxMin.Z);
                boxMax.X = Math.Max(n.BoxMax.X, boxMax.X);
                boxMax.Y = Math.Max(n.BoxMax.Y, boxMax.Y);
                boxMax.Z = Math.Max(n.BoxMax.Z, boxMax.Z);
            }
            // The length of the merged box diagonal, sqrt(144+64+9) ≈ 14.73 in the example above,
            // is passed to the window.
            var dist = boxMax.DistanceTo(boxMin);

            

            var win = new AddSurfaceFromContoursWindow(Application.Current.MainWindow, proj.Units, dist);

            PropertyData tempMat = null;
            List<System.Tuple<Entity, string, PropertyData, LabelModel>> newPieces = null;
            Mesh meshToBeAdded = null;
            win.PreviewUpdate += (sender, args) =>
            {
                // The mesher uses the window's brim and filter distances. Any exception is caught
                // and leaves meshToBeAdded null, so the preview returns false and nothing is
                // displayed.
                DoWorkEventHandler work = (s, e) =>
                {
                    RFCBackgroundWorker bw = s as RFCBackgroundWorker;
                    var daArgs = e.Argument as SurfaceFromContoursArguments;
                    try
                    {
                        meshToBeAdded = ContourLinesProjectedToXYMesher.RunContourLinesProjectedToXYMesher(curves, bcMesher, daArgs.addBrim, daArgs.maxFilterDist, daArgs.minFilterDist, bw);
                    }
                    catch (Exception)
                    {
                        meshToBeAdded = null;
                    }
                };

                // The two true flags fill the positions named is_finite and can_cancel in the
                // simplify preview setup.
                proj.LongActionHandler.SetupLongAction("Triangulating Geometry...", true, true);
                proj.LongActionHandler.DoLongAction(work, args);

                if (meshToBeAdded != null)
                {
                    // The preview shows a clone, while meshToBeAdded is kept for the action on
                    // close.
                    var mClone = (Mesh)meshToBeAdded.Clone();
                    newPieces = new List<System.Tuple<Entity, string, PropertyData, LabelModel>>(1)
                        {
                            new System.Tuple<Entity, string, PropertyData, LabelModel>(mClone, "Surface", tempMat, null)
                        };

                    geom_graph.TemporaryGeom.SetPreview(newPieces);

                    return true;
                }
                return false;
            };

            win.Closing += (sender, args) =>
            {
                // The preview is ended and ActiveOperation cleared before anything else, whether
                // the window was accepted or not.
                geom_graph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = "";
                if (win.ModelessResult)
                {
                    // When the window's settings no longer match the last preview, the action gets
                    // null instead of that mesh, along with the current settings.
                    if (!win.IsSurfaceUpToDate)
                        meshToBeAdded = null;

                    //action with meshToBeAdded or win properties creating surface
                    var action = new SurfaceFromContoursAction(selectedNodes, meshToBeAdded, win.AddEdge,
                            win.MinFilterDistance, win.MeshingDensity, bcMesher, geom_graph);
                    EventHandler<RunWorkerCompletedEventArgs> comp = (completeSender, completeArgs) =>
                    {
                        // Only a bool false Result reports failure. A true Result or a non-bool
                        // Result shows nothing.
                        if ((completeSender as RFCBackgroundWorker).Result is bool bSucceeded)
                        {
                            if (!bSucceeded)
                                MessageBox.Show(Application.Current.MainWindow, "Failed to construct a surface.\n\n" + action.Log);
                        }
                    };
                    // A false return from DoActionAsync also shows the log, separately from any
                    // failure reported by the completion handler.
                    if (!proj.UndoRedoManager.DoActionAsync(action, proj.LongActionHandler, comp, null, "Triangulating Geometry...", allowProgress: true, allowCancel: true))
                    {
                        MessageBox.Show("Failed to construct a surface.\n\n" + action.Log);
                    }
                }
            };

            win.Show();
        }

        #endregion Add Surface From existing geometry's contours


        #region Shrink Wrap Command

        public ICommand ShrinkWrapCommand
        {
            get
            {
                // Lazily created and cached on first access.
                if (_shrink_wrap_command == null)
                {
                    _shrink_wrap_command = new ShrinkWrapUIC(base.WorkspaceContext, "Shrink Wrap");
                }

                return _shrink_wrap_command;
            }
        }

        #endregion // Shrink Wrap Command
    }
}
