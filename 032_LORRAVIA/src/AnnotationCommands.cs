/*
 * Turns the annotation drawing and editing tools into WPF commands for the active CAD document,
 * with the project's ActiveOperation string as the shared state that decides which command may
 * run. A draw command builds an AnnotationPolyline and its interaction object and stores the pair
 * in a map. It subscribes to the polyline's PropertyChanged and the view's mouse and key events,
 * then sets ActiveOperation to "Draw <type description>". OnCreationAnnotationPropertyChanged then
 * reacts to named events to update the preview, move the guide plane, create the node and finally
 * undo all of that setup. Editing shows the view model's InteractAnnotationCtrl for one selected
 * annotation node, keeps previews in step while the manipulator is dragged, and on Done or Cancel
 * either commits an undoable action or restores the vertices, then unsubscribes and returns to
 * "Idle".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using WF = System.Windows.Forms;
using EyeshotObjManip = devDept.Eyeshot.ObjectManipulator;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class AnnotationCommands : CommandList
    {
        /// <summary>
        /// Links each polyline being drawn to its interaction object. An entry is added in
        /// OnDrawAnnotation and removed on "Done". The creation handler looks up its sender here,
        /// so any polyline that raises those events must be in the map.
        /// </summary>
        private Dictionary<AnnotationPolyline, AnnotationPolylineInteraction> _polylineInteractionMap;

        public const string SetOverlayPositionOperation = "Set overlay table position by clicking on the view";
        /// <summary>
        /// Value of ActiveOperation while an annotation edit is open; CanEditAnnotation compares
        /// against it to show the edit button as checked.
        /// </summary>
        public const string EditAnnotationOperation = "Edit Annotation Geometry";

        public AnnotationCommands(Workspace ws) : base(ws)
        {
            _polylineInteractionMap = new Dictionary<AnnotationPolyline, AnnotationPolylineInteraction>();
        }

        private RelayCommand _drawAnnotationDimLengthCommand;
        /// <summary>
        /// Created on first access and cached. The other draw commands below follow the same
        /// pattern and differ only in the annotation type they pass to OnDrawAnnotation and
        /// CanDrawAnnotation.
        /// </summary>
        public ICommand DrawAnnotationDimLengthCommand
        {
            get
            {
                if (_drawAnnotationDimLengthCommand == null)
                {
                    _drawAnnotationDimLengthCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_LENGTH),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_LENGTH));
                }

                return _drawAnnotationDimLengthCommand;
            }
        }

        private RelayCommand _drawAnnotationDimSmartCommand;
        /// <summary>
        /// For this type, the "Enter Key" event builds a bounding box from the current geometry
        /// selection.
        /// </summary>
        public ICommand DrawAnnotationDimSmartCommand
        {
            get
            {
                if (_drawAnnotationDimSmartCommand == null)
                {
                    _drawAnnotationDimSmartCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_SMART),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_SMART));
                }

                return _drawAnnotationDimSmartCommand;
            }
        }

        private RelayCommand _drawAnnotationArrowCommand;
        public ICommand DrawAnnotationArrowCommand
        {
            get
            {
                if (_drawAnnotationArrowCommand == null)
                {
                    _drawAnnotationArrowCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_ARROW),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_ARROW));
                }

                return _drawAnnotationArrowCommand;
            }
        }

        private RelayCommand _drawAnnotationDimAngleCommand;
        public ICommand DrawAnnotationDimAngleCommand
        {
            get
            {
                if (_drawAnnotationDimAngleCommand == null)
                {
                    _drawAnnotationDimAngleCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_ANGLE),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_ANGLE));
                }

                return _drawAnnotationDimAngleCommand;
            }
        }

        private RelayCommand _drawAnnotationAxesCommand;
        public ICommand DrawAnnotationAxesCommand
        {
            get
            {
                if (_drawAnnotationAxesCommand == null)
                {
                    _drawAnnotationAxesCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_AXES),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_AXES));
                }

                return _drawAnnotationAxesCommand;
            }
        }

        private RelayCommand _drawAnnotationLabelCommand;
        /// <summary>
        /// For this type and the text box below, the text dialog opens right after the node is
        /// created.
        /// </summary>
        public ICommand DrawAnnotationLabelCommand
        {
            get
            {
                if (_drawAnnotationLabelCommand == null)
                {
                    _drawAnnotationLabelCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_LABEL),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_LABEL));
                }

                return _drawAnnotationLabelCommand;
            }
        }

        private RelayCommand _drawAnnotationTextboxCommand;
        public ICommand DrawAnnotationTextboxCommand
        {
            get
            {
                if (_drawAnnotationTextboxCommand == null)
                {
                    _drawAnnotationTextboxCommand = new RelayCommand(
                        p => OnDrawAnnotation(p, eAnnotationType.ANNOTATION_TEXT_BOX),
                        p => CanDrawAnnotation(p, eAnnotationType.ANNOTATION_TEXT_BOX));
                }

                return _drawAnnotationTextboxCommand;
            }
        }

        /// <summary>
        /// Also has a side effect: it checks the toolbar button when ActiveOperation equals the
        /// same "Draw &lt;description&gt;" string that OnDrawAnnotation sets. The command can run
        /// only in "Idle", so while a label is being drawn the label button shows as checked but is
        /// disabled, as are all other draw buttons.
        /// </summary>
        private bool CanDrawAnnotation(object parameter, eAnnotationType annotation_type)
        {
            Boolean result = false;
            IUICommandWidget sender;
            CADDocumentViewModel activeObject;

            // If the sender and active document cannot be resolved, the method returns false and
            // leaves the button state unchanged.
            if (GetCommandParameterSenderAndActiveObject(true, parameter, out sender, out activeObject))
            {
                String opName = String.Format("Draw {0}", EnumViewConverter.GetEnumDescription(annotation_type));
                (sender.ButtonUICommand as CheckableUICommandModel).IsChecked = activeObject.Proj.ActiveOperation == opName;
                result = (activeObject.Proj.ActiveOperation == "Idle");
            }

            return result;
        }

        /// <summary>
        /// Dispatches on the event name raised by the polyline during drawing. Only "Update Point"
        /// and "Component Mode" skip the early return at the end of their branch. Unknown names do
        /// nothing.
        /// </summary>
        public void OnCreationAnnotationPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            AnnotationPolyline annotation_pl = sender as AnnotationPolyline;
            // The sender must be a polyline registered by OnDrawAnnotation; a missing key makes
            // the Dictionary indexer throw.
            var pl_interaction = this._polylineInteractionMap[annotation_pl];

            var proj = pl_interaction.CADContext.CADProject as Project;
            var geom_graph = (proj as ICAD3DProject).GeomGraph;
            var vl = pl_interaction.CADContext.ViewportLayout;

            // Refreshes the preview from the latest creation. "Update Point" below makes the same
            // call and differs only in the third SetPreview argument.
            if (args.PropertyName == "New Point" || args.PropertyName == "Delete Point" || args.PropertyName == "Update Entry" || args.PropertyName == "Update Action")
            {
                var entities_data = CAD3DGraph.getEntitiesWithData(pl_interaction.RecentCreation);
                geom_graph.TemporaryGeom.SetPreview(entities_data, false, true, annotation_pl.UI_Pointer, false);
                return;
            }
            else if (args.PropertyName == "First Point")
            {
                // Update guide plane
                var pl_start = ((Point3D)((Point2D)annotation_pl.Vertices[0]).Clone());    // After finishing the first point, the first point no longer has its 3D point generated upon hit test, so we need to take it from the recorded 2D point
                // GetGuidePlane returns null for views that are not axis-aligned. In that case the
                // guide plane is left as it was and PlanarPolyline stays false.
                var oldPlane = GetGuidePlane(vl);

                if (oldPlane != null)
                {
                    // Keeps the plane's orientation but moves it to the first point. Setting
                    // PlanarPolyline true only here matches the false set during setup.
                    var newPlane = this.UpdateGuidePlane(pl_start, oldPlane);
                    annotation_pl.PolylineGuide.GuidePlane.Update(newPlane);
                    annotation_pl.PlanarPolyline = true;
                    annotation_pl.PolylineGuide.GuidePlane.IsVisible = false;
                    return;
                }
            } else if (args.PropertyName == "Update Point")
            {
                var entities_data = CAD3DGraph.getEntitiesWithData(pl_interaction.RecentCreation);
                geom_graph.TemporaryGeom.SetPreview(entities_data, false, false, annotation_pl.UI_Pointer, false);
                return;
            } else if (args.PropertyName == "Create Node")
            {
                // Builds the final entity from the drawn vertices; a null result adds no node.
                Entity entity = annotation_pl.AnnotationDrawnPolyline(annotation_pl._parameters.type);

                if (entity != null)
                {
                    String name = annotation_pl._parameters.GetNameByType();
                    // Going through the UndoRedoManager makes the new annotation undoable as one
                    // action.
                    AddAnnotationAction act = new AddAnnotationAction(geom_graph, name, null, entity, annotation_pl._parameters);
                    proj.UndoRedoManager.DoAction(act);

                    // Create text window popup to insert text
                    if (act.NewNode.Params.type == eAnnotationType.ANNOTATION_TEXT_BOX || act.NewNode.Params.type == eAnnotationType.ANNOTATION_LABEL)
                    {
                        // Modal dialog owned by the main window and prefilled with the default
                        // text. Only when it returns true are the text and the three font fields
                        // written back; on cancel the node keeps its defaults.
                        Annotation_TextWindow textInsertWindow = new Annotation_TextWindow(System.Windows.Application.Current.MainWindow);
                        AnnotationWithTextParameters newParams = act.NewNode.Params as AnnotationWithTextParameters;
                        textInsertWindow.text = newParams.text;

                        if (textInsertWindow.ShowDialog() == true)
                        {
                            newParams.text = textInsertWindow.text;
                            newParams.font_name = textInsertWindow.font_name;
                            newParams.font_style = textInsertWindow.font_style;
                            newParams.font_size = textInsertWindow.font_size;
                        }
                    }
                }
                return;
            } else if (args.PropertyName == "Reset Drawing")
            {
                // Clears the preview and guides but keeps the map entry and all subscriptions, so
                // drawing can go on in the same session.
                geom_graph.TemporaryGeom.EndPreview();
                geom_graph.GeometryDisplayControl.Guide.ClearAndResetGuides();
                return;
            } else if (args.PropertyName == "Enter Key")
            {
                // Generate smart bounding box for certain types of annotations
                if (geom_graph.GeometryDisplayControl.SelectedGeometry.Any() && annotation_pl._parameters.type == eAnnotationType.ANNOTATION_DIM_SMART)
                    annotation_pl.CreateSmartBoundingBox(geom_graph.GeometryDisplayControl.SelectedGeometry);
                return;
            } else if (args.PropertyName == "Done")
            {
                // Undoes the setup from OnDrawAnnotation. Returning to "Idle" re-enables the draw
                // buttons through CanDrawAnnotation. The guides, preview, recorded vertices, view
                // event handlers and map entry are all released.
                proj.ActiveOperation = "Idle";
                (this.WorkspaceContext.ActiveDocumentView as CADDocumentViewModel).ZoomFitOnGraphUpdate = false;
                (proj as ICAD3DProject).GeomGraph.TemporaryGeom.EndPreview();
                (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.Guide.ClearAndResetGuides();
                annotation_pl.Vertices.Clear();

                pl_interaction.detach();
                var cadAttachment = CADViewInteractionAttachmentSource.GetInteractionEvents(proj);
                cadAttachment.MouseUp -= pl_interaction.OnMouseClick;
                cadAttachment.MouseMove -= pl_interaction.OnMouseMove;
                cadAttachment.KeyPress -= pl_interaction.OnKeyPress;
                // After this and the unsubscriptions below, this class holds no reference to the
                // polyline or its interaction object.
                _polylineInteractionMap.Remove(annotation_pl);

                geom_graph.GeometryDisplayControl.Guide.GuideEnabled = false;
                geom_graph.GeometryDisplayControl.Guide.GuidePlane.IsVisible = false;

                geom_graph.TemporaryGeom.PreviewManager.PropertyChangedExtended -= annotation_pl.OnUndoRedoSync;
                // The handler removes itself, so events from this polyline after "Done" no longer
                // reach it.
                annotation_pl.PropertyChanged -= OnCreationAnnotationPropertyChanged;
                return;
            } else if (args.PropertyName == "Component Mode")
            {
                // Turns the preview manager off while the polyline's component is active and back
                // on when it is not.
                geom_graph.TemporaryGeom.PreviewManager.Enabled = annotation_pl != null ? !annotation_pl.Component.IsActive : geom_graph.TemporaryGeom.PreviewManager.Enabled;
            }
        }

        /// <summary>
        /// Starts one drawing session. Nothing happens unless the project is "Idle", so only one
        /// draw or edit operation runs at a time.
        /// </summary>
        private void OnDrawAnnotation(object parameter, eAnnotationType annotation_type)
        {
            string viewmode;
            CADDocumentViewModel viewModel;
            GetCommandParameterViewModeAndActiveObject(false, parameter, out viewmode, out viewModel);
            Project proj = viewModel.Proj;
            var proj_3d = proj as ICAD3DProject;

            var geom_graph = proj_3d.GeomGraph;
            var vl = viewModel.CADProjectViewContext.ViewportLayout;
            if (proj != null && proj.ActiveOperation == "Idle")
            {
                // Type-specific default parameters, later read when naming the node and choosing
                // the entity shape.
                AnnotationParameters parameters = AnnotationParameters.CreateNewParameters(annotation_type);

                CADProjectViewContext cvc = viewModel.CADProjectViewContext;
                AnnotationPolyline newAnnotation = new AnnotationPolyline(geom_graph.GeometryDisplayControl.Guide, false, parameters);

                AnnotationPolylineInteraction polylineInteraction = new AnnotationPolylineInteraction(newAnnotation, cvc, cvc, viewModel);
                // Each call makes a new polyline, so the key is new and Dictionary.Add does not
                // meet a duplicate.
                _polylineInteractionMap.Add(newAnnotation, polylineInteraction);

                newAnnotation.PlanarPolyline = false;        // Setting planar polyline false so the plane is not updated until the first point is hit. 
                newAnnotation.PropertyChanged += OnCreationAnnotationPropertyChanged;
                newAnnotation.IsEnabled = true;
                if (newAnnotation.PolylineGuide != null)
                {
                    newAnnotation.PolylineGuide.GuideEnabled = false;
                    newAnnotation.PolylineGuide.GuidePlane.IsVisible = false;

                    // Sets the starting guide plane from the active viewport. For a view that is
                    // not axis-aligned, null is returned and the guide keeps its current plane.
                    var newPlane = GetGuidePlane(vl);
                    if (newPlane != null)
                    {
                        newAnnotation.PolylineGuide.GuidePlane.Update(newPlane);
                    }
                }

                // Must be formatted exactly as in CanDrawAnnotation, or the button would not show
                // as checked.
                proj.ActiveOperation = String.Format("Draw {0}", EnumViewConverter.GetEnumDescription(annotation_type));
                viewModel.ZoomFitOnGraphUpdate = false;

                // Lets the polyline follow undo and redo changes in the preview manager while
                // drawing.
                geom_graph.TemporaryGeom.PreviewManager.PropertyChangedExtended += newAnnotation.OnUndoRedoSync;

                var cadAttachment = CADViewInteractionAttachmentSource.GetInteractionEvents(proj);     // Re attach the underlying mouse handlers if Interation context had to be set back to default
                cadAttachment.MouseMove += polylineInteraction.OnMouseMove;
                cadAttachment.MouseUp += polylineInteraction.OnMouseClick;
                cadAttachment.KeyPress += polylineInteraction.OnKeyPress;
                // Picking during drawing works at face level.
                geom_graph.GeometryDisplayControl.EntityLevelSelectionFilter = EntityLevel.FACE;
            }
        }

        /// <summary>
        /// Maps the active viewport's initial view to a construction plane: Top or Bottom gives XY,
        /// Right or Left gives YZ, Front or Back gives XZ. An out-of-range viewport index falls
        /// back to XY, and any other view type returns null. For example, a Left viewport yields
        /// Plane.YZ.
        /// </summary>
        public static devDept.Geometry.Plane GetGuidePlane(Render.BaseViewportLayout vl)
        {
            // Set the pull plane, i.e. the plane in which the shapes are constructed
            Plane plane = Plane.XY;
            int iActiveViewport = vl.ActiveViewportIndex;

            if ((iActiveViewport >= vl.Viewports.Count) || (iActiveViewport < 0))
            {
                // Something unexpected happened, keep the default plane
                return plane;
            }

            switch (vl.Viewports[iActiveViewport].InitialView)
            {
                case viewType.Top:
                case viewType.Bottom:
                    plane = Plane.XY;
                    break;
                case viewType.Right:
                case viewType.Left:
                    plane = Plane.YZ;
                    break;
                case viewType.Front:
                case viewType.Back:
                    plane = Plane.XZ;
                    break;
                default:
                    return null;
            }

            return plane;
        }

        /// <summary>
        /// Builds a plane equation from the reference point and the current plane's equation, then
        /// forces the origin onto the reference point. A first click at (5, 3, 2) therefore gives a
        /// guide plane whose origin is (5, 3, 2).
        /// </summary>
        private Plane UpdateGuidePlane(devDept.Geometry.Point3D refPoint, devDept.Geometry.Plane currentGuidePlane)
        {
            // The active plane doesn't change orientation as we rotate, but its origin does. However, we want to keep it as the view changes
            PlaneEquation planeEq = new PlaneEquation();
            planeEq.Create(refPoint, currentGuidePlane.Equation);

            return new Plane(planeEq) { Origin = refPoint };
        }

        // Edit Annotation parameters
        public void OnEditAnnotation(object parameter)
        {
            string viewmode;
            CADDocumentViewModel viewModel;
            GetCommandParameterViewModeAndActiveObject(false, parameter, out viewmode, out viewModel);
            Project proj = viewModel.Proj;
            var proj_3d = proj as ICAD3DProject;

            var geom_graph = proj_3d.GeomGraph;
            var vl = viewModel.CADProjectViewContext.ViewportLayout;
            var iac = viewModel.InteractAnnotationCtrl;

            if (geom_graph?.GeometryDisplayControl?.SelectedNodes?.Count == 1)
            {
                proj.ActiveOperation = EditAnnotationOperation;

                IViewIndependentEntityWrapper selected_wrapper = geom_graph.GeometryDisplayControl.SelectedNodes[0];

                AnnotationNode node = selected_wrapper?.ViewIndependentNode as AnnotationNode;

                // Reset the interactive control class before presenting
                iac.Reset(vl, true);
                iac.Show(node, geom_graph);

                // Save the preview changes in the graph
                List<Tuple<Entity, string, PropertyData, LabelModel>> entities_with_text = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

                // Null preview entries are skipped; every other entry is added under the same
                // preview tag.
                foreach (var e in iac.PreviewList)
                {
                    if (e != null)
                    {
                        entities_with_text.Add(new Tuple<Entity, string, PropertyData, LabelModel>(e, "AnnotationEditPreviewPoints", null, null));
                    }
                }

                // This first preview call passes true as the first argument, while later refreshes
                // in SyncPreviews pass false.
                geom_graph.TemporaryGeom.SetPreview(entities_with_text, true, true, null, false);

                // Subscribe annotation manipulation events to preview update handlers
                vl.ObjectManipulator.MouseDrag += ObjectManipulatorMouseDrag;
                vl.ObjectManipulator.MouseUp += ObjectManipulatorMouseUp;

                // Add preview event handlers
                CommandList.DoneMenuEventHandler += AnnotationEditDone;
                CommandList.CancelMenuEventHandler += AnnotationEditCancel;
            }
        }

        // Commit or cancel edit events
        public static void AnnotationEditDone(object parameter, DoneCancelMenuEventArgs args)
        {
            var view_model = (Workspace.This.ActiveDocumentView as CADDocumentViewModel);
            var proj = view_model?.CADProjectViewContext.CAD3DProject;

            var proj_3d = proj as ICAD3DProject;
            var geom_graph = proj_3d.GeomGraph;
            var vl = view_model?.CADProjectViewContext.ViewportLayout;

            var node_entity = view_model?.InteractAnnotationCtrl.SelectedNodeEntity;

            if (node_entity != null && geom_graph.GeometryDisplayControl.SelectedNodes.Any())
            {
                var old_node_entity = view_model.InteractAnnotationCtrl.OriginalNodeEntity;
                var old_node = view_model.InteractAnnotationCtrl.OriginalNode;

                var wrapper = geom_graph.GeometryDisplayControl.SelectedNodes[0]?.ViewIndependentNode;
                string name = old_node.Name;
                var edit_an = wrapper as AnnotationNode;

                // Carries the original entity and node with the new ones, so undo can bring back
                // the previous geometry.
                EditAnnotationAction act = new EditAnnotationAction(geom_graph, name, old_node_entity, node_entity, edit_an, old_node);

                if (!proj.UndoRedoManager.DoAction(act))
                {
                    System.Windows.MessageBox.Show("Error editing geometry" + "\n\n" + act.Log);
                }
            }

            CleanupAnnotationEdit(view_model, geom_graph, vl, proj);
        }

        /// <summary>
        /// Shared by Done and Cancel: it hides the control, ends the preview, returns to "Idle" and
        /// removes every handler OnEditAnnotation added.
        /// </summary>
        private static void CleanupAnnotationEdit(CADDocumentViewModel viewModel, CAD3DGraph geom_graph, Render.BaseViewportLayout vl, Project proj) {
            // Turn off interactive edit state
            viewModel.InteractAnnotationCtrl.Hide();
            geom_graph.TemporaryGeom.EndPreview();
            proj.ActiveOperation = "Idle";

            // Remove delegates
            vl.ObjectManipulator.MouseDrag -= ObjectManipulatorMouseDrag;
            vl.ObjectManipulator.MouseUp -= ObjectManipulatorMouseUp;
            CommandList.DoneMenuEventHandler -= AnnotationEditDone;
            CommandList.CancelMenuEventHandler -= AnnotationEditCancel;
        }

        /// <summary>
        /// Cancelling records no undo action. It only copies the original vertices back onto the
        /// selected annotation node before the shared cleanup.
        /// </summary>
        public static void AnnotationEditCancel(object parameter, DoneCancelMenuEventArgs args)
        {
            var view_model = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            var proj = view_model?.CADProjectViewContext.CAD3DProject;

            var proj_3d = proj as ICAD3DProject;
            var geom_graph = proj_3d.GeomGraph;
            var vl = view_model?.CADProjectViewContext.ViewportLayout;

            // Reset the annotation to the previous data
            if (geom_graph.GeometryDisplayControl.SelectedNodes.Any())
            {
                var wrapper = geom_graph.GeometryDisplayControl.SelectedNodes[0]?.ViewIndependentNode;
                if (wrapper is AnnotationNode edit_an)
                {
                    edit_an?.SetVertices(view_model?.InteractAnnotationCtrl.OriginalNode.Entity.Vertices);
                }
            }

            CleanupAnnotationEdit(view_model, geom_graph, vl, proj);
        }

        /// <summary>
        /// Both manipulator handlers refresh the preview, during the drag and again on release.
        /// </summary>
        public static void ObjectManipulatorMouseDrag(object sender, EyeshotObjManip.ObjectManipulatorEventArgs e)
        {
            SyncPreviews();
        }

        public static void ObjectManipulatorMouseUp(object sender, EyeshotObjManip.ObjectManipulatorEventArgs e)
        {
            SyncPreviews();
        }

        /// <summary>
        /// Cached like the draw commands; it runs the edit flow, and CanEditAnnotation decides when
        /// it is enabled.
        /// </summary>
        private RelayCommand _editAnnotationGeometryCommand;
        public ICommand EditAnnotationGeometryCommand
        {
            get
            {
                if (_editAnnotationGeometryCommand == null)
                {
                    _editAnnotationGeometryCommand = new RelayCommand(
                        p => OnEditAnnotation(p),
                        p => CanEditAnnotation(p));
                }

                return _editAnnotationGeometryCommand;
            }
        }

        /// <summary>
        /// Checks the button while an edit is open. It is enabled only in "Idle", with a geometry
        /// graph and exactly one selected node that is an AnnotationNode.
        /// </summary>
        private bool CanEditAnnotation(object parameter)
        {
            Boolean result = false;
            IUICommandWidget sender;
            CADDocumentViewModel activeObject;

            if (GetCommandParameterSenderAndActiveObject(true, parameter, out sender, out activeObject))
            {
                (sender.ButtonUICommand as CheckableUICommandModel).IsChecked = activeObject.Proj.ActiveOperation == EditAnnotationOperation;

                var geom_graph = activeObject.CADProj.GeomGraph;

                if (activeObject.Proj.ActiveOperation == "Idle" && geom_graph != null)
                {
                    if (geom_graph.GeometryDisplayControl?.SelectedNodes?.Count == 1)
                    {
                        var wrapper = geom_graph.GeometryDisplayControl.SelectedNodes[0]?.ViewIndependentNode;
                        result = wrapper is AnnotationNode;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the preview from the control's current preview list. It exits early if the
        /// selection has already been cleared, because manipulator events can arrive after that.
        /// </summary>
        public static void SyncPreviews()
        {
            // Add entities to preview for the graph display only if not already rendered and different from the previous index
            List<Tuple<Entity, string, PropertyData, LabelModel>> entities_with_text = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

            var view_model = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            var preview_list = view_model.InteractAnnotationCtrl.PreviewList;
            var graph = (view_model.Proj as ICAD3DProject).GeomGraph;

            // Double check that it is not null because this could trigger after the selected node changes already
            if (!graph.GeometryDisplayControl.SelectedNodes.Any())
            {
                return;
            }

            AnnotationNode node = graph.GeometryDisplayControl.SelectedNodes[0]?.ViewIndependentNode as AnnotationNode;

            // Save entity clone in active manipulation preview
            foreach (var e in preview_list)
            {
                if (e != null)
                {
                    entities_with_text.Add(new Tuple<Entity, string, PropertyData, LabelModel>(e, "AnnotationEditPreviewPoints", null, null));
                }
            }

            // Update positional data for rebuilding after UI updates
            if (node != null)
            {
                // Marks the node so its positions are rebuilt from the edited vertices on the next
                // update.
                node.Params.VertexUpdate = true;
            }

            // Replaces the edit preview with the refreshed entity list.
            view_model.CADProj.GeomGraph.TemporaryGeom.SetPreview(entities_with_text, false, true, null, false);
        }
    }
}
