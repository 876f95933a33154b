/*
 * Shows an annotation node in the viewport and keeps it current. The constructor hooks the node,
 * its parameters and viewport-layout changes into one handler. Most events rebuild the drawing:
 * previous generated entities and labels are removed, the creator for the annotation type makes
 * new ones, and these are coloured and registered with the viewport. The first viewed entity is
 * the node's own polyline, which is kept across rebuilds and hidden for line-based types. The
 * static helpers build offset dimensions, cone arrow heads and control-point cylinders.
 */
using devDept.Eyeshot;
using Eyeshot3DView;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    public class AnnotationNodeView : GeometryNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// Length of every arrow-head cone along its line. It is a public static shared by all
        /// views and creators, so changing it affects every annotation.
        /// </summary>
        public static double ARROW_HEAD_LENGTH = 0.3;

        /// <summary>
        /// Re-entry guard, set for the duration of recreateAnnotationEntity, so change events
        /// raised while rebuilding are ignored instead of starting another rebuild.
        /// </summary>
        private bool DoNotRespond = false;
        /// <summary>
        /// Text labels from the last rebuild. Creators append to this list by ref, and it is
        /// mirrored into GeometryNode.Labels, so both must be cleared together.
        /// </summary>
        public List<AnnotationLabelModel> labels = new List<AnnotationLabelModel>();
        
        public ViewOptionsBase ViewOptionsAsBase
        {
            get => (GeometryNode as AnnotationNode)?.Params;
        }

        public AnnotationNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory)
                                : base(geometry, stageContext, cadContext, labelFactory, true)
        {
            
            // These three subscriptions must be matched by the unsubscriptions in detach, or a
            // detached view keeps receiving rebuild events.
            geometry.PropertyChangedExtended += ListenPropertyChanged;
            this.CADContext.ViewportLayoutChanged += this.ListenPropertyChanged;
            (this.GeometryNode as AnnotationNode).Params.PropertyChangedExtended += ListenPropertyChanged;

            // The init pass applies theme colours and builds the first entities without adding
            // them to the viewport's entity list here.
            this.updateAnnotationView(new PropertyChangedExtendedEventArgs("init", false, true));
        }


        public override void detach()
        {
            // Labels leave the viewport before the lists tracking them are cleared, since
            // afterwards they could no longer be found.
            foreach (AnnotationLabelModel model in this.labels)
            {
                LabelFactory.removeLabelFromViewportLayout(model, this.CADContext.ViewportLayout);
            }
            
            this.labels.Clear();
            this.GeometryNode.Labels.Clear();
            base.detach();
            this.removeEntitiesFromViewportLayout();
            this.GeometryNode.PropertyChangedExtended -= ListenPropertyChanged;
            (this.GeometryNode as AnnotationNode).Params.PropertyChangedExtended -= ListenPropertyChanged;
            this.CADContext.ViewportLayoutChanged -= ListenPropertyChanged;
            
        }
        protected void ListenPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            this.updateAnnotationView(e);
        }

        /// <summary>
        /// Builds a dimension between the first two vertices; an optional third vertex sets how far
        /// it stands off. Fewer than two vertices or coincident endpoints give an empty list. The
        /// parameters must be line-and-text parameters. It returns the line, extension lines and
        /// arrow heads. The measurement text label, tagged with uid, is appended to labels rather
        /// than returned, and the text is also written into the parameters.
        /// </summary>
        public static List<Entity> createOffsetDimension(string uid, CADProjectViewContext CADContext, AnnotationParameters aparams, Entity polyline, ref List<AnnotationLabelModel> labels)
        {
            List<Entity> entities = new List<Entity>();
            if (polyline.Vertices.Count() < 2)
                return entities;

            Point3D p1 = polyline.Vertices[0];
            Point3D p2 = polyline.Vertices[1];
            // A third vertex is read only when there are exactly three, so four or more vertices
            // are treated like two.
            Point3D p3 = polyline.Vertices.Count() == 3 ? polyline.Vertices[2] : null;
            double offset = 0;
            Vector3D offsetVector = null;
            if (p3 != null)
            {
                Point3D p_closest = (new LinearPath(new Point3D[] { p1, p2 })).NearestPointTo(p3);
                offset = Point3D.Distance(p3, p_closest);
                // Example: p1 (0,0,0), p2 (4,0,0) and p3 (1,2,0) give nearest point (1,0,0),
                // offset 2 and unit offset vector (0,1,0).
                offsetVector = new Vector3D(p_closest, p3);
                offsetVector.Normalize();
            }
            Vector3D lengthVector = new Vector3D(p2, p1);
            lengthVector.Normalize();

            if (lengthVector.IsZero)
                return entities;

            // Both endpoints shift by the same vector, so the measured length is unchanged. Dashed
            // zoom-invariant extension lines join the shifted ends back to the original vertices;
            // in the example the line runs (0,2,0)-(4,2,0). When p3 lies on the segment the offset
            // is zero and only the plain line is drawn.
            if (offsetVector != null && offset != 0)
            {
                // not a straight line
                p1 += offset * offsetVector;
                p2 += offset * offsetVector;
                ZoomInvariantStippleLinearPath polL2 = new ZoomInvariantStippleLinearPath(new Point3D[] { p1, polyline.Vertices[0] });
                polL2.ColorMethod = colorMethodType.byEntity;
                entities.Add(polL2);

                ZoomInvariantStippleLinearPath polL3 = new ZoomInvariantStippleLinearPath(new Point3D[] { p2, polyline.Vertices[1] });
                polL3.ColorMethod = colorMethodType.byEntity;
                entities.Add(polL3);
                
            }
            LinearPath polL1 = new LinearPath(new Point3D[] { p1, p2 });
            polL1.ColorMethod = colorMethodType.byEntity;
            entities.Add(polL1);
            
            double length = AnnotationNodeView.ARROW_HEAD_LENGTH;
            // The lengthVector points from p2 to p1. Both arrow bases therefore sit
            // ARROW_HEAD_LENGTH inside the line, and each cone's tip lands on an endpoint.
            Point3D arrow_p1 = new Point3D(p1.X - lengthVector.X * length, p1.Y - lengthVector.Y * length, p1.Z - lengthVector.Z * length);
            Point3D arrow_p2 = new Point3D(p2.X + lengthVector.X * length, p2.Y + lengthVector.Y * length, p2.Z + lengthVector.Z * length);

            AnnotationWithLineAndTextParameters annoContext = aparams as AnnotationWithLineAndTextParameters;
            if (annoContext.arrow_at_head == true)
                entities.Add(AnnotationNodeView.CreateArrowHead(true, CADContext.ViewportLayout, p1, arrow_p1, ColourManagement.ConvertColour(annoContext.line_color)));
            if (annoContext.arrow_at_tail == true)
                entities.Add(AnnotationNodeView.CreateArrowHead(true, CADContext.ViewportLayout, p2, arrow_p2, ColourManagement.ConvertColour(annoContext.line_color)));

            // The format is built from num_decimal_places: 2 gives {0:F2}, so a length of 4 reads
            // 4.00. The length is measured between the shifted endpoints.
            string annoText = string.Format("{0:F" + annoContext.num_decimal_places + "}", (new Vector3D(p1, p2)).Length);
            if (annoContext.show_units == true)
                annoText += $" {(CADContext.CADProject as Project).Units.length(Units.LabelLength.SHORT)}";

            // In bounding-box mode this runs once per axis, so the stored text ends up as that of
            // the last dimension built.
            annoContext.text = annoText;
            Point3D p_textLabel = (p1 + p2) / 2;
            // Font style is parsed case-insensitively from its name, and an unknown name makes
            // Enum.Parse throw.
            OutlinedText textEntity = new OutlinedText(p_textLabel, annoText, 
                new Font(annoContext.font_name, annoContext.font_size, (FontStyle)Enum.Parse(typeof(FontStyle), annoContext.font_style, true)),
                ColourManagement.ConvertColour(annoContext.text_color), ColourManagement.ConvertColour(annoContext.text_bk_color), System.Drawing.ContentAlignment.MiddleCenter);

            AnnotationLabelModel label = new AnnotationLabelModel(uid, p_textLabel, textEntity);
            labels.Add(label);
            return entities;
        }

        /// <summary>
        /// Dispatches on the annotation type to the matching creator, which reads the node entity
        /// and parameters and fills this.labels by ref. Every returned entity then gets one colour
        /// and joins the viewed geometry list. The colour defaults to line_color for line-and-text
        /// parameters, otherwise Params.Colour. Arrows use line_color, and labels and text boxes
        /// use text_color. A type with no case adds nothing.
        /// </summary>
        protected void createDrawingEntity()

        {
            AnnotationNode formula = this.GeometryNode as AnnotationNode;

            List<Entity> drawingEntity = new List<Entity>();
            System.Windows.Media.Color color;
            if (formula.Params as AnnotationWithLineAndTextParameters != null)
                color = (formula.Params as AnnotationWithLineAndTextParameters).line_color;
            else
                color = formula.Params.Colour;

            switch (formula.Params.type)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    {
                        AnnotationArrowCreator creator = new AnnotationArrowCreator(CADContext, this.GeometryNode.Entity, formula.Params);
                        drawingEntity = creator.createDrawingEntity();
                        color = (formula.Params as AnnotationWithLineParameters).line_color;
                    }
                    break;
                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                    {
                        AnnotationDimLengthCreator creator = new AnnotationDimLengthCreator(CADContext, this.GeometryNode.Entity, formula.Params, formula.UID);
                        drawingEntity = creator.createDrawingEntity(ref this.labels, formula.Params);
                    }
                    break;
                case eAnnotationType.ANNOTATION_DIM_SMART:
                    {
                        AnnotationDimSmartCreator creator = new AnnotationDimSmartCreator(CADContext, this.GeometryNode.Entity, formula.Params, formula.UID);
                        drawingEntity = creator.createDrawingEntity(ref this.labels, formula.Params);
                    }
                    break;
                case eAnnotationType.ANNOTATION_DIM_ANGLE:
                    {
                        AnnotationDimAngleCreator creator = new AnnotationDimAngleCreator(CADContext, this.GeometryNode.Entity, formula.Params, formula.UID);
                        drawingEntity = creator.createDrawingEntity(ref this.labels, formula.Params);
                    }
                    break;
                case eAnnotationType.ANNOTATION_AXES:
                    {
                        AnnotationAxesCreator creator = new AnnotationAxesCreator(CADContext, this.GeometryNode.Entity, formula.Params, formula.UID);
                        drawingEntity = creator.createDrawingEntity(ref this.labels, formula.Params);
                    }
                    break;
                case eAnnotationType.ANNOTATION_LABEL:
                    {
                        AnnotationLabelCreator creator = new AnnotationLabelCreator(CADContext, this.GeometryNode.Entity, formula.Params, formula.UID);
                        drawingEntity = creator.createDrawingEntity(ref this.labels, formula.Params);
                        color = (formula.Params as AnnotationWithTextParameters).text_color;
                    }
                    break;
                case eAnnotationType.ANNOTATION_TEXT_BOX:
                    {
                        AnnotationTextboxCreator creator = new AnnotationTextboxCreator(CADContext, this.GeometryNode.Entity, formula.Params, formula.UID);
                        drawingEntity = creator.createDrawingEntity(ref this.labels, formula.Params);
                        color = (formula.Params as AnnotationWithTextParameters).text_color;
                    }
                    break;
            }

            foreach (Entity ent in drawingEntity)
            {
                // This single colour replaces any colour a creator set, including that of the
                // arrow-head meshes.
                ent.Color = ColourManagement.ConvertColour(color);
                this.addInViewedGeometryList(ent);
            }
            return;
        }

        /// <summary>
        /// Builds a cone of base radius 0.1 whose base circle sits at arrowBasePt, narrowing to a
        /// point at arrowHeadPt, so the arrow points from base to head. With zoom_invariant the
        /// cone is wrapped in a ZoomInvariantMesh referenced to the tip, and the wrapper gets its
        /// own bounding box and normals.
        /// </summary>
        public static Mesh CreateArrowHead(bool zoom_invariant, LORRAVIAViewportLayout viewportLayout, Point3D arrowHeadPt, Point3D arrowBasePt, System.Drawing.Color color)
        {
            double radius = 0.1;
            int stacks = 4;
            // create a cone starting at arrowBasePt and ending at arrowHeadPt
            Mesh mesh = Mesh.CreateCone(radius, 0, arrowBasePt, arrowHeadPt, stacks);
            mesh.ColorMethod = colorMethodType.byEntity;
            mesh.Color = color;
            if (zoom_invariant)
            {
                ZoomInvariantMesh zEntity = new ZoomInvariantMesh(mesh, arrowHeadPt, viewportLayout);
                Geometer.UpdateBoundingBox(zEntity, null);
                zEntity.UpdateNormals();
                return zEntity;
            }
            else
            {
                return mesh;
            }
        }

        /// <summary>
        /// Builds a cylinder marker of radius 0.125 at the given vertex index. It works on clones,
        /// so the polyline's own vertex is not moved. Only a plane equation component of exactly 1
        /// on Z, Y or X changes the ends; any other plane leaves both ends at the vertex. The
        /// zoom-invariant wrapper is referenced to pt2.
        /// </summary>
        public static Mesh createControlPoint(bool zoom_invariant, LORRAVIAViewportLayout viewportLayout, Entity poly, System.Drawing.Color color, int vertex, Plane drawingPlane)
        {

            double radius = 0.125;
            int stacks = 4;
            double smallDimension = 0.1;
            Point3D pt1 = (Point3D)(poly.Vertices[vertex]).Clone();
            Point3D pt2 = (Point3D)(pt1).Clone();

            // if drawing plane is XY, remove smallDimension from pt1.Z and add smallDimension to pt2.Z
            // else remove smallDimension from pt1.Y/X and do nothing with pt2
            if (drawingPlane.Equation.Z == 1)
            {
                pt1.Z -= smallDimension;
                pt2.Z += smallDimension;
            }
            else if (drawingPlane.Equation.Y == 1)
            {
                pt1.Y -= smallDimension;
            }
            else if (drawingPlane.Equation.X == 1)
            {
                pt1.X -= smallDimension;
            }

            Mesh mesh = Mesh.CreateCylinder(radius, pt1, pt2, stacks);
            mesh.ColorMethod = colorMethodType.byEntity;
            mesh.Color = color;
            if (zoom_invariant)
            {
                ZoomInvariantMesh zEntity = new ZoomInvariantMesh(mesh, pt2, viewportLayout);
                Geometer.UpdateBoundingBox(zEntity, null);
                zEntity.UpdateNormals();
                return zEntity;
            }
            else
            {
                return mesh;
            }
        }
        /// <summary>
        /// Event router. Events are ignored while a rebuild runs or before a viewport exists. Init
        /// re-applies theme colours and then rebuilds without adding entities to the viewport.
        /// Selection and highlight names cause no rebuild. Every other name rebuilds and adds the
        /// new entities to the viewport.
        /// </summary>
        public virtual void updateAnnotationView(PropertyChangedExtendedEventArgs e)
        {
            if (DoNotRespond)
            {
                return;
            }

            if (this.CADContext.ViewportLayout == null)
            {
                return;
            }

            AnnotationNode formula = this.GeometryNode as AnnotationNode;
            switch (e.PropertyName)
            {
                case "init":
                    {
                        formula.Params?.ChangeTheme(ThemeControl.CurrentModeColorDictionary["ProgramTextColor"].Color,
                            ThemeControl.CurrentModeColorDictionary["ProgramTextBoxColor"].Color);
                    }
                    recreateAnnotationEntity(true);
                    break;
                case "IsHighlighted":
                case "IsSelected":
                case "IsNodeSelected":

                    break;
                default:
                    recreateAnnotationEntity(false);
                    break;
            }
        }
        /// <summary>
        /// Colours are chosen in layers. HIGHLIGHT_COLOUR is the default. Next comes the
        /// parameters' line colour, plus text colour for line-and-text parameters, which are
        /// checked first. Selection state overrides both line and text: selected gives
        /// SELECTED_COLOUR_ENTITY whether or not highlighted, and highlighted alone gives
        /// HIGHLIGHT_COLOUR.
        /// </summary>
        protected override void applyPropertyColour()
        {
            AnnotationNode formula = this.GeometryNode as AnnotationNode;
            AnnotationWithLineAndTextParameters annoParamsLT = formula.Params as AnnotationWithLineAndTextParameters;
            AnnotationWithLineParameters annoParamsL = formula.Params as AnnotationWithLineParameters;

            System.Drawing.Color newColor = ColourManagement.HIGHLIGHT_COLOUR;
            System.Drawing.Color newTextColor = newColor;

            if (annoParamsLT != null)
            {
                newColor = ColourManagement.ConvertColour(annoParamsLT.line_color);
                newTextColor = ColourManagement.ConvertColour(annoParamsLT.text_color);
            }
            else if (annoParamsL != null)
            {
                newColor = ColourManagement.ConvertColour(annoParamsL.line_color);
            }
            if (this.GeometryNode.IsSelected || this.GeometryNode.IsHighlighted)
            {
                newColor = (this.GeometryNode.IsSelected && this.GeometryNode.IsHighlighted) ?
                    ColourManagement.SELECTED_COLOUR_ENTITY : (this.GeometryNode.IsSelected) ?
                    ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR;
                newTextColor = newColor;
                
            }
            foreach (GeometryComponentViewModel ec in this.ViewedGeometryList)
            {
                if (ec?.Entity != null)
                {
                    ec.Entity.Color = newColor;
                }
            }
            this.setMaterialForColour(newColor, ColourManagement.OPAQUE);

            // change color of the label as well
            foreach (LabelModel geomLabel in this.GeometryNode.Labels)
            {
                // GeometryNode.Labels holds the same labels as this.labels after each rebuild.
                LabelFactory.updateLabelColor(geomLabel, CADContext.ViewportLayout, newTextColor);
            }

            return;
        }
        /// <summary>
        /// Rebuilds everything after the first viewed entity, and the order matters. Old entities
        /// and labels leave the viewport while the lists still reference them, and the kept first
        /// path is re-synced with the node. The lists are then cleared and createDrawingEntity
        /// refills them; only after that are labels and entities registered. With isInit the new
        /// entities stay only in the viewed list. Otherwise they are added to the viewport and
        /// regenerated, and the bounding box is updated.
        /// </summary>
        private void recreateAnnotationEntity(bool isInit=false)
        {
            AnnotationNode formula = this.GeometryNode as AnnotationNode;
            this.DoNotRespond = true;
            // Index 0 is the node's own polyline and stays in the viewport; only generated
            // entities from index 1 on are removed.
            for (int i = 1; i < this.ViewedGeometryList?.Count; i++)
            {
                if (this.ViewedGeometryList[i]?.Entity != null)
                {
                    this.CADContext.ViewportLayout.Entities.Remove(this.ViewedGeometryList[i].Entity);
                }
            }
            // remove all labels from viewport layout
            foreach (AnnotationLabelModel model in this.labels)
            {
                LabelFactory.removeLabelFromViewportLayout(model, this.CADContext.ViewportLayout);
            }


            LinearPath first = this.ViewedGeometryList?.FirstOrDefault()?.Entity as LinearPath;
            if (first != null)
            {
                // Re-syncs the kept path with the node's current vertices.
                first.Vertices = this.GeometryNode.getCleanEntityVertices();
            }
            this.removeRangeInViewedGeometryList(1, this.ViewedGeometryList.Count - 1);
            this.labels.Clear();
            this.GeometryNode.Labels.Clear();
            this.createDrawingEntity();


            labels.ForEach(s => LabelFactory.addLabelToViewportLayout(s, CADContext, this.StageContext));
            labels.ForEach(s => this.GeometryNode.Labels.Add(s));


            if (!isInit)
            {
                // Skip(1) keeps the first path, which is still in the viewport, from being added
                // twice.
                this.CADContext.ViewportLayout.Entities.AddRange(ViewedGeometryList.Skip(1).Select(c=> c?.Entity).ToList());
                this.CADContext.ViewportLayout.Entities.Regen();
                this.CADContext.ViewportLayout.UpdateBoundingBox();
            }
            this.CADContext.ViewportLayout.Invalidate();
            // Cleared last, so any events raised during the steps above are still ignored.
            this.DoNotRespond = false;
            return;
        }
        
        /// <summary>
        /// Re-applies theme text and background colours to the parameters, then rebuilds only if a
        /// viewport exists, adding the new entities to it.
        /// </summary>
        public override void ThemeChange()
        {
            var param = (this.GeometryNode as AnnotationNode)?.Params;
            param?.ChangeTheme(ThemeControl.CurrentModeColorDictionary["ProgramTextColor"].Color,
                ThemeControl.CurrentModeColorDictionary["ProgramTextBoxColor"].Color);
            if (this.CADContext.ViewportLayout != null)
            {
                this.recreateAnnotationEntity(false);
            }
        }
        
        // Updates visibility Flags 
        protected override void updateViewedEntityVisibilityAt(int index, bool b, bool invalidateViewportLayout = true)
        {
            // The base update runs without invalidating, so the viewport is redrawn once, after
            // the first path has been hidden again.
            base.updateViewedEntityVisibilityAt(index, b, false);
            commonUpdateViewedEntityVisibility(invalidateViewportLayout);
        }

        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            base.updateViewedEntityVisibilityAll(b, false);
            commonUpdateViewedEntityVisibility(invalidateViewportLayout);
        }

        private void commonUpdateViewedEntityVisibility(bool invalidateViewportLayout)
        {
            AnnotationNode annoNode = this.GeometryNode as AnnotationNode;
            if (annoNode != null)
            {
                // Only these line-based types hide the first entity. Axes, labels and text boxes
                // leave it as the base visibility update set it.
                if (annoNode.Params.type == eAnnotationType.ANNOTATION_DIM_LENGTH
                    || annoNode.Params.type == eAnnotationType.ANNOTATION_DIM_SMART
                    || annoNode.Params.type == eAnnotationType.ANNOTATION_ARROW
                    || annoNode.Params.type == eAnnotationType.ANNOTATION_DIM_ANGLE)
                {
                    // Sets the first entity, which is not used for viewing, to invisible
                    Entity path = this.ViewedGeometryList?.FirstOrDefault()?.Entity;
                    if (path != null)
                    {
                        path.Visible = false;
                    }
                }
                // Invalidation happens only for annotation nodes.
                if (invalidateViewportLayout)
                {
                    this.CADContext?.ViewportLayout?.InvalidateViewport();
                }
            }

        }
    }
}
