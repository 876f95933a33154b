using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.Xpf.Bars;
using System.Windows.Input;
using DevExpress.Xpf.LayoutControl;
using LORRAVIA.UserInterface;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using System.Windows;
using devDept.Eyeshot;
using System.Diagnostics;
using LORRAVIA.Unit;
using devDept.Geometry;

namespace LORRAVIA
{
    public abstract class CAD3DWorkspace: Workspace, ICAD3DWorkspace
    {
        /// <summary>
        /// Kept so undo and redo can refresh the properties view.
        /// </summary>
        protected IPropertyGroupViewModel _propertyGroupViewModel;  // saved off to allow undo/redo to update properties view

        protected PropertiesViewModel _entityPropertiesView;         // model for the entity properties view
        protected PropertiesViewModel _entityPropertiesDebugView;    // model for the entity properties view(debug info)
        protected SelectViewModel _selectView;                      // model for the select view
        protected VisibilityViewModel _entityVisibilitiesView;       // model for the entity visibilities view

        protected SweepCommands _sweep_command_list;
        protected AnnotationCommands _annotationCommandList;                        // Annotation Commands
        protected PrimitiveGeometryCommands _primitiveGeometryCommandList;          // Primitive Geometry Commands
        protected PolylineCommands _polyline_command_list;                          // Polyline Commands
        protected GeometryCommands _geometryCommandList;
        protected WindowCommands _windowCommandList;                                // Window Commands
        protected BoltCommands _boltCommandList;                                    // Bolt Commands, where the program's model has imported bolts

        /// <summary>
        /// The clean-history hint needs more nodes than this in the geometry graph.
        /// </summary>
        public const int MIN_NODE_COUNT_TO_CLEAN_HISTORY = 100;                     // Only suggest that the history should be cleaned when geometry exceeds this  
        /// <summary>
        /// getShouldSuggestCleanHistory compares against a literal 4 rather than this constant, so
        /// changing it has no effect there.
        /// </summary>
        public const int MIN_TREE_HEIGHT_TO_CLEAN_HISTORY = 4;                      // Only suggest that the history should be cleaned when geometry exceeds this  

        public abstract ICAD3DProject ActiveCADProject { get; }

        public abstract ModelAwareToolbarTray GetMainWindowToolbars();
        public abstract MenuItemModelList GetMainWindowMenuItems();

        protected abstract void SetRotationSettingsDefaults(RotateSettings value);
        protected abstract void GetRotationSettingsDefaults(RotateSettings value);

        public CADDocumentViewModel ActiveCADDocumentViewModel { get { return this.ActiveDocumentView as CADDocumentViewModel; } }

        public CAD3DWorkspace(RFCApp app_) : base(app_) { }

        public bool IsShaderAllowed { get; private set; }

        public PropertiesViewModel EntityPropertiesView
        {
            get { return _entityPropertiesView; }
        }

        public PropertiesViewModel EntityPropertiesDebugView
        {
            get { return _entityPropertiesDebugView; }
        }

        public SelectViewModel SelectView
        {
            get { return _selectView; }
        }

        public VisibilityViewModel EntityVisibilitiesView
        {
            get { return _entityVisibilitiesView; }
        }

        protected virtual void CreateEntityVisibilityViewFromPropertyGroupView(IPropertyGroupViewModel pgViewModel)
        {
            _entityVisibilitiesView = new VisibilityViewModel(this, pgViewModel);
            _entityVisibilitiesView.CloseEvent += OnViewClosing;  // need to save off the open/closed status of the view
        }

        /// <summary>
        /// All tool panes start hidden; OnActiveDocumentViewChanged shows the ones that fit the
        /// active document. The select view is hidden here but is not added to the pane list.
        /// </summary>
        protected void AddToolViewPanes()
        {
            _paneViews.Add(_lineDrawView);
            _lineDrawView.IsVisible = false;
            _selectView.IsVisible = false;
            _paneViews.Add(_entityVisibilitiesView);
            _entityVisibilitiesView.IsVisible = false;
            _paneViews.Add(_entityPropertiesView);
            _entityPropertiesView.IsVisible = false;
            if (Debugger.IsAttached)
            {
                // The debug pane exists only when a debugger is attached, matching
                // createEntitiesPropertiesView.
                _paneViews.Add(_entityPropertiesDebugView);
                _entityPropertiesDebugView.IsVisible = false;
            }
            _paneViews.Add(_chartOptionsView);  // chart options view
            _chartOptionsView.IsVisible = false;
        }

