using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Drives drawing of one annotation polyline and turns the finished path into annotation
    /// entities and labels for the viewport.
    /// </summary>
    public class AnnotationPolylineInteraction : PolylineBaseInteraction
    {
        private ILabelFactory LabelFactory;
        private List<AnnotationLabelModel> labels;
        /// <summary>
        /// The CAD view context of the interaction.
        /// </summary>
        public CADProjectViewContext CADContext;
        public StagedProjectViewContext StageContext;

        public AnnotationPolylineInteraction(AnnotationPolyline polyline, CADProjectViewContext context, StagedProjectViewContext stageContext, ILabelFactory labelFactory)
            : base(polyline)
        {
            //USED TO UPDATE VIEW WITH ANNOTATIONS
            CADContext = context;
            StageContext = stageContext;
            LabelFactory = labelFactory;
            labels = new List<AnnotationLabelModel>();
        }

        /// <summary>
        /// The polyline being interacted with.
        /// </summary>
        public AnnotationPolyline AnnotationPolylineInstance => (AnnotationPolyline)Polyline;

        /// <summary>
        /// The polyline that the user is drawing.
        /// </summary>
        public override Entity current_polyline
        {
            // Rebuilt on every access, so each read of current_polyline allocates a new LinearPath
            // from the current vertices.
            get
            {
                Entity ret = null;
                var points = new List<Point3D>();
                //If a component is selected, use the component's points!
                if (AnnotationPolylineInstance.PointOnCanvas != null)
                {
                    // Order matters: recorded vertices first, then the component's vertices, then
                    // the live cursor point as the last point of the path.
                    if (AnnotationPolylineInstance.Vertices != null)
                        points.AddRange(AnnotationPolylineInstance.Vertices);
                    if (AnnotationPolylineInstance.Component != null && AnnotationPolylineInstance.Component.Vertices != 
                        null && AnnotationPolylineInstance.Component.Vertices.Any())
                        points.AddRange(AnnotationPolylineInstance.Component.Vertices);
                    // When a component is selected and shown, the cursor point is left out, so the
                    // path ends at the component's last vertex.
                    if (AnnotationPolylineInstance.Component == null || !AnnotationPolylineInstance.Component.ShowComponent)
                        points.Add(AnnotationPolylineInstance.PointOnCanvas);
                }


                // A LinearPath needs at least two points; with zero or one point the getter
                // returns null and RecentCreation adds nothing.
                if (points.Count() > 1)
                {
                    // Marked not selectable so picking in the viewport ignores the preview path.
                    ret = new LinearPath(points.ToList()) { Selectable = false };
                }

                return ret;
            }
        }

        /// <summary>
        /// The labels that the user is working with.
        /// </summary>
        public IReadOnlyList<AnnotationLabelModel> Labels => labels;

        /// <summary>
        /// Replaces the contents in place rather than swapping the list, so the Labels view handed
        /// out earlier still reflects the new labels.
        /// </summary>
        public void setLabels(List<AnnotationLabelModel> newLabels)
        {
            labels.Clear();
            labels.AddRange(newLabels);
        }
        /// <summary>
        /// Removes every tracked label from the viewport layout; the list itself is kept, so the
        /// labels can be added again later.
        /// </summary>
        public void detach()
        {
            foreach (var label in Labels)
            {
                LabelFactory.removeLabelFromViewportLayout(label, CADContext.ViewportLayout );
            }
        }

        /// <summary>
        /// The entities just created by the user interacting with the polyline.
        /// </summary>
        public override List<Entity> RecentCreation
        {
            // Every read has side effects: it takes the current labels off the viewport and adds
            // them back, so reading it repeatedly does not stack duplicate labels.
            get
            {
                foreach (var label in Labels)
                {
                    LabelFactory.removeLabelFromViewportLayout(label, CADContext.ViewportLayout);
                }
                bool addPolyline = true;
                List<Entity> ret = new List<Entity>();
                // labs is filled by the creators through ref and then stored into labels, which
                // are added back to the viewport below.
                List<AnnotationLabelModel> labs = new List<AnnotationLabelModel>();
                // current_polyline is rebuilt on each read, so the entity passed to a creator and
                // the one added at the end are different instances.
                if (current_polyline != null)
                {
                    // Any annotation type not listed here yields no entities from a creator, and
                    // only the raw polyline is returned.
                    switch (AnnotationPolylineInstance._parameters.type)
                    {
                        case eAnnotationType.ANNOTATION_TEXT_BOX:
                            AnnotationTextboxCreator textCreator = new AnnotationTextboxCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters, (AnnotationPolylineInstance._parameters as AnnotationWithTextParameters).text);
                            ret.AddRange(textCreator.createDrawingEntity(ref labs, AnnotationPolylineInstance._parameters));
                            break;
                        case eAnnotationType.ANNOTATION_LABEL:
                            AnnotationLabelCreator labelCreator = new AnnotationLabelCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters, (AnnotationPolylineInstance._parameters as AnnotationWithTextParameters).text);
                            ret.AddRange(labelCreator.createDrawingEntity(ref labs, AnnotationPolylineInstance._parameters));
                            break;
                        case eAnnotationType.ANNOTATION_ARROW:
                            AnnotationArrowCreator arrowCreator = new AnnotationArrowCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters);
                            ret.AddRange(arrowCreator.createDrawingEntity());
                            break;
                        case eAnnotationType.ANNOTATION_DIM_LENGTH:
                            AnnotationDimLengthCreator lengthCreator = new AnnotationDimLengthCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters, (AnnotationPolylineInstance._parameters as AnnotationWithTextParameters).text);
                            ret.AddRange(lengthCreator.createDrawingEntity(ref labs, AnnotationPolylineInstance._parameters));
                            // Length, smart and axes dimensions produce their own geometry, so the
                            // raw pick path is not returned alongside them.
                            addPolyline = false;
                            break;
                        case eAnnotationType.ANNOTATION_DIM_ANGLE:
                            AnnotationDimAngleCreator angleCreator = new AnnotationDimAngleCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters, (AnnotationPolylineInstance._parameters as AnnotationWithTextParameters).text);
                            ret.AddRange(angleCreator.createDrawingEntity(ref labs, AnnotationPolylineInstance._parameters));
                            break;
                        case eAnnotationType.ANNOTATION_DIM_SMART:
                            AnnotationDimSmartCreator smartCreator = new AnnotationDimSmartCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters, (AnnotationPolylineInstance._parameters as AnnotationWithTextParameters).text);
                            ret.AddRange(smartCreator.createDrawingEntity(ref labs, AnnotationPolylineInstance._parameters));
                            addPolyline = false;
                            break;
                        case eAnnotationType.ANNOTATION_AXES:
                            addPolyline = false;
                            AnnotationAxesCreator axesCreator = new AnnotationAxesCreator(CADContext, current_polyline, AnnotationPolylineInstance._parameters, (AnnotationPolylineInstance._parameters as AnnotationWithTextParameters).text);
                            ret.AddRange(axesCreator.createDrawingEntity(ref labs, AnnotationPolylineInstance._parameters));
                            break;

                    }
                }
                setLabels(labs);
                labels.ForEach(s => LabelFactory.addLabelToViewportLayout(s, CADContext, StageContext));
                // Uses the non-short-circuit &, so current_polyline is built a third time even
                // when addPolyline is false.
                if (current_polyline != null & addPolyline)
                {
                    ret.Add(current_polyline);
                }
                return ret;
            }
        }

        /// <summary>
        /// The method called when the mouse moves when the user is drawing the interaction.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The MouseEventArgs that were triggered.</param>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Clones the guide point so the polyline never holds the same instance the guide keeps
            // moving; a missing guide passes null.
            AnnotationPolylineInstance?.CheckVertex(AnnotationPolylineInstance?.PolylineGuide?.GuidePoint?.Clone() as Point3D);
        }

        /// <summary>
        /// Handle the MouseEvent of the interaction.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The MouseEventArgs triggered by the user.</param>
        public override void OnMouseClick(object sender, MouseEventArgs e)
        {
            // Assumes the sender is a CADProjectViewContext; any other sender leaves vpl
            // unresolved and throws on first use.
            var vpl = (sender as CADProjectViewContext).ViewportLayout;

            // The first click only sets focus, so no vertex is registered until the interaction
            // has focus.
            if (AnnotationPolylineInstance.SetFocus)
            {
                var entityHandled = false;
                // Only plain left clicks with no view action such as pan or rotate running add
                // vertices.
                if (e.Button==MouseButtons.Left && vpl.ActionMode == devDept.Eyeshot.actionType.None)
                {
                    // If we are snapping to an edge for our first selection, 
                    // we add its first point and have the guide move to the second point
                    // of the entity we're snapping to (see special handling of this below in GeneralGeometryGuide).
                    if (AnnotationPolylineInstance._parameters.type == eAnnotationType.ANNOTATION_DIM_SMART)
                    {
                        var guidePiece = AnnotationPolylineInstance.PolylineGuide?.GuidePiece;
                        var guideEntity = (guidePiece as IEntityContainer)?.Entity;

                        // Applies only when no vertex is recorded yet and the guide is snapped to
                        // an edge entity.
                        if (guidePiece is IViewIndependentEntityWrapper wrapper && guideEntity != null && AnnotationPolylineInstance.Vertices.Count == 0 &&
                            wrapper.EntityLevel == EntityLevel.EDGE)
                        {
                            // Vertex 0 is stored directly, while vertex 1 goes through
                            // RecordVertex so the guide continues from the edge's second point.
                            AnnotationPolylineInstance.Vertices.Add(guideEntity.Vertices[0]);
                            AnnotationPolylineInstance.RecordVertex(guideEntity.Vertices[1], true);
                            entityHandled = true;
                        }
                    }

                    if (!entityHandled)
                    {
                        AnnotationPolylineInstance.RegisterVertex();
                    }
                }
            }
            AnnotationPolylineInstance.SetFocus = true;


        }

        /// <summary>
        /// Mouse Key Press Event to handle finishing and cancelling polyline creation.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The KeyPressEventArgs from the interaction.</param>
        public void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyChar 27 is the ESC character.
            if (e.KeyChar == 27)  // Check for ESC key. That is, close tool without saving.
            {
                AnnotationPolylineInstance.RaiseDone();
                return;
            }
            else if (e.KeyChar == '\r')  // Check for Enter key. That is, finish and save polyline.
            {
                AnnotationPolylineInstance.RaiseEnterKey();
            }
        }
    }

}
