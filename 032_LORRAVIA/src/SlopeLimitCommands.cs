/*
 * Provides the commands that create and edit slope (search) limits in the CAD project: a
 * box-shaped limit area, limits built on volume entities, and limits built on surfaces. Each entry
 * point first moves project.ActiveOperation away from its idle value, then opens a box or
 * selection dialog. A closing handler on that dialog turns the user's choices into SlopeLimitData
 * and applies them through the project's UndoRedoManager as undoable actions. The handler then
 * resets ActiveOperation. For the area command this is a two-stage chain: the box dialog's Closing
 * handler opens the settings window, and that window's Closing handler commits the change.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using LORRAVIA.UserInterface;
using System;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Printing.Interop;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using LORRAVIA.ViewModel;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Command group built on CommandList and bound to a Workspace; all of its working members are
    /// static and take the project and workspace they act on as arguments.
    /// </summary>
    public class SlopeLimitCommands : CommandList
    {
        /// <summary>
        /// Values written to project.ActiveOperation while these commands run, plus the view mode
        /// that selects editing in SetSlopeLimitArea. The settings value is the same as its own
        /// name; the other three values drop the "Operation" suffix.
        /// </summary>
        public const string SlopeLimitSettingsOperation = "SlopeLimitSettingsOperation";
        public const string EditSlopeLimitAreaOperation = "EditSlopeLimitArea";
        public const string AddSlopeLimitBySurfaceOperation = "AddSlopeLimitBySurface";
        public const string EditSlopeLimitEntityOperation = "EditSlopeLimitEntity";
        public SlopeLimitCommands(Workspace ws) : base(ws) { }

        /// <summary>
        /// Opens the box dialog to create a new limit area, or to edit one when ViewMode is
        /// EditSlopeLimitAreaOperation and exactly one SlopeLimitAreaNode is selected. If the box
        /// is accepted, it opens slopeLimitWindow for the limit's settings and, when that is
        /// accepted too, applies an add or edit action. predefinedSlopeLimitTypes and
        /// validateSlopeLimit are optional and are passed through to the settings window.
        /// </summary>
        public static void SetSlopeLimitArea(CADDocumentViewModel view, Workspace WorkspaceContext, string ViewMode, ISlopeLimitWindow slopeLimitWindow, List<SlopeLimitData.SlopeLimitType> predefinedSlopeLimitTypes = null, IValidateSlopeLimit validateSlopeLimit = null)
        {
            Project project = view.Proj;
            ICAD3DProject cad_project = view.CADProj;
            var viewportLayout = view.CADProjectViewContext.ViewportLayout;
            var ViewContext = view.CADProjectViewContext;
            if (project != null
                && project.ActiveOperation == "Idle")
            {
                // The selection is captured once, up front. It decides edit versus create and, in
                // create mode, which surfaces seed the box.
                List<GeometryNode> initialEntities = cad_project.GeomGraph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().ToList();
                const string previewName = "Search Limit Volume Preview";
                // modelLayerData is never assigned and reaches BeginBoxResizing as null.
                PropertyData modelLayerData = null;
                Point3D initial_corner0 = null;
                Point3D initial_corner1 = null;
                Transformation initial_rotation = null;
                PrimitiveBoxParameters initial_params = new PrimitiveBoxParameters();

                project.ActiveOperation = "PrimitiveBox";
                bool is_edit = ViewMode == EditSlopeLimitAreaOperation;
                SlopeLimitAreaNode node = null;
                SlopeLimitData sldata = null;

                if (is_edit && initialEntities.Count() == 1 && initialEntities.First() is SlopeLimitAreaNode)
                {
                    node = initialEntities.First() as SlopeLimitAreaNode;
                    // sldata is the node's current property object. It is kept as the "before"
                    // state for EditSlopeLimitAction and is also what the settings window is
                    // initialized with.
                    sldata = node.current_property;
                    initial_corner0 = sldata.box_min;
                    initial_corner1 = sldata.box_max;
                    initial_rotation = sldata.Rotation;
                    // Copies the node's name into the data so the settings window starts from the
                    // name the node currently shows.
                    sldata.Name = node.Name;
                    initial_params = new PrimitiveBoxParameters(initial_corner0, initial_corner1, initial_rotation);
                    // Rebuilds the rotation angles from the stored Rotation, passing the first and
                    // third angles of the freshly built parameters as the extra inputs.
                    initial_params.Angles = BoxHelperCommands.GetRotationAngles(initial_params.Rotation, initial_params.Angles[0], initial_params.Angles[2]);
                }
                else
                {
                    is_edit = false;
                    List<GeometryNode> selectable_surfaces = ViewContext.CAD3DProject.GeomGraph.getLeaves().Where(n=>n.Role == CAD3DGraph.GEOLOGY_ROLE || n.Role == CAD3DGraph.EXCAVATION_ROLE).Cast<GeometryNode>().ToList();

                    if (initialEntities.Any())
                    {
                        selectable_surfaces = initialEntities;
                    }
                    // Grows a bounding box over all seed nodes. Nodes with no CleanEntity are
                    // skipped, and a missing BoxMin triggers one UpdateBoundingBox call before it
                    // is read.
                    foreach (var node_tmp in selectable_surfaces)
                    {
                        if (node_tmp != null && node_tmp.CleanEntity != null)
                        {
                            if (node_tmp.CleanEntity.BoxMin == null)
                            {
                                node_tmp.CleanEntity.UpdateBoundingBox(new devDept.Eyeshot.TraversalParams());
                            }
                            if (node_tmp.CleanEntity.BoxMin != null)
                            {
                                if (initial_corner0 == null)
                                {
                                    // The first corner found is copied, and later X, Y and Z
                                    // updates write into that copy.
                                    initial_corner0 = new Point3D(node_tmp.CleanEntity.BoxMin.X, node_tmp.CleanEntity.BoxMin.Y, node_tmp.CleanEntity.BoxMin.Z);
                                }
                                else
                                {
                                    initial_corner0.X = System.Math.Min(initial_corner0.X, node_tmp.CleanEntity.BoxMin.X);
                                    initial_corner0.Y = System.Math.Min(initial_corner0.Y, node_tmp.CleanEntity.BoxMin.Y);
                                    initial_corner0.Z = System.Math.Min(initial_corner0.Z, node_tmp.CleanEntity.BoxMin.Z);
                                }
                            }
                            if (node_tmp.CleanEntity.BoxMax != null)
                            {
                                if (initial_corner1 == null)
                                {
                                    initial_corner1 = new Point3D(node_tmp.CleanEntity.BoxMax.X, node_tmp.CleanEntity.BoxMax.Y, node_tmp.CleanEntity.BoxMax.Z);
                                }
                                else
                                {
                                    initial_corner1.X = System.Math.Max(initial_corner1.X, node_tmp.CleanEntity.BoxMax.X);
                                    initial_corner1.Y = System.Math.Max(initial_corner1.Y, node_tmp.CleanEntity.BoxMax.Y);
                                    initial_corner1.Z = System.Math.Max(initial_corner1.Z, node_tmp.CleanEntity.BoxMax.Z);
                                }
                            }
                        }
                    }
                    // When no seed had a bounding box, both corners come from a default
                    // PrimitiveBoxParameters.
                    if (initial_corner0 == null && initial_corner1 == null)
                    {
                        initial_corner0 = initial_params.Corner0;
                        initial_corner1 = initial_params.Corner1;
                    }
                    // Any corner still null falls back to the whole graph's bounding box with
                    // GlobalOffset subtracted, so the corners stay in the same offset-free frame
                    // as the dialog.
                    if (initial_corner0 == null)
                    {
                        initial_corner0 = cad_project.GeomGraph.BoxMin - cad_project.GeomGraph.GlobalOffset;
                    }
                    if (initial_corner1 == null)
                    {
                        initial_corner1 = cad_project.GeomGraph.BoxMax - cad_project.GeomGraph.GlobalOffset;
                    }
                    // When the graph holds any geometry node, the box is taken from the current
                    // viewport zoom instead, and the corners computed above are not used. They
                    // only shape the box when the graph has no geometry nodes. initial_rotation is
                    // still null at this point in create mode.
                    if (cad_project.GeomGraph.GeometryNodeEnumerator.Any())
                    {
                        initial_params = BoxHelperCommands.ZoomedBoxParameters(viewportLayout);
                    }
                    else
                    {
                        initial_params = new PrimitiveBoxParameters(initial_corner0, initial_corner1, initial_rotation);
                    }
                }
                // The dialog receives the global offset, the edit flag, mesh mode and the starting
                // box. Its result drives the Closing handler below.
                PrimitiveBoxWindow win = new PrimitiveBoxWindow(Application.Current.MainWindow, cad_project.GeomGraph.GlobalOffset, is_edit, meshMode: true, initial_params, project.GetApplicableRoles());

                win.Title = (is_edit ? "Edit" : "Create") + " Search Limit Area";
                // Help key for this dialog, defined as SEARCH_LIMIT_DIALOG further down.
                win.alternativeHelpString = SEARCH_LIMIT_DIALOG;
                // Starts the interactive preview named previewName with the starting rotation.
                // CloseBoxResizing in the Closing handler is its counterpart.
                BoxHelperCommands.BeginBoxResizing(win, modelLayerData, previewName, false, initial_params.Rotation);
                win.Closing += (object sender, System.ComponentModel.CancelEventArgs args) =>
                {
                    PrimitiveBoxParameters newParams;
                    // Runs on every close, accepted or not. It returns the final box entity and
                    // hands back the chosen corners and rotation through newParams. Both closing
                    // handlers below capture newParams, and only the create path uses final.
                    Entity final = BoxHelperCommands.CloseBoxResizing(win, win.Corner0, win.Corner1, out newParams);
                    // A cancelled box dialog returns ActiveOperation to "Idle" here; on accept, the
                    // reset to "Idle" happens inside the settings window's close handler.
                    if (win.ModelessResult)
                    {
                        project.ActiveOperation = SlopeLimitSettingsOperation;
                        var other_slopelimits = cad_project.GeomGraph.GeometryNodeEnumerator.Where(gn => gn.Role == CAD3DGraph.SLOPELIMIT_ROLE
                                                                                                       || gn.Role == CAD3DGraph.SLOPELIMITAREA_ROLE
                                                                                                       || gn.Role == CAD3DGraph.SLOPELIMITENTITY_ROLE
                                                                                                       || gn.Role == CAD3DGraph.SLOPELIMITNPSURFACE_ROLE
                                                                                                       || gn.Role == CAD3DGraph.SLOPELIMITZSURFACE_ROLE);
                        // Stays null when no validator is supplied, so the settings window then
                        // gets no validation callback.
                        Func<SlopeLimitData, SlopeLimitData, bool> validate = null;
                        if (validateSlopeLimit != null)
                        {
                            // The validator is given all existing limit nodes before its method is
                            // handed to the window, so that comparisons can be made against them.
                            validateSlopeLimit.SetExistingLimits(other_slopelimits.OfType<SlopeLimitGeometryNode>().ToList());
                            validate = validateSlopeLimit.ValidateSlopeLimit;
                        }

                        if (is_edit)
                        {
                            slopeLimitWindow.InitializeWindow(Application.Current.MainWindow, sldata, predefinedSlopeLimitTypes, validate);
                            var modeless_win = slopeLimitWindow as LORRAVIA.UserInterface.ModelessWindow;
                            if (modeless_win != null)
                            {
                                WorkspaceContext.AddModelessWindow(project, modeless_win);
                                modeless_win.Closing += (object sender_win, System.ComponentModel.CancelEventArgs cancelEventArgs) =>
                                {
                                    // On accept, the box geometry from newParams is written into
                                    // the new data. The old sldata and the new data are then
                                    // wrapped together so that undo can restore the previous
                                    // limit. A failed DoAction shows the action's log, and
                                    // ActiveOperation returns to "Idle" either way.
                                    if (modeless_win.ModelessResult)
                                    {
                                        var newData = slopeLimitWindow.GetSlopeLimitData();
                                        // The node is renamed directly, before the undoable action
                                        // runs.
                                        node.Name = newData.Name;
                                        newData.box_min = newParams.Corner0;
                                        newData.box_max = newParams.Corner1;
                                        newData.Rotation = newParams.Rotation;

                                        UndoableAction undoableAction = new EditSlopeLimitAction(project as IPropertyProject, node, sldata, newData);

                                        if (!project.UndoRedoManager.DoAction(undoableAction))
                                        {
                                            System.Windows.MessageBox.Show("Error editing search limit\n\n" + undoableAction.Log);
                                        }
                                    }
                                    project.ActiveOperation = "Idle";
                                };
                                modeless_win.Show();
                            }
                            else
                            {
                                project.ActiveOperation = "";
                            }
                        }
                        else
                        {
                            // Number of existing slope-limit nodes of all five roles. For example,
                            // two areas and one surface limit give 3.
                            int current_limit = other_slopelimits.ToList().Count;
                            slopeLimitWindow.InitializeWindow(Application.Current.MainWindow, current_limit, predefinedSlopeLimitTypes, validate);
                            var modeless_win = slopeLimitWindow as LORRAVIA.UserInterface.ModelessWindow;
                            if (modeless_win != null)
                            {
                                WorkspaceContext.AddModelessWindow(project, modeless_win);
                                modeless_win.Closing += (object sender_win, System.ComponentModel.CancelEventArgs cancelEventArgs) =>
                                {
                                    if (modeless_win.ModelessResult)
                                    {
                                        var newData = slopeLimitWindow.GetSlopeLimitData();

                                        // The box is meshed, and a clone is shifted by
                                        // GlobalOffset and regenerated. The action receives both
                                        // the shifted volume and the unshifted mesh. For example,
                                        // with an offset of (1000,2000,0), a corner at (5,5,5) in
                                        // the mesh is at (1005,2005,5) in the clone.
                                        Mesh meshed_final = Geometer.ConvertToMesh(final);
                                        Entity meshed_final_volume = (Entity)meshed_final.Clone();
                                        meshed_final_volume.Translate(cad_project.GeomGraph.GlobalOffset);
                                        meshed_final_volume.Regen(0);

                                        newData.box_min = newParams.Corner0;
                                        newData.box_max = newParams.Corner1;
                                        newData.Rotation = newParams.Rotation;

                                        // Adds a new node with the area role, named from the
                                        // settings data. A failure shows the action log.
                                        UndoableAction undoableAction = new AddSlopeLimitAreaAction(project as IPropertyProject, cad_project.GeomGraph, newData, newData.Name, meshed_final_volume, meshed_final, CAD3DGraph.SLOPELIMITAREA_ROLE);

                                        if (!project.UndoRedoManager.DoAction(undoableAction))
                                        {
                                            System.Windows.MessageBox.Show("Error transforming SSR area\n\n" + undoableAction.Log);
                                        }
                                    }
                                    project.ActiveOperation = "Idle";
                                };
                                modeless_win.Show();
                            }
                            else
                            {
                                project.ActiveOperation = "";
                            }
                        }
                    }
                    else
                    {
                        // Reached when the box dialog is cancelled. No settings window opens.
                        project.ActiveOperation = "Idle";
                    }
                };
            }
        }

        /// <summary>
        /// Command guard for adding by volume. It needs an active CAD3DProject in the "Idle"
        /// operation, and either some volume nodes in the graph or exactly one selected geometry
        /// that is a volume. No selected node may have a role in sUnsupportedRoles.
        /// </summary>
        public static bool CanAddSlopeLimitByVolume(object parameter)
        {
            CAD3DProject project;
            return GetCommandParameterActiveObject(true, parameter, out project)
                && project.ActiveOperation == "Idle"
                && (!project.GeomGraph.GeometryNodesVolumes.IsEmpty || (project.GeomGraph.GeometryDisplayControl.SelectedGeometry.Count == 1 && Geometer.IsVolume(project.GeomGraph.GeometryDisplayControl.SelectedGeometry?.First().Entity)))
                && IsAddableByRole(project.GeomGraph.GeometryDisplayControl.SelectedGeometry);
        }

        /// <summary>
        /// Roles that can never carry a slope limit. It is shared by the guard above and by the
        /// volume search in FindAndCreateVolumesFromSelected.
        /// </summary>
        static HashSet<string> sUnsupportedRoles = new HashSet<string>() { CAD3DGraph.BLOCK_MODEL };

        /// <summary>
        /// Returns false at the first selected node whose role is in sUnsupportedRoles. An empty
        /// selection gives true.
        /// </summary>
        private static bool IsAddableByRole(IReadOnlyCollection<IViewIndependentEntityWrapper> selectedGeometries)
        {
            foreach (var selected in selectedGeometries)
            {
                if (sUnsupportedRoles.Contains(selected.ViewIndependentNode.Role))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Help key shown by the limit-area box dialog.
        /// </summary>
        public const string SEARCH_LIMIT_DIALOG = "SearchLimitDialog";

        /// <summary>
        /// Previews every selected PrimitiveGeomNode outside the construction and excavation roles
        /// as a mesh. It then replaces entity_geometry with all volume leaves outside those roles
        /// and outside sUnsupportedRoles. If both collections are empty, it shows a message naming
        /// entity_name, resets ActiveOperation to "" and returns false.
        /// </summary>
        public static bool FindAndCreateVolumesFromSelected(CAD3DProject proj , ref List<GeometryNode> entity_geometry, string entity_name)
        {
            List<Mesh> volumes = new List<Mesh>();
            if (proj.GeomGraph.GeometryDisplayControl.SelectedGeometry.Any())
            {
                List<IViewIndependentEntityWrapper> selected_nodes = proj.GeomGraph.GeometryDisplayControl.SelectedGeometry.OfType<PrimitiveGeomNode>().Cast<IViewIndependentEntityWrapper>().ToList();
                for (int i = 0; i < selected_nodes.Count; i++)
                {
                    if (selected_nodes[i].ViewIndependentNode.Role != CAD3DGraph.CONSTRUCTION_ROLE &&
                        selected_nodes[i].ViewIndependentNode.Role != CAD3DGraph.EXCAVATION_ROLE)
                    {
                        volumes.Add(Geometer.ConvertToMesh(selected_nodes[i].Entity));
                    }
                }
                // The capacity of 1 only sizes the list's starting storage; it grows with volumes.
                List<Tuple<Entity, string, PropertyData, LabelModel>> closed_selected = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                for (int i = 0; i < volumes.Count; i++)
                {
                    // Labels are numbered by position in the meshed list. For a name "Slope
                    // Limit", the labels read "Preview: Slope Limit: 0", "Preview: Slope Limit: 1"
                    // and so on.
                    closed_selected.Add(new Tuple<Entity, string, PropertyData, LabelModel>(volumes[i], $"Preview: {entity_name}: {i.ToString()}", null, null));
                }
                proj.GeomGraph.TemporaryGeom.SetPreview(closed_selected, false, true, null, false, null);
            }

            // This runs whether or not anything was selected. Candidate volumes come from the
            // whole graph, not from the selection.
            entity_geometry = proj.GeomGraph.getVolumeLeaves()
                                     .Where(i => i.Role != CAD3DGraph.CONSTRUCTION_ROLE &&
                                                 i.Role != CAD3DGraph.EXCAVATION_ROLE &&
                                                 !sUnsupportedRoles.Contains(i.Role))
                                     .ToList();

            if (!entity_geometry.Any() && (volumes == null || !volumes.Any()))
            {
                System.Windows.MessageBox.Show($"Cannot create {entity_name} from selected surfaces/entities.");
                proj.ActiveOperation = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds slope limits on existing volume entities through a modal
        /// AddSlopeLimitByEntityWindow. Each chosen entity gets its own undoable action.
        /// </summary>
        public static void AddSlopeLimitByVolume(CAD3DProject proj , Workspace WorkspaceContext, List<SlopeLimitData.SlopeLimitType> predefinedSlopeLimitTypes = null, IValidateSlopeLimit validateSlopeLimit = null)
        {
            proj.ActiveOperation = AddSlopeLimitBySurfaceOperation;

            List<GeometryNode> entity_geometry = new List<GeometryNode>();
            // On failure, the helper has already shown the message and reset ActiveOperation, so
            // this method just stops.
            if (!FindAndCreateVolumesFromSelected(proj, ref entity_geometry, "Slope Limit"))
                return;
            var other_slopelimits = proj.GeomGraph.GeometryNodeEnumerator.Where(gn => gn.Role == CAD3DGraph.SLOPELIMIT_ROLE 
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITAREA_ROLE 
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITENTITY_ROLE
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITNPSURFACE_ROLE
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITZSURFACE_ROLE);
            // The count of existing limits across all five roles is passed to the window.
            int current_limit = other_slopelimits.ToList().Count;

            Func<SlopeLimitData, SlopeLimitData, bool> validate = null;
            if (validateSlopeLimit != null)
            {
                validateSlopeLimit.SetExistingLimits(other_slopelimits.OfType<SlopeLimitGeometryNode>().ToList());
                validate = validateSlopeLimit.ValidateSlopeLimit;
            }

            // The validator callback is attached through the Validate property, not through the
            // constructor.
            var slopeLimitWindow = new AddSlopeLimitByEntityWindow(Application.Current.MainWindow, entity_geometry, current_limit, predefinedSlopeLimitTypes) { Validate = validate };
            WorkspaceContext.AddModelessWindow(proj, slopeLimitWindow);
            slopeLimitWindow.Closing += (object sender, System.ComponentModel.CancelEventArgs args) =>
            {
                AddSlopeLimitByEntityWindow win = sender as AddSlopeLimitByEntityWindow;
                if (win.ModelessResult)
                {
                    // Pairs SelectedEntities[i] with SlopeLimitsData[i]. The window's two lists
                    // must therefore line up index by index, and each failed action shows its own
                    // message.
                    for (int i = 0; i < win.SelectedEntities.Count; i++)
                    {
                        // The selected entities are graph nodes, not temporary geometry, so the
                        // limit is built on them directly.
                        UndoableAction undoableAction = new AddSlopeLimitByEntityAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i], win.SelectedEntities[i], isParentTempGeometry: false);

                        if (!proj.UndoRedoManager.DoAction(undoableAction))
                        {
                            System.Windows.MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                        }
                    }
                }

                // Runs on accept and cancel alike. It removes the preview set by
                // FindAndCreateVolumesFromSelected, clears the selection and resets
                // ActiveOperation.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                proj.GeomGraph.GeometryDisplayControl.ClearSelection(sender);
                proj.ActiveOperation = "";
            };
            slopeLimitWindow.ShowDialog();
        }

        /// <summary>
        /// Builds slope limits on surfaces, from both graph surfaces and temporary preview
        /// surfaces. The kind of action is chosen from the shared settings view model when the
        /// window closes.
        /// </summary>
        public static void AddSlopeLimitBySurface(CAD3DProject proj , Workspace WorkspaceContext, IValidateSlopeLimit validateSlopeLimits = null)
        {
            proj.ActiveOperation = AddSlopeLimitBySurfaceOperation;
            List<GeometryNode> entity_geometry = new List<GeometryNode>();
            string err = string.Empty;
            // Fills entity_geometry with the surfaces that qualify and err with a reason. On
            // failure, only err is shown.
            if (!proj.GeomGraph.GetApplicableSurfaceGeometryForSpecialSurfaces(proj, ref entity_geometry, "Slope Limit", ref err))
            {
                System.Windows.MessageBox.Show(err);
                return;
            }
            var other_slopelimits = proj.GeomGraph.GeometryNodeEnumerator.Where(gn => gn.Role == CAD3DGraph.SLOPELIMIT_ROLE
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITAREA_ROLE
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITENTITY_ROLE
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITNPSURFACE_ROLE
                                                                                   || gn.Role == CAD3DGraph.SLOPELIMITZSURFACE_ROLE);
            int current_limit = other_slopelimits.ToList().Count;

            // Uses the temporary geometry pool itself when it has entries, and otherwise a new
            // empty list.
            List<PrimitiveGeomNode> temporarySurfaces = proj.GeomGraph.TemporaryGeom.GeometryPool.Any() ? proj.GeomGraph.TemporaryGeom.GeometryPool : new List<PrimitiveGeomNode>();
            Func<SlopeLimitData, SlopeLimitData, bool> validate = null;
            if (validateSlopeLimits != null)
            {
                validateSlopeLimits.SetExistingLimits(other_slopelimits.OfType<SlopeLimitGeometryNode>().ToList());
                validate = validateSlopeLimits.ValidateSlopeLimit;
            }

            // The starting data takes the default type (completely inside). The two numbers 0.0 and 100.00 and both flags are
            // passed as they stand.
            SlopeLimitData init_data = new SlopeLimitData("Slope Limit", SlopeLimitData.getSlopeLimitColor(SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE), SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE, 0.0, 100.00, false, false);
            // slViewModel is shared with the window's closing handler. Its plan_projection and
            // z_limits flags, read at close time, pick the action type for every surface in the
            // batch.
            SlopeLimitSurfaceViewModel slViewModel = new SlopeLimitSurfaceViewModel(init_data, edit_mode: false) { Validate = validate };
            var addSlopeLimitBySurfaceWindow = new AddSlopeLimitBySurfaceWindow(Application.Current.MainWindow, proj, entity_geometry, temporarySurfaces, current_limit, slViewModel);
            WorkspaceContext.AddModelessWindow(proj, addSlopeLimitBySurfaceWindow);
            addSlopeLimitBySurfaceWindow.Closing += (object sender, System.ComponentModel.CancelEventArgs args) =>
            {
                AddSlopeLimitBySurfaceWindow win = sender as AddSlopeLimitBySurfaceWindow;
                if (win.ModelessResult)
                {
                    for (int i = 0; i < win.userControlViewModel.SelectedSurfaces.Count; i++)
                    {
                        // Action choice: plan_projection with z_limits gives the Z-limit surface
                        // action, plan_projection alone gives the surface action, and no
                        // plan_projection gives the non-projection action whatever z_limits holds.
                        if (slViewModel.sld.plan_projection)
                        {
                            if (slViewModel.sld.z_limits)
                            {
                                UndoableAction undoableAction = new AddSlopeLimitByZLimitSurfaceAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i], win.userControlViewModel.SelectedSurfaces[i], isParentTempGeometry: false);

                                if (!proj.UndoRedoManager.DoAction(undoableAction))
                                {
                                    MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                                }
                            }
                            else
                            {
                                UndoableAction undoableAction = new AddSlopeLimitBySurfaceAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i], win.userControlViewModel.SelectedSurfaces[i], isParentTempGeometry: false);

                                if (!proj.UndoRedoManager.DoAction(undoableAction))
                                {
                                    MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                                }
                            }
                        }
                        else
                        {
                            UndoableAction undoableAction = new AddSlopeLimitByNonProjectionSurfaceAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i], win.userControlViewModel.SelectedSurfaces[i], isParentTempGeometry: false);

                            if (!proj.UndoRedoManager.DoAction(undoableAction))
                            {
                                MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                            }
                        }
                    }
                    // Temporary surfaces take their data after the graph surfaces in
                    // SlopeLimitsData. For example, with 2 graph surfaces, temporary surface 0
                    // uses index 2 and temporary surface 2 uses index 4. They are also flagged
                    // isParentTempGeometry: true.
                    for (int i = 0; i < win.userControlViewModel.SelectedTempSurfaces.Count; i++)
                    {
                        if (slViewModel.sld.plan_projection)
                        {
                            if (slViewModel.sld.z_limits)
                            {
                                UndoableAction undoableAction = new AddSlopeLimitByZLimitSurfaceAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i + win.userControlViewModel.SelectedSurfaces.Count], win.userControlViewModel.SelectedTempSurfaces[i], isParentTempGeometry: true);

                                if (!proj.UndoRedoManager.DoAction(undoableAction))
                                {
                                    MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                                }
                            }
                            else
                            {
                                UndoableAction undoableAction = new AddSlopeLimitBySurfaceAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i + win.userControlViewModel.SelectedSurfaces.Count], win.userControlViewModel.SelectedTempSurfaces[i], isParentTempGeometry: true);

                                if (!proj.UndoRedoManager.DoAction(undoableAction))
                                {
                                    MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                                }
                            }
                        }
                        else
                        {
                            UndoableAction undoableAction = new AddSlopeLimitByNonProjectionSurfaceAction(proj as IPropertyProject, proj.GeomGraph, win.SlopeLimitsData[i + win.userControlViewModel.SelectedSurfaces.Count], win.userControlViewModel.SelectedTempSurfaces[i], isParentTempGeometry: true);

                            if (!proj.UndoRedoManager.DoAction(undoableAction))
                            {
                                MessageBox.Show("Error creating search limit\n\n" + undoableAction.Log);
                            }
                        }
                    }
                }

                // Runs on accept and cancel alike: it ends the preview, clears the selection and
                // resets ActiveOperation to "".
                proj.GeomGraph.TemporaryGeom.EndPreview();
                proj.GeomGraph.GeometryDisplayControl.ClearSelection(sender);
                proj.ActiveOperation = "";
            };
            // ShowDialog blocks until the window closes, so the Closing handler above has run by
            // the time this call returns.
            addSlopeLimitBySurfaceWindow.ShowDialog();
        }
    }
}
