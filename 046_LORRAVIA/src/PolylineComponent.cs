using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A sequence of points that will be converted into a polyline when passing said sequence to the polyline session (contained
    /// within the current component). Examples include straight lines (PolyLineComponent), circles (CircleComponent) and arcs (ArcComponent).
    /// </summary>
    public class PolylineComponent : PropertyChangedRaiser
    {
        public const string IS_ACTIVE = "Is Active";

        protected Polyline2 _polyline;

        public delegate List<Point3D> ComponentFunction(List<Point3D> pts, int method);

        /// <summary>
        /// Basically a sequence of points that defines, together with the _polyline, the vertices.
        /// </summary>
        protected ObservableCollection<Point3D> _ctrl_pts = new ObservableCollection<Point3D>();

        protected List<Point3D> _vertices = new List<Point3D>();
        protected int n_pts;
        protected bool _is_active;
        protected bool _show_component;
        protected int _method;

        /// <summary>
        /// Constructor for the polyline component
        /// </summary>
        /// <param name="polyline">The polyline to which this belongs</param>
        public PolylineComponent(Polyline2 polyline)
        {
            _polyline = polyline;
            // Subscribing here means this component's property changes reach the owning polyline;
            // End() removes the same handler, so the two must stay paired.
            PropertyChanged += _polyline.OnPolylineComponentChanged;

            if (_ctrl_pts != null)
            {
                // Only a Reset action is acted on by the handler, which is how Clear() hides the
                // preview and empties the vertices.
                _ctrl_pts.CollectionChanged += on_ctrl_pts_changed;
            }
        }

        /// <summary>
        /// A function augmenting the _ctrl_pts vector with a newly generated point, requires inheriting class to implement the logic.
        /// </summary>
        /// <param name="pt">The point to be handled</param>
        /// <param name="preview">Whether or not the point is still being generated, or is finalised</param>
        /// <returns>The new vector of points</returns>
        protected virtual List<Point3D> updated(Point3D pt, bool preview)
        {
            // Stays null when the collection or the point is null, and component_function then
            // receives null.
            List<Point3D> temp_ctrl_pts = null;

            if (_ctrl_pts != null && pt != null)
            {
                if (!preview)
                {
                    // Only a finalised point becomes a control point; a preview point is appended
                    // to a copy below, so moving the cursor never grows the stored list.
                    _ctrl_pts.Add(pt);
                }

                // Drops exact duplicate control points in place, so clicking the same spot twice
                // does not count towards n_pts.
                copy_pts(_ctrl_pts.Distinct().ToList());

                temp_ctrl_pts = _ctrl_pts.ToList();
                if (preview)
                {
                    temp_ctrl_pts.Add(pt);
                }

            }

            return temp_ctrl_pts;
        }

        /// <summary>
        /// A function for adding a point, either as a preview or a final point
        /// </summary>
        /// <param name="pt">The point to  be added</param>
        /// <param name="preview">Whether or not the point is still being generated, or is finalised</param>
        public virtual void AddPoint(Point3D pt, bool preview)
        {
            if (_polyline != null && !_polyline.IsDormant && _ctrl_pts != null && _vertices != null && pt != null)
            {
                // The component function may return null or an empty list, for instance before
                // enough points exist; the raw control points are then shown instead.
                var temp_vertices = component_function(updated(pt, preview), _method);
                _vertices.Clear();
                if (temp_vertices != null && temp_vertices.Count > 0)
                {
                    add_sequentially_distinct_points(temp_vertices, _vertices);
                }
                else if (_ctrl_pts.Count() > 0)
                {
                    add_sequentially_distinct_points(_ctrl_pts.ToList(), _vertices);
                }

                // The shape is committed only on a finalised click that brings the control points
                // to exactly n_pts; previews never record vertices.
                if (_ctrl_pts.Count() == n_pts && !preview)
                {
                    for (int i = 0; i < _vertices.Count() - 1; ++i)
                    {
                        // All vertices but the last are recorded with both flags false; only the
                        // last one passes true, true, so the polyline sees a single completing
                        // vertex.
                        _polyline.RecordVertex(_vertices[i], false, false);
                    }
                    if (_vertices.Count() > 0)
                    {
                        _polyline.RecordVertex(_vertices.Last(), true, true);
                    }

                    // End() sets IsActive to false, which calls Reset(), so the control points are
                    // cleared after each committed shape.
                    End();
                }
            }
        }

        /// <summary>
        /// Resets the current member data
        /// </summary>
        public virtual void Reset()
        {
            // Clear() raises a Reset collection change, so on_ctrl_pts_changed also hides the
            // component and clears the vertices.
            _ctrl_pts.Clear();
        }

        /// <summary>
        /// Ends the session
        /// </summary>
        public void End()
        {
            IsActive = false;
            if (_polyline != null)
            {
                // Unhooks from the polyline after the IsActive change has been raised, so the
                // polyline still receives that final notification.
                PropertyChanged -= _polyline.OnPolylineComponentChanged;
            }
        }

        /// <summary>
        /// Whether or not this is currently active
        /// </summary>
        public bool IsActive
        {
            get { return _is_active; }
            set
            {
                if (_is_active != value)
                {
                    // Reset runs on every change of state, both on activation and on deactivation,
                    // so the control points always start out empty.
                    _is_active = value; Reset();
                    RaisePropertyChanged(IS_ACTIVE);
                }
            }
        }

        /// <summary>
        /// Whether or not the component is to be rendered in the drawing session.
        /// </summary>
        public bool ShowComponent
        {
            get
            {
                return _show_component;
            }
            protected set
            {
                if (_show_component != value)
                {
                    _show_component = value;
                }
            }
        }

        /// <summary>
        /// Chooses the method for calculating the discretization.
        /// </summary>
        /// <param name="input">What method is being chosen.</param>
        public void ChooseMethod(int input)
        {
            // Negative values are ignored and the previous method is kept; the meaning of each
            // value depends on the derived class.
            if (input >= 0)
            {
                _method = input;
            }
        }

        /// <summary>
        /// Read-only list of control points.
        /// </summary>
        public ObservableCollection<Point3D> CtrlPoints
        {
            get
            {
                return _ctrl_pts;
            }
        }

        /// <summary>
        /// Read-only list of discretized control points.
        /// </summary>
        public List<Point3D> Vertices
        {
            get
            {
                return _vertices;
            }
        }

        /// <summary>
        /// Adds points from one list to another, whilst avoiding double points if they are too close.
        /// </summary>
        /// <param name="src">The source list of points</param>
        /// <param name="dst">The destination list of points</param>
        protected void add_sequentially_distinct_points(List<Point3D> src, List<Point3D> dst)
        {
            if (src != null && dst != null)
            {
                // first point has to be separated from the last polyline chain element, unless the chain is empty
                if (_polyline.Vertices.Count() > 0 && Point3D.Distance(_polyline.Vertices.Last(), src[0]) > 2.220446049250313e-16 || _polyline.Vertices.Count() == 0)
                {
                    dst.Add(src[0]);
                }

                // Consecutive near-duplicates are skipped. Comparison is with the previous source
                // point, not the last point added, so for A, A', B with A' close to A, B is still
                // compared against A'.
                for (int i = 1; i < src.Count(); i++)
                {
                    if (src.Count() > 0 && Point3D.Distance(src[i - 1], src[i]) > 2.220446049250313e-16)
                    {
                        dst.Add(src[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler. If the control points change (more interesting: if they are reset), hide the vertices part.
        /// </summary>
        /// <param name="sender">Control point collection</param>
        /// <param name="e">Event args</param>
        protected virtual void on_ctrl_pts_changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset && _vertices != null)
            {
                ShowComponent = false;

                _vertices.Clear();
            }
        }

        /// <summary>
        /// Copies points from one list to another, avoiding recreating a complete list.
        /// </summary>
        /// <param name="input">The points to be copied</param>
        protected virtual void copy_pts(List<Point3D> input)
        {
            if (input != null)
            {
                for (int i = 0; i < input.Count(); ++i)
                {
                    if (i < _ctrl_pts.Count())
                    {
                        // Existing slots are overwritten in place instead of being cleared,
                        // because Clear() would raise Reset and wipe the vertices.
                        _ctrl_pts[i] = input[i].Clone() as Point3D;
                    }
                    else
                    {
                        _ctrl_pts.Add(input[i]);
                    }
                }

                if (input.Count() < _ctrl_pts.Count())
                {
                    // Removes one element from the end on each pass while the bound
                    // _ctrl_pts.Count() shrinks, so only about half the surplus goes per call;
                    // from 4 items down to 1 input, two removals leave 2 items.
                    for (int i = input.Count(); i < _ctrl_pts.Count(); ++i)
                    {
                        _ctrl_pts.RemoveAt(_ctrl_pts.Count() - 1);
                    }
                }
            }
        }

        /// <summary>
        /// The function that evluates the list of control vertices and creates a polyline based on the given method.
        /// </summary>
        /// <param name="pts">The vertices</param>
        /// <param name="method">The method used to assemble the polyline, dependent on derived classes.</param>
        /// <returns>The discretized vertices, or null if none</returns>
        protected virtual List<Point3D> component_function(List<Point3D> pts, int method)
        {
            // Base returns null, so AddPoint falls back to the raw control points as vertices.
            return null;
        }
    }
}
