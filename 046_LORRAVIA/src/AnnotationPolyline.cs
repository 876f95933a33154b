/*
 * Collects the vertices of an annotation while it is drawn and reports progress through named
 * property-change events. RecordVertex adds a point, projecting it onto the drawing plane when the
 * polyline is planar. It then ends the input once the annotation type's point count is reached,
 * otherwise it may close on distance or just update the guide. UpdateAndCheckVertices edits an
 * existing vertex, and ResetVertices decides whether input finishes, raising CREATE_NODE and DONE
 * or RESET_DRAWING before clearing the vertices. OnVerticesChanged turns edits of a text vertex
 * collection into removals, updates or appends. AnnotationPolylineNeverDrawn keeps dimension
 * geometry as a LinearPath that produces no graphics.
 */
using devDept.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;


namespace LORRAVIA
{
    public class AnnotationPolyline : PolylineBase, IPolyline, IOnVertexChangedEvent
    {
        /// <summary>
        /// Event name raised by RaiseEnterKey.
        /// </summary>
        public const string ENTER_KEY = "Enter Key";
        public AnnotationParameters _parameters;
        protected PolylineComponent _polyline_component;
        /// <summary>
        /// Chooses whether ResetVertices ends with RESET_DRAWING (true) or DONE (false).
        /// </summary>
        private bool _reset_polyline_after_add;

        public AnnotationPolyline(CADGuide guide, bool reset_polyline_after_add, AnnotationParameters parameters) : base("Polyline", CAD3DGraph.ANNOTATION_ROLE, guide) 
        {
            _reset_polyline_after_add = reset_polyline_after_add;
            this.ui_pointer.Add(Vertices);
            _parameters = parameters;

            // Start inverted, max at Point3D.MinValue and min at Point3D.MaxValue, until
            // CreateSmartBoundingBox overwrites both through out parameters.
            bounding_box_max = Point3D.MinValue;
            bounding_box_min = Point3D.MaxValue;
        }
        public PolylineComponent Component
        {
            get => _polyline_component;
            // Swaps the component without raising any event; component state changes reach
            // listeners only through OnPolylineComponentChanged.
            set
            {
                if (_polyline_component != value)
                {
                    _polyline_component = value;
                }
            }
        }
        protected List<PolylineComponent> _all_components = new List<PolylineComponent>();
        public List<PolylineComponent> AllComponents
        {
            get => _all_components;
        }

        /// <summary>
        /// Returns null when there are no vertices. The six dimension types get an
        /// AnnotationPolylineNeverDrawn, and every other type gets a visible LinearPath with a line
        /// weight of 10 and by-layer line-weight method.
        /// </summary>
        public devDept.Eyeshot.Entities.Entity AnnotationDrawnPolyline(eAnnotationType type)
        {
            devDept.Eyeshot.Entities.Entity polyline = null;
            if (this.Vertices != null && Vertices.Count() > 0)
            {
                if(    type == eAnnotationType.ANNOTATION_DIM_LENGTH || type == eAnnotationType.ANNOTATION_DIM_SMART 
                    || type == eAnnotationType.ANNOTATION_DIM_ANGLE || type == eAnnotationType.ANNOTATION_DIM_X
                    || type == eAnnotationType.ANNOTATION_DIM_Y || type == eAnnotationType.ANNOTATION_DIM_Z)
                {
                    polyline = new AnnotationPolylineNeverDrawn(this.Vertices);
                }
                else
                {
                    polyline = new devDept.Eyeshot.Entities.LinearPath(this.Vertices);

                    polyline.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;

                    polyline.LineWeight = 10f;
                }
            }
            return polyline;
        }


        /// <summary>
        /// A null input is ignored. Otherwise the point is cloned, so later changes to the caller's
        /// object do not move PointOnCanvas, and listeners are told through UPDATE_ON_LAST_POINT.
        /// </summary>
        public override void update_on_last_vertex(Point3D input)
        {
            if (input != null)
            {
                this.PointOnCanvas = (Point3D)input.Clone();
                if (this.PointOnCanvas != null)
                    RaisePropertyChanged(UPDATE_ON_LAST_POINT);
            }        
        }

