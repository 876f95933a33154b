/*
 * Implements the developer commands that add, edit and delete image textures on geometry nodes,
 * and that import a textured model file. Add and Edit first build a TextureStatus per applicable
 * node view, with old IDs and coordinates from the node's current texture mapping and new
 * coordinates from a planar projection of the mesh. They then apply an ApplyTextureAction as a
 * live preview and open a modeless transform dialog. Each preview update recomputes the new
 * coordinates from the dialog's two scale points and re-applies the preview. Closing the dialog
 * either restores the original texture or commits the change through the project's undo/redo
 * manager. The status dictionary and the texture variable are captured by the dialog's event
 * handlers, so the handlers see and change the same instances as the surrounding method.
 */
using Microsoft.Win32;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public partial class DeveloperCommands : CommandList
    {
        #region Customized Methods for Adding/Editing Textures
        /// <summary>
        /// Turns the two scale points, given in image pixels, into a UV rectangle and regenerates
        /// the new coordinates of every applicable mesh view from its bounding box. For example, an
        /// image of 200x100 with points (20,10) and (120,60) gives scale 0.5 by 0.5, start U 0.1
        /// and start V 0.6. Start V is taken from the second point's Y. The same dictionary
        /// instance is changed in place and returned. A view whose UID has no entry makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, TextureStatus> GetUpdatedTextureStatusFromScalePoints(List<GeometryNodeView> applicableViews, System.Drawing.Image texImage, System.Windows.Point scalePoint1, System.Windows.Point scalePoint2, Dictionary<string, TextureStatus> nodesTextureStatus)
        {
            // The points are doubles, so these divisions are floating-point even though the image
            // sizes are integers.
            var scaleX = Math.Abs(scalePoint2.X - scalePoint1.X) / texImage.Width;
            var scaleY = Math.Abs(scalePoint2.Y - scalePoint1.Y) / texImage.Height;
            var startPointU = scalePoint1.X / texImage.Width;
            var startPointV = scalePoint2.Y / texImage.Height;
            var transformRect = new Rect(startPointU, startPointV, scaleX, scaleY);
            foreach (GeometryNodeView applicableView in applicableViews)
            {
                // Only views whose first viewed geometry is a Mesh with both bounding-box corners
                // set are updated. Other views keep their existing status unchanged.
                if (applicableView?.ViewedGeometryList?.FirstOrDefault()?.Entity is Mesh mesh && mesh?.BoxMax != null && mesh?.BoxMin != null)
                {
                    var uid = applicableView.getUIDFromModel();
                    var updatedCoordinates = ApplyTextureAction.GenerateTextureCoordinatesByMinMax(mesh.BoxMax, mesh.BoxMin, startPointU, startPointV, transformRect, nodesTextureStatus[uid].NewTextureCoordinates);
                    // The array is replaced only when the generated sequence differs, so an
                    // unchanged status keeps its original array reference.
                    if (!nodesTextureStatus[uid].NewTextureCoordinates.SequenceEqual(updatedCoordinates))
                    {
                        nodesTextureStatus[uid].NewTextureCoordinates = updatedCoordinates;
                    }
                }
            }
            return nodesTextureStatus;
        }

        /// <summary>
        /// Builds the before and after texture state of one view for the given stage. The viewed
        /// geometry must be a Mesh. Its per-corner texture coordinates are first overwritten with
        /// the planar projection, and the new coordinates are then derived from that projection or
        /// from the external array.
        /// </summary>
        private TextureStatus InstantiateTextureStatusOfGeometryView(GeometryNodeView view, PointF[] externalTexCoords, Stage stage, CAD3DProject project)
        {
            var status = new TextureStatus();
            var mesh = view.ViewedGeometry?.Entity as Mesh;
            // This writes into the mesh's own TextureCoords array, so the projection is visible to
            // every later reader of the mesh, including the else branch below.
            LinearInterpolateMeshTextureCoordinates(ref mesh);
            status.NewTextureCoordinates = GetTextureCoordinatesForStatus(mesh, externalTexCoords);
            // A non-empty ID means the node already has a texture mapping at this stage. Its
            // texture and coordinates then become the old state.
            var nodeTextureID = view.GeometryNode.NodeTextures[stage];
            if (!string.IsNullOrEmpty(nodeTextureID))
            {
                // An ID that is not registered in the project aborts with KeyNotFoundException.
                // OnAddTexture catches this and shows its message, while OnEditTexture does not
                // catch it.
                if (!project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(nodeTextureID, out var nodeTextureModel))
                {
                    throw new KeyNotFoundException("Node Texture not exist.");
                }
                status.OldNodeTextureID = nodeTextureID;
                status.OldTextureID = nodeTextureModel.AppliedTexture;
                // The coordinates are cloned so that later edits to the status cannot change the
                // stored mapping model.
                status.OldTextureCoordinates = ApplyTextureAction.CloneTextureCoordinates(nodeTextureModel.TextureCoordinates);
            }
            else
            {
                // With no existing mapping, the old coordinates are a copy of the mesh's
                // coordinates as they stand after the projection above.
                status.OldTextureCoordinates = ApplyTextureAction.CloneTextureCoordinates(mesh.TextureCoords);
            }
            return status;
        }

        /// <summary>
        /// Projects every triangle corner onto the XY plane of the mesh's bounding box, ignoring Z.
        /// TextureCoords is read as three consecutive entries per triangle, so it needs at least
        /// three times as many entries as there are triangles. For example, with BoxMin (0,0,0),
        /// BoxSize (10,4) and a vertex at (5,1,z), the result is (0.5,0.25). A box with zero extent
        /// along X or Y divides by zero and yields non-finite floats.
        /// </summary>
        private void LinearInterpolateMeshTextureCoordinates(ref Mesh mesh)
        {
            var xLength = mesh.BoxSize.X;
            var yLength = mesh.BoxSize.Y;
            int offset = 0;
            for (int i = 0; i < mesh.Triangles.Length; i++)
            {
                var indexTri = mesh.Triangles[i];
                var v1 = mesh.Vertices[indexTri.V1];
                var v2 = mesh.Vertices[indexTri.V2];
                var v3 = mesh.Vertices[indexTri.V3];
                // Passing the array element by ref lets the helper write straight into the mesh's
                // array without copying the PointF struct back.
                LinearInterpolateVertexTextureCoordinate(ref mesh.TextureCoords[offset], v1, mesh.BoxMin, xLength, yLength);
                LinearInterpolateVertexTextureCoordinate(ref mesh.TextureCoords[offset + 1], v2, mesh.BoxMin, xLength, yLength);
                LinearInterpolateVertexTextureCoordinate(ref mesh.TextureCoords[offset + 2], v3, mesh.BoxMin, xLength, yLength);
                offset += 3;
            }
        }

        /// <summary>
        /// Adapter that stores the computed u and v into an existing PointF passed by reference.
        /// </summary>
        private static void LinearInterpolateVertexTextureCoordinate(ref PointF texCoord, devDept.Geometry.Point3D vertex, devDept.Geometry.Point3D bboxMin, double xLength,
          double yLength)
        {
            LinearInterpolateVertexTextureCoordinate(vertex, bboxMin, xLength, yLength, out var u, out var v);
            texCoord.X = u;
            texCoord.Y = v;
        }

        /// <summary>
        /// Normalises the vertex position relative to the box minimum. Vertices inside the box map
        /// into the range [0,1] on each axis.
        /// </summary>
        private static void LinearInterpolateVertexTextureCoordinate(devDept.Geometry.Point3D vertex, devDept.Geometry.Point3D bboxMin, double xLength,
           double yLength, out float u, out float v)
        {
            u = (float)((vertex.X - bboxMin.X) / xLength);
            v = (float)((vertex.Y - bboxMin.Y) / yLength);
        }

        /// <summary>
        /// The length of the external array decides its treatment. A null array falls back to the
        /// mesh's own coordinates. An array with the same length as the mesh's per-corner array is
        /// treated as laid out the same way and converted together with the mesh. Any other length
        /// is returned as a copy without conversion.
        /// </summary>
        private PointF[] GetTextureCoordinatesForStatus(Mesh mesh, PointF[] externalTexCoords)
        {
            if (externalTexCoords == null || mesh.TextureCoords.Length == externalTexCoords.Length)
            {
                var trianglesTexCoords = externalTexCoords ?? mesh.TextureCoords;
                return TextureCoordinatesConverter.ConvertMeshTriangularTexCoordsToVertexTexCoords(mesh, trianglesTexCoords);
            }
            else
            {
                //keep external texture coordinates
                return ApplyTextureAction.CloneTextureCoordinates(externalTexCoords);
            }
        }

        #endregion

        #region Preparation or Update Textures or Texture Statuses
        /// <summary>
        /// Prepare Texture status of the views. 
        /// If exception is thrown, cancel the orginal operation.
        /// </summary>
        private Dictionary<string, TextureStatus> PrepareTextureStatus(IEnumerable<GeometryNodeView> views, Stage stage, CAD3DProject project)
        {
            // The statuses are keyed by the model UID, so two views with the same UID make
            // Dictionary.Add throw ArgumentException. That exception propagates to the caller, as
            // described in the summary.
            var texStatuses = new Dictionary<string, TextureStatus>();
            foreach (GeometryNodeView view in views)
            {
                var uid = view.getUIDFromModel();
                // Passing null for the external coordinates means each status is derived from the
                // mesh's own projected coordinates.
                texStatuses.Add(uid, InstantiateTextureStatusOfGeometryView(view, null, stage, project));
            }
            return texStatuses;
        }

        /// <summary>
        /// Single-view variant that builds one status keyed by the view's UID and lets the caller
        /// supply texture coordinates instead of using the mesh's.
        /// </summary>
        private Dictionary<string, TextureStatus> PrepareTextureStatusNew(Stage stage , CAD3DProject project, GeometryNodeView view ,PointF[] externalTexCoords)
        {
            return new Dictionary<string, TextureStatus>()
            {
                {view.getUIDFromModel(),InstantiateTextureStatusOfGeometryView(view,externalTexCoords,stage,project) }
            };
        }
        #endregion

        #region AddTextureCommand
        /// <summary>
        /// The RelayCommand is created on first access and reused afterwards. Execution and the
        /// enabled state are routed to OnAddTexture and CanAddTexture.
        /// </summary>
        public ICommand AddTextureCommand { get { if (_add_texture_command == null) _add_texture_command = new RelayCommand(p => OnAddTexture(p), p => CanAddTexture(p)); return _add_texture_command; } }
        /// <summary>
        /// Enabled only when exactly one GeometryNode is selected, it maps to a node view, and that
        /// view offers at least one available texture. A missing project view context or an empty
        /// selection disables the command.
        /// </summary>
        public bool CanAddTexture(object parameter)
        {
            if (!(base.WorkspaceContext.ActiveDocumentView?.ProjectViewContext is CADProjectViewContext ctx))
            {
                return false;
            }
            var selectedAddedNodes = ctx.CAD3DProject?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.Where(iview => iview is GeometryNode)?.OfType<GeometryNode>();
            if (selectedAddedNodes == null || !selectedAddedNodes.Any() || selectedAddedNodes.Count() > 1 || !ctx.GeometryToViewedGeometry.TryGetValue(selectedAddedNodes.First(), out GeometryNodeView selectedNode))
            {
                return false;
            }
            return selectedNode?.AvailableTextures != null && selectedNode.AvailableTextures.Any();
        }
        /// <summary>
        /// Runs the add flow in order: pick the file, import it as a texture, check the action,
        /// snapshot the statuses, preview, then open the dialog. Only the part up to dlg.Show runs
        /// inside the try. The handlers run later, when events fire, so their exceptions are not
        /// caught here.
        /// </summary>
        public virtual void OnAddTexture(object parameter)
        {
            try
            {
                //1. Check the image texture to be added if it could be supported 
                var dialog = new OpenFileDialog
                {
                    Filter = IMAGE_FILTERS
                };
                // A cancelled or closed dialog returns null or false, and both end the command.
                var result = dialog.ShowDialog();
                if (!result.GetValueOrDefault())
                {
                    return;
                }
                // The cast is not null-checked here and relies on CanAddTexture having seen a
                // CADProjectViewContext. A failure would be caught by the catch below.
                var projViewContext = WorkspaceContext.ActiveDocumentView.ProjectViewContext as CADProjectViewContext;
                var proj = projViewContext.CAD3DProject;
                //From file
                if (!TextureCommandUtilty.OnImportTextureFromFile(dialog.FileName, proj, out var texture, out string error))
                {
                    MessageBox.Show(error);
                    return;
                }
                var selectedPreSelectedNodes = proj.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.Where(inode => inode is GeometryNode)?.OfType<GeometryNode>();
                var applicableViews = GetApplicableGeometryNodeViews(selectedPreSelectedNodes, projViewContext);
                // The selection is narrowed to the nodes that have applicable views, so the
                // statuses and the preview cover the same set.
                selectedPreSelectedNodes = applicableViews.Select(v => v.GeometryNode);

                // If no selected node is applicable, First throws InvalidOperationException, which
                // reaches the catch and is shown as a message.
                var node = selectedPreSelectedNodes.First();
                //1.2 determine the action is Doable
                if (!AddImageTextureAction.VerifyActionDoable(proj, projViewContext.CurrentStage, node, texture, out error))
                {
                    // The match is on the exact error text. Only that message gets the hint to use
                    // the assign command instead.
                    if(error == "Image texture already exists.")
                    {
                        MessageBox.Show(error + "\n Please use Geometry -> Assign Texture to Surface. ");
                    }
                    else
                    {
                        MessageBox.Show(error);
                    }
                        return;
                }
                // 2.1 Creates a statuses before apply texture: New Texture Status, Old Texture Status or Default:
                var nodesTextureStatus = PrepareTextureStatus(applicableViews, projViewContext.CurrentStage, proj);
                //Creates preview ApplyTextureAction
                var previewAction = new ApplyTextureAction(projViewContext.CAD3DProject, projViewContext.CurrentStage, selectedPreSelectedNodes, texture, nodesTextureStatus);
                // The preview is applied at once, so the texture is visible while the dialog is
                // open.
                previewAction.Do();
                var dlgBase = new ImageTextureTransformDialogBase(dialog.FileName);
                // The handler reassigns the captured texture variable on a new file. The Closing
                // handler later uses that same variable. If the import fails, it returns and the
                // previous preview stays in place.
                dlgBase.UpdatePreviewEvent += (sender, args) =>
                {
                    //Update texture if image file name changed
                    if (dlgBase.ImageFilename != dlgBase.OldImageFileName)
                    {
                        if (!TextureCommandUtilty.OnImportTextureFromFile(dlgBase.ImageFilename, proj, out var newTextureModel, out string importError))
                        {
                            MessageBox.Show(importError);
                            return;
                        }
                        texture = newTextureModel;
                        previewAction.DefinedTexture = texture;
                    }
                    //Update texutre coordinates
                    nodesTextureStatus = GetUpdatedTextureStatusFromScalePoints(applicableViews, texture.Image,
                            dlgBase.ImageScale1Pt, dlgBase.ImageScale2Pt, nodesTextureStatus);
                    previewAction.Do();
                };
                var dlg = new ImageTextureTransformWindow(Application.Current.MainWindow, dlgBase);
                // Every close path first undoes the preview, so the model is back in its original
                // state before deciding. If the user cancels or declines the confirmation, nothing
                // further changes.
                dlg.Closing += (sender, args) =>
                {
                    if (!dlg.ModelessResult)
                    {
                        previewAction.Undo();//RESTORE to the original texture;
                        return;
                    }
                    //Need to undo to switch textur back to the origial one for correctly transformed old texture coordinates
                    previewAction.Undo();//RESTORE to the original texture;
                    // The coordinates are recomputed from the final scale points after the
                    // restore, so they match the state that the commit will start from.
                    nodesTextureStatus = GetUpdatedTextureStatusFromScalePoints(applicableViews, texture.Image,
                            dlgBase.ImageScale1Pt, dlgBase.ImageScale2Pt, nodesTextureStatus);

                    // Only the first node's status is compared and committed, even though statuses
                    // were prepared for every applicable view.
                    var testStatus = nodesTextureStatus[node.UID];

                    if (!testStatus.OldTextureCoordinates.SequenceEqual(testStatus.NewTextureCoordinates))
                    {
                        var confirmDialogResult = MessageBox.Show("The scale point(s) has changed, it will change the geometry in other assigned textures. " +
                                "Are you sure you to add new texture with the changed scale points?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (confirmDialogResult != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    //UPDATE final version
                    //Assign texture based on the texture coordinates status
                    var applyAction = new AddImageTextureAction(projViewContext.CAD3DProject, projViewContext.CurrentStage,
                            node, texture, nodesTextureStatus[node.UID]);
                    // The commit is queued through the undo/redo manager and handed the project's
                    // long-action handler, labelled for the undo history.
                    proj.UndoRedoManager.DoActionAsync(applyAction, proj.LongActionHandler, null, null, "Add new image texture");
                    projViewContext.RefreshViewOptions();
                };

                // The window is modeless, so Show returns immediately. All later work happens in
                // the two handlers above.
                dlg.Show();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #endregion

        #region Delete Texture
        public ICommand DeleteTextureCommand { get { if (_delete_texture_command == null) _delete_texture_command = new RelayCommand(p => OnDeleteTexture(p), p => CanDeleteTexture(p)); return _delete_texture_command; } }
        /// <summary>
        /// Enabled only with exactly one selected GeometryNode whose mapped view reports a texture
        /// applicable at the current stage.
        /// </summary>
        public bool CanDeleteTexture(object parameter)
        {
            if (!(base.WorkspaceContext.ActiveDocumentView?.ProjectViewContext is CADProjectViewContext ctx))
            {
                return false;
            }
            var selectedAddedNodes = ctx.CAD3DProject?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.Where(iview => iview is GeometryNode)?.OfType<GeometryNode>();
            if (selectedAddedNodes == null || !selectedAddedNodes.Any() || selectedAddedNodes.Count() > 1 || !ctx.GeometryToViewedGeometry.TryGetValue(selectedAddedNodes.First(), out GeometryNodeView selectedNode))
            {
                return false;
            }
            return selectedNode != null && selectedNode.IsTextureApplicable(ctx.CurrentStage);
        }
        /// <summary>
        /// Removes the texture of the first selected GeometryNode at the current stage as one
        /// undoable action. An empty selection does nothing. The project view context cast is not
        /// null-checked.
        /// </summary>
        public virtual void OnDeleteTexture(object parameter)
        {
            var projViewContext = WorkspaceContext.ActiveDocumentView.ProjectViewContext as CADProjectViewContext;
            var node = projViewContext.CAD3DProject?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.Where(inode => inode is GeometryNode)?.OfType<GeometryNode>().FirstOrDefault();
            if (node == null)
            {
                return;
            }
            var removeAction = new RemoveImageTextureAction(projViewContext.CAD3DProject, projViewContext.CurrentStage, node);
            projViewContext.CAD3DProject.UndoRedoManager.DoActionAsync(removeAction, projViewContext.CAD3DProject.LongActionHandler, null, null, "Remove image texture");
            projViewContext.RefreshViewOptions();
        }
        #endregion

        #region Edit Texture
        public ICommand EditTextureCommand { get { if (_edit_texture_command == null) _edit_texture_command = new RelayCommand(p => OnEditTexture(p), p => CanEditTexture(p)); return _edit_texture_command; } }
        /// <summary>
        /// Uses the same enabling rule as CanDeleteTexture: exactly one selected node with a
        /// texture applicable at the current stage.
        /// </summary>
        public bool CanEditTexture(object parameter)
        {
            //No dialog opens if no node is selected
            if (!(base.WorkspaceContext.ActiveDocumentView?.ProjectViewContext is CADProjectViewContext ctx)) 
            {
                return false;
            }
            var selectedAddedNodes = ctx.CAD3DProject?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.Where(iview => iview is GeometryNode)?.OfType<GeometryNode>();
            if (selectedAddedNodes == null || !selectedAddedNodes.Any() || selectedAddedNodes.Count() > 1 || !ctx.GeometryToViewedGeometry.TryGetValue(selectedAddedNodes.First(), out GeometryNodeView selectedNode))
            {
                return false;
            }
            return selectedNode != null && selectedNode.IsTextureApplicable(ctx.CurrentStage);
        }
        /// <summary>
        /// Has no try/catch, so exceptions from building the statuses, such as a missing node
        /// texture model, propagate to the caller. Unlike OnAddTexture, the selection is not
        /// narrowed to the applicable views before the actions are created.
        /// </summary>
        public virtual void OnEditTexture(object parameter)
        {
            //Action and datas for undo and redo
            var projViewContext = WorkspaceContext.ActiveDocumentView?.ProjectViewContext as CADProjectViewContext;
            var proj = projViewContext.CAD3DProject;
            var selectedNodes = projViewContext.CAD3DProject?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.Where(inode => inode is GeometryNode)?.OfType<GeometryNode>();
            // CanEditTexture guarantees exactly one selected node, so First has an element when
            // the command is enabled.
            var node = selectedNodes.First();

            var applicableViews = GetApplicableGeometryNodeViews(selectedNodes, projViewContext);
            var nodesTextureStatus = PrepareTextureStatus(applicableViews, projViewContext.CurrentStage, projViewContext.CAD3DProject);
            //.Bind original texture(for undo) into the instance

            if (!proj.Textures.TryGetTextureByID(nodesTextureStatus[node.UID].OldTextureID, out TextureModel origTexture))
            {
                MessageBox.Show("Texture dose not exist in prject.");
                return;
            }
            proj.Textures.TryGetImageFilePathFromTextureID(origTexture.UID, out string origImageFilePath);
            //Creates preview ApplyTextureAction
            var previewAction = new ApplyTextureAction(projViewContext.CAD3DProject, projViewContext.CurrentStage, selectedNodes, origTexture, nodesTextureStatus);
            previewAction.Do();
            // The dialog starts from the texture's current image, converted to a WPF bitmap,
            // together with its file path.
            var dlgBase = new ImageTextureTransformDialogBase(ConvertDrawingImageToMediaBitmapImage(origTexture.Image), origTexture.ImageFilePath);
            //Preview
            dlgBase.UpdatePreviewEvent += (sender, args) =>
            {
                //Update texture if image file name changed
                if (dlgBase.ImageFilename != dlgBase.OldImageFileName)
                {
                    if (!TextureCommandUtilty.OnImportTextureFromFile(dlgBase.ImageFilename, proj, out var newTextureModel, out string importError))
                    {
                        MessageBox.Show(importError);
                        return;
                    }
                    // Reassigning the captured variable makes the Closing handler commit the newly
                    // imported texture.
                    origTexture = newTextureModel;
                    //previewAction need to be updated textures with the new defined instance.
                    previewAction.DefinedTexture = origTexture;
                }
                //Update texutre coordinates
                nodesTextureStatus = GetUpdatedTextureStatusFromScalePoints(applicableViews, origTexture.Image,
                        dlgBase.ImageScale1Pt, dlgBase.ImageScale2Pt, nodesTextureStatus);
                previewAction.Do();
            };
            //Apply
            var dlg = new ImageTextureTransformWindow(Application.Current.MainWindow, dlgBase);
            dlg.Closing += (sender, args) =>
            {
                if (!dlg.ModelessResult)
                {
                    //Cancel button
                    previewAction.Undo();//RESTORE
                    return;
                }
                //Ok Button
                var testStatus = nodesTextureStatus[node.UID];
                // The confirmation is shown only when coordinates changed and more than one image
                // texture is applied at this stage. Declining it restores the original texture,
                // as Cancel does.
                if (!testStatus.OldTextureCoordinates.SequenceEqual(testStatus.NewTextureCoordinates))
                {
                    // This counts the image textures applied to the node at the current stage.
                    if (node.AppliedImageTextures[projViewContext.CurrentStage].Count > 1)
                    {
                        var confirmDialogResult = MessageBox.Show("The scale point(s) has changed, it will change the geometry in other assigned textures. " +
                            "Are you sure you to add new texture with the changed scale points?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (confirmDialogResult != MessageBoxResult.Yes)
                        {
                            previewAction.Undo();//RESTORE
                            return;
                        }
                    }
                }
                //UPDATE final version
                nodesTextureStatus = GetUpdatedTextureStatusFromScalePoints(applicableViews, origTexture.Image,
                        dlgBase.ImageScale1Pt, dlgBase.ImageScale2Pt, nodesTextureStatus);
                var applyAction = new ApplyTextureAction(projViewContext.CAD3DProject, projViewContext.CurrentStage, selectedNodes, origTexture, nodesTextureStatus);
                // This commit is synchronous through DoAction and covers every selected node with
                // the whole status dictionary.
                projViewContext.CAD3DProject.UndoRedoManager.DoAction(applyAction);
            };
            dlg.Show();
        }

        /// <summary>
        /// Encodes the image as PNG into a memory stream and decodes it as a WPF BitmapImage.
        /// </summary>
        private BitmapImage ConvertDrawingImageToMediaBitmapImage(System.Drawing.Image image)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                image.Save(memory, ImageFormat.Png);
                // Save leaves the stream positioned at its end, so it must be rewound before
                // decoding.
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole image during EndInit. This keeps the bitmap usable
                // after the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
        #endregion

        #region ImportTexturedModel
        /// <summary>
        /// Created lazily without a CanExecute delegate, so the command is always enabled.
        /// </summary>
        public ICommand ImportTexturedModelCommand => _import_textured_model ?? (_import_textured_model = new RelayCommand(p => OnImportTexturedModel(p)));

        /// <summary>
        /// Imports a textured model: its texture images are added to the project's textures and
        /// each of its entities becomes a geometry node, in one undoable step.
        /// </summary>
        public virtual void OnImportTexturedModel(object parameter)
        {
            var dialog = new OpenFileDialog
            {
                Filter = TexturedModelImporter.GetSupportedFilters()
            };
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            // Unlike the texture commands, this one checks for a missing project view context and
            // simply returns.
            var projViewContext = WorkspaceContext.ActiveDocumentView?.ProjectViewContext as CADProjectViewContext;
            var proj = projViewContext?.CAD3DProject;
            if (proj == null)
            {
                return;
            }

            var importer = new TexturedModelImporter();
            if (!importer.ImportTexturedModel(dialog.FileName, out string error))
            {
                MessageBox.Show(error);
                return;
            }

            // Every texture image is added to the project before the nodes and outside the
            // undoable action. These additions stay even if the node action below fails. The new
            // texture ID is discarded.
            foreach (var image in importer.ImageTextures.Values)
            {
                proj.Textures.AddTextureWithImage(image, out _);
            }

            // Nodes are named after the file, numbered from 1.
            string name = Path.GetFileNameWithoutExtension(dialog.FileName);
            // For example, a file named rock.obj with three entities yields nodes rock_1, rock_2
            // and rock_3. Each node has no parent and the geology role.
            var actions = importer.Entities
                .Select((entity, i) => new AddPrimitiveGeomAction(proj.GeomGraph, name + "_" + (i + 1), null, entity, CAD3DGraph.GEOLOGY_ROLE))
                .ToList<UndoableAction>();
            // The other nodes are added as post-actions of the first, so one undo removes them all.
            var action = actions[0];
            action.PostActions.AddRange(actions.Skip(1));
            // When the combined action fails, its log is appended to the message so that the cause
            // is visible.
            if (!proj.UndoRedoManager.DoAction(action))
            {
                MessageBox.Show("Unable to import the textured model.\n\n" + action.Log);
            }
        }
        #endregion
    }
}
