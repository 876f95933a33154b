/*
 * Holds the dialog and command code behind several developer commands: prompting for comma- or
 * space-separated values, extracting non-terrain and overhang-free surfaces from the external
 * shell, turning closed mesh boundaries into paths, and small handler objects whose public fields
 * the caller fills before wiring their methods to a dialog's events. The texture handlers run a
 * preview action while the dialog is open. When the dialog closes, they either undo the preview or
 * recompute texture status from the two scale points and do a real undoable action. The surface
 * handler builds a preview on a long action and reuses or rebuilds that mesh when OK is pressed.
 * The face filter handler turns typed box limits into a face selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using EntityOperators.Map;
using IGLUtil;
using Microsoft.Win32;
using LORRAVIA.StageFactors;
using LORRAVIA.UserInterface;
using Application = System.Windows.Application;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Point3D = devDept.Geometry.Point3D;
using LORRAVIA.CSVControls;


namespace LORRAVIA {
    public partial class DeveloperCommands : CommandList {
        /// <summary>
        /// Separator used together with a space when GetValueFromUser splits the typed text.
        /// </summary>
        private const char COMMA = ',';

        #region Helper Classes/Methods
        public static class UserPromptUtility {
            /// <summary>
            /// Shows the hint, then a text popup. Returns false if the popup is dismissed without a
            /// positive result; otherwise returns true only when at least one non-empty token was
            /// typed. For example, "3, 5 ,7" with int.Parse yields 3, 5 and 7.
            /// </summary>
            public static bool GetValueFromUser<T>(string hint, Func<string, T> parser, out IEnumerable<T> value) {
                value = null;
                MessageBox.Show(hint);

                EditTextPopup dlg = new EditTextPopup(Application.Current.MainWindow, "", "Edit Name");

                dlg.ShowDialog();

                if (!dlg.ModelessResult)
                {
                    return false;
                }

                string name = dlg.new_ent_name;

                // The sequence is lazy, so parser runs on each enumeration. Any() below runs it
                // once, and the caller runs it again. Empty tokens (from "1, 2" or a doubled
                // separator) are dropped. A parser that throws on a token throws here, not at the caller's first use.
                value = name?.Split(new[] {DeveloperCommands.COMMA, ' '}, StringSplitOptions.RemoveEmptyEntries).Select(parser);

                return value.Any();
            }
        }
        #endregion Helper Classes/Methods


        #region Commands
        public partial class DebugFindNonTerrainTrianglesUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            /// <summary>
            /// Adds the external shell's triangles picked by NonTerrainFinder as a geology mesh
            /// node, then removes overhang and adds a second node. Each node is its own undo
            /// action, so the first node stays even if a later step fails or finds no overhang.
            /// </summary>
            public override void Execute(object parameter)
            {
                var ext = GeomGraph.ExternalShell;
                if (ext == null)
                {
                    MessageBox.Show("External has not been defined");
                    return;
                }

                var primitiveFinder = new NonTerrainFinder(ext.Triangles, ext.Vertices, 0.1);

                primitiveFinder.GetTriangleIndices(out var indices);
                // The kept triangles still index the full shell vertex list, so the cleanup below
                // is given clones of every shell vertex along with them.
                var resTris = ext.Triangles.SubSet(indices).ToList();

                List<Point3D> resVs = null;
                if (!Repair.BasicCleanUp(resTris, out resTris,
                        ext.Vertices.Select(pt => pt.Clone() as Point3D).ToArray(), out resVs, null,
                        out var _))
                {
                    MessageBox.Show("Error on cleaning up the non terrain surface");
                    return;
                }

                //create 3d surface geom node

                if (!UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, "Non terrain surface", null, new Mesh(resVs, resTris), CAD3DGraph.GEOLOGY_ROLE))) MessageBox.Show("Cannot create the non terrain surface geometry node");

                //remove overhang
                if (!SurfaceGeometry.RemoveOverhang(resTris, resVs, out var resTrisWithoutOverhang))
                {
                    MessageBox.Show("Error removing the overhang of the surface");
                    return;
                }

                // Equal counts mean RemoveOverhang dropped no triangle. For example, 500 in and
                // 500 out ends the command after the first node.
                if (resTrisWithoutOverhang.Count == resTris.Count)//no overhang was removed
                {
                    MessageBox.Show("No overhang found and removed");
                    return;
                }

                // The overhang-free triangles still index resVs, so they are cleaned again against
                // clones of those vertices before the second node is made.
                resTris = resTrisWithoutOverhang;
                //cleanup
                if (!Repair.BasicCleanUp(resTris, out resTris,
                        resVs.Select(pt => pt.Clone() as Point3D).ToArray(), out resVs, null,
                        out var _))
                {
                    MessageBox.Show("Error on cleaning up the non terrain surface without overhang");
                    return;
                }

                //create 3d surface geom node

                if (!UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, "Non terrain surface without overhang", null,
                        new Mesh(resVs, resTris), CAD3DGraph.GEOLOGY_ROLE))) MessageBox.Show("Cannot create the non terrain surface geometry node without overhang");

            }
        }

        public class FindCyclesUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public FindCyclesUIC(Workspace context) : base(context) { }
            /// <summary>
            /// Adds one construction-role path node, each as its own undo action, for every closed
            /// boundary found in every mesh held as a clean entity by the nodes in UID2GN. Entities
            /// that are not meshes are skipped.
            /// </summary>
            public override void Execute(object parameter)
            {
                foreach (var m in UID2GN.Select(kv => kv.Value.CleanEntity).OfType<Mesh>())
                {
                    foreach (var ns in Geometer.FindClosedBoundaries(m))
                    {
                        UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, "path", null, ns, CAD3DGraph.CONSTRUCTION_ROLE));
                    }
                }
            }
        }

        #endregion Commands

        #region private classes

        /// <summary>
        /// State for the image texture dialog's Accept and OK events. The caller sets the fields
        /// before wiring the two methods to the dialog. previewAction is reused for every preview,
        /// and only its texture is changed.
        /// </summary>
        private class ImageTextureTransformMsgHandler
        {
            public ImageTextureTransformDialogBase dlgBase;
            public CAD3DProject proj;
            public TextureModel texture;
            public ApplyTextureAction previewAction;
            public Dictionary<string, TextureStatus> nodesTextureStatus;
            public DeveloperCommands dc;
            public List<GeometryNodeView> applicableViews;
            public ImageTextureTransformWindow dlg;
            public GeometryNode node;
            public CADProjectViewContext projViewContext;
            public IEnumerable<GeometryNode> selectedNodes;

            #region methods

            /// <summary>
            /// Applies the dialog's current settings as a preview. A changed file name is imported
            /// and replaces both this.texture and the preview's texture; then texture status is
            /// recomputed from the two scale points for applicableViews and the preview is done
            /// again. An import failure shows the error and leaves the previous preview in place.
            /// </summary>
            public void ViewEventHandler_Accept(object sender, EventArgs args)
            {
                if (dlgBase.ImageFilename != dlgBase.OldImageFileName)
                {
                    if (!TextureCommandUtilty.OnImportTextureFromFile(dlgBase.ImageFilename, proj, out var texture, out string err))
                    {
                        MessageBox.Show(err);
                        return;
                    }
                    this.texture = texture;

                    previewAction.DefinedTexture = texture;
                }

                nodesTextureStatus = dc.GetUpdatedTextureStatusFromScalePoints(applicableViews,
                                                        texture.Image,
                                                        dlgBase.ImageScale1Pt,
                                                        dlgBase.ImageScale2Pt,
                                                        nodesTextureStatus);

                previewAction.Do();

            }

            /// <summary>
            /// On cancel, the preview is undone and nothing is applied. On OK, nodesTextureStatus
            /// must hold an entry under the node's UID, or the lookup throws.
            /// </summary>
            public void ViewEventHandler_OK(object sender, CancelEventArgs args)
            {
                if(!dlg.ModelessResult)
                {
                    previewAction.Undo();
                    return;
                }

                TextureStatus ts = nodesTextureStatus[node.UID];
                bool scalePointChanged = !ts.OldTextureCoordinates.SequenceEqual(ts.NewTextureCoordinates);
                // Confirmation is asked only when the scale points moved and the node already has
                // more than one texture in the current stage; with one texture, no question is
                // shown. Answering No undoes the preview.
                if (scalePointChanged &&
                    node.AppliedImageTextures[projViewContext.CurrentStage].Count > 1 &&
                    MessageBox.Show("The scale point(s) has changed, it will change the geometry in other assigned textures. " +
                                    "Are you sure you to add new texture with the changed scale points?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    previewAction.Undo();
                    return;
                }

                nodesTextureStatus = dc.GetUpdatedTextureStatusFromScalePoints(applicableViews,
                                                        texture.Image,
                                                        dlgBase.ImageScale1Pt,
                                                        dlgBase.ImageScale2Pt,
                                                        nodesTextureStatus);

                // The real action covers all selected nodes and uses the status recomputed just
                // above. It goes through the project's undo manager, so it can be undone.
                ApplyTextureAction texAction = new ApplyTextureAction(
                    projViewContext.CAD3DProject,
                    projViewContext.CurrentStage,
                    selectedNodes,
                    texture,
                    nodesTextureStatus);

                projViewContext.CAD3DProject.UndoRedoManager.DoAction(texAction);
            }

            #endregion methods
        }

        /// <summary>
        /// State for the add-surface-from-points dialog. mesh holds the last built surface and is
        /// shared between the preview and OK handlers, so OK can reuse it.
        /// </summary>
        private class AddSurfaceFromPointHandler
        {
            public CSVImporterConstructor window;
            public Project proj;
            public string surfaceName;
            public List<PointRGB> ptsRGB;
            public AddSurfaceFromPointsWindow win;
            public Entity mesh;
            public List<Tuple<Entity, string, PropertyData, LabelModel>> newPieces;
            public CAD3DGraph geom_graph;
            public PropertyData tempMat;

            #region methods

            public int GetColumnIndex(string title)
            {
                return window.GetColumnIndex(title);
            }

            /// <summary>
            /// Builds either a surface or a point cloud for preview and reports its size through
            /// pas: the surface's vertex count, or the number of coloured points. pas starts as the
            /// window's point count, which is what the caller sees when the surface build fails and
            /// false is returned.
            /// </summary>
            public bool ViewEventHandler_PreviewAction(object sender, SurfaceFromPointsArguments args, out int pas)
            {
                int pasTemp = 0;
                pas = win.Points.Count;
                // Reset so that, if this build fails, a surface from an earlier preview is not
                // reused.
                mesh = null;
                newPieces = new List<Tuple<Entity, string, PropertyData, LabelModel>>(2);
                if (!win.ShowOriginalPoints)
                {
                    // Runs on the long action's worker. It writes mesh and pasTemp, which this
                    // method reads straight after DoLongAction returns.
                    DoWorkEventHandler doWork = (s, e) =>
                    {
                        BackgroundWorker worker = s as BackgroundWorker;
                        List<Point3D> points = new List<Point3D>();
                        foreach (var pr in win.Points)
                        {
                            points.Add(win.Points.ModelExtractor(pr));
                        }
                        mesh = SurfaceFromPointsOperationNode.BuildSurface(points,
                        args.interpolateOn, args.extrapolateOn, args.interpMethod, args.resolutionType, worker, args.pcSimplificationParameters);
                        // A built mesh without vertices leaves pasTemp at 0.
                        if (mesh?.Vertices != null)
                        {
                            pasTemp = mesh.Vertices.Length;
                        }
                    };

                    proj.LongActionHandler.SetupLongAction("Constructing Surface...");
                    proj.LongActionHandler.DoLongAction(doWork, args);

                    if (mesh != null)
                    {
                        Entity meshTemp = (Entity)mesh.Clone();
                        // Only the preview copy is shifted by the graph's global offset; mesh
                        // itself stays unshifted for the OK handler's import.
                        meshTemp.Translate(-1 * geom_graph.GlobalOffset);
                        newPieces.Add(new Tuple<Entity, string, PropertyData, LabelModel>(meshTemp, this.surfaceName, tempMat, null));
                    }
                    else
                    {
                        return false;
                    }
                }
                // When original points are shown, the surface branch is skipped, so mesh stays
                // null and OK will build the surface.
                if (win.ShowOriginalPoints)
                {
                    //Create Fast Point Cloud for points to display
                    DTMNodeView.GetPointArranyAndColourArray(ptsRGB, out var pVertices, out var ColorsArray);
                    RFCFastPointCloud pointCloud = new RFCFastPointCloud(pVertices, ColorsArray)
                    {
                        ColorArray = ColorsArray,
                        LineWeight = 5f,
                        LineWeightMethod = colorMethodType.byLayer
                    };

                    if (pointCloud != null)
                    {
                        Entity originalPoints = (Entity)pointCloud.Clone();
                        newPieces.Add(new Tuple<Entity, string, PropertyData, LabelModel>(originalPoints, "Points", tempMat, null));
                        pasTemp = ptsRGB.Count;
                    }
                    else
                    {
                        return false;
                    }
                }
                geom_graph.TemporaryGeom.SetPreview(newPieces);
                pas = pasTemp;
                return true;
            }

            //Add surface view event handler
            public void ViewEventHandler_OKAction(object sender, CancelEventArgs args)
            {
                // The preview is ended and the active operation cleared whether the dialog was
                // accepted or cancelled.
                geom_graph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = "";
                if (win.ModelessResult)
                {
                    // The surface is rebuilt when no preview surface exists (for example, only
                    // points were previewed or the build failed) or when the window reports that
                    // its settings changed since the preview.
                    if (mesh == null || !win.IsSurfaceUpToDate)
                    {
                        proj.LongActionHandler.SetupLongAction("Constructing Surface...");
                        proj.LongActionHandler.DoLongAction(DoSurfaceConstruction, args);
                    }

                    if (mesh != null)
                    {
                        // The unshifted mesh is imported under surfaceName in the Geology role,
                        // through the action the project picks for ImportXYZRGB. If the undo
                        // manager rejects it, the action's log is shown.
                        var act = proj.GetAppropriateAction("ImportXYZRGB", geom_graph, surfaceName, mesh, "Geology");
                        if (!proj.UndoRedoManager.DoAction(act))
                        {
                            System.Windows.MessageBox.Show("Unable to complete add surface operation.\n\n" + act.Log);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unable to create surface with given parameters.");
                    }
                }
            }

            /// <summary>
            /// The function to be executed in the long work thread that constructs the surface while the
            /// LongActionHandler is shown
            /// </summary>
            /// <param name="s">the background worker</param>
            /// <param name="e">the argument passing with the BackGround</param>
            private void DoSurfaceConstruction(object s, DoWorkEventArgs e)
            {
                // Unlike the preview build, the parameters come from the window's properties and e
                // is unused. The result is left in mesh for the OK handler.
                BackgroundWorker worker = s as BackgroundWorker;
                List<Point3D> points = new List<Point3D>();
                foreach (var pr in win.Points)
                {
                    points.Add(win.Points.ModelExtractor(pr));
                }
                mesh = SurfaceFromPointsOperationNode.BuildSurface(points,
                    win.InterpolateOn, win.Extrapolate, win.InterpolationMethod, win.InterpolationResolution, worker, win.SimplificationParameters);
            }

            #endregion methods
        }

        /// <summary>
        /// Selects the mesh faces of the given nodes that fall inside the box typed into the filter
        /// dialog.
        /// </summary>
        private class FaceSelectFilterDialogHandler
        {
            public CADProjectViewContext projViewContext;
            public IEnumerable<GeometryNode> nodes;
            public FaceSelectFilterDialogBase dlgBase;

            #region methods

            /// <summary>
            /// Clears the current selection in the geometry display, passing sender on to the
            /// display control.
            /// </summary>
            public void ViewEventHandler_Clear(object sender, EventArgs args)
            {
                projViewContext.CAD3DProject.GeomGraph.GeometryDisplayControl.ClearSelection(sender);
            }

            /// <summary>
            /// Replaces the selection (SET) with every face piece that has at least one triangle
            /// vertex inside the filter box. When nodes is null, the method returns and the
            /// selection is left untouched.
            /// </summary>
            public void ViewEventHandler_Cursor(object sender, EventArgs args)
            {
                SelectionBehaviour behaviour = SelectionBehaviour.SET;
                if (nodes == null)
                    return;
                ///1. Get Filter value from dialog
                double xMin, yMin, xMax, yMax, zMin, zMax;
                dlgBase.GetNonOffsetValues(out xMin, out yMin, out xMax,
                                           out yMax, out zMin, out zMax);

                HashSet<EntityPiece> totalPieces = new HashSet<EntityPiece>();

                //For each selected node
                foreach (var node in nodes)
                {
                    // Nodes without a mesh or with no vertices are skipped.
                    Point3D[] pts = node?.Sub?.Mesh?.Vs?.ToArray();
                    if (pts != null && pts.Any())
                    {
                        List<int> inTriangles = new List<int>();
                        // ptMin starts at the largest values and ptMax at the smallest. Below,
                        // ptMax receives the lower limits and ptMin the upper ones, and they are
                        // passed to IsInsideBoundingBox in that order. An axis whose filter is off
                        // keeps these extremes, so it does not restrict the selection.
                        Point3D ptMin = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                        Point3D ptMax = new Point3D(double.MinValue, double.MinValue, double.MinValue);

                        for (int i = 0; i < node.Sub.Mesh.Ts.Count; i++)
                        {
                            var tri = node.Sub.Mesh.Ts[i];

                            if (dlgBase.IsByElevation)
                            {
                                ptMin.Z = zMax;
                                ptMax.Z = zMin;
                            }

                            if (dlgBase.IsByXYCoord)
                            {
                                // X and Y limits are ordered with Min and Max, so entering xMin 10
                                // and xMax 2 gives the same range as 2 to 10. The Z limits above
                                // are used as entered.
                                ptMax.X = Math.Min(xMin, xMax);
                                ptMax.Y = Math.Min(yMin, yMax);

                                ptMin.X = Math.Max(xMin, xMax);
                                ptMin.Y = Math.Max(yMin, yMax);
                            }

                            // One vertex inside the box is enough to select the triangle.
                            if (Geometer.IsInsideBoundingBox(pts[tri.V1], ptMax, ptMin)
                                || Geometer.IsInsideBoundingBox(pts[tri.V2], ptMax, ptMin)
                                || Geometer.IsInsideBoundingBox(pts[tri.V3], ptMax, ptMin))
                            {
                                inTriangles.Add(i);
                            }
                        }

                        // Triangle indices are passed as mesh triangle ids and converted to the
                        // ids of the faces as displayed.
                        var pieces = node.Sub.GetFaceEntityPiecesByMTIDs(inTriangles, convertToDisplayedFaceMTIDs:true);
                        if (pieces != null && pieces.Any())
                        {
                            // The set keeps each piece only once across all nodes.
                            totalPieces.AddRange(pieces);
                        }
                    }
                }

                ///3.Visualization
                projViewContext.CAD3DProject.GeomGraph.GeometryDisplayControl
                                   .modifyGeometrySelectionWithHit(behaviour, totalPieces, sender);
            }

            #endregion methods
        }

        /// <summary>
        /// State for a second image texture dialog, which adds a texture to one node. The caller
        /// fills the fields before wiring the methods.
        /// </summary>
        private class ImageTextureTransformHandler
        {
            public DeveloperCommands dc;
            public ImageTextureTransformDialogBase dlgBase;
            public OpenFileDialog openFileDialog;
            public CAD3DProject proj;
            public TextureModel texture;
            public ApplyTextureAction previewAction;
            public Dictionary<string, TextureStatus> nodesTextureStatus;
            public List<GeometryNodeView> views;
            public ImageTextureTransformWindow dlg;
            public GeometryNode node;
            public CADProjectViewContext projViewContext;

            #region methods

            /// <summary>
            /// Same preview flow as the other texture handler, except in two points. When the name
            /// has changed, the file imported is openFileDialog.FileName rather than
            /// dlgBase.ImageFilename. Status is recomputed for views.
            /// </summary>
            public void ViewEventHandler_Accept(object sender, EventArgs args)
            {
                if (dlgBase.ImageFilename != dlgBase.OldImageFileName)
                {
                    if (!TextureCommandUtilty.OnImportTextureFromFile(openFileDialog.FileName, proj, out var texture, out string err))
                    {
                        MessageBox.Show(err);
                        return;
                    }

                    this.texture = texture;

                    previewAction.DefinedTexture = texture;
                }

                nodesTextureStatus = dc.GetUpdatedTextureStatusFromScalePoints(views,
                                                                   texture.Image,
                                                                   dlgBase.ImageScale1Pt,
                                                                   dlgBase.ImageScale2Pt,
                                                                   nodesTextureStatus);
                previewAction.Do();
            }

            /// <summary>
            /// The preview is undone in both branches, so the added texture comes only from the
            /// action below.
            /// </summary>
            public void ViewEventHandler_OK(object sender, CancelEventArgs args)
            {
                if(!dlg.ModelessResult)
                {
                    previewAction.Undo();
                    return;
                }
                previewAction.Undo();

                nodesTextureStatus = dc.GetUpdatedTextureStatusFromScalePoints(views,
                                                                    texture.Image,
                                                                    dlgBase.ImageScale1Pt,
                                                                    dlgBase.ImageScale2Pt,
                                                                    nodesTextureStatus);

                // The status is read after recomputation under node.UID, which must be present.
                // Confirmation is asked whenever the scale points moved, whatever the node's
                // texture count. Answering No leaves nothing applied.
                TextureStatus ts = nodesTextureStatus[node.UID];
                bool scalePointChanged = !ts.OldTextureCoordinates.SequenceEqual(ts.NewTextureCoordinates);
                if (scalePointChanged &&
                    MessageBox.Show("The scale point(s) has changed, it will change the geometry in other assigned textures. " +
                                    "Are you sure you to add new texture with the changed scale points?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Adds the texture to this node alone using its status entry. The action runs
                // through the undo manager's async path with the long action handler and the label
                // shown.
                AddImageTextureAction action = new AddImageTextureAction(
                    projViewContext.CAD3DProject,
                    projViewContext.CurrentStage,
                    node,
                    texture,
                    nodesTextureStatus[node.UID]);

                projViewContext.CAD3DProject.UndoRedoManager.DoActionAsync(
                    action,
                    projViewContext.CAD3DProject.LongActionHandler,
                    null,
                    null,
                    "Add new image texture",
                    true,
                    true);

                // Refreshes the view options once the action has been started.
                projViewContext.RefreshViewOptions();
            }

            #endregion methods
        }

        #endregion
    }

}