        /// <summary>
        /// Finishes input when length is below CLOSE_POLYLINE_DISTANCE_THRESHOLD or explicit_reset
        /// is set; it returns that decision. RecordVertex passes double.MaxValue for a first
        /// vertex, so one point alone never finishes unless the reset is explicit.
        /// </summary>
        public override bool ResetVertices(double length, bool explicit_reset = false)
        {
            var status = length < CLOSE_POLYLINE_DISTANCE_THRESHOLD || explicit_reset;

            // Below 0.1, the first and last vertices are passed to UpdateCoordinates before the
            // closing step.
            if (length < 0.1)
            {
                EntityOperators.Custom.UpdateCoordinates(Vertices.Last(), Vertices.First());
            }

            if (status)
            {
                var closed_and_updated = close_and_update_polyline(ref Vertices);

                // CREATE_NODE fires when the reset is explicit, when there are more than 2
                // vertices and closing did not return false, or when there are more than 1 and it
                // returned false. For example, 2 vertices with a true closing result create no
                // node unless explicit.
                if (explicit_reset || (Vertices.Count() > 2 && closed_and_updated != false) || (Vertices.Count() > 1 && closed_and_updated == false))
                    RaisePropertyChanged(CREATE_NODE);

                if (_polyline_component != null)
                    _polyline_component.IsActive = false;

                this.clear_guide();
                if (_reset_polyline_after_add) RaisePropertyChanged(RESET_DRAWING);
                else RaisePropertyChanged(DONE);
                // The vertices are cleared only after CREATE_NODE and DONE or RESET_DRAWING are
                // raised, so they are still present while those events fire.
                Vertices.Clear();
            }

            return status;
        }

        public Point3D RecordVertex(Point3D pt, bool check_first_and_last_vertices, bool raise_event = true)
        {
            if (!this._isDormant)
            {
                // A null pt reuses the current PointOnCanvas, which is how RegisterVertex commits
                // the point last shown by CheckVertex.
                this.PointOnCanvas = (pt != null) ? pt : this.PointOnCanvas;

                if (_planar_polyline && this.PointOnCanvas != null)
                    this.PointOnCanvas = EntityOperators.Guide.ProjectedPoint3D(this.DrawingPlane, this.PointOnCanvas, false);

                if (this.PointOnCanvas != null)
                {
                    Vertices.Add(this.PointOnCanvas);

                    // Distance from the first vertex to the new one; it stays double.MaxValue for
                    // the first vertex so that point cannot close the polyline.
                    double len = double.MaxValue;
                    Point3D prev_vertex = null;
                    if (Vertices.Count() > 1)
                    {
                        prev_vertex = Vertices[Vertices.Count() - 2];
                        len = EntityOperators.CustomVector.AbsDist(Vertices.First(), this.PointOnCanvas);
                    }

                    bool max_points_inputted = false;
                    // Point counts that end input: 1 for text box and legend, 2 for arrow, axes
                    // and label, and 3 for all dimension types including angle. Other types have
                    // no count and end only through the closing distance. For example, the second
                    // arrow point makes the count 2 and calls ResetVertices(len, true).
                    switch (_parameters.type)
                    {
                        case eAnnotationType.ANNOTATION_TEXT_BOX:
                        case eAnnotationType.ANNOTATION_LEGEND:
                            max_points_inputted = Vertices.Count() == 1;
                            break;
                        case eAnnotationType.ANNOTATION_DIM_LENGTH:
                        case eAnnotationType.ANNOTATION_DIM_X:
                        case eAnnotationType.ANNOTATION_DIM_Y:
                        case eAnnotationType.ANNOTATION_DIM_Z:
                        case eAnnotationType.ANNOTATION_DIM_SMART:
                            max_points_inputted = Vertices.Count() == 3;
                            break;
                        case eAnnotationType.ANNOTATION_ARROW:
                        case eAnnotationType.ANNOTATION_AXES:
                        case eAnnotationType.ANNOTATION_LABEL:
                            max_points_inputted = Vertices.Count() == 2;
                            break;
                        case eAnnotationType.ANNOTATION_DIM_ANGLE:
                            max_points_inputted = Vertices.Count() == 3;
                            break;
                    }

                    if (max_points_inputted)
                        ResetVertices(len, true);
                    else
                    {
                        bool status = false;
                        // The closing-distance check runs only when the caller asks;
                        // OnVerticesChanged passes false, so typed coordinates never close the
                        // shape.
                        if (check_first_and_last_vertices)
                        {
                            status = ResetVertices(len);
                        }

                        if (!status)
                        {
                            this.update_guide(Vertices.Count() - 1, this.PointOnCanvas, prev_vertex);

                            if (raise_event)
                            {
                                RaisePropertyChanged(NEW_POINT);

                                // FIRST_POINT follows NEW_POINT, and only for the very first
                                // vertex.
                                if (Vertices.Count() == 1)
                                    RaisePropertyChanged(FIRST_POINT);
                            }
                        }
                    }
                }

                this._isDormant = false;
            }
            return this.PointOnCanvas;
        }


