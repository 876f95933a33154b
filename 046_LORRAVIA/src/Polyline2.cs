using EntityOperators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System;

namespace LORRAVIA
{
    /// <summary>
    /// Create and perform change on the drawn polyline
    /// </summary>
    public class PolylineBase : PropertyChangedRaiser, IPolyline
    {
        #region constants

        public const string CREATE_NODE   = "Create Node";
        public const string RESET_DRAWING = "Reset Drawing";
        public const string DONE          = "Done";
        public const string UNDO_REDO     = "Undo Redo Drawn Polygon";
        public const string CANCEL        = "Cancel";

        //This is use by scene management - mine camera (for bench and region are used)
        public const string FIRST_POINT          = "First Point";
                            
        // Polyline: Record a new vertex(new click of the mouse on drawing canvas)
        // Probe:    Record new vertex (new click of the mouse on drawing canvas).  The previous probing is cancelled
        // Marker:   Record a new marker (new click of the mouse on drawing canvas). The previous marker remains on drawing canvas
        public const string NEW_POINT            = "New Point";
        
        public const string UPDATE_ON_LAST_POINT = "Update Point";//When the mouse hover, we want to put brick on this location. We do not necessarily record this point.
        public const string UPDATE_ENTRY         = "Update Entry";
        public const string DELETE_POINT         = "Delete Point";
        
        //commmand
        public const string UPDATE_ACTION        = "Update Action";
        public const string COMPONENT_MODE       = "Component Mode";
        public const string SET_ORIGIN           = "Set Origin";
        
     
        // Enable and dormant state
        public const string IS_DORMANT           = "Is Dormant";
        public const string IS_ENABLED           = "Is Enabled";

        public const double CLOSE_POLYLINE_DISTANCE_THRESHOLD = 1e-6;
        #endregion

        #region private field (State)
        protected bool _isNodeCreated;

        /// <summary>
        /// Coordinate of the mouse on drawing canvas
        /// </summary>
        public Point3D PointOnCanvas;

        // Polyline: a method ResetVertices () does not raise a NEW_POINT event (i.e. no recording is performed)
        // Probe/Marker: a single point marker is placed in scene and whenever we check the spatial distance, the arrow to last point is calculated
        protected bool _isDormant;

        private   bool _is_enabled;
        #endregion


        protected CADGuide _guide;

        public int MinNumVertices { get; set; } = 2;
        public int MaxNumPolylines { get; set; } = int.MaxValue;
        public string CreateNodeMessage { get; set; } = CREATE_NODE;
        public string UpdateOnLastPointMessage { get; set; } = UPDATE_ON_LAST_POINT;
        
        protected string node_name, node_role;
        protected bool _planar_polyline = true;
        
        /// <summary>
        /// The transient tracks the new position of the polyline
        /// </summary>
        protected List<object> ui_pointer = new List<object>();


        /// <summary>
        /// Collection of points forming the Polyline 
        /// </summary>
        public List<Point3D> Vertices = new List<Point3D>();
        public PolylineBase(string name, string role)
        {
            node_name = name;
            node_role = role;
        }

        public PolylineBase(string name, string role, CADGuide guide) : this(name, role)
        {
            _guide = guide;
        }

        /// <summary>
        /// Returns null while no vertex has been recorded.
        /// </summary>
        public Point3D FirstPoint //This is use by scene management - mine camera (for bench and region are used)
        {
            get
            {
                Point3D pt = null;
                if (Vertices != null && Vertices.Count > 0)
                {
                    pt = Vertices[0];
                }
                return pt;
            }
        }

