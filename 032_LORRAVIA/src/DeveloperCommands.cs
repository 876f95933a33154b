/*
 * Supplies the developer-mode menu commands as lazily created ICommand properties: each getter
 * builds its RelayCommand or UI-command object on first access and returns that same instance
 * afterward. Relay commands route to handlers in this class, which toggle the workspace
 * memory-leak detector, open the update window, or load the vertices of two selected meshes into a
 * tolerance-based set. The other commands wrap separate UI command classes bound to
 * WorkspaceContext. The texture path is the largest: a chosen image is imported into the project
 * and applied as a preview to applicable geometry views. The preview is re-applied as the modeless
 * transform dialog reports changes, and when the dialog closes it is either undone or followed by
 * an undoable ApplyTextureAction, optionally carrying stage-specific post-process actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using LORRAVIA;
using LORRAVIA.UserInterface;

using Microsoft.Win32;





using devDept.Geometry;
using devDept.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;



using System.Drawing;


namespace LORRAVIA
{
    /// <summary>
    /// DeveloperCommands are added to the main menu when the user enters developer mode,
    /// providing commands to test, analyze, and create sample scenarios. These functions are
    /// useful tools for developers, but are not intended for users and may not function properly
    /// on their projects.
    /// </summary>
    /// <seealso cref="RFC.CommandList" />
    public partial class DeveloperCommands : CommandList
    {
        /// <summary>
        /// Each command field starts null and is filled once by its property getter, so every
        /// binding to a property shares one command instance.
        /// </summary>
        private RelayCommand _memory_leak_detector_enabled;
        private RelayCommand _show_memory_leak_info;
        private RelayCommand _showUpdateWindowCommand;
        protected UICommand _whatsNewCommand;
        private UICommand _conformity_test_command;
        private UICommand _simplify_non_external_graph_command;
        private UICommand _simplify_external_graph_command;
        private RelayCommand _CompareMeshPair;
        private UICommand _face_preserving_divide_all_command;
        private UICommand _show_normal_command;
        private UICommand _align_polylines_command;
        /// <summary>
        /// OpenFileDialog filter in "description|patterns" form; only the part after the bar
        /// decides which files are listed: png, jpeg, jpg and bmp.
        /// </summary>
        private const string IMAGE_FILTERS = "Image files (*.png;*.jpeg,*.jpg; *.bmp)|*.png;*.jpeg;*.jpg;*.bmp";
        private RelayCommand _apply_texture_mapping_command;
        /// <summary>
        /// Optional hook for stage-dependent texture post-processing; being protected, a subclass
        /// can supply it, and while it is null no post-process actions are attached to the texture
        /// action.
        /// </summary>
        protected IStagedTextureAssignmentPostProcessable _stagedTexturePostProcess;
        private RelayCommand _add_texture_command;
        private RelayCommand _delete_texture_command;
        private RelayCommand _edit_texture_command;
        private RelayCommand _import_textured_model;
        private RelayCommand _import_xyzrgb;
        private RelayCommand _FaceSelectFilterCommand;
        private RelayCommand _setFileToAutoOpenCommand;
        private RelayCommand _clearFileToAutoOpenCommand;
        private RelayCommand _globalOffsetPeekCommand;
        private RelayCommand _geometryDiameterCommand;
        private RelayCommand _exportDOTGraphCommand;
        private RelayCommand _createComponentsCommand;


        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperCommands"/> class.
        /// </summary>
        /// <param name="ws">The workspace.</param>
        public DeveloperCommands(Workspace ws) : base(ws)
        { }

        /// <summary>
        /// Gets the memory leak detector enabled.
        /// </summary>
        /// <returns></returns>
        public ICommand MemoryLeakDetectorEnabled
        {
            get
            {
                // Lazy creation: the RelayCommand is built on the first read of the property only.
                if (_memory_leak_detector_enabled == null)
                {
                    // The can-execute delegate always returns true, so this menu item is never
                    // disabled.
                    _memory_leak_detector_enabled = new RelayCommand(
                        param => this.EnableDisableMemoryLeakDetector(param),
                       p => true);
                }
                return _memory_leak_detector_enabled;
            }
        }

        /// <summary>
        /// Enables or disables memory leak detection.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void EnableDisableMemoryLeakDetector(object param)
        {
            // Flips the shared detector flag held by Workspace.This, so the same menu item turns
            // detection on or off on alternate clicks.
            Workspace.This.project_memory_leak_detector.enabled = !Workspace.This.project_memory_leak_detector.enabled;

            // The message reports the state after the flip, not before it.
            if (Workspace.This.project_memory_leak_detector.enabled)
                MessageBox.Show("Memory Leak Detector Enabled");
            else
                MessageBox.Show("Memory Leak Detector Disabled");
        }

        /// <summary>
        /// Gets the show memory leak information command.
        /// </summary>
        /// <returns></returns>
        public ICommand ShowMemoryLeakInfoCommand
        {
            get
            {
                if (_show_memory_leak_info == null)
                {
                    _show_memory_leak_info = new RelayCommand(
                        param => this.ShowMemoryLeakInfo(param),
                       p => true);
                }
                return _show_memory_leak_info;
            }
        }

        /// <summary>
        /// Shows memory leak info on developer menu.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void ShowMemoryLeakInfo(object param)
        {
            // Delegates entirely to the workspace detector; the command parameter is ignored.
            Workspace.This.project_memory_leak_detector.ShowMemoryLeakInfo();
        }

        /// <summary>
        /// Gets the show update window command.
        /// </summary>
        /// <returns></returns>
        public ICommand ShowUpdateWindowCommand
        {
            get
            {
                if (_showUpdateWindowCommand == null)
                {
                    // Execution and can-execute are routed to the private handlers below.
                    _showUpdateWindowCommand = new RelayCommand(
                        param => OnShowUpdateWindow(param),
                        p => CanShowUpdateWindow(p));
                }
                return _showUpdateWindowCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance [can show update window] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this [can show update window] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanShowUpdateWindow(object parameter)
        {
            // No condition is checked, so the update window can always be opened from the
            // developer menu.
            return true;
        }

        /// <summary>
        /// Called when [show update window].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OnShowUpdateWindow(object parameter)
        {
            // The current application must be an RFCApp; the update window is launched with the
            // main window passed in.
            RFCApp app = Application.Current as RFCApp;
            app.LaunchUpdateWindow(System.Windows.Application.Current.MainWindow);
        }

        /// <summary>
        /// Gets the whats new command.
        /// </summary>
        public virtual ICommand WhatsNewCommand
        {
            get
            {
                // Virtual property with the same lazy pattern, so a subclass can replace the
                // command that is created.
                if (_whatsNewCommand == null)
                {
                    _whatsNewCommand = new CommandLineUIC(WorkspaceContext);
                }
                return _whatsNewCommand;
            }
        }

        /// <summary>
        /// Gets the conformity test command.
        /// </summary>
        public ICommand ConformityTestCommand
        {
            get
            {
                if (_conformity_test_command == null)
                {
                    // UI command objects take WorkspaceContext, which gives them the active
                    // workspace state when they run.
                    _conformity_test_command = new ConformityTestUIC(WorkspaceContext);
                    
                }
                return _conformity_test_command;
            }
        }

        /// <summary>
        /// Gets the simplify graph command.
        /// </summary>
        public ICommand SimplifyNonExternalGraphCommand
        {
            get
            {
                if (_simplify_non_external_graph_command == null)
                {
                    _simplify_non_external_graph_command = new SimplifyNonExternalGraphUIC(WorkspaceContext);
                    
                }
                return _simplify_non_external_graph_command;
            }
        }
        /// <summary>
        /// Gets the simplify graph command.
        /// </summary>
        public ICommand SimplifyExternalGraphCommand
        {
            get
            {
                if (_simplify_external_graph_command == null)
                {
                    _simplify_external_graph_command = new SimplifyExternalGraphUIC(WorkspaceContext);
                    
                }
                return _simplify_external_graph_command;
            }
        }

        /// <summary>
        /// Gets the compare mesh pair command.
        /// </summary>
        /// <returns></returns>
        public ICommand CompareMeshPair
        {
            get
            {
                if (_CompareMeshPair == null)
                {
                    _CompareMeshPair = new RelayCommand(
                        param => OnCompareMeshPair(param),
                        p => CanCompareMeshPair(p));
                }
                return _CompareMeshPair;
            }
        }

        /// <summary>
        /// Determines whether this instance [can compare mesh pair] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this [can compare mesh pair] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanCompareMeshPair(object parameter)
        {
            // Always true; any preconditions are checked inside OnCompareMeshPair, which returns
            // quietly when they are not met.
            return true;
        }

        /// <summary>
        /// Called when [compare mesh pair].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OnCompareMeshPair(object parameter)
        {
            // Resolves the active CAD document view model from the command parameter; the first
            // argument passed here is false.
            CADDocumentViewModel doc_vm;
            GetCommandParameterActiveObject(
                false,
                parameter, 
                out doc_vm);

            // Returns without feedback when the active project is not a 3D CAD project.
            CAD3DProject cad_3d_proj = doc_vm.Proj as CAD3DProject;
            if (cad_3d_proj == null) return;

            // The null-conditional chain reads the current display selection and copies it into a
            // list.
            List<IViewIndependentEntityWrapper> selected = cad_3d_proj?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.ToList();
            // Exactly two selected items are required; with one or three selected, nothing
            // happens.
            if (selected.Count != 2) return;

            // Each selected item is treated as an entity container, and its entity must be a Mesh
            // for the method to go on.
            Mesh mesh1 = ((IEntityContainer)selected[0])?.Entity as Mesh;
            Mesh mesh2 = ((IEntityContainer)selected[1])?.Entity as Mesh;
            if (mesh1 == null || mesh2 == null) return;

            // The comparer treats points within a 0.0001 tolerance as equal, so near-coincident
            // vertices of mesh1 collapse into one set entry.
            HashSet<Point3D> mesh1_vertices = new HashSet<Point3D>(new PointEqualityComparer(0.0001));
            foreach (Point3D pt in mesh1.Vertices)
                mesh1_vertices.Add(pt);

            // Each vertex of mesh2 is looked up in the tolerance-based set built from mesh1.
            foreach (Point3D pt in mesh2.Vertices)
                mesh1_vertices.Contains(pt);
        }

        /// <summary>
        /// Gets the face preserving divide all command.
        /// </summary>
        public ICommand FacePreservingDivideAllCommand
        {
            get
            {
                if (_face_preserving_divide_all_command == null)
                {
                    _face_preserving_divide_all_command =
                        new FacePreservingPartitionExternalUIC(WorkspaceContext);
                }
                return _face_preserving_divide_all_command;
            }
        }

        /// <summary>
        /// Gets the show normal command.
        /// </summary>
        public ICommand ShowNormalCommand
        {
            get
            {
                if (_show_normal_command == null)
                {
                    _show_normal_command =
                        new ShowNormalUIC(WorkspaceContext);
                }
                return _show_normal_command;
            }
        }
        /// <summary>
        /// Gets the align polylines command.
        /// </summary>
        public ICommand AlignPolylinesCommand
        {
            get
            {
                if (_align_polylines_command == null)
                {
                    _align_polylines_command =
                        new AlignPolylinesUIC(WorkspaceContext);
                }
                return _align_polylines_command;
            }
        }

        /// <summary>
        /// Gets the applicable geometry node views.
        /// </summary>
        /// <param name="geometryNodes">The geometry nodes.</param>
        /// <param name="viewContext">The view context.</param>
        /// <returns></returns>
        public static List<GeometryNodeView> GetApplicableGeometryNodeViews(
            IEnumerable<GeometryNode> geometryNodes,
            CADProjectViewContext viewContext)
        {
            // Result order follows the input nodes; nodes with no entry in the view map are
            // skipped rather than causing an error.
            List<GeometryNodeView> views = new List<GeometryNodeView>();
            foreach (GeometryNode node in geometryNodes)
            {
                GeometryNodeView geom_view;
                // A node is kept only when it has a view and that view accepts a texture at the
                // current stage.
                if (viewContext.GeometryToViewedGeometry.TryGetValue(node, out geom_view) 
                    && geom_view.IsTextureApplicable(viewContext.CurrentStage))
                {
                    views.Add(geom_view);
                }
            }
            return views;
        }

        /// <summary>
        /// Gets the apply texture mapping command.
        /// </summary>
        /// <returns></returns>
        public ICommand ApplyTextureMappingCommand
        {
            get
            {
                if (_apply_texture_mapping_command == null)
                {
                    _apply_texture_mapping_command = new RelayCommand(
                        param => OnApplyTextureMapping(param),
                        p => CanApplyTextureMapping(p));
                }
                return _apply_texture_mapping_command;
            }
        }

        /// <summary>
        /// Determines whether this instance [can apply texture mapping] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this [can apply texture mapping] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool CanApplyTextureMapping(object parameter)
        {
            // The command is disabled when the active document has no CAD project view context.
            CADProjectViewContext viewCtx = WorkspaceContext.ActiveDocumentView?.ProjectViewContext as CADProjectViewContext;
            if (viewCtx == null) return false;

            // Keeps only GeometryNode items from the selection; the whole chain yields null when
            // any link is missing.
            var selected_nodes = viewCtx.CAD3DProject?.GeomGraph
                ?.GeometryDisplayControl?.SelectedGeometry
                ?.Where(iview => iview is GeometryNode)?.OfType<GeometryNode>();

            // Enabled only when at least one selected geometry node has a view that accepts a
            // texture at the current stage.
            return (selected_nodes != null && selected_nodes.Any() && GetApplicableGeometryNodeViews(selected_nodes, viewCtx).Any());
        }

        /// <summary>
        /// Called when [apply texture mapping].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public virtual void OnApplyTextureMapping(object parameter)
        {
            IUICommandWidget widget;
            ICAD3DProject proj;
            // Stops when the command parameter cannot be resolved to a sender widget and an active
            // 3D project.
            if (!GetCommandParameterSenderAndActiveObject(
                true,
                parameter,
                out widget,
                out proj)) return;

            OpenFileDialog dlg = new OpenFileDialog()
            {
                Filter = IMAGE_FILTERS,
            };
            // ShowDialog returns a nullable bool; both null and false are treated as a cancel.
            bool? result = dlg.ShowDialog();
            if (!result.GetValueOrDefault()) return;

            // The project used from here on is taken from the active document view's context.
            CADProjectViewContext projViewContext = (WorkspaceContext.ActiveDocumentView.ProjectViewContext as CADProjectViewContext);
            CAD3DProject proj_ = projViewContext.CAD3DProject;

            // Add texture to project
            TextureModel texture;
            string msg;
            // Importing adds the image to the project as a TextureModel; on failure the returned
            // message is shown and nothing else happens.
            if (!TextureCommandUtilty.OnImportTextureFromFile(dlg.FileName, proj_, out texture, out msg))
            {
                MessageBox.Show(msg);
                return;
            }

            bool add_preview_surface;
            // Chooses the target geometry and reports whether it comes from temporary preview
            // geometry, which decides the extra surface handling when the dialog closes.
            var applicable_views = GetApplicableViews(projViewContext, out add_preview_surface);
            if (!applicable_views.Any())
            {
                MessageBox.Show("No geometry has been selected to assign texture");
                return;
            }

            // Builds the per-node texture status; GetTexturePostProcessActions later looks entries
            // up by node UID, so every applicable node needs one.
            var nodes_texture_status = PrepareTextureStatus(applicable_views, projViewContext.CurrentStage,
                projViewContext.CAD3DProject);
            // Select is deferred, so the node sequence is read from applicable_views whenever it
            // is enumerated.
            var applicable_nodes = applicable_views.Select(v => v.GeometryNode);

            ApplyTextureAction preview_action = new ApplyTextureAction(
                projViewContext.CAD3DProject,
                projViewContext.CurrentStage,
                applicable_nodes, texture,
                nodes_texture_status);
            // The preview is applied directly, not through UndoRedoManager, so it is not on the
            // undo stack; the cancel path reverses it with Undo.
            preview_action.Do();

            ImageTextureTransformDialogBase view_model = new ImageTextureTransformDialogBase(dlg.FileName);
            // Runs each time the dialog asks for a preview refresh; the lambda captures the local
            // texture and status variables, so the Closing handler later sees the latest values.
            view_model.UpdatePreviewEvent += (sender, args) =>
            {
                // The image is re-imported only when the dialog's file name differs from the
                // previous one; scale changes alone keep the current texture.
                if (view_model.ImageFilename != view_model.OldImageFileName)
                {
                TextureModel texture_update;
                string msg_update;
                if (!TextureCommandUtilty.OnImportTextureFromFile(view_model.ImageFilename, proj_, out texture_update, out msg_update))
                {
                    MessageBox.Show(msg_update);
                    // If the new image fails to import, the handler returns before rescaling, and
                    // the preview keeps the previous texture.
                    return;
                }
                texture = texture_update;
                // Swapping DefinedTexture lets the same preview action show the new image without
                // a new action being built.
                preview_action.DefinedTexture = texture;
            }
            // Recomputes the status from the image and the two scale points picked in the dialog,
            // passing in the previous status.
            nodes_texture_status = GetUpdatedTextureStatusFromScalePoints(
                applicable_views,
                texture.Image,
                view_model.ImageScale1Pt,
                view_model.ImageScale2Pt,
                nodes_texture_status);

            // Applies the preview again so the viewport reflects the new image or scale.
            preview_action.Do();
            };

            // The window is modeless and owned by the main window; all commit or cancel work
            // happens in its Closing handler.
            ImageTextureTransformWindow texture_transform_dlg = new ImageTextureTransformWindow(Application.Current.MainWindow, view_model);
            texture_transform_dlg.Closing += (sender, args) =>
            {
                // A false ModelessResult means cancel: the preview is undone and, if temporary
                // preview geometry was the target, that preview is ended too.
                if (!texture_transform_dlg.ModelessResult)
                {
                    preview_action.Undo();
                    if (add_preview_surface)
                    {
                        proj_.GeomGraph.TemporaryGeom.EndPreview();
                    }
                    return;
                }

                // Show the texture warning if needed.
                string caption = Workspace.eWarningDialogCaptionAndTitles.CAD_IMAGE_WIZARD_TEXTURE.GetEnumFileLabel();
                // The informational warning appears unless its caption is stored as "do not show
                // again" with the value true.
                if (!Workspace.This.WarningDialogDoNotShowAgainDictionary.ContainsKey(caption) ||
                        !Workspace.This.WarningDialogDoNotShowAgainDictionary[caption])
                {
                    WarningDialog warning_dlg = new WarningDialog(
                        texture_transform_dlg, Workspace.eWarningDialogCaptionAndTitles.CAD_IMAGE_WIZARD_TEXTURE.GetDescription(),
                        System.Drawing.SystemIcons.Information);
                    warning_dlg.DialogIsAQuestion = false;
                    warning_dlg.ShowDialog();

                    // Stores the checkbox state each time the warning is shown, so ticking it
                    // suppresses the warning on later runs.
                    Workspace.This.WarningDialogDoNotShowAgainDictionary[caption] = warning_dlg.DoNotShowWarningCheck;
                }

                // The nodes need to be updated if a new surface has been added.
                if (add_preview_surface)
                {
                    // When the texture targeted temporary geometry, a real surface is created from
                    // the selected faces through the undo manager, so that step can be undone on
                    // its own.
                    var create_surface_action = new CreateSurfaceFromSelectedAction(proj_.GeomGraph, "Create surface from selected faces");
                    proj_.UndoRedoManager.DoAction(create_surface_action);

                    // The new surface nodes are taken from the AddPrimitiveGeomAction pre-actions
                    // of the create-surface action; null nodes are filtered out next.
                    var new_added_nodes = create_surface_action.PreActions.Where(a => a is AddPrimitiveGeomAction)
                        .OfType<AddPrimitiveGeomAction>().Select(a => a.NewNode);
                    applicable_views = GetApplicableViews(new_added_nodes.Where(s => s != null), projViewContext).ToList();
                    // The nodes and status are re-targeted only when the new nodes yield
                    // applicable views.
                    if (applicable_views.Any())
                    {
                        applicable_nodes = applicable_views.Select(v => v.GeometryNode);
                        nodes_texture_status = PrepareTextureStatus(applicable_views, projViewContext.CurrentStage,
                            projViewContext.CAD3DProject);
                    }

                    // End preview after actions are done
                    proj_.GeomGraph.TemporaryGeom.EndPreview();
                }

                // The status is recomputed once more from the dialog's final scale points for the
                // final set of views.
                nodes_texture_status = GetUpdatedTextureStatusFromScalePoints(
                    applicable_views,
                    texture.Image,
                    view_model.ImageScale1Pt,
                    view_model.ImageScale2Pt,
                    nodes_texture_status);

                // Create and do action of geometry to assign texture.
                List<UndoableAction> texture_post_process_actions;
                // The committed action is separate from the preview action and goes through
                // UndoRedoManager, so the user can undo it.
                var action = new ApplyTextureAction(
                    projViewContext.CAD3DProject,
                    projViewContext.CurrentStage,
                    applicable_nodes, texture,
                    nodes_texture_status);
                texture_post_process_actions = this.GetTexturePostProcessActions(
                    projViewContext.CAD3DProject,
                    projViewContext.CurrentStage,
                    texture, applicable_nodes, nodes_texture_status);

                // Post-process actions are attached only when the hook returned a non-empty list;
                // null means no hook is set.
                if ((texture_post_process_actions != null) && texture_post_process_actions.Any())
                {
                    action.PostActions.AddRange(texture_post_process_actions);
                }

                projViewContext.CAD3DProject.UndoRedoManager.DoAction(action);
            };
            // Show returns at once; the method ends while the dialog is still open.
            texture_transform_dlg.Show();

            return;
        }

        /// <summary>
        /// Applies the texture to the given geometry nodes.
        /// </summary>
        /// <param name="imageFilePath">The string of image file path is passed into the function.</param>
        /// <param name="nodes">The nodes of geometry are passed into the function.</param>
        public void ApplyTextureToNodes(string imageFilePath, IEnumerable<GeometryNode> nodes)
        {
            // Follows the same flow as OnApplyTextureMapping, but with caller-given nodes and no
            // temporary-surface handling; it returns quietly when the active view has no CAD
            // context.
            CADProjectViewContext projViewContext = (WorkspaceContext.ActiveDocumentView.ProjectViewContext as CADProjectViewContext);
            if (projViewContext == null) return;
            CAD3DProject proj_ = projViewContext.CAD3DProject;

            // Add texture to project
            TextureModel texture;
            string msg;
            if (!TextureCommandUtilty.OnImportTextureFromFile(imageFilePath, proj_, out texture, out msg))
            {
                MessageBox.Show(msg);
                return;
            }

            // ToList fixes the filtered views once, so the preview, the update handler and the
            // commit all use the same set.
            var applicable_views = GetApplicableViews(nodes,projViewContext).ToList();
            if (!applicable_views.Any())
            {
                MessageBox.Show("No applicable geometry to assign texture");
                return;
            }

            var nodes_texture_status = PrepareTextureStatus(applicable_views, projViewContext.CurrentStage,
                proj_);
            var applicable_nodes = applicable_views.Select(v => v.GeometryNode);

            ApplyTextureAction preview_action = new ApplyTextureAction(
                proj_,
                projViewContext.CurrentStage,
                applicable_nodes, texture,
                nodes_texture_status);
            preview_action.Do();

            ImageTextureTransformDialogBase view_model = new ImageTextureTransformDialogBase(imageFilePath);
            // Same refresh logic as in OnApplyTextureMapping: re-import when the file name
            // changes, rescale, then re-apply the preview.
            view_model.UpdatePreviewEvent += (sender, args) =>
            {
                if (view_model.ImageFilename != view_model.OldImageFileName)
                {
                TextureModel texture_update;
                string msg_update;
                if (!TextureCommandUtilty.OnImportTextureFromFile(view_model.ImageFilename, proj_, out texture_update, out msg_update))
                {
                    MessageBox.Show(msg_update);
                    return;
                }
                texture = texture_update;
                preview_action.DefinedTexture = texture;
            }
            nodes_texture_status = GetUpdatedTextureStatusFromScalePoints(
                applicable_views,
                texture.Image,
                view_model.ImageScale1Pt,
                view_model.ImageScale2Pt,
                nodes_texture_status);

            preview_action.Do();
            };

            ImageTextureTransformWindow texDlg = new ImageTextureTransformWindow(Application.Current.MainWindow, view_model);
            texDlg.Closing += (sender, args) =>
            {
                // On cancel only the preview is undone, since no temporary geometry is involved on
                // this path.
                if (!texDlg.ModelessResult)
                {
                    preview_action.Undo();
                    return;
                }

                string caption = Workspace.eWarningDialogCaptionAndTitles.CAD_IMAGE_WIZARD_TEXTURE.GetEnumFileLabel();
                if (!Workspace.This.WarningDialogDoNotShowAgainDictionary.ContainsKey(caption) ||
                        !Workspace.This.WarningDialogDoNotShowAgainDictionary[caption])
                {
                    WarningDialog generateDlg = new WarningDialog(
                        texDlg, Workspace.eWarningDialogCaptionAndTitles.CAD_IMAGE_WIZARD_TEXTURE.GetDescription(),
                        System.Drawing.SystemIcons.Information);
                    generateDlg.DialogIsAQuestion = false;
                    generateDlg.ShowDialog();

                    Workspace.This.WarningDialogDoNotShowAgainDictionary[caption] = generateDlg.DoNotShowWarningCheck;
                }

                // Final status comes from the last scale points before the committed action is
                // built.
                nodes_texture_status = GetUpdatedTextureStatusFromScalePoints(
                    applicable_views,
                    texture.Image,
                    view_model.ImageScale1Pt,
                    view_model.ImageScale2Pt,
                    nodes_texture_status);
                var action = new ApplyTextureAction(
                    proj_,
                    projViewContext.CurrentStage,
                    applicable_nodes, texture,
                    nodes_texture_status);
                List<UndoableAction> texture_post_process_actions = this.GetTexturePostProcessActions(
                    proj_,
                    projViewContext.CurrentStage,
                    texture, applicable_nodes, nodes_texture_status);


                if ((texture_post_process_actions != null) && texture_post_process_actions.Any())
                {
                    action.PostActions.AddRange(texture_post_process_actions);
                }

                // Committing through UndoRedoManager makes the texture assignment undoable.
                proj_.UndoRedoManager.DoAction(action);
            };
            texDlg.Show();

            return;
        }

        /// <summary>
        /// Gets the applicable views.
        /// </summary>
        /// <param name="viewContext">The view context.</param>
        /// <param name="addPreviewSurface">if set to <c>true</c> [add preview surface].</param>
        /// <returns></returns>
        private List<GeometryNodeView> GetApplicableViews(CADProjectViewContext viewContext, out bool addPreviewSurface)
        {
            // Default is false; it becomes true only when there is no selection and no applicable
            // special surface is found.
            addPreviewSurface = false;
            var outline_components = new List<GeometryNode>();
            CAD3DProject cadProject = viewContext.CAD3DProject;
            string error_report = string.Empty;

            IEnumerable<GeometryNode> nodes;
            var selected_iviews = cadProject?.GeomGraph?.GeometryDisplayControl?.SelectedNodes;
            bool has_selected_nodes = selected_iviews.Any();

            // A non-empty selection takes priority: only its GeometryNode items are used.
            if (has_selected_nodes)
            {
                nodes = cadProject?.GeomGraph?.GeometryDisplayControl?.SelectedNodes
                    .Where(n => n is GeometryNode).OfType<GeometryNode>();
            }
            else
            {
                // With no selection, the graph is asked for applicable geometry under the "Texture
                // Surface" label, and the results are collected into outline_components.
                cadProject.GeomGraph.GetApplicableSurfaceGeometryForSpecialSurfaces(cadProject, ref outline_components, "Texture Surface",
                    ref error_report);

                // If no such geometry exists, the temporary preview geometry pool is used instead,
                // and the caller is told to turn it into a real surface when the texture is
                // committed.
                addPreviewSurface = !outline_components.Any();

                nodes = !addPreviewSurface
                    ? outline_components
                    : cadProject.GeomGraph.TemporaryGeom.GeometryPool;
            }

            // An empty node set returns an empty list, which callers report as having no geometry
            // to texture.
            if (!nodes.Any())
                return new List<GeometryNodeView>();

            return GetApplicableViews(nodes, viewContext).ToList();
        }

        /// <summary>
        /// Gets the applicable views.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="viewContext">The view context.</param>
        /// <returns></returns>
        private static IEnumerable<GeometryNodeView> GetApplicableViews(IEnumerable<GeometryNode> nodes, CADProjectViewContext viewContext)
        {
            // Scans the project's node-to-view map and keeps views whose node is in the given set
            // and whose texture is applicable at the current stage. The result follows the map's
            // order, and because it is deferred, it is re-evaluated each time it is enumerated.
            var filtered = viewContext.GeometryToViewedGeometry.Where(
                n => nodes.Contains(n.Key)).Where(
                n => n.Value.IsTextureApplicable(viewContext.CurrentStage)).Select(p => p.Value);

            return filtered;
        }

        /// <summary>
        /// Gets any additional actions needing to run to handle any post processing needed when a texture is applied to a surface
        /// as this is stage-dependent.
        /// </summary>
        /// <param name="proj">The proj.</param>
        /// <param name="currentStage">The current stage.</param>
        /// <param name="texture">The texture.</param>
        /// <param name="applicableNodes">The applicable nodes.</param>
        /// <param name="nodeTextureStatus">The node texture status.</param>
        private List<UndoableAction> GetTexturePostProcessActions(CAD3DProject proj, Stage currentStage,
            TextureModel texture, IEnumerable<GeometryNode> applicableNodes,
            Dictionary<string, TextureStatus> nodeTextureStatus)
        {
            // Returns null when no post-process hook is set; callers check for null before adding
            // actions.
            if (_stagedTexturePostProcess == null)
            {
                return null;
            }

            var output = new List<UndoableAction>();
            // Builds one post-process action per node; each node's UID must be a key in
            // nodeTextureStatus, or the dictionary indexer throws KeyNotFoundException.
            foreach(var node in applicableNodes)
            {
                output.Add(_stagedTexturePostProcess.MakePostProcessAction(proj, currentStage, node, texture,
                    nodeTextureStatus[node.UID]));
            }
            return output;
        }
    }

}
