/*
 * Runs a modeless window around an entity import control where the user picks imported geometry
 * entities, can simplify or repair the picked ones in child windows, can undo that processing, and
 * then confirms with OK. The constructors wire the control to the graph's external node and global
 * offset, load the read entities and hook the simplify, repair and undo buttons. Simplify and
 * repair follow one pattern: snapshot each picked entity's original, give it the global role for
 * now, open a child window and run the heavy work on the project's long-action handler. When the
 * child window closes, the roles come back and the import viewport is restored. After OK,
 * getValidatedRepairedEntities returns the picked entities translated by the global offset and
 * with the global role applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using LORRAVIA.UserInterface;
using LORRAVIA;
using devDept.Geometry;
using UnitParsingConverter;
using devDept.Eyeshot;
using devDept.Graphics;
using Render;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ImportTool.xaml
    /// </summary>
    public partial class ImportTool : ModelessGeometryWindow
    {  
        /// --------------------------------------------------------------
		/// Local Members
		/// --------------------------------------------------------------
	    CAD3DGraph _graph;
        /// <summary>
        /// Project whose LongActionHandler runs the simplify and repair work in the background and
        /// marshals calls back to the GUI.
        /// </summary>
        Project _proj;
        /// <summary>
        /// Optional extra check run by OK_Click after at least one entity is picked; returning
        /// false keeps the window open, and null skips the check.
        /// </summary>
        public Func<bool> ValidatePicked;

        /// --------------------------------------------------------------
        /// Constructors
        /// --------------------------------------------------------------
        public ImportTool(Window parent, Project proj, CAD3DGraph graph, Mesh roi, String defaultGlobalRole, List<Tuple<String, Dictionary<String, List<Entity>>>> read_ents = null, bool hide_excavation = false) 
                            : base(parent, graph.GlobalOffset)
        {
            // Bindings in the XAML resolve against this window, for example the GeomSettings
            // dependency property.
            this.DataContext = this;
            this._graph = graph;
            this._proj = proj;
            // A new settings object built from the graph's settings, set before
            // InitializeComponent so bindings find it on first load.
            this.GeomSettings = new GeometrySettings(this._graph.GeomSettings);
            // Must run before SetupImportWindow, because entity_import and the buttons are created
            // by the XAML.
            InitializeComponent();
            SetupImportWindow(hide_excavation, read_ents);
            SetupGlobalRole(defaultGlobalRole);
        }

        //NEW IMPORT TOOL
        public ImportTool(Window parent, string surfaceRole, Project proj, CAD3DGraph graph, Mesh roi, string defaultGlobalRole, List<Tuple<String, Dictionary<String, List<Entity>>>> read_ents, bool hide_excavation = false) : base(parent, graph.GlobalOffset)
        {
            this.DataContext = this;
            this._graph = graph;
            this._proj = proj;
            this.GeomSettings = new GeometrySettings(this._graph.GeomSettings);
            InitializeComponent();
            // The surface role goes onto the control before SetupImportWindow adds the geometries.
            this.entity_import.surfaceType = surfaceRole;
            SetupImportWindow(hide_excavation, read_ents);
            SetupGlobalRole(defaultGlobalRole);

            // This constructor skips the post-processing step: Next is hidden and OK is offered at
            // once.
            next_button.Visibility = Visibility.Hidden;
            ok_button.Visibility = Visibility.Visible;

        }
        /// <summary>
        /// Configures entity_import and subscribes the three processing buttons; calling it more
        /// than once would subscribe each handler again.
        /// </summary>
        public void SetupImportWindow(bool hide_excavation, List<Tuple<String, Dictionary<String, List<Entity>>>> read_ents = null)
        {
            entity_import.ParentWindow = this;
            entity_import.GlobalOffset = GlobalOffset;
            entity_import.TransformedNode = this._graph.External;
            entity_import.hide_excavation = hide_excavation;
            // read_ents may be null, since the first constructor's default passes straight
            // through.
            entity_import.AddGeometries(read_ents);

            entity_import.GroupGrid.ExpandAllGroups();
            entity_import.view2.ExpandAllNodes();

            // The buttons live inside the import control, but their handlers are here because they
            // need the project, the graph and this window's GeomSettings.
            entity_import.GeometrySimplifyButton.Click += this.OnGeometrySimplify;
            entity_import.GeometryRepairButton.Click += this.OnGeometryCheck;
            entity_import.GeometryProcessingUndoButton.Click += this.OnUndoProcessing;
        }

        void SetupGlobalRole(String defaultGlobalRole)
        {
            this.entity_import.GlobalRole = defaultGlobalRole;
        }

        /// --------------------------------------------------------------
        /// Properties
        /// --------------------------------------------------------------
        public GeometrySettings GeomSettings
        {
            get { return (GeometrySettings)GetValue(GeomSettingsProperty); }
            set { SetValue(GeomSettingsProperty, value); }
        }

        /// <summary>
        /// The change callback is empty, so setting GeomSettings only stores the value for
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty GeomSettingsProperty = DependencyProperty.Register("GeomSettings", typeof(GeometrySettings), typeof(ImportTool), new PropertyMetadata(OnGeomSettingsChanged));

        public static void OnGeomSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // isPicked is a nullable bool; comparing with true leaves out both false and null
            // entries.
            var entities = entity_import.import_model.ents.Where(i => i.isPicked == true).ToList();
            // Ensure something is Selected before closing the window
            if (entities.Count == 0)
            {
                NotificationWindow error_window = new NotificationWindow(ok_button.PointToScreen(new System.Windows.Point(ok_button.ActualWidth - 20, 0)), "No entities selected", this, "Error", false);
                error_window.Show();
                return;
            }

            // Runs only once the selection is known to be non-empty, so the callback can rely on
            // at least one picked entity.
            if (ValidatePicked != null && ValidatePicked() == false)
                return;

            // DialogResult is set before the base okay handler runs, so that handler sees the
            // accepted result.
            this.DialogResult = true;
            this.okayButtonHandler(sender, e);
        }

        private void AttachSimplifyEvents(SimplifyTriangulationWindow simplifyWindow, Project proj)
        {
            // Same picked set that OnGeometrySimplify passed to the simplify window, rebuilt here
            // so the closures below capture it.
            var entitiesViewModel = entity_import.import_model.ents.Where(i => (i.isPicked.HasValue && i.isPicked.Value)).ToList<GeometryImportEntityViewModel>();

            // original_ent is recorded only the first time, so Undo goes back to the entity as it
            // was before any processing, across any number of sessions.
            foreach (var ent in entitiesViewModel)
            {
                if (ent.original_ent == null)
                {
                    ent.original_ent = ent.ent;
                }
            }

            // Per-session snapshot used to revert on cancel; if an entity was simplified once and
            // a second session is cancelled, it returns to the first simplified result, not the
            // original.
            var entitiesBeforeThisSession = new Dictionary<GeometryImportEntityViewModel, Entity>();
            foreach (var ent in entitiesViewModel)
            {
                entitiesBeforeThisSession.Add(ent, ent.ent);
            }

            simplifyWindow.triangulation_simplifier.PreviewEvent += delegate (object sender, SimplifyTriangulationEventArgs simplifyArgs)
            {
                DoWorkEventHandler start_repair = delegate (object workSender, DoWorkEventArgs workArgs)
                {
                    var worker = workSender as RFCBackgroundWorker;
                    var success = GeometrySimplify.simplify(simplifyArgs.GeomSettings, simplifyArgs.TodoList, worker);
                    worker.Result = success;
                };

                EventHandler<RunWorkerCompletedEventArgs> finish_repair = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                {
                    simplifyArgs.OnComplete(completeSender, new RunWorkerCompletedEventArgs(simplifyArgs, completeArgs.Error, completeArgs.Cancelled));
                };

                proj.LongActionHandler.SetupLongAction("Simplify Triangulation", false, false, null);
                // The handle from DoLongActionModeless is returned to the simplifier as the
                // preview event's result.
                return proj.LongActionHandler.DoLongActionModeless(start_repair, null, finish_repair);
            };


            // Does nothing if some other handler cancelled the close; ModelessResult true applies
            // the simplification, anything else reverts it.
            simplifyWindow.Closing += delegate (object cancelSender, CancelEventArgs cancelArgs)
            {
                if (!cancelArgs.Cancel)
                {
                    if (simplifyWindow.ModelessResult == true)
                    {
                        GeometrySettings geomSettings = null;
                        List<EntityToFix> entitiesToSimplify = null;

                        Action get_entity_info_from_simplify_tool = () =>
                        {
                            geomSettings = simplifyWindow.triangulation_simplifier.GeomSettings;
                            entitiesToSimplify = simplifyWindow.triangulation_simplifier.getEntitiesToSimplifyOrCopy();
                        };
                        // The settings and entity list are read from the simplifier on the GUI
                        // thread before the worker starts, because the worker delegate only reads
                        // these captured locals.
                        proj.LongActionHandler.ExecOnGUI(get_entity_info_from_simplify_tool);


                        DoWorkEventHandler start_repair = delegate (object workSender, DoWorkEventArgs workArgs)
                        {
                            var worker = workSender as RFCBackgroundWorker;

                            // The loop body runs exactly once because of the unconditional break.
                            while (true)
                            {

                                var success = GeometrySimplify.simplify(geomSettings, entitiesToSimplify, worker);
                                worker.Result = success;
                                break;
                            }
                        };

                        EventHandler<RunWorkerCompletedEventArgs> finish_repair = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                        {
                            // A worker that isn't an RFCBackgroundWorker, or a result that isn't a
                            // bool, gives null here and takes the error branch.
                            var success = (completeSender as RFCBackgroundWorker)?.Result as bool?;
                            if (success.HasValue && success.Value)
                            {
                                //Update the GUI with the new entities
                                if (entitiesToSimplify != null)
                                {
                                    // Index of the fixed results by ID, holding only the entries
                                    // with a valid fixed ID; a duplicate ID would make Add throw.
                                    var entityToFixByID = new Dictionary<String, EntityToFix>();

                                    foreach (var ent in entitiesToSimplify)
                                    {
                                        if (ent.hasValidFixedID())
                                            entityToFixByID.Add(ent.ID, ent);
                                    }

                                    // Import entries are matched to fixes by ParentNodeID, and
                                    // each match is swapped in the viewport: the old entity is
                                    // removed, replaced by the fixed entity and name, then the new
                                    // one is added.
                                    foreach (var ent in entity_import.import_model.ents)
                                    {
                                        if (entityToFixByID.TryGetValue(ent.ParentNodeID, out EntityToFix fixedEnt))
                                        {
                                            entity_import.ViewportLayout.Entities?.Remove(ent.ent);

                                            //Change the ent itself to the simplified version
                                            ent.ent = fixedEnt.FixedEntity;
                                            ent.EntityName = fixedEnt.FixedName;

                                            entity_import.ViewportLayout.Entities?.Add(ent.ent);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Error simplifying triangulation.");
                            }

                            // The Undo button appears whether or not the simplification succeeded,
                            // because original_ent was already recorded.
                            entity_import.GeometryProcessingUndoButton.Visibility = Visibility.Visible;
                            // Puts back the roles saved by OnGeometrySimplify; with the mixed role
                            // none were changed, so none are recalled.
                            if (entity_import.GlobalRole != SelectionObj.MIXED_ROLE)
                            {
                                foreach (var ent in entitiesViewModel)
                                    ent.RecallOldRole();
                            }

                            // Runs on both success and failure, after the roles are restored, so
                            // the import viewport shows the current entities again.
                            entity_import.RestoreEntities();
                        };

                        proj.LongActionHandler.SetupLongAction("Simplify Triangulation", false, false, null);
                        proj.LongActionHandler.DoLongActionModeless(start_repair, null, finish_repair);
                    }
                    else
                    {
                        // Cancel path: each picked entry gets back the entity it held when this
                        // session began, undoing any preview changes.
                        foreach (var ent in entitiesViewModel)
                        {
                            if (entitiesBeforeThisSession.TryGetValue(ent, out Entity origEnt))
                                ent.ent = origEnt;


                            if (entity_import.GlobalRole != SelectionObj.MIXED_ROLE)
                                ent.RecallOldRole();
                        }
                        entity_import.RestoreEntities();
                    }
                }
            };
        }

        /// <summary>
        /// Opens the simplify tool for the picked entities, or shows a notification next to the
        /// button if nothing is picked.
        /// </summary>
        private void OnGeometrySimplify(object sender, System.Windows.RoutedEventArgs e)
        {
            var entitiesViewModel = this.entity_import.import_model.ents.Where(i => (i.isPicked.HasValue && i.isPicked.Value)).ToList<GeometryImportEntityViewModel>();
            if (entitiesViewModel.Count == 0)
            {
                NotificationWindow error_window = new NotificationWindow(entity_import.GeometrySimplifyButton.PointToScreen(new System.Windows.Point(entity_import.GeometrySimplifyButton.ActualWidth - 20, 0)), "No entities selected", this, "Error", false);
                error_window.Show();
                return;
            }

            // Temporarily change roles
            if (this.entity_import.GlobalRole != SelectionObj.MIXED_ROLE)
            {
                foreach (var ent in entitiesViewModel)
                {
                    ent.RememberCurrentRole();
                    ent.SetRoleWithoutNotifying(this.entity_import.GlobalRole);
                }
            }

            // Events are attached before Show, so the preview and closing handlers are already in
            // place when the user interacts.
            var simplifyWindow = new SimplifyTriangulationWindow(this, this._graph.LongActionHandler, this._graph.GlobalOffset, GeomSettings, null);
            AttachSimplifyEvents(simplifyWindow, this._proj);
            simplifyWindow.triangulation_simplifier.LongActionHandler = this._proj.LongActionHandler;
            simplifyWindow.triangulation_simplifier.ShowMinimal = true;
            simplifyWindow.triangulation_simplifier.ShowPreviewButton = true;
            simplifyWindow.triangulation_simplifier.SetViewportLayout(this.entity_import.GetViewportLayout());

            // The simplifier works on the same view-model objects, so its changes and the reverts
            // in the closing handler act on the import list directly.
            simplifyWindow.triangulation_simplifier.setEntitiesViewModel(entitiesViewModel);
            simplifyWindow.Show();
        }

        /// <summary>
        /// Both repair events follow the same pattern: the chosen GeometryRepair routine runs in a
        /// modeless long action and its completion is handed unchanged to the event's OnComplete.
        /// </summary>
        static void AttachRepairEvents(EntityRepairControl entity_repairer, Project proj)
        {
            RepairGeometryEventHandler remeshAllHandler = delegate (object sender, RepairGeometryEventArgs e)
            {
                DoWorkEventHandler start_repair = delegate (object workSender, DoWorkEventArgs workArgs)
                {
                    var worker = workSender as RFCBackgroundWorker;
                    // Re-triangulates and then repairs iteratively, unlike the selected-only
                    // handler, which calls repair alone.
                    var success = GeometryRepair.remeshAndIterativeRepair(e.GeomSettings, e.TodoList, worker);
                    worker.Result = success;
                };

                EventHandler<RunWorkerCompletedEventArgs> finish_repair = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                {
                    e.OnComplete(completeSender, completeArgs);
                };

                proj.LongActionHandler.SetupLongAction("Re-Triangulate + Repair All", true, true, null);
                return proj.LongActionHandler.DoLongActionModeless(start_repair, null, finish_repair);
            };
            entity_repairer.RemeshAndRepairAllGeometryEvent += remeshAllHandler;

            RepairGeometryEventHandler repairSelectedHandler = delegate (object sender, RepairGeometryEventArgs e)
            {
                DoWorkEventHandler start_repair = delegate (object workSender, DoWorkEventArgs workArgs)
                {
                    var worker = workSender as RFCBackgroundWorker;
                    var success = GeometryRepair.repair(e.GeomSettings, e.TodoList, worker);
                    worker.Result = success;
                };

                EventHandler<RunWorkerCompletedEventArgs> finish_repair = delegate (object completeSender, RunWorkerCompletedEventArgs completeArgs)
                {
                    e.OnComplete(completeSender, completeArgs);
                };

                proj.LongActionHandler.SetupLongAction("Repair Selected", true, true, null);
                return proj.LongActionHandler.DoLongActionModeless(start_repair, null, finish_repair);
            };
            entity_repairer.RepairSelectedGeometryEvent += repairSelectedHandler;
        }


        void OnGeometryCheck(object sender, RoutedEventArgs e)
        {
            // Picked entities to repair; their originals are saved before the empty check, which
            // has no effect when the list is empty.
            var EntitiesToRepair = this.entity_import.import_model.ents.Where(i => i.isPicked == true).ToList<GeometryImportEntityViewModel>();

            //Save off Original entity
            foreach (var Ent in EntitiesToRepair)
            {
                if (Ent.original_ent == null)
                {
                    Ent.original_ent = Ent.ent;
                }
            }

            // Ensure something is Selected
            if (EntitiesToRepair.Count == 0)
            {
                NotificationWindow error_window = new NotificationWindow(this.entity_import.GeometryRepairButton.PointToScreen(new System.Windows.Point(this.entity_import.GeometryRepairButton.ActualWidth - 20, 0)), "No entities selected", this, "Error", false);
                error_window.Show();
                return;
            }

            // Temporarily change roles
            if (this.entity_import.GlobalRole != SelectionObj.MIXED_ROLE)
            {
                foreach (var ent in EntitiesToRepair)
                {
                    ent.RememberCurrentRole();
                    ent.SetRoleWithoutNotifying(this.entity_import.GlobalRole);
                }
            }

            // The repair window receives the picked list both in its constructor and through
            // EntitiesToRepair below.
            var repair_window = new GeometryRepairWindow(this, this._graph.LongActionHandler, this._graph.GlobalOffset, GeomSettings, EntitiesToRepair);
            AttachRepairEvents(repair_window.entity_repairer, this._proj);
            repair_window.entity_repairer.Reporter = new ValidationReporter();
            repair_window.entity_repairer.LongActionHandler = this._proj.LongActionHandler;
            repair_window.entity_repairer.EntitiesToRepair = EntitiesToRepair;
            repair_window.entity_repairer.showMinimal = true;
            repair_window.entity_repairer.SetViewportLayout(this.entity_import.GetViewportLayout());
            repair_window.Show();

            // Subscribed after Show; on close it shows Undo only if a repair ran, restores the
            // roles and releases the hosted control.
            repair_window.Closing += delegate (object window_sender, CancelEventArgs args)
            {
                if (repair_window.entity_repairer.performedRepair)
                {
                    this.entity_import.GeometryProcessingUndoButton.Visibility = Visibility.Visible;
                }

                if (this.entity_import.GlobalRole != SelectionObj.MIXED_ROLE)
                {
                    foreach (var ent in EntitiesToRepair)
                        ent.RecallOldRole();
                }

                // The child is detached from locationWFH before the host is disposed, and the
                // reference is cleared afterwards.
                repair_window.entity_repairer.locationWFH.Child = null;
                repair_window.entity_repairer.locationWFH.Dispose();
                repair_window.entity_repairer.locationWFH = null;

                // When the repairer asks to keep its viewport entities, the import viewport is not
                // reset here.
                if(!repair_window.entity_repairer.KeepViewportEntities)
                    this.entity_import.RestoreEntities();

            };
        }

        /// <summary>
        /// Restores every entry, not just the picked ones, to its original entity in the viewport,
        /// then hides the Undo button that raised the event.
        /// </summary>
        void OnUndoProcessing(Object sender, RoutedEventArgs e)
        {
            foreach (var ent in this.entity_import.import_model.ents)
            {
                ent.RestoreOriginalEnt(this.entity_import.ViewportLayout);
            }

            (sender as Button).Visibility = Visibility.Collapsed;
            this.entity_import.RestoreEntities();
        }

        /// <summary>
        /// Changes the picked entities in place: each is translated by GlobalOffset when that is
        /// non-zero, given the global role unless it is mixed, given the material entMat and
        /// deselected. Calling it twice translates twice.
        /// </summary>
        public IReadOnlyList<GeometryImportEntityViewModel> getValidatedRepairedEntities()
        {
            IReadOnlyList<GeometryImportEntityViewModel> ents = null;

            ents = this.entity_import.import_model.ents.Where(i => i.isPicked == true).ToList<GeometryImportEntityViewModel>();

            foreach (var ent in ents)
            {
                if (!GlobalOffset.IsZero)
                {
                    ent.ent.Translate(GlobalOffset);
                }

                if (this.entity_import.GlobalRole != SelectionObj.MIXED_ROLE)
                    ent.SetRoleWithoutNotifying(this.entity_import.GlobalRole);

                ent.ent.MaterialName = "entMat";
                ent.ent.Selected = false;
            }

            return ents;
        }

        /// <summary>
        /// Returns one flag per import entry in list order, with null picks reported as false, so
        /// index i matches ents[i].
        /// </summary>
        public List<bool> getPickedEntities()
        {
            List<bool> picks = new List<bool>();
            for (var i = 0; i < entity_import.import_model.ents.Count; i++)
                picks.Add(entity_import.import_model.ents[i].isPicked.GetValueOrDefault());
            return picks;
        }

        /// <summary>
        /// Builds the 3D viewport layout the import control uses: one viewport with a left toolbar,
        /// a trimetric view, no grid, and selection by pick or drag.
        /// </summary>
        public static GeneralViewportLayout CreateImporterViewportLayout()
        {
            var viewportLayout = new GeneralViewportLayout();
            var b = viewportLayout.add_viewport3d();

            b.set_toolbar(Render.ButtonType.Home | Render.ButtonType.Pan | Render.ButtonType.Rotate | Render.ButtonType.Zoom | Render.ButtonType.ZoomFit | Render.ButtonType.ZoomWindow);
            b.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.Left;

            b.OriginSymbol.Visible = true;
            b.CoordinateSystemIcon.Visible = true;
            b.ViewCubeIcon.Visible = true;

            // Registers the DashDot line type on the layout so entities can refer to it by name.
            viewportLayout.LineTypes.Add("DashDot", new float[] { 5f, -1.5f, 0.25f, -1.5f });

            b.Grid.Visible = false;

            b.SetView(devDept.Eyeshot.viewType.Trimetric);

            viewportLayout.SelectionLineWeightScaleFactor = 1f;
            // A drag box selects only the entities that lie fully inside it.
            viewportLayout.SelectionFilterMode = devDept.Eyeshot.selectionFilterType.FullyEnclosed;
            viewportLayout.SelectionColor = System.Drawing.Color.GreenYellow;
            viewportLayout.ActionMode = devDept.Eyeshot.actionType.SelectVisibleByPickDrag;
            viewportLayout.Rendered.PlanarReflections = false;

            // The import material takes its color from the theme's construction material key, so
            // it follows the current theme.
            var mat = new Material("import_material", ThemeControl.GetViewportColor("ConstructionMaterialColor"));
            viewportLayout.Materials.Add(mat);

            return viewportLayout;
        }
        /// <summary>
        /// The viewport layout is cleared and the import control disposed before the base close
        /// logic runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.entity_import.GetViewportLayout().Clear();
            this.entity_import.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Moves to post-processing only when at least one entity is picked; otherwise a
        /// notification appears next to the Next button.
        /// </summary>
        void nextButtonHandler(object sender, RoutedEventArgs e)
        {
            if (entity_import.import_model.ents.Any(i => i.isPicked == true))
            {
                entity_import.ShowPostProcessing = true;
            }
            else
            {
                NotificationWindow error_window = new NotificationWindow(next_button.PointToScreen(new System.Windows.Point(next_button.ActualWidth - 20, 0)), "No entities selected", this, "Error", false);
                error_window.Show();
            }
        }

        /// <summary>
        /// Returns from post-processing to the picking view without changing any picks.
        /// </summary>
        void previousButtonHandler(object sender, RoutedEventArgs e)
        {
            entity_import.ShowPostProcessing = false;
        }

    }
}