        public bool IsDormant
        {
            get { return _isDormant; }
            set 
            {
                bool isDormant = _isDormant;

                if (_isDormant != value)
                {
                    _isDormant = value;
                    RaisePropertyChanged(IS_DORMANT, isDormant, value);
                }
            }
        }
        public bool IsEnabled
        {
            get { return _is_enabled; }
            set
            {
                bool isEnabled = _is_enabled;

                if (_is_enabled != value)
                {
                    _is_enabled = value;

                    if (_guide != null)
                    {
                        _guide.GuideEnabled = value;
                    }
                    // Disabling always makes the polyline dormant, and enabling always wakes it,
                    // so the two flags move together.
                    IsDormant = !_is_enabled;

                    RaisePropertyChanged(IS_ENABLED, isEnabled, value);
                }
            }
        }
        public CADGuide PolylineGuide
        {
            get { return _guide; }
        }
        public bool PlanarPolyline
        {
            get { return _planar_polyline; }
            set 
            { 
                _planar_polyline = value; 
                if(_guide != null)
                {
                    // Locking and showing the guide plane follow the same flag, so a planar
                    // polyline always has a visible plane.
                    _guide.GuidePlane.PlaneLocked = _planar_polyline;
                    _guide.GuidePlane.IsVisible = value;
                }
            }
        }
        public Plane DrawingPlane
        {
            get
            {
                // Without a guide plane, points are projected onto the XY plane.
                return (PolylineGuide != null && PolylineGuide.GuidePlane != null && PolylineGuide.GuidePlane.Plane != null)
                        ? PolylineGuide.GuidePlane.Plane : Plane.XY;
            }
        }

        protected virtual void add_guide(Point3D pt, Point3D pt_previous = null, int index = -1)
        {
            if (_guide != null && pt != null)
            {
                //show the coordinate of the vertices
                if (pt_previous != null)
                {
                    GuideUnit arrow = new GuideUnit(pt, new Vector3D(pt_previous, pt), GuideType.AUTO | GuideType.EDGE, index.ToString());
                    _guide.AddGuide(arrow);
                }

                //plot a dot on the Polyline
                GuideUnit dot = new GuideUnit(pt, GuideType.AUTO | GuideType.VERTEX | GuideType.CTRL, index.ToString());
                if (dot != null) { _guide.AddGuide(dot); }

                GuideUnit axis = new GuideUnit(pt, DrawingPlane, PlanarPolyline, GuideType.AUTO | GuideType.AXIS | GuideType.CTRL, index.ToString());
                if (axis != null) { _guide.AddGuide(axis); }
            }
        }
        protected virtual void update_guide(int index, Point3D pt, Point3D pt_previous = null)
        {
            if (_guide != null && _guide.Guides != null)
            {
                List<GuideUnit> vertices = new List<GuideUnit>();
                // Only AUTO guides carrying the index as their ID belong to this vertex; other
                // guide types are left untouched.
                foreach (var v in _guide.Guides.Where(v => v.GuideType.HasFlag(GuideType.AUTO)).ToList())
                {
                    if (v.HasID(index.ToString()))
                    {
                        vertices.Add(v);
                    }
                }

                if (vertices.Count > 0)
                {
                    foreach (var v in vertices)
                    {
                        // Guides are removed by index rather than by the found units, then rebuilt
                        // from Vertices so the edge arrow follows the current previous vertex.
                        remove_guide(index);
                    }

                    if (index >= 0 && index < Vertices.Count)
                    {
                        Point3D pt_change = Vertices[index];
                        Point3D pt_prev = index > 0 ? Vertices[index - 1] : null;
                        add_guide(pt_change, pt_prev, index);
                    }
                }
                else
                {
                    // No guide exists yet for this index, so it is created from the points given
                    // by the caller.
                    add_guide(pt, pt_previous, index);
                }
            }
        }
        protected void remove_guide(int index)
        {
            if (_guide != null) { _guide.RemoveGuideAtIndex(GuideType.AUTO, index); }
        }
        protected void clear_guide()
        {
            if (_guide != null)
            {
                _guide.ClearGuides(GuideType.AUTO);
                _guide.HideExtension();
            }
        }