        /// <summary>
        /// The shader test only runs if a CAD document view already has a viewport layout;
        /// otherwise IsShaderAllowed stays true.
        /// </summary>
        public override void OnStartup()
        {
            CheckIsShaderAllowed();
        }

        protected override void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(this.ActiveDocumentView))
            {
                // Make sure that any other document-specific auto-updating UI pieces 
                // are aired out here as they are added
                this.RaisePropertyChangedEvent(nameof(ActiveCADProject));

                if (EntityVisibilitiesView != null)
                {
                    if (args.NewValue is CADDocumentViewModel)
                    {
                        if (!EntityVisibilitiesView.IsVisible)
                            EntityVisibilitiesView.IsVisible = true;
                    }
                    else
                    {
                        if (EntityVisibilitiesView.IsVisible)
                            EntityVisibilitiesView.IsVisible = false;
                    }
                }

                if (EntityPropertiesView != null)
                {
                    if (args.NewValue is CADDocumentViewModel)
                    {
                        if (!EntityPropertiesView.IsVisible)
                            EntityPropertiesView.IsVisible = true;
                    }
                    else
                    {
                        if (EntityPropertiesView.IsVisible)
                            EntityPropertiesView.IsVisible = false;
                    }
                }

                if (SelectView != null)
                {
                    if (args.NewValue is CADDocumentViewModel)
                    {
                        if (!SelectView.IsVisible)
                            SelectView.IsVisible = true;
                    }
                    else
                    {
                        if (SelectView.IsVisible)
                            SelectView.IsVisible = false;
                    }
                }
                
                if (LineDrawView != null)
                {
                    // While a polyline is being drawn, the line-draw pane replaces the properties
                    // pane.
                    if (args.NewValue is CADDocumentViewModel newVM)
                    {
                        LineDrawView.IsVisible = newVM.Proj.ActiveOperation == "Draw Polyline";
                        EntityPropertiesView.IsVisible = newVM.Proj.ActiveOperation != "Draw Polyline" ;
                    }
                    else
                    {
                        if (LineDrawView.IsVisible)
                            LineDrawView.IsVisible = false;
                    }
                }
                if(ChartOptionsView != null)
                {
                    if (args.NewValue is ChartView)
                    {
                        if (!ChartOptionsView.IsVisible)
                            ChartOptionsView.IsVisible = true;
                    }
                    else
                    {
                        if (ChartOptionsView.IsVisible)
                            ChartOptionsView.IsVisible = false;
                    }
                }            

                if(args.NewValue is DocumentViewModel newDocVm)
                {
                    if (newDocVm.Proj != null)
                    {
                        scenesUCVM.setNewSceneList(newDocVm.Proj);
                        // Handlers are attached to the new project and detached from the old one.
                        // This keeps the scene list bound only to the active document.
                        newDocVm.Proj.sceneModelListChanged += scenesUCVM.setNewSceneList;
                        newDocVm.Proj.selectedSceneChanged += scenesUCVM.selectedSceneChanged;
                    }
                }
                if (args.OldValue is DocumentViewModel oldDocVm)
                {
                    if (oldDocVm.Proj != null)
                    {
                        oldDocVm.Proj.sceneModelListChanged -= scenesUCVM.setNewSceneList;
                        oldDocVm.Proj.selectedSceneChanged -= scenesUCVM.selectedSceneChanged;
                    }
                }

                if (args.OldValue is CADDocumentViewModel oldCADDocVM)
                {
                    // Saves the old layout's divider ratios before it may be unloaded, so they can
                    // be restored later.
                    oldCADDocVM.CADProjectViewContext?.CADViewContext?.ViewportLayout?.Layout?.cache_current_divider_ratios();
                }

                var context = ActiveDocumentView?.ProjectViewContext;
                if (context is CADProjectViewContext viewContext)
                {
                    // Runs on the UI dispatcher so the rebuilt layout controls belong to the main
                    // window.
                    Application.Current.Dispatcher.Invoke(new Action(() =>  // need to have this be done directly in the main window so that the control layout is contained properly
                    {
                        // Trigger the view layout refresh for any ViewportLayout windows that are currently open but do not have a current
                        // active view attached to them (Switching layouts can unload data, which results in the destruction of the open layout)
                        viewContext.CADViewContext.RefreshViewLayout();
                    }));
                }
            }
        }

        /// <summary>
        /// Imports the geometry files the user picks into the active project (ImportGeometries).
        /// </summary>
        public ICommand ImportGeometriesCommand
        {
            get
            {
                return _importGeometriesCommand ?? (_importGeometriesCommand = new RelayCommand(p =>
                {
                    var dialog = GeomFileDiaglog.getOpenGeomFileDialog();
                    if (dialog.ShowDialog() == true)
                    {
                        ImportGeometries(dialog.FileNames);
                    }
                }, p => ActiveCADProject != null));
            }
        }
        private ICommand _importGeometriesCommand;

        public void ImportGeometries(IEnumerable<string> files_geom)
        {
            var entsVec_strs = EntityImportControl.GetGeometriesFromChosenFile(files_geom);
            
            ICAD3DProject proj = Workspace.This.ActiveProject as ICAD3DProject;
            // Geometry dropped on the window reaches here with no project open, or one that is
            // not an ICAD3DProject; there is nothing to import into then.
            if (proj == null)
                return;
            var mesh = Geometer.ConvertToMesh(proj?.GeomGraph?.ExternalShell);

            var importTool = new ImportTool(Application.Current.MainWindow, Workspace.This.ActiveProject, proj.GeomGraph, mesh, "Geology", entsVec_strs, true);

            importTool.ShowDialog();

            if (importTool.ModelessResult)
            {
                var ents = importTool.getValidatedRepairedEntities();
                try
                {
                    List<Entity> importedEnts = new List<Entity>();
                    var names = new List<string>();
                    List<string> roles = new List<string>();

                    foreach (var ent in ents)
                    {
                        Entity entity = ent.ent;
                        if (entity != null)
                        {
                            // Stipple paths are imported as plain linear paths made from the same
                            // vertices.
                            if (entity is ZoomInvariantStippleLinearPath stipplePath)
                                entity = new LinearPath(stipplePath.Vertices);
                            importedEnts.Add(entity);
                            names.Add(ent.getFullName());
                            roles.Add(ent.role);
                        }
                    }

                    // Goes through the undo manager, so the whole import is one undoable step.
                    UndoableAction action = new ImportWindowGeomAction(proj.GeomGraph, "", importedEnts.ToArray(), names.ToArray(), roles.ToArray());
                    Workspace.This.ActiveProject.UndoRedoManager.DoAction(action);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error importing.\n" + e.Message);
                }
            }
        }

        public virtual void createEntitiesPropertiesView()
        {
            _entityPropertiesView = new PropertiesViewModel(this);
            _entityPropertiesView.CloseEvent += OnViewClosing;  // need to save off the open/closed status of the view

            // only include debug view if debugger is attached
            if (Debugger.IsAttached)
            {
                _entityPropertiesDebugView = new PropertiesViewModel(this, true);
            }
        }

        /// <summary>
        /// Base panes come first, then the properties and select views; AddToolViewPanes needs all
        /// of them to exist.
        /// </summary>
        protected override void CreateToolViewPanes()
        {
            base.CreateToolViewPanes();
            createEntitiesPropertiesView();
            CreateEntityVisibilityViewFromPropertyGroupView(_propertyGroupViewModel);
            _selectView = new SelectViewModel(this);
            _selectView.CloseEvent += OnViewClosing;                // need to save off the open/closed status of the view
        }

        public override ICommand DefineGroupsCommand
        {
            get
            {
                if (this._defineGroupsCommand == null)
                {
                    this._defineGroupsCommand = new RelayCommand((param) =>
                    {
                        ActiveCADDocumentViewModel.DefineGroups();
                    },
                    (param) =>
                    {
                        // Groups are defined on the active 3D document's selection.
                        return ActiveCADDocumentViewModel != null;
                    });
                }
                return this._defineGroupsCommand;
            }
        }

        #region Main window menus

        /// <summary>
        /// The icon keys CAD3DApp.InitializeThemes registers, by the name of the command they show.
        /// </summary>
        private static readonly Dictionary<string, string> _commandIconKeys = new Dictionary<string, string>
        {
            { nameof(PrimitiveGeometryCommands.PrimitiveBoxCommand), "PrimitiveCube" },
            { nameof(PrimitiveGeometryCommands.PrimitiveCylinderCommand), "PrimitiveCylinder" },
            { nameof(PrimitiveGeometryCommands.PrimitiveConeCommand), "PrimitiveCone" },
            { nameof(PrimitiveGeometryCommands.PrimitiveSphereCommand), "PrimitiveBall" },
            { nameof(PrimitiveGeometryCommands.PrimitivePlaneCommand), "PrimitivePlane" },
            { nameof(PrimitiveGeometryCommands.PrimitiveEllipsoidCommand), "PolylineEllipsoid" },
            { nameof(PrimitiveGeometryCommands.CreateSurfaceFromSelectedCommand), "AddSurfaceFromSelectedFaces" },
            { nameof(GeometryCommands.ExtrudeGeomCommand), "Extrude" },
            { nameof(GeometryCommands.LoftGeomCommand), "Loft" },
            { nameof(GeometryCommands.RevolveGeomCommand), "Revolve" },
            { nameof(GeometryCommands.RotateGeomCommand), "Rotate" },
            { nameof(GeometryCommands.ScaleGeomCommand), "Scale" },
            { nameof(GeometryCommands.TranslateGeomCommand), "Move" },
            { nameof(GeometryCommands.FreehandManipulationCommand), "TransformFreehand" },
            { nameof(GeometryCommands.ExtractBoundingCurveGeomCommand), "ExtractBoundingCurve" },
            { nameof(GeometryCommands.UnionGeomCommand), "3DBooleanTools" },
            { nameof(GeometryCommands.DifferenceGeomCommand), "3DBooleanTools" },
            { nameof(GeometryCommands.IntersectionGeomCommand), "3DBooleanTools" },
            { nameof(GeometryCommands.SplitGeomCommand), "Cutsplit" },
            { nameof(GeometryCommands.CollapseSmallVolumesCommand), "CollapseSmallVolumes" },
            { nameof(GeometryCommands.RemeshCommand), "Remesh" },
            { nameof(GeometryCommands.SimplifyTriangulationCommand), "SimplifyTriangulation" },
            { nameof(GeometryCommands.MergeCommand), "MergeSurfaces" },
            { nameof(GeometryCommands.CreateVolumeCommand), "CreateVolumes" },
            { nameof(GeometryCommands.ConvexHullCommand), "ConvexHull" },
            { nameof(GeometryCommands.ShrinkWrapCommand), "ShrinkWrap" },
            { nameof(GeometryCommands.SplitDisjointSurfaceCommand), "UngroupDisjoint" },
            { nameof(GeometryCommands.SplitNonManifoldSurfaceCommand), "UngroupNonManifold" },
            { nameof(GeometryCommands.AddSurfaceByLocation), "AddSurfaceFromPoints" },
            { nameof(GeometryCommands.AddSurfaceFromExisting), "AddSurfaceFromExistingPoints" },
            { nameof(GeometryCommands.AddSurfaceFromExistingContours), "AddSurfaceFromExistingContours" },
            { nameof(GeometryCommands.CreateExternalCommand), "CreateExternal" },
            { nameof(GeometryCommands.SetExternalCommand), "SetExternal" },
            { nameof(GeometryCommands.ClearExternalCommand), "ClearExternal" },
            { nameof(GeometryCommands.PartitionExternalCommand), "DivideAll" },
            { nameof(GeometryCommands.SegmenterCommand), "Segmenter" },
            { nameof(SweepCommands.SweepGeomCommand), "Sweep" },
            { nameof(AnnotationCommands.DrawAnnotationDimLengthCommand), "AnnotationMeasure" },
            { nameof(AnnotationCommands.DrawAnnotationDimAngleCommand), "AnnotateMeasureAngle" },
            { nameof(AnnotationCommands.DrawAnnotationArrowCommand), "ToolArrow" },
            { nameof(BoltCommands.SnapBoltsCommand), "SnapImportedBolt" },
            { nameof(BoltCommands.RemoveInvalidBoltsCommand), "RemoveBolts" },
            { nameof(ImportGeometriesCommand), "ImportSurface" },
        };

        /// <summary>
        /// The menus of the main window: File (the persistence commands and Import Geometries),
        /// one menu a command list the workspace creates with an item a command of the list, Edit
        /// (the workspace's and the window's commands on the selection) and, where the program's
        /// model has them, Analysis with Mesh and Compute.
        /// </summary>
        public MenuItemModelList CreateMainWindowMenuItems(MainWindow3D window)
        {
            MenuItemModel file = CreateCommandListMenu("File", persistence_commands);
            file.Items.Add(CreateCommandMenuItem(nameof(ImportGeometriesCommand), ImportGeometriesCommand));
            var menus = new MenuItemModelList
            {
                file,
                CreateMenu("Edit", new[] { CreateCommandMenuItem(nameof(DefineGroupsCommand), DefineGroupsCommand), CreateCommandMenuItem(nameof(window.DeleteSelectedNodesCommand), window.DeleteSelectedNodesCommand) }),
                CreateCommandListMenu("Geometry", _geometryCommandList),
                CreateCommandListMenu("Primitives", _primitiveGeometryCommandList),
                CreateCommandListMenu("Sweep", _sweep_command_list),
                CreateCommandListMenu("Annotation", _annotationCommandList),
                CreateCommandListMenu("Window", _windowCommandList),
            };
            if (_boltCommandList != null)
            {
                menus.Insert(menus.Count - 1, CreateCommandListMenu("Bolts", _boltCommandList));
            }
            MenuItemModel analysis = CreateMenu("Analysis", new[] { CreateCommandMenuItem(nameof(MeshCommand), MeshCommand), CreateCommandMenuItem(nameof(ComputeCommand), ComputeCommand) }.Where(item => item.ButtonUICommand.Command != null));
            if (analysis.Items.Any())
            {
                menus.Insert(menus.Count - 1, analysis);
            }
            return menus;
        }

        /// <summary>
        /// A menu with an item for each public command (ICommand property) of the command list, in
        /// the order the list declares them.
        /// </summary>
        private static MenuItemModel CreateCommandListMenu(string caption, object commandList)
        {
            return CreateMenu(caption, commandList.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => typeof(ICommand).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0)
                .Select(property => CreateCommandMenuItem(property.Name, (ICommand)property.GetValue(commandList))));
        }

        /// <summary>
        /// A menu opening the items.
        /// </summary>
        private static MenuItemModel CreateMenu(string caption, IEnumerable<MenuItemModel> items)
        {
            var menu = new MenuItemModel { ButtonUICommand = new UICommandModel { Caption = caption } };
            foreach (MenuItemModel item in items)
            {
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// An item sending the command, shown with a caption made from the command's name
        /// (PrimitiveBoxCommand gives "Primitive Box") and the icon CAD3DApp registers for it, if
        /// any. Its command model can show a check, as the commands that toggle an operation set
        /// on their sender.
        /// </summary>
        private static MenuItemModel CreateCommandMenuItem(string name, ICommand command)
        {
            _commandIconKeys.TryGetValue(name, out string iconKey);
            string caption = Regex.Replace(Regex.Replace(name, "Command$", ""), "(?<=[a-z0-9])(?=[A-Z])", " ");
            return new MenuItemModel { ButtonUICommand = new CheckableUICommandModel { Caption = caption, IconKey = iconKey, Command = command } };
        }

        /// <summary>
        /// Meshes the active project's model; null where the program's model has no mesh.
        /// </summary>
        public virtual ICommand MeshCommand
        {
            get { return null; }
        }

        /// <summary>
        /// Writes the active project's compute file; null where the program's model has none.
        /// </summary>
        public virtual ICommand ComputeCommand
        {
            get { return null; }
        }

        /// <summary>
        /// A program's writer of the compute file of its project at the project's location; false
        /// when it is not written, with what the writer reports in log.
        /// </summary>
        protected delegate bool SaveComputeFile<TProject>(TProject project, string location, out string log);

        /// <summary>
        /// A Compute command: saves the active project (asking for a file when it has none), then
        /// writes its compute file beside it with the program's writer, and shows what the writer
        /// reports. Enabled while a project of the program is active and idle.
        /// </summary>
        protected ICommand CreateComputeCommand<TProject>(SaveComputeFile<TProject> saveComputeFile) where TProject : Project
        {
            return new RelayCommand(p =>
            {
                var project = (TProject)ActiveProject;
                if (!persistence_commands.Save(this, project, false, false))
                {
                    return;
                }
                bool written = saveComputeFile(project, project.Location, out string log);
                if (!written || !string.IsNullOrEmpty(log))
                {
                    MessageBox.Show(Application.Current.MainWindow, (written ? "" : "The compute file was not written.\n\n") + log, "Compute");
                }
            }, p => ActiveProject is TProject project && project.ActiveOperation == "Idle");
        }

        #endregion

        #region Getters and Setters

        public SweepCommands SweepCommandList { get { return _sweep_command_list; } }
        public AnnotationCommands AnnotationCommandList { get { return _annotationCommandList; } }
        public PrimitiveGeometryCommands PrimitiveGeometryCommandList { get { return _primitiveGeometryCommandList; } }
        public PolylineCommands PolylineCommandList { get { return _polyline_command_list; } }  
        public GeometryCommands GeometryCommandList { get { return _geometryCommandList; } }
        public WindowCommands WindowCommandList { get { return _windowCommandList; } }

        #endregion

        protected virtual bool getShouldSuggestCleanHistory(Project project)
        {
            bool ret = false;
            if(project is ICAD3DProject proj)
            {
                // Both graph heights are only computed for large graphs, which keeps project
                // opening cheap for small ones.
                if (CAD3DWorkspace.MIN_NODE_COUNT_TO_CLEAN_HISTORY < proj.GeomGraph.Nodes.Count)
                {
                    GeometryProcessingHistory.getGraphHeights(proj.GeomGraph, out int longMaxPath, out int shortMaxPath);
                    // True when either the long or short maximum path is at least 4.
                    ret = (4 <= longMaxPath) || !(4 > shortMaxPath);
                }
            }
            return ret;
        }

        protected override void PostProcessOpenProject(Project project)
        {
            if (getShouldSuggestCleanHistory(project))
            {
                _app.NotificationBarGroup.LargeGeometryHistoryNotification.Show();
            }
        }

        public virtual void ChangeViewportThemes(ThemeControl.eThemeModes themeMode, RenderPreset preset, CADDisplaySettings display)
        {
            // Need to update the MainWindow's toolbars here to keep them in sync with 
            // the button states in the other Ribbon/MenuItem models
            var toolbars = GetMainWindowToolbars();
            var items = GetMainWindowMenuItems();

            if (toolbars == null || items == null)
                return;

            // Turned on while buttons are reassigned so the bindings re-read their theme icons;
            // turned off at the end.
            ThemeControl.ThemeChanging = true; // makes it so that the buttons refresh 

            iconControl.changeTheme(themeMode);
            
            // Assigning each item to itself raises a collection change, making the toolbars and
            // menus rebuild with the new theme.
            for (int i = 0; i < toolbars.BarsSource.Count; i++)  // Temp change
                for (int j = 0; (j < toolbars.BarsSource[i].Buttons.Count); j++)
                    toolbars.BarsSource[i].Buttons[j] = toolbars.BarsSource[i].Buttons[j];

            for (int i = 0; i < items.Count; i++)  // Temp change
                items[i] = items[i];
                
            // Now, handle the viewports that are contained in each document view
            foreach (var viewAndProj in _projectsViews.Values)
            {
                var cadproj = viewAndProj.Item1 as CAD3DProject;
                foreach (var node in cadproj.GeomGraph.GeometryNodeEnumerator)
                {
                    node.ThemeChange();
                }

                var views = viewAndProj.Item2;
                foreach (var view in views)
                {
                    display.applyRenderPresetTheme((view.ProjectViewContext as CADProjectViewContext).CADViewContext, preset, (view.ProjectViewContext as CADProjectViewContext).GetGeometryBoundaries());
                    (view.ProjectViewContext as CADProjectViewContext).ForceUpdateGeometryNodeViews();


                    var cadView = view as CADDocumentViewModel;

                    // Only views with a viewport layout have an Eyeshot control whose theme can be
                    // changed.
                    if (cadView?.CADProjectViewContext?.ViewportLayout != null)
                    {
                        (cadView.EyeshotContainer.EyeshotHost.Child as Eyeshot3DView.EyeshotUserControl).ChangeTheme(themeMode);
                        cadView.CADProjectViewContext.ViewportLayout.setMaterialThemes();

                        foreach (var ty in cadView.CADProjectViewContext.GeometryViews)
                        {                            
                            ty.ThemeChange();
                        }
                    }

                    (view.ProjectViewContext as CADProjectViewContext).ChangeTheme();

                }
                (viewAndProj.Item1 as CAD3DProject).SignalOverlayTableUpdates();
            }


            ThemeControl.ThemeChanging = false;
        }

        private void CheckIsShaderAllowed()
        {
            // Defaults to true, so it stays true when no viewport exists to test against.
            IsShaderAllowed = true;
            // Attempt to compile a shader that requires the extended OpenTK shader classes.
            // If we can't load those classes, the shader will fail to compile
            if (ActiveCADDocumentViewModel?.CADProjectViewContext?.ViewportLayout != null)
            {
                try
                {
                    TestShader shader = new TestShader();
                    CompileParams compileParams = new CompileParams(ActiveCADDocumentViewModel.CADProjectViewContext.ViewportLayout);
                    shader.Compile(compileParams.RenderContext);
                }
                catch (Exception)
                {
                    IsShaderAllowed = false;
                    // No need to output any extra user information, this app's shaders may fail to build while other ones won't.
                }
            }
        }

        public RotateSettings RotationSettings
        {
            // Each read returns a fresh copy of the stored defaults, so changes to it are not
            // saved until it is assigned back.
            get
            {
                RotateSettings settings = new RotateSettings();
                GetRotationSettingsDefaults(settings);
                return settings;
            }
            set
            {
                // Saves the new defaults, then applies them to every viewport in every open CAD
                // view and redraws each.
                SetRotationSettingsDefaults(value);

                foreach (var viewAndProj in _projectsViews.Values)
                {
                    var views = viewAndProj.Item2;
                    foreach (var view in views)
                    {
                        var cadView = view as CADDocumentViewModel;

                        if (cadView?.CADProjectViewContext?.ViewportLayout != null)
                        {
                            for (int i = 0; i < cadView.CADProjectViewContext.ViewportLayout.Viewports.Count; i++)
                            {
                                cadView.CADProjectViewContext.ViewportLayout.Viewports[i].Rotate.RotationMode = value.RotationMode;
                                cadView.CADProjectViewContext.ViewportLayout.Viewports[i].Rotate.RotationCenter = value.RotationCenter;
                                cadView.CADProjectViewContext.ViewportLayout.Viewports[i].Rotate.Speed = value.Speed;
                                cadView.CADProjectViewContext.ViewportLayout.Viewports[i].Rotate.KeysStep = value.KeysStep;
                                cadView.CADProjectViewContext.ViewportLayout.Viewports[i].Rotate.ShowCenter = value.ShowCenter;
                                cadView.CADProjectViewContext.ViewportLayout.Viewports[i].Invalidate();
                            }
                        }
                    }
                }

            }

        }

    }
}
