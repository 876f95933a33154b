/*
 * Runs a two-page modeless wizard that turns a generated terrain into project geometry. The first
 * page hosts a terrain generator; when it reports a mesh, OnHandleTerrainMeshCreated builds a raw
 * mesh entity from it, loads that entity into an import control and switches to that control's
 * post-processing page. The simplify, repair and undo buttons there change the picked entities in
 * place. OK takes the picked entity, applies the global offset and imperial scaling, and adds it
 * through the undo manager. It can then put the satellite image on the new node as a texture.
 * generatedMesh and _rawTerrainEntity are shared by these steps, so a mesh must have been created
 * before OK runs.
 */
using Microsoft.Win32;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System;
using System.Windows.Controls;
using System.Drawing;
using LORRAVIA.UserInterface;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Xml.Serialization;
using devDept.Eyeshot;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ImportTerrainWizard.xaml
    /// </summary>
    public partial class ImportTerrainWizard : ModelessWindow
    {
        /// <summary>
        /// Backing field for ShowPostProcessing: false shows the generator page and true shows the
        /// import and post-processing page.
        /// </summary>
        private bool _showPostProcessing = false;
        /// <summary>
        /// When true, OK_Click decodes the generated mesh's satellite imagery and applies it as a
        /// texture to the newly added node.
        /// </summary>
        private bool _importMapImageAsTexture;
        /// <summary>
        /// Settings handed to the simplify and repair windows; the constructor fills it from the
        /// project's geometry settings.
        /// </summary>
        private GeometrySettings _geomSettings = null;

        private TerrainGeneratorControl _terrainGenerator = null;

        // this includes the post-processing PostProcessControl UI
        public EntityImportControl importControl;

        /// <summary>
        /// Set from the generator in OnHandleTerrainMeshCreated and in the Preview getter; OK_Click
        /// reads its imagery stream and texture points from it.
        /// </summary>
        public TerrainMesh generatedMesh;
        /// <summary>
        /// Unprocessed mesh built from generatedMesh; it is the single entity that
        /// PrepareImportControl loads into the import control.
        /// </summary>
        Entity _rawTerrainEntity;

        /// <summary>
        /// The setter pushes the value into importControl, so importControl must already exist when
        /// this changes; the constructor creates it before any handler can run. Callers then call
        /// SetupMainContent to swap the visible page.
        /// </summary>
        public bool ShowPostProcessing
        {
            get => _showPostProcessing;
            set
            {
                // Only a real change updates the import control and raises a notification.
                if (_showPostProcessing != value)
                {
                    _showPostProcessing = value;
                    importControl.ShowPostProcessing = _showPostProcessing;
                    NotifyPropertyChanged("ShowPostProcessing");
                }
                
            }
        }

        public bool ImportMapImageAsTexture
        {
            get => _importMapImageAsTexture;
            set
            {
                // Only a real change raises the notification.
                if( _importMapImageAsTexture != value )
                {
                    _importMapImageAsTexture = value;
                    NotifyPropertyChanged("ImportMapImageAsTexture");
                }                
            }
        }


        public GeometrySettings GeomSettings
        {
            get => _geomSettings;
            set 
            {
                if (_geomSettings != value)
                {
                    _geomSettings = value;
                    NotifyPropertyChanged("GeomSettings");
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, every set raises a notification, even when the same control
        /// is assigned again.
        /// </summary>
        public TerrainGeneratorControl terrainGenerator
        {
            get => _terrainGenerator;
            set
            {
                _terrainGenerator = value;
                NotifyPropertyChanged("terrainGenerator");
            }
        }

        private TextureModel _createdTexture = null;
        /// <summary>
        /// Read-only; AddTextureWithImage fills it in OK_Click only when ImportMapImageAsTexture is
        /// true. Otherwise it stays null.
        /// </summary>
        public TextureModel CreatedTexture
        {
            get => _createdTexture;
        }

        /// <summary>
        /// Optional hook. OK_Click invokes it after building the texture action, and any action it
        /// returns is added to that action's PostActions, so both run as one undoable step.
        /// </summary>
        public delegate UndoableAction ImportPostProcessing(CAD3DProject project, Stage start, GeometryNode node, TextureModel texture, TextureStatus status);
        readonly CAD3DProject _proj;
        readonly CADProjectViewContext _viewContext;

        readonly string _geomRole;
        readonly ImportPostProcessing _postProcess;

        /// <summary>
        /// Copies the geometry settings, shows the generator page, and creates the import control
        /// with its three processing buttons wired to this window's handlers. The import control is
        /// built here but is shown only after a mesh exists.
        /// </summary>
        public ImportTerrainWizard(Window parent, CAD3DProject proj, CADProjectViewContext viewContext, string geomRole, ImportPostProcessing postProcess = null) : base(parent, true)
        {
            // Makes XAML bindings in this window resolve against its own properties.
            DataContext = this;
            _proj = proj;
            _viewContext = viewContext;
            _geomRole = geomRole;
            _postProcess = postProcess;

            // need to do a deep copy
            GeomSettings = new GeometrySettings(_proj.GeomGraph.GeomSettings);

            // Must run before mainContent is used below, because it creates the XAML elements.
            InitializeComponent();

            var model = new TerrainGeneratorModel(2, 2);
            // Assigning through the property raises the terrainGenerator change notification.
            terrainGenerator = new TerrainGeneratorControl(model);
            mainContent.Content = terrainGenerator;

            importControl = new EntityImportControl();
            importControl.ParentWindow = parent;

            importControl.GeometrySimplifyButton.Click += OnGeometrySimplify;
            importControl.GeometryRepairButton.Click += OnRepairGeometry;
            importControl.GeometryProcessingUndoButton.Click += OnUndoProcessing;
        }

        /// <summary>
        /// Handles a finished generation. The order matters: generatedMesh must be set before
        /// GenerateRawTerrainEntity reads it, and that entity must exist before
        /// PrepareImportControl loads it. The temporary preview geometry is ended before the page
        /// switches to post-processing.
        /// </summary>
        public void OnHandleTerrainMeshCreated()
        {
            generatedMesh = terrainGenerator.generatedMesh;

            _rawTerrainEntity = GenerateRawTerrainEntity();

            _proj.GeomGraph.TemporaryGeom.EndPreview();


            PrepareImportControl();

            ShowPostProcessing = true;
            SetupMainContent();
        }

        /// <summary>
        /// Back button: returns to the generator page. The import control keeps its entities until
        /// the next generation, and PrepareImportControl clears them then.
        /// </summary>
        private void previousButtonHandler(object sender, RoutedEventArgs e)
        {
            ShowPostProcessing = false;
            SetupMainContent();
        }

        private void SetupMainContent()
        {
            // Single place that chooses the visible page from ShowPostProcessing.
            mainContent.Content = ShowPostProcessing ? importControl : terrainGenerator;
        }

        /// <summary>
        /// Scales the mesh in place, uniformly about the given centre, by the value convert_length
        /// returns for one metre in the project's unit. For example, with a factor of 3.28, a
        /// vertex 10 m east of the centre ends up 32.8 units east, and the centre itself stays
        /// fixed.
        /// </summary>
        public static void ScaleTerrainMeshForImperialUnits(Units unit, Mesh mesh, Point3D centre_point_for_scaling)
        {
            // Returns without changing anything when the unit is null or metric, the mesh has no
            // vertices, or no centre is given.
            if (unit == null || unit.IsMetric) return;
            if (mesh?.Vertices == null || !mesh.Vertices.Any()) return;
            if (centre_point_for_scaling == null) { return; }
            // scale the mesh uniformly.
            var scaleT = new Transformation();
            var scale = unit.convert_length(1.0, LengthUnit.Metre);
            scaleT.Scaling(centre_point_for_scaling, scale);
            mesh.TransformBy(scaleT);
        }

        /// <summary>
        /// Imports the picked entity as a project node, then optionally textures it. DialogResult
        /// is set only on the success path.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // geometry is in the EyeShot control, we need to send it to the backend to make it the project geometry
                     
            var validatedEntities = getValidatedRepairedEntities();
            // Nothing picked means there is nothing to import, so the wizard stays open.
            if (validatedEntities.Count == 0)
            {
                MessageBox.Show("No entities selected.");
                return;
            }
            // Only the first picked entity is used. PrepareImportControl loads a single terrain
            // entity, so there is at most one candidate.
            Mesh repairedTerrainMesh = Geometer.ConvertToMesh(validatedEntities.First().ent);

            // Scaling runs after the entity has been pulled out of the import view, where
            // getValidatedRepairedEntities has already added the global offset. The scale centre is
            // the offset point, so only the terrain itself is scaled in imperial projects.
            Vector3D scaleOffset = _proj.GeomGraph.GlobalOffset;
            ScaleTerrainMeshForImperialUnits(_proj.Units, repairedTerrainMesh, new Point3D(scaleOffset.X, scaleOffset.Y, scaleOffset.Z));

            // Adds the mesh as a node named Terrain with role Geology through the undo manager, so
            // the whole import can be undone.
            var action = new AddPrimitiveGeomAction(_proj.GeomGraph, "Terrain",null, null, repairedTerrainMesh, "Geology");
            
            // On failure the action log is shown and the window closes without DialogResult being
            // set to true.
            if (!_proj.UndoRedoManager.DoAction(action))
            {
                MessageBox.Show($"Error importing terrain.\n\n{action.Log}");
                Close();
                return;
            }

            var newNode = action.NewNode;
            // Applies the role's default property to every stage, so the new node has properties
            // in all stages and not only the current one.
            PropertyData defaultProp = _proj.GeomGraph.GetDefaultProperty(newNode.Role); 
            newNode.ApplyPropertyForAllStages(defaultProp);

            if (ImportMapImageAsTexture)
            {
                // Decodes the satellite image and registers it as a project texture; this call
                // fills _createdTexture.
                System.Drawing.Image image = System.Drawing.Image.FromStream(generatedMesh.SatelliteImagery);
                _viewContext.GeometryToViewedGeometry.TryGetValue(newNode, out var nodeView);
                _proj.Textures.AddTextureWithImage(image, out _createdTexture);

                // Texture coordinates are computed against the displayed mesh. After simplify or
                // repair its vertex count can differ from the generated mesh, and
                // GetTextureCoordinates handles that case.
                Mesh terrain = nodeView?.ViewedGeometry?.Entity as Mesh;

                var newTexStatus = new Dictionary<string, TextureStatus>() {
                    { nodeView.getUIDFromModel(), InstantiateTextureStatus(GetTextureCoordinates(generatedMesh.TexturePoints, terrain) ) }, };

                // The texture is applied only in the view's current stage.
                var texAction = new ApplyTextureAction(_proj, _viewContext.CurrentStage, new List<GeometryNode>() { newNode }, _createdTexture, newTexStatus);
                var postAction = _postProcess?.Invoke(_proj, _viewContext.CurrentStage, newNode, _createdTexture, newTexStatus[newNode.UID]);
                if (postAction != null) { texAction.PostActions.Add(postAction); }

                _proj.UndoRedoManager.DoAction(texAction);

            }

            DialogResult = true;
            // DialogResult is set before the base OK handler runs.
            base.okayButtonHandler(sender, e);
        }



        /// <summary>
        /// Generate the raw terrainEntity, without and post-processing. Combine it with the overlay texture.
        /// </summary>
        /// <returns></returns>
        Entity GenerateRawTerrainEntity()
        {
            // Returns null when no mesh has been generated yet.
            if (generatedMesh == null) return null;

            // Generated points arrive as tuples, and the triangles index into this point array in
            // the same order.
            var terrainPoints = generatedMesh.Points.Select(p => new Point3D(p.Item1, p.Item2, p.Item3)).ToArray();

            var terrainTriangles = generatedMesh.Triangles.Select(p => new IndexTriangle(p.v1, p.v2, p.v3)).ToArray();
                        
            return new Mesh(terrainPoints,terrainTriangles);


        }

        /// <summary>
        /// Empties the import viewport and disposes the import control before the base close logic
        /// runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            importControl.GetViewportLayout().Clear();
            importControl.Dispose();
            base.OnClosed(e);

        }


        void PrepareImportControl()
        {
            // Builds a single group named Terrain Geometry whose only subgroup, default, holds the
            // raw terrain entity.
            var s = new List<Tuple<string, Dictionary<string, List<Entity>>>>();
            var internalGroup = new Dictionary<string, List<Entity>>();
            internalGroup.Add("default", new List<Entity>() { _rawTerrainEntity });
            s.Add(new Tuple<string, Dictionary<string, List<Entity>>>("Terrain Geometry", internalGroup));

            // The import control receives the project's global offset and external node before any
            // geometry is added.
            importControl.GlobalOffset = _proj.GeomGraph.GlobalOffset;
            importControl.TransformedNode = _proj.GeomGraph.External;
            
            importControl.hide_excavation = true;
            // Clears geometry from any earlier pass, so going back and regenerating does not pile
            // up terrain entities.
            importControl.ClearGeometries(true);
            importControl.AddGeometries(s);
            importControl.GroupGrid.ExpandAllGroups();
            importControl.view2.ExpandAllNodes();
            
            importControl.GlobalRole = _geomRole;
            // Pre-picks every entity, so OK, simplify and repair act on the terrain without the
            // user ticking it first.
            importControl.import_model.ents.ForEach(e => e.isPicked = true);           
        }

        /// <summary>
        /// Returns the picked entities after changing them in place. Translate moves the entity
        /// itself, so each call shifts it by the offset again; OK_Click calls this once per import.
        /// </summary>
        IReadOnlyList<GeometryImportEntityViewModel> getValidatedRepairedEntities()
        {
            // collects all checked entities, applies the necessary transformations 
            IReadOnlyList<GeometryImportEntityViewModel> ents = null;

            ents = importControl.import_model.ents.Where(i => i.isPicked == true).ToList();

            Vector3D gOffset = _proj.GeomGraph.GlobalOffset;
            foreach ( GeometryImportEntityViewModel ent in ents)
            {
                // A zero offset needs no translation.
                if (!gOffset.IsZero)
                    ent.ent.Translate(gOffset);
                // With a mixed role, each entity keeps its own role; otherwise all of them take
                // the global role.
                if (importControl.GlobalRole != LORRAVIA.SelectionObj.MIXED_ROLE)
                    ent.SetRoleWithoutNotifying(importControl.GlobalRole);

                // Resets the material name and clears selection before the entity goes into the
                // project.
                ent.ent.MaterialName = "entMat";
                ent.ent.Selected = false;
            }

            return ents;
        }

        /// <summary>
        /// Preview object used to fill in init values for SelectTriangulatedSurfaceWindow.
        /// </summary>
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview
        {
            // Each read rebuilds _rawTerrainEntity from the generator's current mesh and
            // overwrites generatedMesh as a side effect. With no mesh yet, it returns an empty
            // list.
            get
            {                                
                    List<Tuple<Entity, string, PropertyData, LabelModel>> preview = new();

                    generatedMesh = terrainGenerator.generatedMesh;
                    if (generatedMesh != null)
                    {
                        var terrainPoints = generatedMesh.Points.Select(p => new Point3D(p.Item1, p.Item2, p.Item3)).ToArray();
                        var terrainTriangles = generatedMesh.Triangles.Select(p => new IndexTriangle(p.v1, p.v2, p.v3)).ToArray();
                        _rawTerrainEntity = new Mesh(terrainPoints, terrainTriangles);

                        System.Drawing.Image satelliteImage = System.Drawing.Image.FromStream(generatedMesh.SatelliteImagery);

                        preview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(_rawTerrainEntity, "Terrain Entity", null, null)); 
                    }

                    return preview;                
            }
        }


        /// <summary>
        /// Opens the simplify window for the picked entities. With none picked, it shows a
        /// notification near the button and stops.
        /// </summary>
        void OnGeometrySimplify(object sender, RoutedEventArgs e)
        {
            var EntitiesToSimplify = importControl.import_model.ents.Where(i => i.isPicked == true).ToList();
            if (EntitiesToSimplify.Count == 0)
            {
                NotificationWindow notificationWindow = new NotificationWindow(
                    importControl.GeometrySimplifyButton.PointToScreen(new System.Windows.Point(importControl.GeometryRepairButton.ActualWidth - 20, 0)),
                    "No entities selected",
                    this);
                notificationWindow.Show();
                return;
            }

            // Saves each entity's role and applies the global role; the closing handler in
            // AttachSimplifyEvents restores the saved roles.
            if (importControl.GlobalRole != LORRAVIA.SelectionObj.MIXED_ROLE)
            {
                foreach (GeometryImportEntityViewModel modelEnt in EntitiesToSimplify)
                {
                    modelEnt.RememberCurrentRole();
                    modelEnt.SetRoleWithoutNotifying(importControl.GlobalRole);
                }
            }

            SimplifyTriangulationWindow win = new SimplifyTriangulationWindow(this, _proj.GeomGraph.LongActionHandler, _proj.GeomGraph.GlobalOffset, GeomSettings);
            AttachSimplifyEvents(win, _proj);

            win.triangulation_simplifier.LongActionHandler = _proj.LongActionHandler;
            win.triangulation_simplifier.ShowMinimal = true; // no point in showing target or error bounds now
            win.triangulation_simplifier.ShowPreviewButton = true;
            // Shares the import viewport, so simplify previews draw where the user is already
            // looking.
            win.triangulation_simplifier.SetViewportLayout(importControl.GetViewportLayout());
            win.triangulation_simplifier.setEntitiesViewModel(EntitiesToSimplify);
            win.Show();
        }

        /// <summary>
        /// Records original_ent only the first time, so Undo returns to the state before any
        /// processing. It also snapshots the current entities, so cancelling this window restores
        /// the state from before this session only.
        /// </summary>
        private void AttachSimplifyEvents(SimplifyTriangulationWindow simplifyWindow, Project proj)
        {
            var entitiesViewModel = importControl.import_model.ents.Where(i => i.isPicked == true).ToList();
            foreach (GeometryImportEntityViewModel modelEnt in entitiesViewModel)
            {
                if (modelEnt.original_ent == null)
                    modelEnt.original_ent = modelEnt.ent;
            }

            Dictionary<GeometryImportEntityViewModel, Entity> entitiesBeforeThisSession = new Dictionary<GeometryImportEntityViewModel, Entity>();
            foreach (GeometryImportEntityViewModel modelEnt in entitiesViewModel)
            {
                entitiesBeforeThisSession.Add(modelEnt, modelEnt.ent);
            }

            // Preview runs simplify on a background long action. The completion is re-wrapped with
            // simplifyArgs as the Result, so OnComplete receives the arguments rather than the
            // worker's bool.
            simplifyWindow.triangulation_simplifier.PreviewEvent += delegate (object sender, SimplifyTriangulationEventArgs simplifyArgs)
            {
                DoWorkEventHandler preview_work = delegate (object workSender, DoWorkEventArgs workArgs)
                {
                    RFCBackgroundWorker worker = (RFCBackgroundWorker)workSender;

                    bool previewResult = GeometrySimplify.simplify(simplifyArgs.GeomSettings, simplifyArgs.TodoList, worker);
                    worker.Result = previewResult;
                };

                EventHandler<RunWorkerCompletedEventArgs> preview_complete = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                {
                    simplifyArgs.OnComplete(completeSender, new RunWorkerCompletedEventArgs(simplifyArgs, completeArgs.Error, completeArgs.Cancelled));
                };

                proj.LongActionHandler.SetupLongAction("Simplify Triangulation");
                return proj.LongActionHandler.DoLongActionModeless(preview_work, null, preview_complete);

            };

            // Runs on every close that is not cancelled. An accepted window runs the full
            // simplify; any other close restores the snapshot.
            simplifyWindow.Closing += delegate (object cancelSender, CancelEventArgs cancelArgs)
            {
                if (!cancelArgs.Cancel)
                {
                    if (simplifyWindow.ModelessResult)
                    {

                        GeometrySettings geomSettings = null;
                        List<EntityToFix> entitiesToSimplify = null;


                        // Reads the settings and entity list on the GUI thread before the worker
                        // starts, because the worker must not touch UI objects.
                        Action GetAllStartInformation = () =>
                        {
                            geomSettings = simplifyWindow.triangulation_simplifier.GeomSettings;
                            entitiesToSimplify = simplifyWindow.triangulation_simplifier.getEntitiesToSimplifyOrCopy(); //might be a different list with copies
                        };
                        proj.LongActionHandler.ExecOnGUI(GetAllStartInformation);

                        DoWorkEventHandler simplify_work = delegate (object workSender, DoWorkEventArgs workArgs)
                        {
                            RFCBackgroundWorker worker = (RFCBackgroundWorker)workSender;

                            bool result = GeometrySimplify.simplify(geomSettings, entitiesToSimplify, worker);
                            worker.Result = result;
                        };

                        // On success, replaces every view-model entity whose ParentNodeID matches
                        // a fixed ID and swaps it in the viewport too. A failure shows a message.
                        // In both cases the undo button becomes visible, roles are restored and
                        // entities are redisplayed.
                        EventHandler<RunWorkerCompletedEventArgs> simplify_complete = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                        {
                            RFCBackgroundWorker worker = completeSender as RFCBackgroundWorker;
                            bool? result = worker?.Result as bool?;
                            if (result.HasValue && result.Value)
                            {
                                // overwrite selected viewModel entities with new fixed entities
                                if (entitiesToSimplify != null)
                                {
                                    // Only entries with a valid fixed ID are indexed;
                                    // Dictionary.Add throws if two entries share an ID.
                                    Dictionary<string, EntityToFix> entityToFixDict = new Dictionary<string, EntityToFix>();
                                    foreach (EntityToFix entityToFix in entitiesToSimplify)
                                    {
                                        if (entityToFix.hasValidFixedID())
                                            entityToFixDict.Add(entityToFix.ID, entityToFix);
                                    }

                                    foreach (GeometryImportEntityViewModel modelEnt in importControl.import_model.ents)
                                    {
                                        if (entityToFixDict.TryGetValue(modelEnt.ParentNodeID, out EntityToFix entityToFix))
                                        {
                                            // The old entity is removed from the viewport before
                                            // the reference changes; otherwise it could no longer
                                            // be found to remove.
                                            importControl.ViewportLayout.Entities?.Remove(modelEnt.ent);
                                            modelEnt.ent = entityToFix.FixedEntity;
                                            modelEnt.EntityName = entityToFix.FixedName;
                                            importControl.ViewportLayout.Entities?.Add(modelEnt.ent);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Error simplifying triangulation.");
                            }

                            importControl.GeometryProcessingUndoButton.Visibility = Visibility.Visible;

                            if (importControl.GlobalRole != LORRAVIA.SelectionObj.MIXED_ROLE)
                            {
                                foreach (GeometryImportEntityViewModel modelEnt in entitiesViewModel)
                                {
                                    modelEnt.RecallOldRole();
                                }
                            }

                            importControl.RestoreEntities(false);
                        };

                        proj.LongActionHandler.SetupLongAction("Simplify Triangulation");
                        proj.LongActionHandler.DoLongActionModeless(simplify_work, null, simplify_complete);
                    }
                    else
                    {
                        // Cancel path: puts back the entity each view model had when this window
                        // opened, then restores roles.
                        foreach (GeometryImportEntityViewModel modelEnt in entitiesViewModel)
                        {
                            if (entitiesBeforeThisSession.TryGetValue(modelEnt, out Entity previous_entity))
                            {
                                modelEnt.ent = previous_entity;
                            }

                            if (importControl.GlobalRole != LORRAVIA.SelectionObj.MIXED_ROLE)
                            {
                                modelEnt.RecallOldRole();
                            }
                        }
                        importControl.RestoreEntities(false);

                       
                    }
                }
            };
        }

        /// <summary>
        /// Opens the repair window for the picked entities. original_ent is recorded before the
        /// empty check, which does nothing when the list is empty.
        /// </summary>
        void OnRepairGeometry(object sender, RoutedEventArgs e)
        {

            var EntitiesToRepair = importControl.import_model.ents.Where(i => i.isPicked == true).ToList();

            foreach (GeometryImportEntityViewModel modelEnt in EntitiesToRepair)
            {
                if (modelEnt.original_ent == null)
                    modelEnt.original_ent = modelEnt.ent;
            }


            if (EntitiesToRepair.Count == 0)
            {
                NotificationWindow notificationWindow = new NotificationWindow(
                    importControl.GeometryRepairButton.PointToScreen(new System.Windows.Point(importControl.GeometryRepairButton.ActualWidth - 20, 0)),
                    "No entities selected",
                    this);
                notificationWindow.Show();
                return;
            }

            // Same role swap as simplify; the Closing handler below restores the saved roles.
            if (importControl.GlobalRole != LORRAVIA.SelectionObj.MIXED_ROLE)
            {
                foreach (GeometryImportEntityViewModel modelEnt in EntitiesToRepair)
                {
                    modelEnt.RememberCurrentRole();
                    modelEnt.SetRoleWithoutNotifying(importControl.GlobalRole);
                }
            }

            GeometryRepairWindow repairWin = new GeometryRepairWindow(this, _proj.GeomGraph.LongActionHandler, _proj.GeomGraph.GlobalOffset, GeomSettings, EntitiesToRepair);
            AttachRepairEvents(repairWin.entity_repairer, _proj);

            repairWin.entity_repairer.Reporter = new ValidationReporter();
            repairWin.entity_repairer.LongActionHandler = _proj.LongActionHandler;
            repairWin.entity_repairer.EntitiesToRepair = EntitiesToRepair;
            repairWin.entity_repairer.showMinimal = true; // no point in showing target or error bounds now
            repairWin.entity_repairer.SetViewportLayout(importControl.GetViewportLayout());
            repairWin.Show();

            // Attached after Show, and it runs on every Closing event, whatever the cancel state.
            // The undo button is shown only if a repair was actually done.
            repairWin.Closing += delegate (object window_sender, CancelEventArgs args)
            {
                if (repairWin.entity_repairer.performedRepair)
                {
                    importControl.GeometryProcessingUndoButton.Visibility = Visibility.Visible;
                }

                if (importControl.GlobalRole != LORRAVIA.SelectionObj.MIXED_ROLE)
                {
                    foreach (GeometryImportEntityViewModel modelEnt in EntitiesToRepair)
                    {
                        modelEnt.RecallOldRole();
                    }
                }

                // Detaches the hosted child before disposing the host, then drops the reference.
                repairWin.entity_repairer.locationWFH.Child = null;
                repairWin.entity_repairer.locationWFH.Dispose();
                repairWin.entity_repairer.locationWFH = null;

                // Redisplays the import entities unless the repairer asked to keep what is in the
                // viewport.
                if (!repairWin.entity_repairer.KeepViewportEntities)
                {
                    importControl.RestoreEntities(false);
                }
            };
        }

        /// <summary>
        /// Wires the repairer's two events to background long actions: remesh plus iterative
        /// repair, and plain repair. Each handler returns the long action's result to the event
        /// raiser. Unlike the simplify preview, completion arguments are passed through unchanged.
        /// </summary>
        private static void AttachRepairEvents(EntityRepairControl repairer, Project proj)
        {

            RepairGeometryEventHandler advRepairHandler = delegate (object sender, RepairGeometryEventArgs e)
            {
                DoWorkEventHandler advRepair_work = delegate (object workSender, DoWorkEventArgs workArgs)
                {
                    RFCBackgroundWorker worker = (RFCBackgroundWorker)workSender;

                    bool result = GeometryRepair.remeshAndIterativeRepair(e.GeomSettings, e.TodoList, worker);
                    worker.Result = result;
                };

                EventHandler<RunWorkerCompletedEventArgs> repair_complete = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                {
                    e.OnComplete(completeSender, completeArgs);
                };
                proj.LongActionHandler.SetupLongAction("Re-Triangulate + Repair All", true, true);
                return proj.LongActionHandler.DoLongActionModeless(advRepair_work, null, repair_complete);


            };
            repairer.RemeshAndRepairAllGeometryEvent += advRepairHandler;

            RepairGeometryEventHandler advBatchRepairHandler = delegate (object sender, RepairGeometryEventArgs e)
            {

                DoWorkEventHandler advrepair_work = delegate (object workSender, DoWorkEventArgs workArgs)
                {
                    RFCBackgroundWorker worker = (RFCBackgroundWorker)workSender;

                    bool result = GeometryRepair.repair(e.GeomSettings, e.TodoList, worker);
                    worker.Result = result;
                };

                EventHandler<RunWorkerCompletedEventArgs> preview_complete = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                {
                    e.OnComplete(completeSender, completeArgs);
                };
                proj.LongActionHandler.SetupLongAction("Repair Selected", true, true);
                return proj.LongActionHandler.DoLongActionModeless(advrepair_work, null, preview_complete);
            };

            repairer.RepairSelectedGeometryEvent += advBatchRepairHandler;

        }




        /// <summary>
        /// Button handler to undo preprocessing (simplify/repair) done to the imported entities.
        /// </summary>
        void OnUndoProcessing(object sender, RoutedEventArgs e)
        {
            // Each view model puts back its original entity in the viewport; the button then hides
            // until the next simplify or repair shows it again.
            foreach (GeometryImportEntityViewModel modelEnt in importControl.import_model.ents)
            {
                modelEnt.RestoreOriginalEnt(importControl.ViewportLayout);
            }

            (sender as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            importControl.RestoreEntities(false);
        }

        /// <summary>
        /// Old and new coordinates refer to the same array instance.
        /// </summary>
        private TextureStatus InstantiateTextureStatus(PointF[] texCoords)
        {
            return new TextureStatus()
            {
                NewTextureCoordinates = texCoords,
                OldTextureCoordinates = texCoords,
            };
        }

        /// <summary>
        /// Uses the generator's texture points when they match the mesh vertices one to one.
        /// Otherwise, for example after simplification changes the vertex count, it falls back to
        /// bounding-box interpolation.
        /// </summary>
        private PointF[] GetTextureCoordinates(List<(double, double)> texturePoints, Mesh mesh)
        {
            if (mesh.Vertices.Count() != texturePoints.Count)
            {
                return GetLinearInterpolatedVertexTextureCoordinate(mesh);
            }

            return ConvertToPointFArray(texturePoints);
        }

        /// <summary>
        /// Converts each pair to float, so the precision of the doubles is reduced.
        /// </summary>
        public static PointF[] ConvertToPointFArray(List<(double, double)> texturePoints)
        {
            PointF[] points = new PointF[texturePoints.Count];
            for (int i = 0; i < texturePoints.Count; ++i)
            {
                points[i].X = (float)texturePoints[i].Item1;
                points[i].Y = (float)texturePoints[i].Item2;
            }
            return points;
        }

        /// <summary>
        /// Only used in case of simplification / repair. Provides basic un-warped linear interpolation.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns>Un-warped texture coordinates via linear interpolation for all mesh vertices. </returns>
        private PointF[] GetLinearInterpolatedVertexTextureCoordinate(Mesh mesh)
        {
            // The X and Y extents of the bounding box are the divisors for u and v, so a flat
            // extent of zero gives infinite or NaN coordinates.
            double xLength = mesh.BoxSize.X;
            double yLength = mesh.BoxSize.Y;
            
            PointF[] texCoords = new PointF[mesh.Vertices.Length];
            
            for (int vertIndex = 0; vertIndex < mesh.Vertices.Length; ++vertIndex)
            {
                Point3D meshVertex = mesh.Vertices[vertIndex];            
                LinearInterpolateVertexTextureCoordinate(ref texCoords[vertIndex], meshVertex, mesh.BoxMin, xLength, yLength);
            }
            return texCoords;
        }

        private static void LinearInterpolateVertexTextureCoordinate(ref PointF texCoord, Point3D vertex, Point3D bboxMin, double xLength, double yLength)
        {
            LinearInterpolateVertexTextureCoordinate(vertex, bboxMin, xLength, yLength, out float u, out float v);
            texCoord.X = u;
            texCoord.Y = v;
        }

        /// <summary>
        /// Projects the vertex onto the XY box. Example: box minimum (100, 200) with lengths 50 and
        /// 40; vertex (125, 210) gives u = 25/50 = 0.5 and v = 10/40 = 0.25. Z is ignored.
        /// </summary>
        private static void LinearInterpolateVertexTextureCoordinate(Point3D vertex, Point3D bboxMin, double xLength, double yLength, out float u, out float v)
        {
            u = (float)((vertex.X - bboxMin.X) / xLength);
            v = (float)((vertex.Y - bboxMin.Y) / yLength);
        }

    }
}