        /// <summary>
        /// Add a point to the polyline.
        /// We will need it for the probe (to add for probe and to idicate out of bound) and build new resource
        /// </summary>
        /// <param name="pt"></param>
        public virtual Point3D RecordVertex(Point3D pt, bool raise_event = true)
        {
            if (!_isDormant)
            {
                //Update the total polygon according to updated mouse position
                PointOnCanvas = (pt != null) ? pt : PointOnCanvas;

                //project the point to the plane and check each successive point to close the polygon
                if (_planar_polyline && PointOnCanvas != null)
                {
                     // Snapping onto the drawing plane happens before the closing test, so the
                     // distance to the first vertex is measured between projected points.
                     PointOnCanvas = Guide.ProjectedPoint3D(DrawingPlane, PointOnCanvas, false);
                }

                //project the drawn polygon, we do not draw the polygon on the plane.
                if (PointOnCanvas != null)
                {
                    // The point is added before the closing test, so a closing click is part of
                    // Vertices when ResetVertices hands them to close_and_update_polyline and
                    // listeners.
                    Vertices.Add(PointOnCanvas);

                    // With a single vertex the distance stays at double.MaxValue, so the first
                    // click can never close the polyline.
                    double closeness = double.MaxValue;
                    Point3D lastpoint = null;
                    if (Vertices.Count >1)
                    {
                        lastpoint = Vertices[Vertices.Count - 2];
                        closeness = CustomVector.AbsDist(Vertices.First(), PointOnCanvas);
                    }

                    // When the click closes the polyline, Vertices has already been cleared by the
                    // reset, so no guide is added and NEW_POINT is not raised for it.
                    if (!ResetVertices(closeness, false))
                        {
                        update_guide(Vertices.Count-1, PointOnCanvas, lastpoint);
                        if (raise_event)
                        {
                            RaisePropertyChanged(NEW_POINT);

                            // FIRST_POINT is raised only from the second vertex on, once a first
                            // point exists to be checked.
                            if (Vertices.Count > 1)
                            {
                                //This event is use by plate bound management: the first point is checked if out of bounds
                                RaisePropertyChanged(FIRST_POINT);
                            }
                        }
                    }
                }
                // Dormancy is only ever left as it was here, since this line runs only when it was
                // already false.
                _isDormant = false;
            }
            // A null pt reuses the last canvas position, so the returned point is the one that was
            // recorded, or the stale position if nothing was recorded.
            return PointOnCanvas;
        }
        public virtual Point3D UpdateAndCheckVertices(int index, Point3D pt, bool raise_event = true)
        {
            if (!_isDormant)
            {
                //Update the total polygon according to updated mouse position
                PointOnCanvas = (pt != null) ? pt : PointOnCanvas;

                //project the point to the plane and check if the polygon is topologically closed
                if (_planar_polyline && PointOnCanvas != null)
                {

                    PointOnCanvas = Guide.ProjectedPoint3D(DrawingPlane, PointOnCanvas, false);
                }
                
                //project the drawn polygon, we do not draw the polygon on the plane.
                if (PointOnCanvas != null)
                {
                    bool update_done = update_vertex_by_index(index, PointOnCanvas);

                    double closeness = double.MaxValue;
                    // Vertex 0 is excluded because comparing the first vertex with itself gives 0,
                    // which would close and clear the polyline on every edit of that vertex.
                    if (Vertices.Count > 1 && index != 0)
                    {
                        closeness = CustomVector.AbsDist(Vertices.First(), PointOnCanvas);
                    }

                    if (update_done)
                    {
                        // The return value is ignored, so after a closing edit update_guide still
                        // runs with an index into an already cleared list.
                        ResetVertices(closeness, false);
                        update_guide(index, PointOnCanvas);

                        if (raise_event)
                        {
                            RaisePropertyChanged(UPDATE_ENTRY);
                        }
                    }
                }
                _isDormant = false;
            }
            return PointOnCanvas;
        }

        public virtual bool RemoveVertex(int index, bool raise_event = true)
        {
            bool polyline_modified = false;
            if (!_isDormant)
            {
                if (index >= 0 && index < Vertices.Count)
                {
                    Vertices.RemoveAt(index);
                    remove_guide(index);
                    polyline_modified = true;
                    if (raise_event)
                    {
                        RaisePropertyChanged(DELETE_POINT, index);
                    }
                }
                _isDormant = false;
            }
            return polyline_modified;
        }