        /// <summary>
        /// Replaces the vertex at index. The closing distance is measured only when index is not 0,
        /// so moving the first vertex passes double.MaxValue and cannot finish input. If the update
        /// succeeds, ResetVertices may still close the shape before the guide is refreshed and
        /// UPDATE_ENTRY is raised.
        /// </summary>
        public override Point3D UpdateAndCheckVertices(int index, Point3D pt, bool raise_event = true)
        {
            if (!this._isDormant)
            {
                this.PointOnCanvas = (pt != null) ? pt : this.PointOnCanvas;

                if (_planar_polyline && this.PointOnCanvas != null)
                    this.PointOnCanvas = EntityOperators.Guide.ProjectedPoint3D(this.DrawingPlane, this.PointOnCanvas, false);

                if (this.PointOnCanvas != null)
                {
                    bool status = this.update_vertex_by_index(index, this.PointOnCanvas);

                    double len = double.MaxValue;
                    if (Vertices.Count() > 1 && index != 0)
                        len = EntityOperators.CustomVector.AbsDist(Vertices.First(), this.PointOnCanvas);

                    if (status)
                    {
                        this.ResetVertices(len);
                        this.update_guide(index, this.PointOnCanvas, null);

                        if (raise_event)
                            RaisePropertyChanged(UPDATE_ENTRY);
                    }
                }

                this._isDormant = false;
            }
            return this.PointOnCanvas;
        }

        private bool old_focused = true;
        public bool SetFocus { get => old_focused; set => old_focused = value; }


        /// <summary>
        /// With an active component, the current canvas point goes to the component with flag false
        /// and UPDATE_ON_LAST_POINT follows. Otherwise it is recorded here through
        /// RecordVertex(null, true), which reuses PointOnCanvas and allows closing.
        /// </summary>
        public void RegisterVertex()
        {
            if (_polyline_component != null && _polyline_component.IsActive)
            {
                _polyline_component.AddPoint(PointOnCanvas, false);
                // IsActive is checked again after AddPoint, so no notification is raised if the
                // component turned inactive during the call.
                if (_polyline_component.IsActive) RaisePropertyChanged(UPDATE_ON_LAST_POINT);
            }
            else RecordVertex(null, true);
        }

        /// <summary>
        /// Preview path: projects the point when planar, passes it to an active component with flag
        /// true and always refreshes the last-vertex preview; a null vertex leaves the preview
        /// unchanged.
        /// </summary>
        public void CheckVertex(Point3D vertex)
        {
            var pt = vertex;
            if (_planar_polyline && vertex != null)
                pt = EntityOperators.Guide.ProjectedPoint3D(this.DrawingPlane, vertex, false);

            if (_polyline_component != null && _polyline_component.IsActive)
            {                
                _polyline_component.AddPoint(pt, true);
            }            
            update_on_last_vertex(pt);            
        }

        public void RaiseDone() { RaisePropertyChanged(DONE); }
        public void RaiseEnterKey() { RaisePropertyChanged(ENTER_KEY); }

