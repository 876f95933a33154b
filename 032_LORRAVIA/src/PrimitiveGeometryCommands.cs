/*
 * Builds the commands that create or edit parametric primitives (box, cylinder, cone, sphere,
 * torus, spring, plane, ellipsoid) in a CAD project's geometry graph. It also builds two commands
 * that derive surfaces or polylines from the current selection. Each primitive command can run
 * only while the project's ActiveOperation equals "Idle". Running it sets ActiveOperation to the
 * primitive's operation name, builds a parameter window, and drives a live preview through the
 * graph's TemporaryGeom. On close, a handler reads the window and, when ModelessResult is true,
 * submits an AddPrimitiveGeomAction or EditPrimitiveGeomAction to the project's UndoRedoManager.
 * Dialog settings persist per operation name in the project's DialogStates table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using System.Collections;
using devDept.Geometry;
using System.Windows;
using LORRAVIA.UserInterface;
using System.Data;
using LORRAVIA.ViewModel;
using devDept.Eyeshot;
using Environment = System.Environment;
using DevExpress.Xpf.Docking;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Holds one set of primitive-geometry commands for a Workspace, which is handed to the
    /// UICommandList base. Most commands are RelayCommands that wrap a private On/Can method pair.
    /// The plane and selection-based commands are nested UIC classes that carry their own Execute
    /// and CanExecute.
    /// </summary>
    public class PrimitiveGeometryCommands : UICommandList
    {
        /// <summary>
        /// These operation names are written to Project.ActiveOperation while a dialog is open.
        /// They also key the DialogStates lookups, so changing a value stops the code finding
        /// settings stored under the old string.
        /// </summary>
        public const string PRIMITIVE_BOX_OP = "PrimitiveBox";
        public const string PRIMITIVE_PLANE_OP = "PrimitivePlane";
        /// <summary>
        /// View-mode string that switches the box, sphere, plane and ellipsoid commands from
        /// creating a new primitive to editing the graph's active PrimitiveGeomNode. Any other view
        /// mode is passed to GetInitialGeometryRole and creates a new node.
        /// </summary>
        public const string EDIT_GEOMETRY_VIEW_MODE = "EditGeometry";
        public const string PRIMITIVE_SPHERE_OP = "PrimitiveSphere";
        public const string PRIMITIVE_ELLIPSOID_OP = "PrimitiveEllipsoid";
        public const string SCALE_BUTTON_TEXT =  "Scaling (M)";
        public const string TRANSLATE_BUTTON_TEXT =  "Translating (M)";

        #region fields

        /// <summary>
        /// Each command field starts null and is filled the first time its property is read. Every
        /// later read returns that same object, so all bindings to one property share a single
        /// command and its CanExecute state.
        /// </summary>
        RelayCommand _primitiveBoxCommand;
        RelayCommand _primitiveCylinderCommand;
        RelayCommand _primitiveConeCommand;
        RelayCommand _primitiveSphereCommand;
        RelayCommand _primitiveTorusCommand;
        RelayCommand _primitiveSpringCommand;
        UICommand _primitivePlaneCommand;
        RelayCommand _setPrimitivePlaneByFaceCommand;
        RelayCommand _setPrimitivePlaneOriginCommand;
        RelayCommand _primitiveEllipsoidCommand;

        UICommand _create_surface_from_selected_command;
        UICommand _create_polyline_from_selected_command;

        #endregion fields

        #region constructors

        public PrimitiveGeometryCommands(Workspace ws) : base(ws) { }
        #endregion constructors

        #region properties

        /// <summary>
        /// The command is built lazily: execution goes to OnPrimitiveBox, and enablement goes to
        /// CanPrimitiveBox.
        /// </summary>
        public ICommand PrimitiveBoxCommand
        {
            get
            {
                if (_primitiveBoxCommand == null)
                    _primitiveBoxCommand = new RelayCommand(
                        p => OnPrimitiveBox(p),
                        p => CanPrimitiveBox(p));
                return _primitiveBoxCommand;
            }
        }

        /// <summary>
        /// The parameter must resolve to a CADDocumentViewModel, or the command stays disabled.
        /// When it does, the command is enabled only while that view model's project has
        /// ActiveOperation exactly equal to "Idle". Any other string disables it, including the
        /// operation names this class writes.
        /// </summary>
        private bool CanPrimitiveBox(object parameter)
        {
            bool result = false;

            CADDocumentViewModel viewModel;
            if(CommandList.GetCommandParameterActiveObject(true, parameter, out viewModel))
                result = viewModel.Proj.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Opens the box dialog, either on the active PrimitiveGeomNode in edit mode or on fresh
        /// parameters. BoxHelperCommands drives an interactive resize preview. Unlike the other
        /// primitives, the result is read in the window's Closing event, where CloseBoxResizing
        /// returns both the final box entity and its parameters.
        /// </summary>
        private void OnPrimitiveBox(object parameter)
        {
            string viewMode;
            CADDocumentViewModel viewModel;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out viewModel);

            var geom_graph = viewModel.CADProj.GeomGraph;
            var proj = viewModel.Proj;

            // Writing a non-"Idle" value here makes CanPrimitiveBox and the other Idle checks in
            // this class report false while the box dialog is in use.
            proj.ActiveOperation = LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_BOX_OP;

            Render.BaseViewportLayout vl = viewModel.CADProjectViewContext.ViewportLayout;

            PrimitiveBoxParameters Params = null;
            PrimitiveBoxWindow win = null;
            Hashtable dialogState = null;
            PropertyData tempMat = null;
            
            string initRole = "";
            // Placeholder node that gives GetApplicableRoles a PrimitiveGeomNode to work with in
            // create mode. The edit branch replaces it with the graph's active node, and that node
            // is then edited on confirm.
            PrimitiveGeomNode node = new PrimitiveGeomNode("temp", "temp", null, null, geom_graph);

            // Settings from an earlier box dialog are fetched here, but they are applied further
            // down only when creating a box.
            if (proj != null && proj.DialogStates.ContainsKey(PRIMITIVE_BOX_OP))
                dialogState = proj.DialogStates[PRIMITIVE_BOX_OP];

            if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
            {
                
                // Edit mode requires the active node to be a PrimitiveGeomNode whose parameters
                // are PrimitiveBoxParameters. The window receives a new parameter object built
                // from the node's, and the node's own parameters are later passed to the edit
                // action as the previous values.
                node = geom_graph.GeometryDisplayControl.ActiveNode as PrimitiveGeomNode;
                Params = new PrimitiveBoxParameters(node.GeometryPrimitiveParameters as PrimitiveBoxParameters);
                win = new PrimitiveBoxWindow(
                    System.Windows.Application.Current.MainWindow,
                    geom_graph.GlobalOffset,
                    true,
                    false,
                    Params,
                    geom_graph.GetApplicableRoles(node));
                win.ComboRole = node.Role;

            }
            else
            {
                // A graph with no geometry nodes gets default PrimitiveBoxParameters. Otherwise
                // the starting box comes from ZoomedBoxParameters, which is given the current
                // viewport layout.
                initRole = geom_graph.GetInitialGeometryRole(viewMode);
                if ((!geom_graph.GeometryNodeEnumerator.Any()))
                    Params = new PrimitiveBoxParameters();
                else
                    Params = BoxHelperCommands.ZoomedBoxParameters(vl);

                win = new PrimitiveBoxWindow(
                    System.Windows.Application.Current.MainWindow,
                    geom_graph.GlobalOffset,
                    false,
                    false,
                    Params,
                    geom_graph.GetApplicableRoles(node));
                win.ComboRole = initRole;
            }

            // Saved state is reapplied only when creating, so an edit starts from the node's
            // parameters rather than from the last dialog's values.
            if (dialogState != null && viewMode != LORRAVIA.PrimitiveGeometryCommands.EDIT_GEOMETRY_VIEW_MODE)
                win.LoadDialogState(dialogState);

            // Starts the resize preview named "Box Preview" with the initial rotation from Params.
            // tempMat is null at this point, so no material is handed over.
            BoxHelperCommands.BeginBoxResizing(win, tempMat, "Box Preview", true, Params.Rotation);
            win.Closing += (sender, args) =>
            {
                // CloseBoxResizing runs on every close, whether confirmed or cancelled, before
                // ModelessResult is examined. Its return value is the box entity, and its out
                // parameter holds the parameters stored by the action.
                var temptBox = BoxHelperCommands.CloseBoxResizing(win, win.Corner0, win.Corner1, out var boxParams);
                if (win.ModelessResult)
                {
                    UndoableAction action = null;
                    if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
                    {
                        // The edited node receives a mesh converted from the box entity by
                        // Geometer.ConvertToMesh. The add path below passes the box entity itself.
                        // The edit action is given both the new mesh and parameters and the node's
                        // current CleanEntity and parameters.
                        var tempMesh = Geometer.ConvertToMesh(temptBox, null);
                        action = new EditPrimitiveGeomAction(
                            node,
                            tempMesh,
                            node.CleanEntity,
                            boxParams,
                            node.GeometryPrimitiveParameters);

                        // The chosen role is written to the node, and scale factors are
                        // recomputed, directly and ahead of DoAction rather than inside the
                        // action.
                        node.Role = win.ComboRole;
                        geom_graph.computeScaleFactors(true);
                    }
                    else
                        action = new AddPrimitiveGeomAction(geom_graph, "Box", null, temptBox, win.ComboRole, boxParams);

                    // DoAction returns false when the action fails. The action's Log text is then
                    // appended to the message shown to the user.
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error creating box.\n\n" + action.Log);
                    }
                }
            };

            
        }

        /// <summary>
        /// Lazily built RelayCommand whose enablement and execution come from CanPrimitiveCylinder
        /// and OnPrimitiveCylinder.
        /// </summary>
        public ICommand PrimitiveCylinderCommand
        {
            get
            {
                if (_primitiveCylinderCommand == null)
                    _primitiveCylinderCommand = new RelayCommand(
                        p => OnPrimitiveCylinder(p),
                        p => CanPrimitiveCylinder(p));
                return _primitiveCylinderCommand;
            }
        }

        /// <summary>
        /// Resolves the parameter directly to a Project, not to a view model. The command is
        /// enabled only while that project's ActiveOperation is "Idle".
        /// </summary>
        private bool CanPrimitiveCylinder(object parameter)
        {
            bool result = false;

            Project project;
            if (CommandList.GetCommandParameterActiveObject(true, parameter, out project))
                result = project.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Cylinder creation only. The window is seeded from saved DialogStates or from default
        /// PrimitiveCylinderParameters and registered as a modeless window of the project. An
        /// immediate preview is shown and rebuilt on each DataChanged. On a confirmed close, the
        /// window's values are copied into Params and the cylinder is added through the undo/redo
        /// manager.
        /// </summary>
        private void OnPrimitiveCylinder(object parameter)
        {
            Project proj;
            string viewMode;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out proj);

            // Requires the project to implement ICAD3DProject so that its geometry graph can be
            // reached.
            var geom_graph = (proj as ICAD3DProject).GeomGraph;
            // Default role for the current view mode. It fills the role combo box and is replaced
            // by the user's selection when the dialog is confirmed.
            string geomRole = geom_graph.GetInitialGeometryRole(viewMode);

            proj.ActiveOperation = "PrimitiveCylinder";

            Hashtable dialogState = null;
            if (proj != null && proj.DialogStates.ContainsKey("PrimitiveCylinder"))
                dialogState = proj.DialogStates["PrimitiveCylinder"];

            PrimitiveCylinderParameters Params = new PrimitiveCylinderParameters();

            PrimitiveCylinderWindow win = new PrimitiveCylinderWindow(
                Application.Current.MainWindow,
                geom_graph.GlobalOffset,
                proj.GetApplicableRoles(),
                false);
            WorkspaceContext.AddModelessWindow(proj, win);

            // Without saved state, the window starts from the PrimitiveCylinderParameters
            // defaults. Params keeps those defaults until the Closed handler overwrites them.
            if (dialogState != null)
                win.LoadDialogState(dialogState);
            else
            {
                win.Axis0 = Params.Axis0;
                win.Axis1 = Params.Axis1;
                win.Radius = Params.Radius;
                win.Slices = Params.Slices;
            }

            win.ComboRole = geomRole;

            if (true)
            {
                string tempName = "Cylinder Preview";
                PropertyData tempMat = null;

                List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                // The first preview uses whatever the window now holds and passes true as
                // SetPreview's second argument. Every DataChanged update passes false instead.
                Mesh newEntity = Mesh.CreateCylinder(win.Radius, win.Axis0, win.Axis1, win.Slices);
                newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));

                geom_graph.TemporaryGeom.SetPreview(newPreview, true);
            }

            win.DataChanged += (sender, args) =>
            {
                
                if (true)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                    string tempName = "Cylinder Preview";
                    PropertyData tempMat = null;

                    Point3D axis0 = win.Axis0;
                    Point3D axis1 = win.Axis1;
                    double radius = win.Radius;
                    int slices = win.Slices;

                    // A cylinder mesh is built only for a positive radius, at least 3 slices and
                    // two distinct axis points. Otherwise an empty list is passed to SetPreview.
                    // Example: radius 1 with slices 2 fails 2 < slices, so no mesh is added.
                    if (0.0 < radius && 2 < slices && 0.0 < Point3D.DistanceSquared(axis0, axis1))
                    {
                        Mesh newEntity = Mesh.CreateCylinder(radius, axis0, axis1, slices);
                        newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));
                    }
                    geom_graph.TemporaryGeom.SetPreview(newPreview, false);
                }
            };

            win.Closed += (sender, args) =>
            {
                // The preview ends before ModelessResult is examined, so both confirm and cancel
                // remove it.
                geom_graph.TemporaryGeom.EndPreview();
                if (win.ModelessResult)
                {
                    Params.Axis0 = win.Axis0;
                    Params.Axis1 = win.Axis1;
                    Params.Radius = win.Radius;
                    Params.Slices = win.Slices;
                    geomRole = win.ComboRole;

                    // Only a confirmed dialog saves its state, so the next cylinder dialog reopens
                    // with these values.
                    proj.DialogStates["PrimitiveCylinder"] = win.SaveDialogState();

                    Mesh tempCylinder = null;
                    // This is the same validity rule as the preview. When it fails, tempCylinder
                    // stays null and is still passed to AddPrimitiveGeomAction, which decides the
                    // outcome.
                    if (0.0 < Params.Radius && 2 < Params.Slices && 0.0 < Point3D.DistanceSquared(Params.Axis0, Params.Axis1))
                    {
                        tempCylinder = Mesh.CreateCylinder(Params.Radius, Params.Axis0, Params.Axis1, Params.Slices);
                    }

                    UndoableAction action = new AddPrimitiveGeomAction(geom_graph, "Cylinder", null, tempCylinder, geomRole, Params);
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error creating cylinder.\n\n" + action.Log);
                    }
                }
                // ActiveOperation is set to an empty string after both confirm and cancel.
                proj.ActiveOperation = "";
            };
            
            win.Show();
        }

        /// <summary>
        /// Lazily built RelayCommand for the cone dialog, backed by CanPrimitiveCone and
        /// OnPrimitiveCone.
        /// </summary>
        public ICommand PrimitiveConeCommand
        {
            get
            {
                if (_primitiveConeCommand == null)
                    _primitiveConeCommand = new RelayCommand(
                        p => OnPrimitiveCone(p),
                        p => CanPrimitiveCone(p));
                return _primitiveConeCommand;
            }
        }

        /// <summary>
        /// Same enablement rule as the cylinder: a Project must be resolved, and its
        /// ActiveOperation must be "Idle".
        /// </summary>
        private bool CanPrimitiveCone(object parameter)
        {
            bool result = false;

            Project project;
            if (CommandList.GetCommandParameterActiveObject(true, parameter, out project))
                result = project.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Follows the cylinder flow, with separate bottom and top radii instead of one radius.
        /// Saved state is loaded when present and saved on a confirmed close under "PrimitiveCone".
        /// </summary>
        private void OnPrimitiveCone(object parameter)
        {
            Project proj;
            string viewMode;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out proj);

            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            string geomRole = geom_graph.GetInitialGeometryRole(viewMode);

            proj.ActiveOperation = "PrimitiveCone";

            Hashtable dialogState = null;
            if (proj.DialogStates.ContainsKey("PrimitiveCone"))
                dialogState = proj.DialogStates["PrimitiveCone"];

            PrimitiveConeParameters Params = new PrimitiveConeParameters();

            PrimitiveConeWindow win = new PrimitiveConeWindow(
                Application.Current.MainWindow,
                geom_graph.GlobalOffset,
                proj.GetApplicableRoles(),
                false);
            WorkspaceContext.AddModelessWindow(proj, win);

            if (dialogState != null)
                win.LoadDialogState(dialogState);
            else
            {
                win.Axis0 = Params.Axis0;
                win.Axis1 = Params.Axis1;
                win.TopRadius = Params.TopRadius;
                win.BottomRadius = Params.BottomRadius;
                win.Slices = Params.Slices;
            }

            win.ComboRole = geomRole;

            if (true)
            {
                string tempName = "Cone Preview";
                PropertyData tempMat = null;

                List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                // Mesh.CreateCone takes the bottom radius before the top radius, which is the
                // reverse of the order the window fields are filled in above.
                Mesh newEntity = Mesh.CreateCone(win.BottomRadius, win.TopRadius, win.Axis0, win.Axis1, win.Slices);
                newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));

                geom_graph.TemporaryGeom.SetPreview(newPreview, true);
            }

            win.DataChanged += (sender, args) =>
            {
                
                if (true)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                    string tempName = "Cone Preview";
                    PropertyData tempMat = null;

                    Point3D axis0 = win.Axis0;
                    Point3D axis1 = win.Axis1;
                    double bottomRadius = win.BottomRadius;
                    double topRadius = win.TopRadius;
                    int slices = win.Slices;

                    // Because && binds tighter than ||, a cone is accepted when neither radius is
                    // negative and at least one is positive. Example: top 0 and bottom 2 fail the
                    // first clause (0 < 0) but pass the second (0 <= 0 and 0 < 2), which gives a
                    // pointed cone. Top 0 and bottom 0 fail both clauses, so the preview list
                    // stays empty. The slice and axis checks come after the radius check.
                    if (0.0 < topRadius && 0.0 <= bottomRadius || 0.0 <= topRadius && 0.0 < bottomRadius)
                    {
                        if (2 < slices && 0.0 < Point3D.DistanceSquared(axis0, axis1))
                        {
                            Mesh newEntity = Mesh.CreateCone(bottomRadius, topRadius, axis0, axis1, slices);
                            newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));
                        }
                    }
                    geom_graph.TemporaryGeom.SetPreview(newPreview, false);
                }
            };

            win.Closed += (sender, args) =>
            {
                geom_graph.TemporaryGeom.EndPreview();
                // Ends the preview first, then copies the window values into Params only when the
                // dialog was confirmed.
                if (win.ModelessResult)
                {
                    Params.Axis0 = win.Axis0;
                    Params.Axis1 = win.Axis1;
                    Params.BottomRadius = win.BottomRadius;
                    Params.TopRadius = win.TopRadius;
                    Params.Slices = win.Slices;
                    geomRole = win.ComboRole;

                    proj.DialogStates["PrimitiveCone"] = win.SaveDialogState();

                    Mesh tempMesh = null;
                    // The radius, slice and axis rules match the preview exactly. If any of them
                    // fails, tempMesh is null when the action is built.
                    if (0.0 < Params.TopRadius && 0.0 <= Params.BottomRadius || 0.0 <= Params.TopRadius && 0.0 < Params.BottomRadius)
                    {
                        if (2 < Params.Slices && 0.0 < Point3D.DistanceSquared(Params.Axis0, Params.Axis1))
                        {
                            tempMesh = Mesh.CreateCone(Params.BottomRadius, Params.TopRadius, Params.Axis0, Params.Axis1, Params.Slices);
                        }
                    }

                    UndoableAction action = new AddPrimitiveGeomAction(geom_graph, "Cone", null, tempMesh, geomRole, Params);
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error creating cone.\n\n" + action.Log);
                    }
                }
                // Resets ActiveOperation to an empty string on both outcomes.
                proj.ActiveOperation = "";
            };

            win.Show();
        }

        /// <summary>
        /// Lazily built RelayCommand for the sphere dialog, backed by CanPrimitiveSphere and
        /// OnPrimitiveSphere.
        /// </summary>
        public ICommand PrimitiveSphereCommand
        {
            get
            {
                if (_primitiveSphereCommand == null)
                    _primitiveSphereCommand = new RelayCommand(
                        p => OnPrimitiveSphere(p),
                        p => CanPrimitiveSphere(p));
                return _primitiveSphereCommand;
            }
        }

        /// <summary>
        /// Resolves a CADDocumentViewModel and enables the command only while its project's
        /// ActiveOperation is "Idle".
        /// </summary>
        private bool CanPrimitiveSphere(object parameter)
        {
            bool result = false;

            CADDocumentViewModel viewModel;
            if(CommandList.GetCommandParameterActiveObject(true, parameter, out viewModel))
                result = viewModel.Proj.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Creates or edits a sphere with an on-screen dragging controller. Besides the dialog, it
        /// shows the view model's SphereDraggingCtrl and hooks viewport key and manipulator drag
        /// events, the Done/Cancel menu handlers and a keyboard manipulator. The Closed handler
        /// removes all of these again. The mesh lives in win.Sphere, and the previews and the final
        /// action use clones of it.
        /// </summary>
        private void OnPrimitiveSphere(object parameter)
        {
            string viewMode;
            CADDocumentViewModel viewModel;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out viewModel);

            var proj = viewModel.Proj;
            var vl = viewModel.CADProjectViewContext.ViewportLayout;

            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            string geomRole = geom_graph.GetInitialGeometryRole(viewMode);
            
            var node = new PrimitiveGeomNode("temp", "temp", null, null, geom_graph);
            
            proj.ActiveOperation = LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_SPHERE_OP;

            PrimitiveSphereParameters Params;
            PrimitiveSphereWindow win;

            Hashtable dialogState = null;
            if (proj.DialogStates.ContainsKey(LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_SPHERE_OP))
                dialogState = proj.DialogStates[LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_SPHERE_OP];

            if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
            {
                node = geom_graph.GeometryDisplayControl.ActiveNode as PrimitiveGeomNode;
                // Edit mode requires the active node to be a PrimitiveGeomNode with
                // PrimitiveSphereParameters. The window works on a new parameter object built from
                // them.
                Params = new PrimitiveSphereParameters(node.GeometryPrimitiveParameters as PrimitiveSphereParameters);
                win = new PrimitiveSphereWindow(
                    Application.Current.MainWindow,
                    geom_graph.GlobalOffset,
                    proj.GetApplicableRoles(),
                    true);
                win.ComboRole = node.Role;
            }
            else
            {
                // New spheres start from SphereHelperCommands.InitialParameters, which is given
                // the viewport layout and the graph.
                Params = LORRAVIA.ViewModel.SphereHelperCommands.InitialParameters(vl, geom_graph);

                win = new PrimitiveSphereWindow(
                    Application.Current.MainWindow,
                    geom_graph.GlobalOffset,
                    proj.GetApplicableRoles(),
                    false);
                win.ComboRole = geomRole;
            }

            WorkspaceContext.AddModelessWindow(proj, win);

            // The window is filled from Params in both modes. CreateSphere then builds win.Sphere
            // from the centre and radius. The centre is converted from Params' Vector3D into a
            // Point3D for the window.
            win.Center = new Point3D(Params.Center.X, Params.Center.Y, Params.Center.Z);
            win.Radius = Params.Radius;
            win.Slices = Params.Slices;
            win.Stacks = Params.Stacks;
            win.Method = Params.Method;
            win.Shape = Params.Shape;
            win.Recursion = Params.Recursion;
            win.Clockwise = Params.Clockwise;
            win.Sphere = SphereHelperCommands.CreateSphere(win, win.Center, win.Radius);

            Spherecalc calc = new Spherecalc();

            string tempName = "Sphere Preview";
            PropertyData tempMat = null;

            var sdc = viewModel.SphereDraggingCtrl;

            // The controller is reset to this viewport and shown at the sphere's centre and
            // radius. This first call passes true as its last argument, and the controller is then
            // centred.
            sdc.Reset(vl);
            sdc.Show(win.Center, win.Radius, win.Sphere, true);
            sdc.Center();

			// Each hook added from here down to the Done/Cancel menu handlers has a matching
			// removal in the Closed handler. A new hook added here needs its removal there too, or
			// it stays attached to the shared viewport after the dialog closes.
			vl.KeyDown += win.OnKeyPressed;

			vl.ObjectManipulator.MouseDrag += LORRAVIA.ViewModel.SphereHelperCommands.OnDrag;
			vl.ObjectManipulator.MouseUp += LORRAVIA.ViewModel.SphereHelperCommands.OnUp;
			vl.CursorLabel.Suffix = "Drag arrows to translate sphere." + Environment.NewLine + "Drag ball to translate sphere.";
			vl.CursorLabel.ShowSuffix = true;

			geom_graph.GeometryDisplayControl.ClearSelection(win);

			CommandList.DoneMenuEventHandler += LORRAVIA.ViewModel.SphereHelperCommands.SphereDone;
			CommandList.CancelMenuEventHandler += LORRAVIA.ViewModel.SphereHelperCommands.SphereCancel;
			// SphereManipulator is a static slot on SphereHelperCommands, so it holds one keyboard
			// manipulator at a time. The close handler unsubscribes whatever it holds.
			LORRAVIA.ViewModel.SphereHelperCommands.SphereManipulator = new LORRAVIA.ViewModel.KeyShortcutSphereManipulator(vl, sdc, win);

            if (true)
            {
                // The preview gets a clone of win.Sphere. If win.Sphere is null, an empty list is
                // sent instead.
                var newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                var sphere = win.Sphere?.Clone() as Mesh;
                if (sphere != null)
                {
                    newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(sphere, tempName, tempMat, null));
                }
                geom_graph.TemporaryGeom.SetPreview(newPreview, true);
            }

            win.DataChanged += (sender, args) =>
            {
                // Window edits are ignored while the controller's IndexLocked is set. Otherwise
                // the preview and the controller both follow the window's current centre and
                // radius.
                if (!sdc.IndexLocked)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                    // When win.Sphere is null, SetPreview and the controller updates are skipped
                    // entirely for this change.
                    Mesh sphere = win.Sphere?.Clone() as Mesh;
                    if (sphere != null)
                    {
                        newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(sphere, tempName, tempMat, null));
                        
                        geom_graph.TemporaryGeom.SetPreview(newPreview, false);
                        sdc.Show(win.Center, win.Radius, win.Sphere, false);
                        sdc.Center();
                    }
                }
            };

            win.Closed += (sender, args) =>
                        {
                            // Teardown runs before the result is examined: the preview ends, the
                            // controller is hidden, and every viewport, menu and manipulator hook
                            // from Execute is removed.
                            geom_graph.TemporaryGeom.EndPreview();
                            
                            sdc.Hide();
			    vl.KeyDown -= win.OnKeyPressed;
			    vl.ObjectManipulator.MouseDrag -= LORRAVIA.ViewModel.SphereHelperCommands.OnDrag;
			    vl.ObjectManipulator.MouseUp -= LORRAVIA.ViewModel.SphereHelperCommands.OnUp;
			    vl.CursorLabel.ShowSuffix = false;
			    vl.CursorLabel.Suffix = "";

			    CommandList.DoneMenuEventHandler -= LORRAVIA.ViewModel.SphereHelperCommands.SphereDone;
                            CommandList.CancelMenuEventHandler -= LORRAVIA.ViewModel.SphereHelperCommands.SphereCancel;
                            LORRAVIA.ViewModel.SphereHelperCommands.SphereManipulator?.KeyBasedManipulator?.Unsubscribe();
                            LORRAVIA.ViewModel.SphereHelperCommands.SphereManipulator?.Unsubscribe();

                            if (win.ModelessResult)
                            {
                                // Confirmed values are copied back into Params, converting the
                                // centre back to a Vector3D. In edit mode these become the node's
                                // new parameters, and the node's existing ones are passed
                                // alongside.
                                Params.Center = new Vector3D(win.Center.X, win.Center.Y, win.Center.Z);
                                Params.Radius = win.Radius;
                                Params.Slices = win.Slices;
                                Params.Stacks = win.Stacks;
                                Params.Method = win.Method;
                                Params.Shape = win.Shape;
                                Params.Recursion = win.Recursion;
                                Params.Clockwise = win.Clockwise;
                                geomRole = win.ComboRole;

                                var sphere = win.Sphere?.Clone() as Mesh;
                                
                                UndoableAction action;
                                if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
                                {
                                    action = new EditPrimitiveGeomAction(
                                        node,
                                        sphere,
                                        node.CleanEntity,
                                        Params,
                                        node.GeometryPrimitiveParameters);
                                }
                                else
                                    action = new AddPrimitiveGeomAction(geom_graph, "Sphere", null, sphere, geomRole, Params);
                                
                                // The dialog state is saved after DoAction and before the failure
                                // check, so it is stored whether or not the action succeeded.
                                bool ret = proj.UndoRedoManager.DoAction(action);

                                proj.DialogStates[LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_SPHERE_OP] = win.SaveDialogState();

                                if (!ret)
                                {
                                    MessageBox.Show("Error creating sphere.\n\n" + action.Log);
                                }

                            }

                            // Resets ActiveOperation to an empty string after both confirm and
                            // cancel.
                            proj.ActiveOperation = "";
                        };

            win.Show();
        }

        /// <summary>
        /// Lazily built RelayCommand for the torus dialog, backed by CanPrimitiveTorus and
        /// OnPrimitiveTorus.
        /// </summary>
        public ICommand PrimitiveTorusCommand
        {
            get
            {
                if (_primitiveTorusCommand == null)
                    _primitiveTorusCommand = new RelayCommand(
                        p => OnPrimitiveTorus(p),
                        p => CanPrimitiveTorus(p));
                return _primitiveTorusCommand;
            }
        }

        /// <summary>
        /// Enabled only when the parameter resolves to a Project whose ActiveOperation is "Idle".
        /// </summary>
        private bool CanPrimitiveTorus(object parameter)
        {
            bool result = false;

            Project project;
            if (CommandList.GetCommandParameterActiveObject(true, parameter, out project))
                result = project.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Torus creation only. Unlike the cylinder and cone, it neither reads nor writes
        /// DialogStates, so each dialog starts from the PrimitiveTorusParameters defaults. The
        /// preview is rebuilt on DataChanged, and a confirmed close adds the torus through the
        /// undo/redo manager.
        /// </summary>
        private void OnPrimitiveTorus(object parameter)
        {
            Project proj;
            string viewMode;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out proj);

            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            string geomRole = geom_graph.GetInitialGeometryRole(viewMode);

            proj.ActiveOperation = "PrimitiveTorus";

            PrimitiveTorusParameters Params = new PrimitiveTorusParameters();

            PrimitiveTorusWindow win = new PrimitiveTorusWindow(
                Application.Current.MainWindow,
                geom_graph.GlobalOffset,
                proj.GetApplicableRoles(),
                false);
            WorkspaceContext.AddModelessWindow(proj, win);

            win.Center = Params.Center;
            win.MajorRadius = Params.MajorRadius;
            win.MinorRadius = Params.MinorRadius;
            win.Subdivisions = Params.Subdivisions;
            win.Stacks = Params.Stacks;

            win.ComboRole = geomRole;

            if (true)
            {
                string tempName = "Torus Preview";
                PropertyData tempMat = null;

                List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                // The argument order is major radius, minor radius, stacks, then subdivisions.
                // Translate then moves the created mesh by Center.
                Mesh newEntity = Mesh.CreateTorus(Params.MajorRadius, Params.MinorRadius, Params.Stacks, Params.Subdivisions);
                newEntity.Translate(Params.Center);
                newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));

                geom_graph.TemporaryGeom.SetPreview(newPreview, true);
            }

            win.DataChanged += (sender, args) =>
            {
                
                if (true)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                    string tempName = "Torus Preview";
                    PropertyData tempMat = null;

                    Vector3D center = win.Center;
                    double majorRadius = win.MajorRadius;
                    double minorRadius = win.MinorRadius;
                    int subdivisions = win.Subdivisions;
                    int stacks = win.Stacks;

                    // The preview needs both radii to be positive and at least 3 subdivisions and
                    // 3 stacks. Example: stacks set to 2 leaves the preview list empty.
                    if (0.0 < majorRadius && 0.0 < minorRadius && 3 <= subdivisions && 3 <= stacks)
                    {
                        Mesh newEntity = Mesh.CreateTorus(majorRadius, minorRadius, stacks, subdivisions);
                        newEntity.Translate(center);
                        newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));
                    }
                    geom_graph.TemporaryGeom.SetPreview(newPreview, false);
                }
            };

            win.Closed += (sender, args) =>
            {
                geom_graph.TemporaryGeom.EndPreview();
                if (win.ModelessResult)
                {
                    Params.Center = win.Center;
                    Params.MajorRadius = win.MajorRadius;
                    Params.MinorRadius = win.MinorRadius;
                    Params.Subdivisions = win.Subdivisions;
                    Params.Stacks = win.Stacks;
                    geomRole = win.ComboRole;

                    Mesh tempMesh = null;
                    // Uses the same limits as the preview. A confirmed dialog with invalid values
                    // reaches AddPrimitiveGeomAction with tempMesh null.
                    if (0.0 < Params.MajorRadius && 0.0 < Params.MinorRadius && 3 <= Params.Subdivisions && 3 <= Params.Stacks)
                    {
                        tempMesh = Mesh.CreateTorus(Params.MajorRadius, Params.MinorRadius, Params.Stacks, Params.Subdivisions);
                        tempMesh.Translate(Params.Center);
                    }

                    UndoableAction action = new AddPrimitiveGeomAction(geom_graph, "Torus", null, tempMesh, geomRole, Params);
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error creating Torus.\n\n" + action.Log);
                    }
                }
                // Clears ActiveOperation to an empty string on both outcomes.
                proj.ActiveOperation = "";
            };

            win.Show();
        }

        /// <summary>
        /// Lazily built RelayCommand for the spring dialog, backed by CanPrimitiveSpring and
        /// OnPrimitiveSpring.
        /// </summary>
        public ICommand PrimitiveSpringCommand
        {
            get
            {
                if (_primitiveSpringCommand == null)
                    _primitiveSpringCommand = new RelayCommand(
                        p => OnPrimitiveSpring(p),
                        p => CanPrimitiveSpring(p));
                return _primitiveSpringCommand;
            }
        }

        /// <summary>
        /// Requires a resolved Project whose ActiveOperation is exactly "Idle".
        /// </summary>
        private bool CanPrimitiveSpring(object parameter)
        {
            bool result = false;

            Project project;
            if (CommandList.GetCommandParameterActiveObject(true, parameter, out project))
                result = project.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Follows the torus flow for a spring described by radius, wire radius, sides, rings,
        /// pitch and turns. No dialog state is read or written, and the mesh is moved to Center
        /// after creation.
        /// </summary>
        private void OnPrimitiveSpring(object parameter)
        {
            Project proj;
            string viewMode;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out proj);

            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            string geomRole = geom_graph.GetInitialGeometryRole(viewMode);

            proj.ActiveOperation = "PrimitiveSpring";

            PrimitiveSpringParameters Params = new PrimitiveSpringParameters();

            PrimitiveSpringWindow win = new PrimitiveSpringWindow(
                Application.Current.MainWindow,
                geom_graph.GlobalOffset,
                proj.GetApplicableRoles(),
                false);
            WorkspaceContext.AddModelessWindow(proj, win);

            win.Center = Params.Center;
            win.Radius = Params.Radius;
            win.WireRadius = Params.WireRadius;
            win.Sides = Params.Sides;
            win.Rings = Params.Rings;
            win.Pitch = Params.Pitch;
            win.Turns = Params.Turns;

            win.ComboRole = geomRole;

            if (true)
            {
                string tempName = "Spring Preview";
                PropertyData tempMat = null;

                List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                Mesh newEntity = Mesh.CreateSpring(Params.Radius, Params.WireRadius, Params.Sides, Params.Rings, Params.Pitch, Params.Turns);
                newEntity.Translate(Params.Center);
                newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));

                geom_graph.TemporaryGeom.SetPreview(newPreview, true);
            }

            win.DataChanged += (sender, args) =>
            {
                
                if (true)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                    string tempName = "Spring Preview";
                    PropertyData tempMat = null;

                    Vector3D center = win.Center;
                    double radius = win.Radius;
                    double wireRadius = win.WireRadius;
                    int sides = win.Sides;
                    int rings = win.Rings;
                    double pitch = win.Pitch;
                    double turns = win.Turns;

                    // A valid spring needs a positive radius and wire radius, at least 3 sides and
                    // 2 rings, a pitch of at least 1.0 and positive turns. Example: pitch 0.5
                    // fails, so the preview list is empty, and on confirm tempMesh would stay
                    // null.
                    if (0.0 < radius && 0.0 < wireRadius && 3 <= sides && 2 <= rings && 1.0 <= pitch && 0.0 < turns)
                    {
                        Mesh newEntity = Mesh.CreateSpring(radius, wireRadius, sides, rings, pitch, turns);
                        newEntity.Translate(center);
                        newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(newEntity, tempName, tempMat, null));
                    }
                    geom_graph.TemporaryGeom.SetPreview(newPreview, false);
                }
            };

            win.Closed += (sender, args) =>
            {
                geom_graph.TemporaryGeom.EndPreview();
                if (win.ModelessResult)
                {
                    Params.Center = win.Center;
                    Params.Radius = win.Radius;
                    Params.WireRadius = win.WireRadius;
                    Params.Sides = win.Sides;
                    Params.Rings = win.Rings;
                    Params.Pitch = win.Pitch;
                    Params.Turns = win.Turns;
                    geomRole = win.ComboRole;

                    Mesh tempMesh = null;
                    // These are the same limits as the preview. The mesh passed to the action is
                    // translated by the confirmed Center.
                    if (0.0 < Params.Radius && 0.0 < Params.WireRadius && 3 <= Params.Sides && 2 <= Params.Rings && 1.0 <= Params.Pitch && 0.0 < Params.Turns)
                    {
                        tempMesh = Mesh.CreateSpring(Params.Radius, Params.WireRadius, Params.Sides, Params.Rings, Params.Pitch, Params.Turns);
                        tempMesh.Translate(Params.Center);
                    }

                    UndoableAction action = new AddPrimitiveGeomAction(geom_graph, "Spring", null, tempMesh, geomRole, Params);
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error creating Spring.\n\n" + action.Log);
                    }
                }
                proj.ActiveOperation = "";
            };

            win.Show();
        }

        /// <summary>
        /// Unlike the RelayCommand properties, the plane command is a PrimitivePlaneUIC bound to
        /// this workspace. It is created on first read and kept in a UICommand field.
        /// </summary>
        public ICommand PrimitivePlaneCommand
        {
            get
            {
                if (_primitivePlaneCommand == null)
                    _primitivePlaneCommand = new PrimitivePlaneUIC(WorkspaceContext);
                return _primitivePlaneCommand;
            }

        }

        /// <summary>
        /// Command that opens the plane dialog, either to create a plane or to edit the active
        /// plane node. It drives an interactive dragging controller and a keyboard manipulator in
        /// the viewport.
        /// </summary>
        public class PrimitivePlaneUIC : GenericUIC
        {
            public PrimitivePlaneUIC(Workspace context) : base(context, "")
            {

            }
            /// <summary>
            /// Reads ActiveOperation from viewModel.CADProj, while Execute writes it on
            /// viewModel.Proj. Both come from the same resolved view model.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                bool result = false;
                CADDocumentViewModel viewModel;
                if (CommandList.GetCommandParameterActiveObject(true, parameter, out viewModel))
                    result = viewModel.CADProj.ActiveOperation == "Idle";
                return result;
            }
            public override void Execute(object parameter)
            {
                string viewMode;
                CADDocumentViewModel viewModel;
                CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out viewModel);
                Project proj = viewModel.Proj;
                CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;
                CADProjectViewContext proj_view = viewModel.CADProjectViewContext;
                CADGuide guide = geom_graph.GeometryDisplayControl.Guide;
                Render.BaseViewportLayout vl = proj_view.ViewportLayout;

                // The bounding box seeds the parameters of a new plane only. The edit branch does
                // not use it.
                BoundingBox boundingBox = GetPlaneBoundingBox(proj_view);

                proj.ActiveOperation = LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_PLANE_OP;

                // The Done/Cancel menu handlers are attached before the window exists. The Closed
                // handler removes them.
                CommandList.DoneMenuEventHandler += LORRAVIA.ViewModel.PlaneHelperCommands.PlaneDone;
                CommandList.CancelMenuEventHandler += LORRAVIA.ViewModel.PlaneHelperCommands.PlaneCancel;
                var ipc = viewModel.PlaneDraggingCtrl;

                PrimitiveGeomNode node = null;
                PrimitivePlaneParameters Params = null;
                PlanarDirection prevPlanarDirection = null;
                PrimitivePlaneWindow win = null;

                if (viewMode == LORRAVIA.PrimitiveGeometryCommands.EDIT_GEOMETRY_VIEW_MODE)
                {
                    node = geom_graph.GeometryDisplayControl.ActiveNode as PrimitiveGeomNode;
                    // Edit mode requires the active node to be a PrimitiveGeomNode with
                    // PrimitivePlaneParameters. A clone of its PlanarDirectionData is kept so that
                    // a cancelled edit can put the direction back, as the close handler's else
                    // branch does.
                    Params = new PrimitivePlaneParameters(node.GeometryPrimitiveParameters as PrimitivePlaneParameters);

                    prevPlanarDirection = Params.PlanarDirectionData.Clone();
                    
                    win = new PrimitivePlaneWindow(
                        Application.Current.MainWindow,
                        geom_graph.GlobalOffset,
                        geom_graph.GeometryDisplayControl,
                        Params, true,
                        proj.GetApplicableRoles(),
                        node.Role);
                }
                else
                {
                    Params = LORRAVIA.ViewModel.PlaneHelperCommands.InitialParameters(
                        vl,
                        geom_graph, 
                        boundingBox);

                    string roleDefault = geom_graph.GetInitialGeometryRole(viewMode);

                    win = new PrimitivePlaneWindow(
                        Application.Current.MainWindow,
                        geom_graph.GlobalOffset,
                        geom_graph.GeometryDisplayControl,
                        Params,
                        false,
                        proj.GetApplicableRoles(),
                        roleDefault);
                }
                
                // The window is registered as a modeless window of the project and then set up
                // against the viewport's ObjectManipulator before any event is hooked.
                WorkspaceContext.AddModelessWindow(proj, win);
                win.SetupPlane(vl.ObjectManipulator);

                vl.KeyDown += win.OnKeyPressed;

                // Teardown runs before the result is examined. The preview ends, the controller is
                // hidden, and the ObjectManipulator is hidden and cancelled. Each hook added by
                // Execute is removed, including the undo/redo sync subscription added at its end.
                win.Closed += (sender, args) =>
                {
                    geom_graph.TemporaryGeom.EndPreview();
                    ipc.Hide();
                    vl.ObjectManipulator.MouseDrag -= LORRAVIA.ViewModel.PlaneHelperCommands.OnDrag;
                    vl.ObjectManipulator.MouseUp -= LORRAVIA.ViewModel.PlaneHelperCommands.OnUp;
                    vl.ObjectManipulator.Visible = false;
                    vl.ObjectManipulator.Cancel();
                    vl.KeyDown -= win.OnKeyPressed;
                    geom_graph.TemporaryGeom.UndoRedoManager.PropertyChangedExtended -= win.OnUndoRedoSync;


                    CommandList.DoneMenuEventHandler -= LORRAVIA.ViewModel.PlaneHelperCommands.PlaneDone;
                    CommandList.CancelMenuEventHandler -= LORRAVIA.ViewModel.PlaneHelperCommands.PlaneCancel;
                    LORRAVIA.ViewModel.PlaneHelperCommands.PlaneManipulator?.KeyBasedManipulator?.Unsubscribe();
                    LORRAVIA.ViewModel.PlaneHelperCommands.PlaneManipulator?.Unsubscribe();

                    if (win.ModelessResult)
                    {
                        // A confirmed dialog without a PlanarMesh changes nothing. Actions are
                        // built only when the window produced a mesh.
                        if (win.PlanarMesh != null)
                        {
                            // The graph's global offset, which was also handed to the window, is
                            // subtracted from the window's plane origin before the parameters go
                            // into either action.
                            win.PlaneParameters.Origin -= win.GlobalOffset;

                            if (viewMode == LORRAVIA.PrimitiveGeometryCommands.EDIT_GEOMETRY_VIEW_MODE)
                            {
                                // In edit mode the role is written to the node before the action
                                // runs. The action receives the window's mesh and parameters along
                                // with the node's current entity and parameters.
                                node.Role = win.ComboRole;
                                UndoableAction action = new EditPrimitiveGeomAction(
                                    node,
                                    win.PlanarMesh,
                                    node.CleanEntity,
                                    win.PlaneParameters,
                                    node.GeometryPrimitiveParameters);
                                if (!proj.UndoRedoManager.DoAction(action))
                                {
                                    MessageBox.Show("Error editing box.\n\n" + action.Log);
                                }
                            }
                            else
                            {
                                // New planes are named from the number of existing planar nodes
                                // plus one. Example: with two planar nodes already in the graph,
                                // the new one is called "Plane 3".
                                int nrOfExistingPlanes = geom_graph.getGeometryNodesPlanar().Count;
                                int planeNumber = nrOfExistingPlanes + 1;
                                string role = win.ComboRole;

                                var addPlaneAction = new AddPrimitiveGeomAction(
                                    geom_graph,
                                    "Plane " + planeNumber.ToString(),
                                    null,
                                    win.PlanarMesh,
                                    role,
                                    win.PlaneParameters);

                                if (!proj.UndoRedoManager.DoAction(addPlaneAction))
                                {
                                    MessageBox.Show("Error plane.\n\n" + addPlaneAction.Log);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A cancelled edit writes back the direction clone taken when the command
                        // started, so the node's PlanarDirectionData matches its state before the
                        // dialog opened.
                        if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
                            (node.GeometryPrimitiveParameters as PrimitivePlaneParameters).PlanarDirectionData = prevPlanarDirection.Clone();
                    }

                    // Sets ActiveOperation to "Idle" and saves the dialog state on both confirm
                    // and cancel.
                    proj.ActiveOperation = "Idle";
                    proj.DialogStates[LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_PLANE_OP] = win.SaveDialogState();
                };

                // The controller is placed from the window's parameters before the window is
                // shown. The keyboard manipulator and drag handlers are attached after Show.
                ipc.Reset(vl);
                ipc.Show(win.GetParams(), win.GlobalOffset);
                ipc.Center();

                win.Show();

                // PlaneManipulator is a static slot on PlaneHelperCommands, so it tracks one plane
                // keyboard manipulator at a time. The close handler unsubscribes it.
                LORRAVIA.ViewModel.PlaneHelperCommands.PlaneManipulator = new LORRAVIA.ViewModel.KeyShortcutPlaneManipulator(vl, ipc, win);
                vl.ObjectManipulator.MouseDrag += LORRAVIA.ViewModel.PlaneHelperCommands.OnDrag;
                vl.ObjectManipulator.MouseUp += LORRAVIA.ViewModel.PlaneHelperCommands.OnUp;

                var newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                win.DataChanged += (sender, args) =>
                {
                    // Updates are skipped while the window is not visible or the controller has
                    // IndexLocked set.
                    if (win.IsVisible && ipc.IndexLocked == false)
                    {
                        // A rotation rebuilds everything: the preview is ended, the controller is
                        // reset and reshown from the new parameters, and the preview restarts with
                        // true. A plain change keeps the controller's axes, moves its handle to
                        // the nearest corner or centre, and updates the preview with false.
                        if (win.Rotating)
                        {
                            geom_graph.TemporaryGeom.EndPreview();
                            ipc.Hide();
                            ipc.Reset(vl);
                            ipc.Show(win.GetParams(), win.GlobalOffset);
                            ipc.Center();
                            // These handlers were first attached when the command started, and the
                            // close handler removes each of them only once, so they are detached
                            // here before being attached again.
                            vl.ObjectManipulator.MouseDrag -= LORRAVIA.ViewModel.PlaneHelperCommands.OnDrag;
                            vl.ObjectManipulator.MouseUp -= LORRAVIA.ViewModel.PlaneHelperCommands.OnUp;
                            vl.ObjectManipulator.MouseDrag += LORRAVIA.ViewModel.PlaneHelperCommands.OnDrag;
                            vl.ObjectManipulator.MouseUp += LORRAVIA.ViewModel.PlaneHelperCommands.OnUp;
                            geom_graph.TemporaryGeom.SetPreview(win.Preview, true, true, win.CreateUIObjectList());
                        }
                        else
                        {
                            ipc.SetPlaneKeepAxes(win.GetParams(), win.GlobalOffset);
                            ipc.NearestCornerOrCenter();
                            geom_graph.TemporaryGeom.SetPreview(win.Preview, false, true, win.CreateUIObjectList());
                        }
                    }
                };

                // An initial preview is shown only when the window already has a PlanarMesh.
                // Otherwise the first preview comes from a DataChanged rotation update.
                if (win.PlanarMesh != null)
                    geom_graph.TemporaryGeom.SetPreview(win.Preview, true, true, win.CreateUIObjectList());

                // Lets the window follow undo/redo changes in the temporary geometry. The close
                // handler unsubscribes it.
                geom_graph.TemporaryGeom.UndoRedoManager.PropertyChangedExtended += win.OnUndoRedoSync;

            }

        }

        /// <summary>
        /// Chooses the box that seeds a new plane, in this order: selected geometry, then visible
        /// unselected geometry, then the entity of a view whose node the graph treats as external,
        /// then a default box. Only views that map to a geometry node with a non-null Sub are
        /// considered at all.
        /// </summary>
        public static BoundingBox GetPlaneBoundingBox(CADProjectViewContext proj_view)
        {
            // determine if anything is selected
            EntityList selectedEntities = new EntityList();
            EntityList unselectedEntities = new EntityList();
            BoundingBox boundingBox = new BoundingBox();
            Entity planarEntity = null;
            foreach (var geomView in proj_view.GeometryViews)
            {
                // A view with no mapped node, or whose node has a null Sub, contributes nothing,
                // not even to the external fallback.
                GeometryNode geomNode = proj_view.ViewedGeometryToGeometry.ContainsKey(geomView) ? proj_view.ViewedGeometryToGeometry[geomView] : null;
                if (geomNode != null && geomNode.Sub != null)
                {
                    if (geomView.ViewedGeometryList != null)
                    {
                        if (geomView.IsSelected)
                        {
                            // A selected view contributes its viewed entities after
                            // WhereInstanced, with no visibility test. An unselected view
                            // contributes only non-null entities whose Visible flag is set.
                            selectedEntities.AddRange(geomView.ViewedGeometryList.Select(c => c?.Entity).WhereInstanced());
                        }
                        else if (geomView.getAreAnyEntitiesVisible())
                        {
                            foreach (var c in geomView.ViewedGeometryList)
                            {
                                if (c?.Entity != null && c.Entity.Visible)
                                {
                                    unselectedEntities.Add(c.Entity);
                                }
                            }
                        }
                    }
                    if (CAD3DGraph.GetIsExternal(geomNode))
                    {
                        // When several views are external, the last one visited supplies
                        // planarEntity.
                        planarEntity = geomView.ViewedGeometry?.Entity;
                    }
                }
            }
            // The external entity is used only when nothing else was gathered, so any selected or
            // visible geometry takes priority over it.
            if (selectedEntities.Count() == 0 && unselectedEntities.Count() == 0 && planarEntity != null)
            {
                unselectedEntities.Add(planarEntity);
            }

            // These defaults are kept when both lists are empty: min at the origin and max at
            // (10,10,10). BoundingBoxOfEntities receives both by ref and can replace them with the
            // entities' extents.
            Point3D max = new Point3D(10, 10, 10);
            Point3D min = Point3D.Origin;
            if (selectedEntities.Count() > 0)
            {
                EntityOperators.Custom.BoundingBoxOfEntities(selectedEntities, ref min, ref max);
            }
            else if (unselectedEntities.Count() > 0)
            {
                EntityOperators.Custom.BoundingBoxOfEntities(unselectedEntities, ref min, ref max);
            }
            boundingBox.Max = max;
            boundingBox.Min = min;

            return boundingBox;
        }

        

        /// <summary>
        /// Lazily built RelayCommand that re-derives an open PlaneWindow's plane, backed by
        /// CanSetPrimitivePlaneByFace and OnSetPrimitivePlaneByFace.
        /// </summary>
        public ICommand SetPrimitivePlaneByFaceCommand
        {
            get
            {
                if (_setPrimitivePlaneByFaceCommand == null)
                    _setPrimitivePlaneByFaceCommand = new RelayCommand(
                        p => OnSetPrimitivePlaneByFace(p),
                        p => CanSetPrimitivePlaneByFace(p));
                return _setPrimitivePlaneByFaceCommand;
            }
        }

        /// <summary>
        /// Enabled only when a PlaneWindow is open for the project and the display control's guide
        /// piece is an IViewIndependentEntityWrapper at EntityLevel.FACE. A null anywhere along the
        /// GeomGraph chain leaves the result false.
        /// </summary>
        private bool CanSetPrimitivePlaneByFace(object parameter)
        {
            bool result = false;

            IUICommandWidget sender;
            Project project;
            if (CommandList.GetCommandParameterSenderAndActiveObject(true, parameter, out sender, out project))
            {
                if (project != null)
                {
                    PlaneWindow win = Workspace.This.GetModelessWindowOfTypeForProject(project, typeof(PlaneWindow)) as PlaneWindow;
                    if (win != null)
                    {
                        IViewIndependentEntityWrapper piece = (project as ICAD3DProject).GeomGraph?.GeometryDisplayControl?.Guide?.GuidePiece as IViewIndependentEntityWrapper;
                        result = piece != null && piece.EntityLevel == EntityLevel.FACE;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the project's open PlaneWindow and calls UpdatePlane with true. The origin command
        /// below passes false. Nothing happens when no such window is open.
        /// </summary>
        private void OnSetPrimitivePlaneByFace(object parameter)
        {
            string viewMode;
            Project project;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out project);

            if (project != null)
            {
                PlaneWindow win = Workspace.This.GetModelessWindowOfTypeForProject(project, typeof(PlaneWindow)) as PlaneWindow;
                if (win != null)
                {
                    win.UpdatePlane(true);
                }
            }
        }

        /// <summary>
        /// Lazily built RelayCommand backed by CanSetPrimitivePlaneOrigin and
        /// OnSetPrimitivePlaneOrigin.
        /// </summary>
        public ICommand SetPrimitivePlaneOriginCommand
        {
            get
            {
                if (_setPrimitivePlaneOriginCommand == null)
                    _setPrimitivePlaneOriginCommand = new RelayCommand(
                        p => OnSetPrimitivePlaneOrigin(p),
                        p => CanSetPrimitivePlaneOrigin(p));
                return _setPrimitivePlaneOriginCommand;
            }
        }

        /// <summary>
        /// Enabled when a PlaneWindow is open for the project and the display control's guide has a
        /// GuidePoint. A project that is not an ICAD3DProject yields a null graph and leaves the
        /// command disabled.
        /// </summary>
        private bool CanSetPrimitivePlaneOrigin(object parameter)
        {
            bool result = false;

            IUICommandWidget sender;
            Project project;
            if (CommandList.GetCommandParameterSenderAndActiveObject(true, parameter, out sender, out project))
            {
                if (project != null)
                {
                    PlaneWindow win = WorkspaceContext.GetModelessWindowOfTypeForProject(project, typeof(PlaneWindow)) as PlaneWindow;
                    if (win != null)
                    {
                        var geomGraph = (project as ICAD3DProject)?.GeomGraph;
                        result = geomGraph?.GeometryDisplayControl?.Guide?.GuidePoint != null;
                    }
                }
            }
            return result;
        }

        private void OnSetPrimitivePlaneOrigin(object parameter)
        {
            string viewMode;
            Project project;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out project);

            if (project != null)
            {
                PlaneWindow win = Workspace.This.GetModelessWindowOfTypeForProject(project, typeof(PlaneWindow)) as PlaneWindow;
                if (win != null)
                {
                    win.UpdatePlane(false);
                }
            }
        }

        /// <summary>
        /// Lazily built RelayCommand for the ellipsoid dialog, backed by CanPrimitiveEllipsoid and
        /// OnPrimitiveEllipsoid.
        /// </summary>
        public ICommand PrimitiveEllipsoidCommand
        {
            get
            {
                if (_primitiveEllipsoidCommand == null)
                    _primitiveEllipsoidCommand = new RelayCommand(
                        p => OnPrimitiveEllipsoid(p),
                        p => CanPrimitiveEllipsoid(p));
                return _primitiveEllipsoidCommand;
            }
        }

        /// <summary>
        /// Enabled only when a CADDocumentViewModel is resolved and its project's ActiveOperation
        /// is "Idle".
        /// </summary>
        private bool CanPrimitiveEllipsoid(object parameter)
        {
            bool result = false;

            CADDocumentViewModel viewModel;
            if(CommandList.GetCommandParameterActiveObject(true, parameter, out viewModel))
                result = viewModel.Proj.ActiveOperation == "Idle";

            return result;
        }

        /// <summary>
        /// Creates or edits an ellipsoid the way the sphere command handles a sphere, but with
        /// three radii and a rotation. The window holds an unrotated mesh. Each preview clones that
        /// mesh and rotates the clone about the centre. While the dialog is open, the
        /// EllipsoidDraggingCtrl holds the rotation, and its Rotation is what the confirmed
        /// parameters keep.
        /// </summary>
        private void OnPrimitiveEllipsoid(object parameter)
        {
            string viewMode;
            CADDocumentViewModel viewModel;
            CommandList.GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out viewModel);

            var proj = viewModel.Proj;
            var vl = viewModel.CADProjectViewContext.ViewportLayout;

            var geom_graph = (proj as ICAD3DProject).GeomGraph;

            Transformation tr = null;

            string geomRole = geom_graph.GetInitialGeometryRole(viewMode);
            
            var node = new PrimitiveGeomNode("temp", "temp", null, null, geom_graph);
            
            proj.ActiveOperation = LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_ELLIPSOID_OP;

            PrimitiveEllipsoidParameters Params;
            PrimitiveEllipsoidWindow win;

            Hashtable dialogState = null;
            if (proj.DialogStates.ContainsKey(LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_ELLIPSOID_OP))
                dialogState = proj.DialogStates[LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_ELLIPSOID_OP];

            if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
            {
                node = geom_graph.GeometryDisplayControl.ActiveNode as PrimitiveGeomNode;
                // Edit mode requires the active node to be a PrimitiveGeomNode with
                // PrimitiveEllipsoidParameters. The window works on a new parameter object built
                // from them.
                Params = new PrimitiveEllipsoidParameters(node.GeometryPrimitiveParameters as PrimitiveEllipsoidParameters);
                win = new PrimitiveEllipsoidWindow(
                    Application.Current.MainWindow,
                    geom_graph.GlobalOffset,
                    proj.GetApplicableRoles(),
                    true);
                win.ComboRole = node.Role;
            }
            else
            {
                // New ellipsoids start from EllipsoidHelperCommands.InitialParameters, which is
                // given the viewport layout and the graph.
                Params = LORRAVIA.ViewModel.EllipsoidHelperCommands.InitialParameters(vl, geom_graph);

                win = new PrimitiveEllipsoidWindow(
                    Application.Current.MainWindow,
                    geom_graph.GlobalOffset,
                    proj.GetApplicableRoles(),
                    false);
                win.ComboRole = geomRole;
            }

            WorkspaceContext.AddModelessWindow(proj, win);

            win.Center = Params.Center.AsPoint;
            win.RadiusX = Params.RadiusX;
            win.RadiusY = Params.RadiusY;
            win.RadiusZ = Params.RadiusZ;
            win.Slices = Params.Slices;
            win.Stacks = Params.Stacks;
            win.RotateX = Params.RotateX;
            win.RotateY = Params.RotateY;
            win.RotateZ = Params.RotateZ;
            win.ComboRole = geomRole;
            // Parameters without a stored Rotation get one built from the RotateX, RotateY and
            // RotateZ angles about the origin. tr is a clone of the result and drives the first
            // preview and the controller.
            if (Params.Rotation == null)
            {
                double[] angles = {Params.RotateX, Params.RotateY, Params.RotateZ};
                Params.Rotation = LORRAVIA.ViewModel.EllipsoidHelperCommands.GetTransformation(angles, Point3D.Origin);
            }
            tr = Params.Rotation?.Clone() as Transformation;
            // The unrotated mesh is built from the window's centre and radii. Previews rotate
            // clones of it rather than the mesh itself.
            win.UnrotatedEllipsoid = LORRAVIA.ViewModel.EllipsoidHelperCommands.CreateUnRotatedEllipsoid(win, win.Center, win.Radii);

            string tempName = "Ellipsoid Preview";
            PropertyData tempMat = null;

            if (true)
            {
                var newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                var ellipsoid = (win.UnrotatedEllipsoid.Clone() as Mesh);
                LORRAVIA.ViewModel.EllipsoidHelperCommands.RotateEllipsoid(ellipsoid, win.Center, tr);

                if (ellipsoid != null)
                {
                    newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(ellipsoid, tempName, tempMat, null));
                }

                geom_graph.TemporaryGeom.SetPreview(newPreview, true);
            }

            // The controller is reset to this viewport, shown with the centre, radii, unrotated
            // mesh and starting transformation, and then centred.
            var edc = viewModel.EllipsoidDraggingCtrl;

            edc.Reset(vl);
            edc.Show(win.Center, win.Radii, win.UnrotatedEllipsoid, true, tr);
            edc.Center();

            // Each hook added from here through the keyboard manipulator is removed again in the
            // Closed handler. New hooks need a matching removal there.
            vl.KeyDown += win.OnKeyPressed;

            vl.ObjectManipulator.MouseDrag += LORRAVIA.ViewModel.EllipsoidHelperCommands.OnDrag;
            vl.ObjectManipulator.MouseUp += LORRAVIA.ViewModel.EllipsoidHelperCommands.OnUp;
            vl.CursorLabel.Suffix = "Drag arrows to translate ellipsoid." + Environment.NewLine + "Drag ball to translate ellipsoid.";
            vl.CursorLabel.ShowSuffix = true;

            geom_graph.GeometryDisplayControl.ClearSelection(win);

            CommandList.DoneMenuEventHandler += LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidDone;
            CommandList.CancelMenuEventHandler += LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidCancel;
            LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidManipulator = new LORRAVIA.ViewModel.KeyShortcutEllipsoidManipulator(vl, edc, win);

            win.DataChanged += (sender, args) =>
            {
                // Skipped while the controller is IndexLocked or UsingInteractive. When the
                // window's angles changed, the controller receives a new transformation from those
                // angles about the centre. Otherwise it is reshown with the new centre and radii.
                // In both cases the preview is rotated by edc.Rotation.
                if (!edc.IndexLocked && !edc.UsingInteractive)
                {
                    var newPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    var ellipsoid = (win.UnrotatedEllipsoid.Clone() as Mesh);

                    if (win.AnglesChanged)
                    {
                        var newTr = LORRAVIA.ViewModel.EllipsoidHelperCommands.GetTransformation(win.RotateAngles, win.Center);
                        edc.SetTransformationFromEnteredValues(newTr);
                    } else
                        edc.Show(win.Center, win.Radii, win.UnrotatedEllipsoid, false);

                    edc.Center();

                    LORRAVIA.ViewModel.EllipsoidHelperCommands.RotateEllipsoid(ellipsoid, win.Center, edc.Rotation);
                    if (ellipsoid != null)
                    {
                        newPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(ellipsoid, tempName, tempMat, null));
                        geom_graph.TemporaryGeom.SetPreview(newPreview, false);
                    }
                }
            };

            win.Closed += (sender, args) =>
            {
                // Teardown runs before ModelessResult is examined, so cancel and confirm both hide
                // the controller and detach every hook.
                geom_graph.TemporaryGeom.EndPreview();

                edc.Hide();
                vl.KeyDown -= win.OnKeyPressed;
                vl.ObjectManipulator.MouseDrag -= LORRAVIA.ViewModel.EllipsoidHelperCommands.OnDrag;
                vl.ObjectManipulator.MouseUp -= LORRAVIA.ViewModel.EllipsoidHelperCommands.OnUp;
                vl.CursorLabel.ShowSuffix = false;
                vl.CursorLabel.Suffix = "";

                CommandList.DoneMenuEventHandler -= LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidDone;
                CommandList.CancelMenuEventHandler -= LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidCancel;
                LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidManipulator?.KeyBasedManipulator?.Unsubscribe();
                LORRAVIA.ViewModel.EllipsoidHelperCommands.EllipsoidManipulator?.Unsubscribe();

                if (win.ModelessResult)
                {
                    // Params.Rotation is replaced with a clone of the controller's rotation, so
                    // both drags and typed angles end up in the stored parameters together with
                    // the three angle fields.
                    Params.Center = new Vector3D(win.Center.X, win.Center.Y, win.Center.Z);
                    Params.RadiusX = win.RadiusX;
                    Params.RadiusY = win.RadiusY;
                    Params.RadiusZ = win.RadiusZ;
                    Params.Slices = win.Slices;
                    Params.Stacks = win.Stacks;
                    Params.RotateX = win.RotateX;
                    Params.RotateY = win.RotateY;
                    Params.RotateZ = win.RotateZ;
                    Params.Rotation = edc.Rotation?.Clone() as Transformation;
                    geomRole = win.ComboRole;
                    
                    proj.DialogStates[LORRAVIA.PrimitiveGeometryCommands.PRIMITIVE_ELLIPSOID_OP] = win.SaveDialogState();

                    // The mesh handed to the action is the window's unrotated mesh itself, after
                    // RotateEllipsoid has applied the controller's rotation about the centre.
                    // Unlike the preview paths, no clone is taken here.
                    var ellipsoid = win.UnrotatedEllipsoid;
                    LORRAVIA.ViewModel.EllipsoidHelperCommands.RotateEllipsoid(ellipsoid, win.Center, edc.Rotation);

                    UndoableAction action;
                    if (viewMode == EDIT_GEOMETRY_VIEW_MODE)
                    {
                        
                        action = new EditPrimitiveGeomAction(
                            node,
                            ellipsoid,
                            node.CleanEntity,
                            Params,
                            node.GeometryPrimitiveParameters);

                    }
                    else
                        action = new AddPrimitiveGeomAction(geom_graph, "Ellipsoid", null, ellipsoid, geomRole, Params);

                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error creating ellipsoid.\n\n" + action.Log);
                    }
                }

                // Resets ActiveOperation to an empty string on both outcomes.
                proj.ActiveOperation = "";
            };
            
            win.Show();
        }

        /// <summary>
        /// Selection-based command built on first read and given the display name "Create Surface
        /// From Selected".
        /// </summary>
        public ICommand CreateSurfaceFromSelectedCommand
        {
            get
            {
                if (_create_surface_from_selected_command == null)
                    _create_surface_from_selected_command = new CreateSurfaceFromSelectedUIC(WorkspaceContext, "Create Surface From Selected");
                return _create_surface_from_selected_command;
            }
        }

        /// <summary>
        /// Uses ShowOnIdleWithSelectionUIC as its base, which supplies Proj, GeomGraph,
        /// CommandName, UndoRedo and the busy/idle helpers used below.
        /// </summary>
        public class CreateSurfaceFromSelectedUIC : ShowOnIdleWithSelectionUIC
        {
            public CreateSurfaceFromSelectedUIC(Workspace context, string name) : base(context, name, -1)
            {
                
            }
            /// <summary>
            /// Marks the project busy and runs CreateSurfaceFromSelectedAction on the geometry
            /// graph through UndoRedo. The selection is cleared only when the action succeeds. The
            /// project returns to idle after either outcome.
            /// </summary>
            public override void Execute(object parameter)
            {
                Project proj = SetProjectToBusy(Proj);
                CreateSurfaceFromSelectedAction action = new CreateSurfaceFromSelectedAction(GeomGraph, CommandName);
                if (!UndoRedo.DoAction(action, GeomGraph))
                {
                    System.Windows.MessageBox.Show("Error creating extracted surface.");
                }
                else
                {
                    GeomGraph.GeometryDisplayControl.ClearSelection(this);
                }
                SetProjectToIdle(proj);
            }
        }

        /// <summary>
        /// Selection-based command built on first read and given the display name "Create Polyline
        /// From Selected".
        /// </summary>
        public ICommand CreatePolylineFromSelectedCommand
        {
            get
            {
                if (_create_polyline_from_selected_command == null)
                    _create_polyline_from_selected_command = new CreatePolylineFromSelectedUIC(WorkspaceContext, "Create Polyline From Selected");
                return _create_polyline_from_selected_command;
            }
        }

        /// <summary>
        /// Same flow as the surface command, but derived from WithSelectionUIC instead of
        /// ShowOnIdleWithSelectionUIC.
        /// </summary>
        public class CreatePolylineFromSelectedUIC : WithSelectionUIC
        {
            public CreatePolylineFromSelectedUIC(Workspace context, string name) : base(context, name, -1)
            {

            }
            /// <summary>
            /// Marks the project busy and runs CreatePolylineFromSelectedAction through UndoRedo on
            /// the geometry graph. It clears the selection only on success and then returns the
            /// project to idle after either outcome.
            /// </summary>
            public override void Execute(object parameter)
            {
                Project proj = SetProjectToBusy(Proj);
                CreatePolylineFromSelectedAction action = new CreatePolylineFromSelectedAction(GeomGraph, CommandName);
                if (!UndoRedo.DoAction(action, GeomGraph))
                {
                    System.Windows.MessageBox.Show("Error creating polylines from selected.");
                }
                else
                {
                    GeomGraph.GeometryDisplayControl.ClearSelection(this);
                }
                SetProjectToIdle(proj);
            }
        }

        #endregion properties
    }
}