        public virtual bool ResetVertices(double length, bool explicit_reset = false)
        {
            // Closing needs the last point within 1e-6 of the first, e.g. a gap of 5e-7 closes
            // while 2e-6 does not.
            bool is_closed = length < CLOSE_POLYLINE_DISTANCE_THRESHOLD;
            //project the drawn polygon, we do not draw the polygon on the plane.
            if (length < CLOSE_POLYLINE_DISTANCE_THRESHOLD)
            {
                // Snapping the last point onto the first makes the exact coordinate comparison in
                // close_and_update_polyline succeed for points that were only nearly equal.
                Custom.UpdateCoordinates(Vertices.Last(), Vertices.First());
            }

            bool is_reset = is_closed || explicit_reset;
            if (is_reset)
            {
                bool created = close_and_update_polyline(ref Vertices);

                // A closed shape needs more than 2 vertices (first repeated as last), while an
                // explicit reset of an open path needs at least MinNumVertices, e.g. 2 by default.
                if ((Vertices.Count > 2 && created) || (Vertices.Count >= MinNumVertices && !created))
                {
                    //Trigger the event to add one more node
                    RaisePropertyChanged(CREATE_NODE);
                }
                // Vertices are cleared only after the events, so listeners of CREATE_NODE and
                // RESET_DRAWING still see the finished vertices.
                clear_guide();
                RaisePropertyChanged(RESET_DRAWING);
                Vertices.Clear();
            }
            return is_reset;
        }


        public virtual void ClosePolyline()
        {
            if (Vertices != null && Vertices.Count > 2)
            {
                // Recording the first vertex again gives a distance of 0 to the first point, which
                // triggers the closing path in ResetVertices.
                RecordVertex(Vertices[0]);
            }
        }

        public virtual void ExitDrawing()
        {
            IsEnabled = false;
            Vertices.Clear();
            clear_guide();
            RaisePropertyChanged(DONE);
        }

        /// <summary>
        /// Update the UI state (features) based on the data in action
        /// </summary>
        /// <param name="sender">Object who send out the event</param>
        /// <param name="args">Arguments of the event</param>
        public virtual void OnUndoRedoSync(object sender, PropertyChangedExtendedEventArgs args)
        {
            PreviewTemporaryGeometryAction tempGeomAction = args.NewValue as PreviewTemporaryGeometryAction;
            if (args is PropertyChangedExtendedEventArgs && (args.PropertyName == "UndoAction"
                              || args.PropertyName == "DoAction"))
            {
                // The polyline is rebuilt wholly from the action's UI data; any List<Point3D>
                // entries found are appended in order.
                Vertices.Clear();
                if (tempGeomAction.UIData != null)
                {
                    foreach (object obj in tempGeomAction.UIData)
                    {
                        if (obj is List<Point3D>)
                        {
                            Vertices.AddRange((obj as List<Point3D>).ToList());
                        }
                    }
                }
                if (_guide != null && _guide.Guides != null)
                {
                    for (int i = 0; i < Vertices.Count; i++)
                    {
                        update_guide(i, Vertices[i], (i > 0) ? Vertices[i - 1] : null);
                    }

                    List<GuideUnit> vertices = _guide.Guides.Where(v => v.GuideType.HasFlag(GuideType.AUTO)).ToList();
                    // After an undo that drops vertices, leftover guides are removed from the
                    // highest index down so lower indices stay in place.
                    if(Vertices.Count < vertices.Count)
                    {
                        for (int i = vertices.Count - 1; i >Vertices.Count - 1; i--)
                        {
                            remove_guide(i);
                        }
                    }
                }
                RaisePropertyChanged(UNDO_REDO);
            }
        }