        private Point3D bounding_box_min;
        private Point3D bounding_box_max;
        /// <summary>
        /// Gathers BoxMin and BoxMax from EntityPiece and PrimitiveGeomNode wrappers that hold an
        /// entity, skipping all others, and merges them into one box. It marks the parameters as a
        /// bounding box, adds the min corner directly and then records the max corner through
        /// base.RecordVertex with closing enabled.
        /// </summary>
        public void CreateSmartBoundingBox(IEnumerable<IViewIndependentEntityWrapper> entities)
        {
            List<Point3D> box_points = new List<Point3D>();
            foreach (var ent in entities)
            {
                if (ent as EntityPiece != null)
                {
                    var ent_p = (ent as EntityPiece);
                    if (ent_p.Entity != null)
                    {
                        box_points.Add(ent_p.Entity.BoxMin);
                        box_points.Add(ent_p.Entity.BoxMax);
                    }
                }
                else if (ent is PrimitiveGeomNode)
                {
                    var prim_node = (ent as PrimitiveGeomNode);
                    if (prim_node.Entity != null)
                    {
                        box_points.Add(prim_node.Entity.BoxMin);
                        box_points.Add(prim_node.Entity.BoxMax);
                    }
                }
            }

            Utility.BoundingBox(box_points, out bounding_box_min, out bounding_box_max);

            _parameters.is_bounding_box = true;
            Vertices.Add(bounding_box_min);
            base.RecordVertex(bounding_box_max, true);
        }

        /// <summary>
        /// Remove actions use OldItems. Every other action uses NewItems: numeric entries inside
        /// the vertex list update that index, and entries at or past the end are appended. Per-item
        /// events are suppressed, so at most one UPDATE_ACTION is raised per call.
        /// </summary>
        public void OnVerticesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if(args != null)
            {
                bool polyline_changed = false;
                devDept.Geometry.Point3D result = null;
                double[] vals;

                if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    if (args.OldItems != null)
                    {
                        var indices = new List<int>();
                        foreach(ObservableVertex3DText item in args.OldItems)
                            indices.Add(item.IndexOfItem);

                        // Removing from the highest index down keeps the lower indices valid; for
                        // indices 1 and 3, vertex 3 is removed before vertex 1.
                        foreach (var i in indices.OrderByDescending(v => v))
                            polyline_changed |= this.RemoveVertex(i, false);
                    }
                }
                else
                {
                    if (args.NewItems != null)
                    {
                        foreach (ObservableVertex3DText item in args.NewItems)
                        {
                            // vals supplies the X, Y and Z used to build the point.
                            if (item.IsNumerical(out vals))
                            {
                                if (item.IndexOfItem < this.Vertices.Count())
                                    result = this.UpdateAndCheckVertices(item.IndexOfItem, new Point3D(vals[0], vals[1], vals[2]), false);
                                else
                                    result = this.RecordVertex(new Point3D(vals[0], vals[1], vals[2]), false);
                            }

                            polyline_changed |= result != null;
                        }                            
                    }
                }

                if (polyline_changed) RaisePropertyChanged(PolylineBase.UPDATE_ACTION);
            }
        }

        /// <summary>
        /// Relays only the "Is Active" property of the component, as COMPONENT_MODE.
        /// </summary>
        public void OnPolylineComponentChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Is Active")
            {
                RaisePropertyChanged(PolylineBase.COMPONENT_MODE);
            }
        }
    }

    /// <summary>
    /// LinearPath whose Draw, Render and Compile do nothing, so dimension geometry can be held and
    /// cloned without producing any graphics.
    /// </summary>
    public class AnnotationPolylineNeverDrawn : devDept.Eyeshot.Entities.LinearPath
    {
        public AnnotationPolylineNeverDrawn(List<Point3D> vertices) : base(vertices) { }
        public AnnotationPolylineNeverDrawn(AnnotationPolylineNeverDrawn another) : base(another)
        {
            // After the base copy, the vertex array is rebuilt from clones of each point, so the
            // copy shares no Point3D objects with the source.
            Vertices = new Point3D[another.Vertices.Length];
            for (int i = 0; i < Vertices.Length; ++i)
            {
                Vertices[i] = (Point3D)another.Vertices[i].Clone();
            }
        }

        protected override void Draw(devDept.Eyeshot.DrawParams data) { }
        protected override void Render(devDept.Eyeshot.RenderParams data) { }
        public override void Compile(devDept.Eyeshot.CompileParams data) { }
        /// <summary>
        /// Cloning goes through the copy constructor, so clones stay never-drawn and get their own
        /// vertex points.
        /// </summary>
        public override object Clone() { return new AnnotationPolylineNeverDrawn(this); }
    }
}
