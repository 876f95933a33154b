/*
 * Runs an interactive box-editing session in the 3D viewport and keeps a box dialog and an
 * on-screen dragging control in step with each other. BeginBoxResizing shows the dialog and the
 * dragging control, publishes a mesh or solid preview, and hooks manipulator mouse events,
 * viewport key presses and the Done/Cancel menu events. While the session runs, the mouse handlers
 * copy the control's corners and angles into the dialog, and DataChanged copies dialog edits back
 * into the control and preview. CloseBoxResizing must end the session: it unhooks everything,
 * restores the viewport state and builds the final entity. The static fields carry state across
 * these calls: preview name, mesh flag, rotate flag, stored rotation and the key manipulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using LORRAVIA.UserInterface;
using devDept.Geometry;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.ObjectManipulator;
using LORRAVIA;
using EntityOperators;
using Dallatix;
using System.Windows.Forms;
using static LORRAVIA.PrimitiveBoxControlsVM;
using Eyeshot3DView;
using Render;

namespace LORRAVIA.ViewModel
{
    public class BoxHelperCommands : UICommandList
    {
        #region Fields

        /// <summary>
        /// Tag written as the first element of EntityData on the entity that CloseBoxResizing
        /// returns.
        /// </summary>
        private static readonly string finalBox = "FinalBox";
        /// <summary>
        /// Name used for every preview entry; BeginBoxResizing overwrites it from its argument and
        /// CloseBoxResizing puts back "Box Preview".
        /// </summary>
        private static string boxPreview = "Box Preview";
        /// <summary>
        /// Chooses a mesh or a solid for the preview and the final entity. A CreateExternalWindow
        /// session always sets it to true, whatever mesh argument was passed.
        /// </summary>
        private static bool isMesh = true;
        /// <summary>
        /// Set by each BeginBoxResizing call. It is passed to boxCtrl.Reset, adds "/rotate." and
        /// the 2D tool line to the cursor hint, enables Toggle2DBoxToolCommand, and decides whether
        /// CloseBoxResizing copies the stored rotation into Params.
        /// </summary>
        private static bool canRotate = false;
        /// <summary>
        /// Midpoint of the final corners; CloseBoxResizing uses it as the pivot when it rotates the
        /// solid box.
        /// </summary>
        private static Point3D boxCenter;
        /// <summary>
        /// Stored rotation shared by the whole session. Begin seeds it from its argument and Close
        /// captures it from the control, clearing it when the dialog result is false. SetRotation
        /// swaps it out only for the length of one ResetBoxPreview call.
        /// </summary>
        private static Transformation rotation;
        /// <summary>
        /// Created only for BoxWindow sessions. Its KeyBasedManipulator.realTimeOrigin is kept at
        /// the box center by UpdateWindow and ResetBoxPreview.
        /// </summary>
        private static KeyShortcutBoxManipulator boxInteractiveObjectManipulator = null;

        #endregion

        #region Commands

        /// <summary>
        /// Created on first access by the matching ICommand property getters below.
        /// </summary>
        RelayCommand _resetBoxCommand;
        RelayCommand _toggle2DBoxToolCommand;

        #endregion

        public BoxHelperCommands(Workspace ws) : base(ws)
        {
        }

        #region Static methods

        /// <summary>
        /// Builds a cube centered in the active viewport. It projects the viewport's top-left
        /// corner, bottom-right corner and center pixel onto a plane and sizes the cube from the
        /// extent between the two projected corners. If any projection fails, it returns the
        /// default corners instead.
        /// </summary>
        public static PrimitiveBoxParameters ZoomedBoxParameters(Render.BaseViewportLayout vl)
        {
            Point3D MinPoint = PrimitiveBoxParameters.DEFAULT_CORNER_MIN;
            Point3D MaxPoint = PrimitiveBoxParameters.DEFAULT_CORNER_MAX;

            Viewport activeVp = vl.Viewports[vl.ActiveViewportIndex]; // activeVp is part of a model but not of a viewportLayout.

            System.Drawing.Point vpMin = activeVp.Location;
            // Opposite screen corner and midpoint in pixels. For example, location (0,0) and size
            // 800x600 give a max of (800,600) and a center of (400,300).
            System.Drawing.Point vpMax = new System.Drawing.Point(vpMin.X + activeVp.Size.Width, vpMin.Y + activeVp.Size.Height);
            System.Drawing.Point vpCen = new System.Drawing.Point((vpMin.X + vpMax.X) / 2, (vpMin.Y + vpMax.Y) / 2);

            // When the guide view gives no plane, the near plane's orientation is used with its
            // origin moved halfway between the near and far plane origins.
            Plane planeToProject = CADGuideView.GetPlaneFromViewport(activeVp);

            if (planeToProject == null)
            {
                planeToProject = activeVp.Camera.NearPlane;
                planeToProject.Origin = (activeVp.Camera.NearPlane.Origin + activeVp.Camera.FarPlane.Origin) / 2;
            }

            bool success1 = activeVp.ScreenToPlane(vpMin, planeToProject, out var mins);
            bool success2 = activeVp.ScreenToPlane(vpMax, planeToProject, out var maxs);
            bool success3 = activeVp.ScreenToPlane(vpCen, planeToProject, out var cens);

            // If any one of the three projections fails, MinPoint and MaxPoint keep their
            // defaults.
            if (success1 && success2 && success3)
            {
                double xsize = Math.Abs(mins.X - maxs.X);
                double ysize = Math.Abs(mins.Y - maxs.Y);
                double zsize = Math.Abs(mins.Z - maxs.Z);
                Point3D rotationCenter = activeVp.CenterOfRotation == null ? new Point3D(0, 0, 0) : activeVp.CenterOfRotation;
                double size;

                // A plane parallel to a coordinate plane leaves one extent at zero. The side is
                // then two thirds of the smaller remaining extent, and that axis of the center
                // snaps to the rotation center. For example, ysize 30 and zsize 18 give a side of
                // 12.
                if (xsize == 0)
                {
                    size = 2.0 * Math.Min(zsize, ysize) / 3.0;
                    cens.X = rotationCenter.X;
                }
                else if (ysize == 0)
                {
                    size = 2.0 * Math.Min(zsize, xsize) / 3.0;
                    cens.Y = rotationCenter.Y;
                }
                else if (zsize == 0)
                {
                    size = 2.0 * Math.Min(xsize, ysize) / 3.0;
                    cens.Z = rotationCenter.Z;
                }
                else
                {
                    // On an oblique plane all three extents are nonzero and the side is a ninth of
                    // their sum; extents of 9, 18 and 27 give 6.
                    size = (xsize + ysize + zsize) / 9;
                }

                // Half the side is subtracted from and added to every axis of the projected
                // center, so the result is an axis-aligned cube.
                MinPoint = cens - new Vector3D(size / 2, size / 2, size / 2);
                MaxPoint = cens + new Vector3D(size / 2, size / 2, size / 2);
            }

            return new PrimitiveBoxParameters(MinPoint, MaxPoint, null);
        }

        /// <summary>
        /// Starts a box session. The active document view must be a CADDocumentViewModel, because
        /// the result of the as-cast is dereferenced. A window that is neither a BoxWindow nor a
        /// CreateExternalWindow is still registered with the workspace, but the method returns
        /// before any handler is hooked or any preview is set.
        /// </summary>
        public static void BeginBoxResizing(ModelessGeometryWindow win, PropertyData mat, string previewName, bool mesh = true, Transformation rotation = null, bool rotate = true)
        {
            CADDocumentViewModel doc = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            Project proj = doc.Proj;
            LORRAVIAViewportLayout vp = doc.CADProjectViewContext.ViewportLayout;
            BoxDraggingControl boxCtrl = doc.BoxDraggingCtrl;
            CAD3DGraph graph = (proj as ICAD3DProject).GeomGraph;

            //1. Add preview entity to geometry graph 
            List<Tuple<Entity, string, PropertyData, LabelModel>> toPreview = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);

            // The static field gets a clone of the caller's rotation, and prevRotation is a second
            // clone that is handed to boxCtrl.Show.
            BoxHelperCommands.rotation = rotation?.Clone() as Transformation;
            Transformation prevRotation = BoxHelperCommands.rotation?.Clone() as Transformation;

            boxPreview = previewName;
            canRotate = rotate;

            // When the graph already holds geometry, zoom-fit on graph updates is switched off;
            // with an empty graph the flag is left unchanged.
            if (graph.GeometryNodeEnumerator.Any())
            {
                doc.ZoomFitOnGraphUpdate = false;
            }

            // The window is registered before the type check, so later handlers can find it
            // through GetModelessWindowOfTypeForProject.
            Workspace.This.AddModelessWindow(proj, win);
            if (win is BoxWindow)
            {
                BoxWindow bw = (BoxWindow)win;

                bw.Show();
                // The control is reset with the rotate flag, then shown between the dialog's
                // corners using the prior rotation, then centered; the preview below is converted
                // from its Preview entity.
                boxCtrl.Reset(vp, canRotate);
                boxCtrl.Show(bw.Corner0, bw.Corner1, prevRotation);
                boxCtrl.Center();

                isMesh = mesh;
                // If the conversion returns null, the list stays empty and an empty preview is
                // published.
                if (isMesh)
                {
                    devDept.Eyeshot.Entities.Mesh preview = Geometer.ConvertToMesh(boxCtrl.Preview, null, false);
                    if (preview != null)
                        toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, mat, null));
                }
                else
                {
                    devDept.Eyeshot.Entities.Solid preview = Geometer.ConvertToSolid(boxCtrl.Preview);
                    if (preview != null)
                        toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, mat, null));
                }
                // Only BoxWindow sessions get key-shortcut manipulation and DataChanged wiring, so
                // edits typed into the dialog redraw the preview.
                boxInteractiveObjectManipulator = new KeyShortcutBoxManipulator(vp, boxCtrl, bw);
                bw.DataChanged += DataChanged;
            }
            else if (win is CreateExternalWindow)
            {
                CreateExternalWindow cw = (CreateExternalWindow)win;

                cw.Show();
                boxCtrl.Reset(vp, canRotate);
                boxCtrl.Show(cw.Corner0, cw.Corner1, prevRotation);
                boxCtrl.Center();

                // Create External always previews a mesh, and isMesh is forced so that later
                // DataChanged and ResetBoxPreview calls agree.
                isMesh = true;
                devDept.Eyeshot.Entities.Mesh preview = Geometer.ConvertToMesh(boxCtrl.Preview, null, false);
                if (preview != null)
                    toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, mat, null));
            }
            else return;
            // Undo/redo stays disabled for temporary geometry until CloseBoxResizing turns it back
            // on.
            proj.DisableUndoRedoForTempGeomOperation = true;
            graph.GeometryDisplayControl.ClearSelection(win);
            graph.TemporaryGeom.SetPreview(toPreview, true);
            // These three handlers are removed in CloseBoxResizing; ResetBoxPreview removes and
            // re-adds them so that each stays attached only once.
            vp.ObjectManipulator.MouseDrag += ObjectManipulatorMouseDrag;
            vp.ObjectManipulator.MouseUp += ObjectManipulatorMouseUp;
            vp.ObjectManipulator.MouseDown += ObjectManipulatorMouseDown;
            vp.CursorLabel.Suffix = "Drag corners to resize box." + System.Environment.NewLine + "Drag center to translate" + (canRotate ? "/rotate." : ".");
            if (canRotate)
                vp.CursorLabel.Suffix += System.Environment.NewLine + "2D Tool is box-aligned.";
            vp.CursorLabel.ShowSuffix = true;
            // This key handler is detached again in CloseBoxResizing, which must be given the same
            // window.
            vp.KeyDown += win.OnKeyPressed;

            // Done and Cancel from the menu go to the open dialog's Okay and Cancel through
            // BoxDone and BoxCancel.
            CommandList.DoneMenuEventHandler += BoxDone;
            CommandList.CancelMenuEventHandler += BoxCancel;
        }

        /// <summary>
        /// During a drag in one of the three box operations, it republishes the control's raw
        /// Preview entity under the preview name without any mesh or solid conversion. It then
        /// pushes the values into the dialog with mouseUp set to false.
        /// </summary>
        public static void ObjectManipulatorMouseDrag(object sender, ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.ActiveProject.ActiveOperation == "PrimitiveBox" || Workspace.This.ActiveProject.ActiveOperation == "Create External" || Workspace.This.ActiveProject.ActiveOperation == "InteractiveObjectManipulatorOperation")
            {
                // When Preview is null, an empty list is still passed to SetPreview.
                List<Tuple<Entity, string, PropertyData, LabelModel>> toPreview = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);
                CADDocumentViewModel doc = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
                BoxDraggingControl boxCtrl = doc.BoxDraggingCtrl;
                Entity preview = boxCtrl.Preview;

                if (preview != null)
                    toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, null, null));

                doc.CADProj.GeomGraph.TemporaryGeom.SetPreview(toPreview, false);
                UpdateWindow(false);
            }
        }

        /// <summary>
        /// The center is the midpoint and the dimensions are absolute differences, so the order of
        /// the corners does not matter. For example, (0,0,0) and (4,2,6) give center (2,1,3) and
        /// dims [4,2,6], and swapping the two corners gives the same result.
        /// </summary>
        private static double[] CenterAndDimensions(Point3D minPoint, Point3D maxPoint, out Point3D center)
        {
            double[] dims = new double[3];
            center = 0.5 * (minPoint + maxPoint);
            dims[0] = Math.Abs((maxPoint.X - minPoint.X));
            dims[1] = Math.Abs((maxPoint.Y - minPoint.Y));
            dims[2] = Math.Abs((maxPoint.Z - minPoint.Z));

            return dims;
        }

        /// <summary>
        /// Copies the dragging control's corners, center, sizes and, while it is rotating, its
        /// angles into the open dialog. Passing true for mouseUp marks the end of a drag: it also
        /// moves the key manipulator's origin and clears the control's rotating state.
        /// </summary>
        private static void UpdateWindow(bool mouseUp)
        {
            if (Workspace.This.ActiveProject.ActiveOperation == "PrimitiveBox" || Workspace.This.ActiveProject.ActiveOperation == "Create External" || Workspace.This.ActiveProject.ActiveOperation == "InteractiveObjectManipulatorOperation")
            {
                BoxDraggingControl boxCtrl = (Workspace.This.ActiveDocumentView as CADDocumentViewModel).BoxDraggingCtrl;
                // The corners are cloned, so the dialog receives its own point objects rather than
                // the control's.
                Point3D minPoint = boxCtrl.MinPoint.Clone() as Point3D;
                Point3D maxPoint = boxCtrl.MaxPoint.Clone() as Point3D;
                double[] dims = CenterAndDimensions(minPoint, maxPoint, out var center);

                if (Workspace.This.AnyModelessWindowsOpen())
                {
                    ModelessGeometryWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow;
                    // The BoxWindow branch runs only for PrimitiveBox or
                    // InteractiveObjectManipulatorOperation; Create External is handled in the
                    // else branch.
                    if ((win as BoxWindow) != null && (Workspace.This.ActiveProject.ActiveOperation == "PrimitiveBox" || Workspace.This.ActiveProject.ActiveOperation == "InteractiveObjectManipulatorOperation"))
                    {
                        BoxWindow boxWin = win as BoxWindow;
                        // All writes to the dialog sit between suppressChanges and
                        // finalizeChanges(false); DataChanged uses the same pair but passes true.
                        boxWin.suppressChanges();
                        // Both definition methods write the same six values. The realTimeOrigin
                        // they set on mouse up is the same point in both cases, because center is
                        // the midpoint of the corners.
                        if (boxWin.SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_DIMENSIONS)
                        {
                            boxWin.Center = center;
                            boxWin.BoxLength = dims[0];
                            boxWin.BoxWidth = dims[1];
                            boxWin.BoxHeight = dims[2];
                            boxWin.Corner0 = minPoint;
                            boxWin.Corner1 = maxPoint;
                            if (boxInteractiveObjectManipulator != null && boxInteractiveObjectManipulator.KeyBasedManipulator != null && mouseUp)
                            {
                                boxInteractiveObjectManipulator.KeyBasedManipulator.realTimeOrigin = boxWin.Center;
                            }
                        }
                        else if (boxWin.SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_TWO_CORNERS)
                        {
                            boxWin.Corner0 = minPoint;
                            boxWin.Corner1 = maxPoint;
                            boxWin.Center = center;
                            boxWin.BoxLength = dims[0];
                            boxWin.BoxWidth = dims[1];
                            boxWin.BoxHeight = dims[2];

                            if (boxInteractiveObjectManipulator != null && boxInteractiveObjectManipulator.KeyBasedManipulator != null && mouseUp)
                            {
                                boxInteractiveObjectManipulator.KeyBasedManipulator.realTimeOrigin = (boxWin.Corner0 + boxWin.Corner1) / 2;
                            }
                        }
                        // The dialog's current X and Z degrees are passed so that the degenerate Y
                        // = ±90 case keeps them. Clearing IsRotating on mouse up stops later drags
                        // from rewriting the angles until the control sets it again.
                        if (boxCtrl.IsRotating)
                        {
                            double[] angles = GetRotationAngles(boxCtrl.Rotation, boxWin.XDegrees, boxWin.ZDegrees);

                            boxWin.XDegrees = angles[0];
                            boxWin.YDegrees = angles[1];
                            boxWin.ZDegrees = angles[2];

                            if (mouseUp)
                            {
                                boxCtrl.IsRotating = false;
                            }
                        }

                        boxWin.finalizeChanges(false);
                    }
                    else if (Workspace.This.ActiveProject.ActiveOperation == "Create External")
                    {
                        CreateExternalWindow cw = win as CreateExternalWindow;
                        if (cw != null)
                        {
                            // Dimension mode writes only the center and sizes, and corner mode
                            // writes only the corners. Expansion-factor mode is switched to
                            // dimension mode once a drag ends and copies no values.
                            if (cw.SelectedDefinitionMethod == CreateExternalWindow.eExternalDefinitionMethods.DEFINED_BY_DIMENSIONS)
                            {
                                cw.Center = center;
                                cw.BoxLength = dims[0];
                                cw.BoxWidth = dims[1];
                                cw.BoxHeight = dims[2];
                            }
                            else if (cw.SelectedDefinitionMethod == CreateExternalWindow.eExternalDefinitionMethods.DEFINED_BY_TWO_CORNERS)
                            {
                                cw.Corner0 = minPoint;
                                cw.Corner1 = maxPoint;
                            }
                            else if (cw.SelectedDefinitionMethod == CreateExternalWindow.eExternalDefinitionMethods.DEFINED_BY_EXPANSION_FACTOR && mouseUp)
                            {
                                cw.SelectedDefinitionMethod = CreateExternalWindow.eExternalDefinitionMethods.DEFINED_BY_DIMENSIONS;
                            }

                            if (boxCtrl.IsRotating)
                            {
                                double[] angles = GetRotationAngles(boxCtrl.Rotation, cw.XDegrees, cw.ZDegrees);

                                cw.XDegrees = angles[0];
                                cw.YDegrees = angles[1];
                                cw.ZDegrees = angles[2];

                                if (mouseUp)
                                {
                                    boxCtrl.IsRotating = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void ObjectManipulatorMouseUp(object sender, ObjectManipulatorEventArgs e)
        {
            // A finished drag pushes values with mouseUp true, which updates realTimeOrigin and
            // ends the rotating state.
            UpdateWindow(true);
        }

        public static void ObjectManipulatorMouseDown(object sender, ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.ActiveProject.ActiveOperation == "PrimitiveBox" || Workspace.This.ActiveProject.ActiveOperation == "Create External" || Workspace.This.ActiveProject.ActiveOperation == "InteractiveObjectManipulatorOperation")
            {
                CADDocumentViewModel doc = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
                BoxDraggingControl boxCtrl = doc.BoxDraggingCtrl;
                // Asks the control to pick the nearest corner or center handle when a press
                // starts, before any drag events arrive.
                boxCtrl.NearestCornerOrCenter();
            }
        }

        /// <summary>
        /// Copies dialog edits into the control and preview, the reverse of UpdateWindow. It does
        /// nothing unless the operation is PrimitiveBox or InteractiveObjectManipulatorOperation,
        /// the BoxWindow is visible, and the control's IndexLocked is false.
        /// </summary>
        public static void DataChanged(object sender, EventArgs args)
        {
            if (Workspace.This.ActiveProject.ActiveOperation == "PrimitiveBox" || Workspace.This.ActiveProject.ActiveOperation == "InteractiveObjectManipulatorOperation")
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> toPreview = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);
                BoxWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow as BoxWindow;
                if (win != null)
                {
                    CADDocumentViewModel doc = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
                    BoxDraggingControl boxCtrl = doc.BoxDraggingCtrl;

                    if (win != null && win.IsVisible && !boxCtrl.IndexLocked)
                    {
                        win.suppressChanges();

                        Transformation tempRotation;
                        // Dimension mode derives the corners from center ± half the sizes. For
                        // example, center (1,1,1) with length 4, width 2 and height 6 gives
                        // corners (-1,0,-2) and (3,2,4). The other mode derives the center and
                        // sizes from the corners.
                        if (win.SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_DIMENSIONS)
                        {
                            Vector3D dims = new Vector3D(win.BoxLength / 2, win.BoxWidth / 2, win.BoxHeight / 2);
                            win.Corner0 = win.Center - dims;
                            win.Corner1 = win.Center + dims;
                        }
                        else
                        {
                            win.Center = 0.5 * (win.Corner0 + win.Corner1);
                            win.BoxLength = Math.Abs(win.Corner1.X - win.Corner0.X);
                            win.BoxWidth = Math.Abs(win.Corner1.Y - win.Corner0.Y);
                            win.BoxHeight = Math.Abs(win.Corner1.Z - win.Corner0.Z);
                        }
                        // Changed degrees build a new rotation and rebuild the whole preview
                        // through SetRotation from the dialog corners. Otherwise the control keeps
                        // its current axes and only its corners move.
                        if (win.DegreesChanged)
                        {
                            tempRotation = CreateRotation(win.XDegrees, win.YDegrees, win.ZDegrees);
                            SetRotation(tempRotation);
                        }
                        else
                        {
                            tempRotation = boxCtrl.Rotation?.Clone() as Transformation;
                            boxCtrl.SetCornersKeepAxes(win.Corner0, win.Corner1, tempRotation);
                        }

                        // The dialog is finalized once its fields agree, before the preview is
                        // regenerated.
                        win.finalizeChanges(true);

                        // NearestCornerOrCenter is re-run only when a preview was produced; the
                        // list stays empty when conversion returns null.
                        if (isMesh)
                        {
                            devDept.Eyeshot.Entities.Mesh preview = Geometer.ConvertToMesh(boxCtrl.Preview, null, false);
                            if (preview != null)
                            {
                                toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, null, null));
                                boxCtrl.NearestCornerOrCenter();
                            }
                        }
                        else
                        {
                            devDept.Eyeshot.Entities.Solid preview = Geometer.ConvertToSolid(boxCtrl.Preview);
                            if (preview != null)
                            {
                                toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, null, null));
                                boxCtrl.NearestCornerOrCenter();
                            }
                        }

                        doc.CADProj.GeomGraph.TemporaryGeom.SetPreview(toPreview, false);
                    }
                }
            }
        }

        /// <summary>
        /// Composes Z·Y·X rotations from degrees, with the X and Z angles negated and Y used as
        /// given. GetRotationAngles reads the matrix back with the matching signs, so angles from
        /// the dialog survive a round trip. For example, (0,90,0) gives a pure +90° turn about Y.
        /// </summary>
        public static Transformation CreateRotation(double xDegrees, double yDegrees, double zDegrees)
        {
            Transformation Xrotation = new Transformation(1.0);
            Xrotation.Rotation(-xDegrees.ToRadians(), Vector3D.AxisX);
            Transformation Yrotation = new Transformation(1.0);
            Yrotation.Rotation(yDegrees.ToRadians(), Vector3D.AxisY);
            Transformation Zrotation = new Transformation(1.0);
            Zrotation.Rotation(-zDegrees.ToRadians(), Vector3D.AxisZ);

            Transformation rotation = Zrotation * Yrotation * Xrotation;

            return rotation;
        }

        /// <summary>
        /// Extracts X, Y and Z degrees in [0,360) from a rotation matrix; a null rotation yields
        /// three zeros. Element [2,0] equals −sin of the Y angle, which is why ay1 is the negated
        /// arcsine of it.
        /// </summary>
        public static double[] GetRotationAngles(Transformation rotation, double prevX = 0.0, double prevZ = 0.0)
        {
            double[] angles = new double[3];

            if (rotation != null)
            {
                double[,] transform = rotation.Matrix;

                // Exactly ±1 means the Y angle is ±90°, where X and Z cannot be separated. The
                // caller's previous X and Z are then kept, and Y becomes 270 for +1 or 90 for −1.
                // Values only close to ±1 take the general branch.
                if (transform[2, 0] == 1 || transform[2, 0] == (-1))
                {
                    angles[2] = prevZ;
                    angles[0] = prevX;

                    if (transform[2, 0] == 1)
                    {
                        angles[1] = 270;
                    }
                    else
                    {
                        angles[1] = 90;
                    }
                }
                else
                {
                    /// Rotation Y angle
                    double[] euler1 = new double[3];

                    // Two Y angles, β and 180°−β, fit the same matrix. Each gets its own X and Z
                    // from atan2, and dividing by cos flips both signs for the second. The one
                    // with the smaller sum of squared degrees, measured before normalizing, wins.
                    // For the identity, euler1 is (0,0,0) with ss1 0, while euler2 has ±180 on
                    // each axis and ss2 97200, so euler1 is chosen.
                    double ay1 = -Math.Asin(transform[2, 0]);     // angle 1

                    euler1[1] = ay1.ToDegrees();        // beta angle (y rotation)
                    euler1[2] = -Math.Atan2(transform[1, 0] / Math.Cos(ay1), transform[0, 0] / Math.Cos(ay1)).ToDegrees();    //gamma angle (z rotation)
                    euler1[0] = -Math.Atan2(transform[2, 1] / Math.Cos(ay1), transform[2, 2] / Math.Cos(ay1)).ToDegrees();    // alpha angle (x rotation)

                    /// Secondary answer: beta = 180 - soln1 beta
                    double[] euler2 = new double[3];

                    double ay2 = Math.PI - ay1;     // angle 2

                    euler2[1] = ay2.ToDegrees();        // beta angle (y rotation)
                    euler2[2] = -Math.Atan2(transform[1, 0] / Math.Cos(ay2), transform[0, 0] / Math.Cos(ay2)).ToDegrees();    //gamma angle (z rotation)
                    euler2[0] = -Math.Atan2(transform[2, 1] / Math.Cos(ay2), transform[2, 2] / Math.Cos(ay2)).ToDegrees();    // alpha angle (x rotation)

                    /// Which solution to pick? Sum-Of-Squares

                    double ss1 = euler1[0] * euler1[0] + euler1[1] * euler1[1] + euler1[2] * euler1[2];
                    double ss2 = euler2[0] * euler2[0] + euler2[1] * euler2[1] + euler2[2] * euler2[2];

                    if (ss1 < ss2)
                        angles = euler1;
                    else
                        angles = euler2;
                }

                // Each angle is wrapped into [0,360); for example, −90 becomes 270 and 360 becomes
                // 0.
                while (angles[0] < 0)
                {
                    angles[0] += 360;
                }
                while (angles[1] < 0)
                {
                    angles[1] += 360;
                }
                while (angles[2] < 0)
                {
                    angles[2] += 360;
                }
                while (angles[0] >= 360)
                {
                    angles[0] -= 360;
                }
                while (angles[1] >= 360)
                {
                    angles[1] -= 360;
                }
                while (angles[2] >= 360)
                {
                    angles[2] -= 360;
                }
            }

            return angles;
        }

        /// <summary>
        /// Ends the session and returns the final entity, or null. Whether or not the dialog was
        /// accepted, it first detaches the key, menu and mouse handlers, ends the preview, cancels
        /// the manipulator, hides the control, clears the cursor label, sets the operation to
        /// "Idle" and re-enables undo/redo. Params keeps its defaults unless the dialog result is
        /// true. With no CADDocumentViewModel active, nothing is torn down.
        /// </summary>
        public static Entity CloseBoxResizing(ModelessGeometryWindow win, Point3D bmin, Point3D bmax, out PrimitiveBoxParameters Params)
        {
            CADDocumentViewModel doc = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            Params = new PrimitiveBoxParameters();
            if (doc != null)
            {
                Project proj = doc.Proj;
                LORRAVIAViewportLayout vp = doc.CADProjectViewContext.ViewportLayout;
                BoxDraggingControl boxCtrl = doc.BoxDraggingCtrl;
                devDept.Eyeshot.ObjectManipulator manip = vp.ObjectManipulator;
                CAD3DGraph graph = (proj as ICAD3DProject).GeomGraph;
                vp.KeyDown -= win.OnKeyPressed;

                CommandList.DoneMenuEventHandler -= BoxDone;
                CommandList.CancelMenuEventHandler -= BoxCancel;
                graph.TemporaryGeom.EndPreview();
                manip.MouseDrag -= ObjectManipulatorMouseDrag;
                manip.MouseUp -= ObjectManipulatorMouseUp;
                manip.MouseDown -= ObjectManipulatorMouseDown;
                manip.Cancel();

                boxPreview = "Box Preview";
                // The control's rotation is captured before the control is hidden; the code below
                // reads it back through BoxHelperCommands.rotation.
                rotation = boxCtrl.Rotation?.Clone() as Transformation;
                boxCtrl.Hide();
                vp.CursorLabel.ShowSuffix = false;
                vp.CursorLabel.Suffix = "";
                proj.ActiveOperation = "Idle";
                proj.DisableUndoRedoForTempGeomOperation = false;

                if (boxInteractiveObjectManipulator != null)
                {
                    boxInteractiveObjectManipulator.KeyBasedManipulator?.Unsubscribe();
                    boxInteractiveObjectManipulator.Unsubscribe();
                }

                // A false dialog result clears the stored rotation, and the method falls through
                // to return null.
                if (!win.ModelessResult)
                    rotation = null;
                else
                {
                    // Params receives clones of the given corners, plus the angles currently shown
                    // by whichever dialog type is open.
                    Params.Corner0 = bmin.Clone() as Point3D;
                    Params.Corner1 = bmax.Clone() as Point3D;

                    if (win is BoxWindow)
                    {
                        BoxWindow bw = win as BoxWindow;
                        Params.Angles[0] = bw.XDegrees;
                        Params.Angles[1] = bw.YDegrees;
                        Params.Angles[2] = bw.ZDegrees;
                    }
                    else if (win is CreateExternalWindow)
                    {
                        CreateExternalWindow cw = win as CreateExternalWindow;
                        Params.Angles[0] = cw.XDegrees;
                        Params.Angles[1] = cw.YDegrees;
                        Params.Angles[2] = cw.ZDegrees;
                    }

                    boxCenter = (Params.Corner0 + Params.Corner1) / 2;
                    // Both a mesh from the preview and an axis-aligned solid from bmin and bmax
                    // are built; if either is null the method returns null, even though only one
                    // of them is used.
                    devDept.Eyeshot.Entities.Mesh preview = Geometer.ConvertToMesh(boxCtrl.Preview);
                    Solid box = Geometer.getSolidBox(bmin, bmax);

                    if (preview == null || box == null)
                        return null;
                    if (isMesh)
                    {
                        // The result is tagged with finalBox and a new Identity, selected on its
                        // own, and added to the viewport so that the manipulator can act on it.
                        preview.EntityData = new object[] { finalBox, new Identity() };
                        preview.Selected = true;

                        vp.Entities.ClearSelection();
                        vp.Entities.Add(preview);
                    }
                    else
                    {
                        box.EntityData = new object[] { finalBox, new Identity() };
                        box.Selected = true;

                        vp.Entities.ClearSelection();
                        vp.Entities.Add(box);
                    }
                    // This local hides the static field. It is filled only when canRotate is set,
                    // so a non-rotating session leaves Params.Rotation unset and the solid
                    // unrotated.
                    Transformation rotation = null;
                    if (BoxHelperCommands.rotation != null && canRotate)
                    {
                        rotation = BoxHelperCommands.rotation.Clone() as Transformation;                        
                        Params.Rotation = BoxHelperCommands.rotation.Clone() as Transformation;
                    }
                    if (isMesh)
                    {
                        // On the mesh path the manipulator is enabled with the rotation and then
                        // cancelled, and the mesh is removed from the viewport before being
                        // returned; no transformation is applied to the mesh here.
                        manip.Enable(rotation, true);
                        manip.Cancel();
                        vp.Entities.Remove(preview);
                        return preview;
                    }
                    else
                    {
                        // The solid is turned about boxCenter by composing a translation to the
                        // center, the rotation and a translation back, then applied. The resulting
                        // transformation replaces the Identity in EntityData[1]. Without a
                        // rotation the solid is returned axis-aligned and still tagged with
                        // Identity.
                        if (rotation != null)
                        {
                            manip.Enable(null, true);
                            manip.Transformation *= new Translation(new Vector3D(Point3D.Origin, boxCenter));
                            manip.Transformation *= rotation.Clone() as Transformation;
                            manip.Transformation *= new Translation(new Vector3D(boxCenter, Point3D.Origin));
                            manip.Apply();
                            manip.Enable(rotation, true);

                            (box.EntityData as object[])[1] = manip.Transformation;
                            vp.Entities.Regen();
                            manip.Cancel();
                            vp.Entities.Remove(box);
                        }
                        return box;
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the preview with the given rotation and then restores the previously stored
        /// one. The control therefore shows input, but the value CloseBoxResizing later reads from
        /// the static field is unchanged until the control's own rotation is captured.
        /// </summary>
        public static void SetRotation(Transformation input)
        {
            Transformation temp = rotation?.Clone() as Transformation;
            rotation = input?.Clone() as Transformation;
            ResetBoxPreview();
            rotation = temp;
        }
        
        /// <summary>
        /// Rebuilds the preview from the open dialog's corners using the stored rotation. Handlers
        /// are removed and added again, so each stays attached only once.
        /// </summary>
        public static void ResetBoxPreview()
        {
            // The current preview is ended and the control hidden and reset before anything else,
            // so when no modeless window is open the control stays hidden and nothing is
            // republished.
            CADDocumentViewModel doc = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            CAD3DGraph graph = doc.CADProj.GeomGraph;
            LORRAVIAViewportLayout vp = doc.CADProjectViewContext.ViewportLayout;
            devDept.Eyeshot.ObjectManipulator manip = vp.ObjectManipulator;
            BoxDraggingControl boxCtrl = doc.BoxDraggingCtrl;
            // This clone is what SetRotation relies on, since it reads the rotation that was
            // swapped in just before the call.
            Transformation temp = rotation?.Clone() as Transformation;

            List<Tuple<Entity, string, PropertyData, LabelModel>> toPreview = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);
            
            graph.TemporaryGeom.EndPreview();
            boxCtrl.Hide();
            boxCtrl.Reset(vp, canRotate);
            
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                ModelessGeometryWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow;
                if (win is BoxWindow)
                {
                    BoxWindow bw = win as BoxWindow;
                    // A BoxWindow preview follows isMesh, and the key manipulator's origin moves
                    // to the dialog center; a CreateExternalWindow preview is always a mesh.
                    boxCtrl.Show(bw.Corner0, bw.Corner1, temp);
                    if (isMesh)
                    {
                        devDept.Eyeshot.Entities.Mesh preview = Geometer.ConvertToMesh(boxCtrl.Preview, null, false);
                        if (preview != null)
                            toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, null, null));
                    }
                    else
                    {
                        devDept.Eyeshot.Entities.Solid preview = Geometer.ConvertToSolid(boxCtrl.Preview);
                        if (preview != null)
                            toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, null, null));
                    }

                    if (boxInteractiveObjectManipulator != null && boxInteractiveObjectManipulator.KeyBasedManipulator != null)
                    {
                        boxInteractiveObjectManipulator.KeyBasedManipulator.realTimeOrigin = bw.Center;
                    }
                }
                else if (win is CreateExternalWindow)
                {
                    CreateExternalWindow cw = win as CreateExternalWindow;
                    boxCtrl.Show(cw.Corner0, cw.Corner1, temp);
                    devDept.Eyeshot.Entities.Mesh preview = Geometer.ConvertToMesh(boxCtrl.Preview, null, false);
                    if (preview != null)
                        toPreview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(preview, boxPreview, null, null));
                }
                // Centering, clearing the selection and publishing with true mirror the steps in
                // BeginBoxResizing.
                boxCtrl.Center();
                graph.GeometryDisplayControl.ClearSelection(win);
                graph.TemporaryGeom.SetPreview(toPreview, true);
                manip.MouseDrag -= ObjectManipulatorMouseDrag;
                manip.MouseUp -= ObjectManipulatorMouseUp;
                manip.MouseDown -= ObjectManipulatorMouseDown;
                manip.MouseDrag += ObjectManipulatorMouseDrag;
                manip.MouseUp += ObjectManipulatorMouseUp;
                manip.MouseDown += ObjectManipulatorMouseDown;
                vp.CursorLabel.Suffix = "Drag corners to resize box." + System.Environment.NewLine + "Drag center to translate" + (canRotate ? "/rotate." : ".");
                if (canRotate)
                    vp.CursorLabel.Suffix += System.Environment.NewLine + "2D Tool is box-aligned.";
            }
        }

        /// <summary>
        /// Forwards the Done menu action to the open modeless window's Okay. It assumes that window
        /// is a ModelessGeometryWindow, because the result of the as-cast is dereferenced.
        /// </summary>
        public static void BoxDone(object parameter, DoneCancelMenuEventArgs args)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                ModelessGeometryWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow;
                win.Okay();
            }
        }

        /// <summary>
        /// Forwards the Cancel menu action to the open window's Cancel, with the same lookup as
        /// BoxDone.
        /// </summary>
        public static void BoxCancel(object parameter, DoneCancelMenuEventArgs args)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                ModelessGeometryWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow;
                win.Cancel();
            }
        }
        #endregion

        #region ICommands

        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        public ICommand ResetBoxCommand
        {
            get
            {
                if (_resetBoxCommand == null)
                {
                    _resetBoxCommand = new RelayCommand(p => this.OnResetBox(p), p => this.CanResetBox(p));
                }

                return _resetBoxCommand;
            }
        }

        /// <summary>
        /// Enabled only for a CADDocumentViewModel whose operation is PrimitiveBox, Create External
        /// or AddEditSearchGridOperation.
        /// </summary>
        bool CanResetBox(object parameter)
        {
            Boolean canAdd = false;
            CADDocumentViewModel doc = null;
            if (CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(true, parameter, out doc))
            {
                canAdd = doc.Proj.ActiveOperation == "PrimitiveBox" ||
                         doc.Proj.ActiveOperation == "Create External" ||
                         doc.Proj.ActiveOperation == "AddEditSearchGridOperation";
            }
            return canAdd;
        }

        /// <summary>
        /// Resets whichever modeless geometry window the workspace returns for the active project.
        /// </summary>
        void OnResetBox(object parameter)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                ModelessGeometryWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow;

                win.Reset();
            }
        }

        public ICommand Toggle2DBoxToolCommand
        {
            get
            {
                if (_toggle2DBoxToolCommand == null)
                {
                    // The command is created on first access and then reused, like
                    // ResetBoxCommand.
                    _toggle2DBoxToolCommand = new RelayCommand(p => this.OnToggle2DTool(p), p => this.CanToggle2DTool(p));
                }

                return _toggle2DBoxToolCommand;
            }
        }

        /// <summary>
        /// Besides the operation check, this reads the static canRotate flag left by the most
        /// recent BeginBoxResizing call.
        /// </summary>
        bool CanToggle2DTool(object parameter)
        {
            Boolean canAdd = false;
            CADDocumentViewModel doc = null;
            if (CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(true, parameter, out doc))
            {
                canAdd = (doc.Proj.ActiveOperation == "PrimitiveBox" || doc.Proj.ActiveOperation == "Create External") && canRotate == true;
            }
            return canAdd;
        }

        /// <summary>
        /// Calls the open dialog's own Toggle2DTool; window types other than BoxWindow and
        /// CreateExternalWindow are ignored.
        /// </summary>
        void OnToggle2DTool(object parameter)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                ModelessGeometryWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as ModelessGeometryWindow;
                if ((win as BoxWindow) != null)
                {
                    BoxWindow bw = win as BoxWindow;
                    bw.Toggle2DTool();
                }
                else if ((win as CreateExternalWindow) != null)
                {
                    CreateExternalWindow cw = win as CreateExternalWindow;
                    cw.Toggle2DTool();
                }
            }
        }
        #endregion // ICommands
    }
}