        protected bool close_and_update_polyline(ref List<Point3D> input)
        {
            //redefine the vertices by snapping the last point to the first
            bool start_end_points_overlapping = false;
            if (input != null)
            {
                if (input.Count > 1)
                {
                    // Exact equality is used here because ResetVertices has already snapped the
                    // last point onto the first when they were within the threshold.
                    start_end_points_overlapping = input.First().X == input.Last().X && input.First().Y == input.Last().Y
                                                  && input.First().Z == input.Last().Z;
                }

                if (start_end_points_overlapping && input.Count > 2)
                {
                    // The last vertex is overwritten in place rather than replaced, so objects
                    // already shared with listeners keep pointing at the same Point3D.
                    update_vertex_by_index(input.Count-1, input.First());
                }
            }
            return start_end_points_overlapping;
        }

        protected bool update_vertex_by_index(int index, Point3D input)
        {
            // Only -1 is rejected as a negative index; any other value below Vertices.Count is
            // written in place.
            if (index != -1 && index < Vertices.Count)
            {
                // Coordinates are copied into the existing Point3D instead of swapping the object,
                // so references held through UI_Pointer stay valid.
                Vertices[index].X = input.X; Vertices[index].Y = input.Y; Vertices[index].Z = input.Z;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Update the input point (i.e. on mouse hover).
        /// This method is use to guide the drawing of arrow
        /// </summary>
        /// <param name="input"></param>
        public virtual void update_on_last_vertex(Point3D input)
        {
            if (input != null)
            {
                PointOnCanvas = (Point3D)input.Clone();
                if (Vertices.Count > 0)
                {
                    RaisePropertyChanged(UpdateOnLastPointMessage);
                }
            }
        }


        public virtual string NodeName
        {
            get { return node_name; }
        }
        public virtual string NodeRole
        {
            get { return node_role; }
        }
        public virtual Entity DrawnPolyline
        {
            get
            {
                LinearPath path = null;
                // Returns null for an empty polyline instead of an empty path.
                if (Vertices != null && Vertices.Count > 0)
                {
                    path = new LinearPath(Vertices);
                    path.LineWeightMethod = colorMethodType.byEntity;
                    path.LineWeight = 10;
                }
                return path;
            }
        }
        
        public virtual List<object> UI_Pointer
        {
            get
            {
                // The list is rebuilt on each read so it always holds the current Vertices list as
                // its only item.
                ui_pointer.Clear();
                ui_pointer.Add(Vertices);
                return ui_pointer;
            }
        }
    }
    public class Polyline2 : PolylineBase, IOnVertexChangedEvent
    {
        #region constants
        public bool SetFocus { get; set; } = true;
        #endregion
        #region field
        protected PolylineComponent _polyline_component;
        private   bool _reset_polyline_after_polyline_created;
        protected List<PolylineComponent> _all_components = new List<PolylineComponent>();
        #endregion

        public Polyline2(string name, string role) : base(name, role)
        {
            ID = "";
        }

        public Polyline2(string name, string role, CADGuide guide, bool reset_polyline_after_add) : base(name, role, guide)
        {
            _reset_polyline_after_polyline_created = reset_polyline_after_add;

            //the UI pointer is use to give an access to the listener of the polyline. All of its vertices are observable defined in a list tat cannot be resize
            //The listener will add observer to listen to any update of the polyline
            ui_pointer.Add(Vertices);

            if (guide != null)
            {
                ID = guide.ID;
            }
        }

        public string ID { get; private set; }
        public PolylineComponent Component
        {
            get
            {
                return _polyline_component;
            }
            set
            {
                if (_polyline_component != value)
                {
                    _polyline_component = value;
                }
            }
        }
        public List<PolylineComponent> AllComponents { get { return _all_components; } }

        /// <summary>
        /// Update the input point (i.e. on mouse hover).
        /// This method is use to guide the drawing of arrow
        /// </summary>
        /// <param name="input"></param>
        public override void update_on_last_vertex(Point3D input)
        {
            if (input != null)
            {
                PointOnCanvas = (Point3D)input.Clone();
                if (PointOnCanvas != null)
                {
                    RaisePropertyChanged(UpdateOnLastPointMessage);
                }
            }
        }

        public override bool ResetVertices(double length, bool explicit_reset = false)
        {
            bool is_closed = length < CLOSE_POLYLINE_DISTANCE_THRESHOLD;
            //project the drawn polygon, we do not draw the polygon on the plane.
            if (length < CLOSE_POLYLINE_DISTANCE_THRESHOLD)
            {
                Custom.UpdateCoordinates(Vertices.Last(), Vertices.First());
            }

            bool is_reset = is_closed || explicit_reset;
            if (is_reset)
            {
                bool created = close_and_update_polyline(ref Vertices);

                if ((Vertices.Count >2 && created) || (Vertices.Count >= MinNumVertices && !created))
                {
                    //Trigger the event to add one more node
                    RaisePropertyChanged(CreateNodeMessage);
                }

                // The active component is ended before the guides and vertices are cleared, so it
                // finishes with the closed shape still available.
                if (_polyline_component != null)
                {
                    _polyline_component.End();
                }
                clear_guide();
                // Drawing mode raises RESET_DRAWING to start a new polyline, whereas probing
                // raises DONE so listeners hide all components.
                if (_reset_polyline_after_polyline_created)
                {
                    RaisePropertyChanged(RESET_DRAWING);
                }
                else
                {
                    //probing (i.e. _reset_polyline_after_polyline_created = false) has raise a event that indicate to hide all components
                    RaisePropertyChanged(DONE);
                }
                Vertices.Clear();
            }
            return is_reset;
        }


        public Point3D RecordVertex(Point3D pt, bool check_first_and_last_vertices, bool raise_event = true)
        {
            if (!_isDormant)
            {
                //Update the total polygon according to updated mouse position
                PointOnCanvas = (pt != null) ? pt : PointOnCanvas;

                //project the point to the plane and check each successive point to close the polygon
                if (_planar_polyline && PointOnCanvas != null)
                {
                    PointOnCanvas = Guide.ProjectedPoint3D(DrawingPlane, PointOnCanvas, false);
                }

                //project the drawn polygon, we do not draw the polygon on the plane.
                if (PointOnCanvas != null)
                {
                    Vertices.Add(PointOnCanvas);

                    double closeness = double.MaxValue;
                    Point3D lastpoint = null;
                    if (Vertices.Count > 1)
                    {
                        lastpoint = Vertices[Vertices.Count - 2];
                        closeness = CustomVector.AbsDist(Vertices.First(), PointOnCanvas);
                    }

                    var result = false;
                    // Without the check the polyline never closes here, even when the new point
                    // lands on the first vertex.
                    if (check_first_and_last_vertices)
                    {
                        result = ResetVertices(closeness, false);
                    }

                    if (!result)
                    {
                        update_guide(Vertices.Count - 1, PointOnCanvas, lastpoint);
                        if (raise_event) { RaisePropertyChanged(NEW_POINT); }
                    }
                }
                _isDormant = false;
            }
            return PointOnCanvas;
        }

        public override Point3D UpdateAndCheckVertices(int index, Point3D pt, bool raise_event = true)
        {
            if (!_isDormant)
            {
                //Update the total polygon according to updated mouse position
                PointOnCanvas = (pt != null) ? pt : PointOnCanvas;

                //project the point to the plane and check each successive point to close the polygon
                if (_planar_polyline && PointOnCanvas != null)
                {
                    PointOnCanvas = Guide.ProjectedPoint3D(DrawingPlane, PointOnCanvas, false);
                }

                //project the drawn polygon, we do not draw the polygon on the plane.
                if (PointOnCanvas != null)
                {
                    bool update_done = update_vertex_by_index(index, PointOnCanvas);

                    double closeness = double.MaxValue;
                    if (Vertices.Count > 1 && index != 0)
                    {
                        closeness = CustomVector.AbsDist(Vertices.First(), PointOnCanvas);
                    }

                    if (update_done)
                    {
                        ResetVertices(closeness, false);
                        update_guide(index, PointOnCanvas);

                        if (raise_event)
                        {
                            RaisePropertyChanged(UPDATE_ENTRY);
                        }
                    }
                }
                _isDormant = false;
            }
            return PointOnCanvas;
        }


        public void RegisterVertex()
        {
            // While a component is active, clicks go to that component and no vertex is recorded
            // in this polyline.
            if (_polyline_component != null && _polyline_component.IsActive)
            {
                _polyline_component.AddPoint(PointOnCanvas, false);
            }
            else
            {
                // A null point records the last hover position held in PointOnCanvas.
                RecordVertex(null, true);
            }
        }

        public void RegisterVertex(Point3D pt)
        {
            if (_polyline_component != null && _polyline_component.IsActive)
            {
                _polyline_component.AddPoint(pt, false);
            }
            else
            {
                RecordVertex(pt, true);
            }
        }

        public void CheckVertex(Point3D vertex)
        {
            Point3D vertex_onProjectedPlane = vertex;

            //project the point to the plane and check each successive point to close the polygon
            if (_planar_polyline && vertex_onProjectedPlane != null)
            {
                vertex_onProjectedPlane = Guide.ProjectedPoint3D(DrawingPlane, vertex_onProjectedPlane, false);
            }

            if (_polyline_component != null && _polyline_component.IsActive)
            {
                // The true flag marks a hover position passed to the component, as against a
                // committed point from RegisterVertex.
                _polyline_component.AddPoint(vertex_onProjectedPlane, true);
            }
            // The hover position only updates PointOnCanvas; nothing is added to Vertices.
            update_on_last_vertex(vertex_onProjectedPlane);
        }

        public override void ClosePolyline()
        {
            // Closing is left to the component while it is active.
            if (Component == null || (Component != null && !Component.IsActive))
            {
                if (Vertices != null && Vertices.Count > 2)
                {
                    RecordVertex(Vertices[0], true);
                }
            }
        }

        public override void ExitDrawing()
        {
            base.ExitDrawing();

            if (Component != null)
            {
                Component.End();
            }
        }

        public void NotifyCancelEvent()
        {
            RaisePropertyChanged(CANCEL);
        }

        public void NotifySetOriginEvent()
        {
            RaisePropertyChanged(SET_ORIGIN);
        }
        public void OnVerticesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args != null)
            {
                bool changed = false;
                if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    if (args.OldItems != null)
                    {
                        List<int> indices_list = new List<int>();
                        foreach (ObservableVertex3DText vs in args.OldItems)
                        {
                            indices_list.Add(vs.IndexOfItem);
                        }

                        // Indices are removed from the highest down, so earlier ones stay valid,
                        // e.g. removing 1 and 3 removes 3 first, leaving 1 unchanged.
                        foreach (var index in indices_list.OrderByDescending(v => v))
                        {
                            // Events are suppressed per vertex so listeners get a single
                            // UPDATE_ACTION for the whole batch.
                            changed |= RemoveVertex(index, false);
                        }
                    }
                }
                else
                {
                    if (args.NewItems != null)
                    {
                        double[] xyz = new double[3] { 0.0, 0.0, 0.0 };
                        foreach (ObservableVertex3DText vs in args.NewItems)
                        {
                            Point3D pt = null;
                            // Entries that do not parse as three numbers are skipped and do not
                            // count as a change.
                            if (vs.IsNumerical(out xyz))
                            {
                                // An index past the end appends a vertex, which can also close the
                                // polyline if it lands on the first one.
                                if (vs.IndexOfItem < Vertices.Count)
                                {
                                    pt = UpdateAndCheckVertices(vs.IndexOfItem, new Point3D(xyz[0], xyz[1], xyz[2]), false);
                                }
                                else
                                {
                                    pt = RecordVertex(new Point3D(xyz[0], xyz[1], xyz[2]), true, false);
                                }
                            }
                            changed |= (pt != null);
                        }
                    }
                }

                if (changed)
                {
                    RaisePropertyChanged(UPDATE_ACTION);
                }
            }
        }

        public void OnPolylineComponentChanged(object sender, PropertyChangedEventArgs e)
        {
            // The component's activity change is passed on to listeners as COMPONENT_MODE.
            if (e.PropertyName == "Is Active")
            {
                RaisePropertyChanged(COMPONENT_MODE);
            }
        }
    }
}
