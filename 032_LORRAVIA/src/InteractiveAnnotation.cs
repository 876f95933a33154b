using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Class for handling custom interactive annotation
    /// </summary>
    public class InteractiveAnnotation
    {
        #region vars

        /// <summary>
        /// Minimum distance from the cursor (for both x and y coordinates) for activation
        /// </summary>
        public const int MIN_CURSOR_DISTANCE = 20;
        /// <summary>
        /// Constant for null index (-1)
        /// </summary>
        public const int NO_INDEX = -1;

        /// <summary>
        /// Starts hidden so the first Show attaches the mouse handlers exactly once; Show and Hide
        /// toggle it to keep subscribe and unsubscribe paired.
        /// </summary>
        private bool _isHidden = true;
        /// <summary>
        /// Stays NO_INDEX until ControlObjectManipulator picks a vertex, and Hide resets it so a
        /// later mouse down without a chosen vertex does nothing.
        /// </summary>
        private int _current_index = NO_INDEX;//The index that is being edited. Useful for preventing more than one index being edited
        private readonly bool _rotate = true;

        /// <summary>
        /// ObjectManipulator graphical points which specifies the position that the object manipulator maintains
        /// </summary>
        private Point3D _guidePoint;
        /// <summary>
        /// This DXP is used as a backup of the original configuration
        /// </summary>
        private ObjectManipulatorPartProperties _omPartTranslateBackup;
        /// <summary>
        /// One backup per gizmo part, taken in save_part_properties and reapplied by
        /// CustomPartProperties and RestorePartProperties, so toggling parts never loses the
        /// original look.
        /// </summary>
        private ObjectManipulatorPartProperties _omPartTranslateXBackup;
        private ObjectManipulatorPartProperties _omPartTranslateYBackup;
        private ObjectManipulatorPartProperties _omPartTranslateZBackup;
        private ObjectManipulatorPartProperties _omPartRotateXBackup;
        private ObjectManipulatorPartProperties _omPartRotateYBackup;
        private ObjectManipulatorPartProperties _omPartRotateZBackup;

        /// <summary>
        /// It keeps the old transformation so that when the new transformation is inserted the effect of only the 
        /// last mouse movement transformation is applied.
        /// </summary>
        private Transformation _previous_transformation;
        /// <summary>
        /// Every ObjectManipulator access goes through this layout; while it is null, _om is null
        /// and most methods do nothing.
        /// </summary>
        private Render.BaseViewportLayout _vl;

        #endregion

        public enum ActionType { RESIZE, TRANSFORM, NONE }

        /// <param name="v">ViewportLayout object for showing ObjectManipulator</param>
        /// <param name="rotate">Specifies whether an object can rotate</param>
        public InteractiveAnnotation(Render.BaseViewportLayout v, bool rotate = true)
        {
            // Setup must run before _rotate is assigned, so its CustomPartProperties call sees the
            // field initializer value true, not the constructor argument.
            Setup(v);
            _rotate = rotate;
            // Reapplies part properties with the real rotate flag, overriding the pass made inside
            // Setup.
            configure_part_properties(rotate ? ActionType.TRANSFORM : ActionType.RESIZE);
        }

        /// <summary>
        /// Sets up the viewport layout and saves the ObjectManipulator part properties
        /// </summary>
        /// <param name="vl">Viewport Layout</param>
        public void Setup(Render.BaseViewportLayout vl)
        {
            _vl = vl;
            // Backups are taken before any part is altered, so they hold the manipulator's own
            // settings.
            save_part_properties();
            CustomPartProperties(_vl.ActiveViewportIndex, _rotate ? ActionType.TRANSFORM : ActionType.RESIZE);
            // Clears any leftover transformation so the gizmo starts at the origin with no
            // rotation.
            _om?.Transformation.Identity();//Reset.
            _vl.CustomObjectManipulator.Rotation.Identity();
        }
        public CAD3DGraph GeomGraph { get; set; }

        #region Existing Vertices

        /// <summary>
        /// Shows the ObjectManipulator on the current active viewport
        /// </summary>
        public void Show(Transformation t = null)
        {
            if (_om != null)
            {
                // Cloned before Enable, which may reset the transformation, so the last pose can
                // be put back.
                Transformation prev_transformation = (Transformation)_om.Transformation.Clone();
                _om.Enable(null, false, new List<Entity>());

                //Make sure to apply the previous transformation for different viewports
                _om.Transformation = t != null ? t : prev_transformation;

                //Make sure to not multiple attach if the control has already been shown
                if (_isHidden == true)
                {
                    _isHidden = false;
                    _om.MouseDrag += on_mouse_drag;
                    _om.MouseUp += on_mouse_up;
                    _om.MouseDown += on_mouse_down;
                }

                if (_vl != null)
                {
                    _vl.CustomObjectManipulator.Enabled = true;
                    _vl.CustomObjectManipulator.CanRotate = _rotate;
                    // The custom gizmo is moved to the manipulator's location so both are drawn at
                    // the same point.
                    _vl.CustomObjectManipulator.Position = _om.Location();

                    //Set orientation to the last known orientation
                    _om.Transformation.RemoveTranslation(out Transformation rotation);
                    _vl.CustomObjectManipulator.Rotation = rotation;
                }
            }
        }

        /// <summary>
        /// Hides the ObjectManipulator and un-subscribes interactive methods
        /// </summary>
        public void Hide()
        {
            // Clearing the index first means a later Show starts with no vertex selected.
            _current_index = NO_INDEX;
            if (_om != null)
            {
                //Remove event handlers
                if (_isHidden != true)
                {
                    _isHidden = true;
                    _om.MouseDrag -= on_mouse_drag;
                    _om.MouseUp -= on_mouse_up;
                    _om.MouseDown -= on_mouse_down;
                }

                // Parts are restored before Cancel so the manipulator is left in its original
                // setup for other users of it.
                RestorePartProperties();
                _om.Cancel();

                if (_vl != null)
                {
                    _vl.CustomObjectManipulator.Enabled = false;
                    _vl.CustomObjectManipulator.CanRotate = false;
                    _vl.CustomObjectManipulator.IsAxisAligned2D = false;
                }
            }
        }
        public Entity SelectedNodeEntity { get; set; }
        /// <summary>
        /// The node that is being edited, null if invalid, used for concurrency in event handlers
        /// </summary>
        public AnnotationNode OriginalNode { get; set; }

        /// <summary>
        /// Obtains the vertices (Point3D) of a specified entity
        /// </summary>
        public List<Point3D> AnnotationVertices
        {
            get
            {
                // Returns a copy, so changing this list does not move the entity's vertices; use
                // UpdateVertex for that.
                return new List<Point3D>(SelectedNodeEntity.Vertices);
            }
        }

        /// <summary>
        /// Obtain graphical point entities
        /// </summary>
        public List<Entity> AnnotationVerticesEntities
        {
            get
            {
                var list = new List<Entity>();
                foreach (var pt in AnnotationVertices)
                {
                    // Each vertex gets a zoom-invariant red sphere, so markers keep their screen
                    // size when zooming.
                    list.Add(drawControlPoint(true, pt, Color.Red));
                }
                return list;
            }
        }
        /// <summary>
        /// In case of TransformationalVertices, this is a helpful function to locate the guide geometry
        /// </summary>
        public List<GeometryNode> GeometryNodes { get; set; }
        #endregion

        #region Control Points

        public Mesh drawControlPoint(bool zoom_invariant, Point3D vertex, Color color)
        {
            // Radius is 0.75 * 0.25 = 0.1875 model units before zoom-invariant scaling.
            double sphere_radius = (3.0 / 4.0) * 0.25;
            // Four slices and four stacks keep the marker mesh coarse and cheap to draw.
            int sphere_size = 4;

            // Copied so that translating the sphere cannot move the caller's vertex.
            Point3D pt = (Point3D)vertex.Clone();

            Point3D test_pt = (Point3D)pt.Clone();

            Mesh sphere_ent = Mesh.CreateSphere(sphere_radius, sphere_size, sphere_size); //Eyeshot mesh sphere
            sphere_ent.Translate(pt.X, pt.Y, pt.Z);
            sphere_ent.ColorMethod = colorMethodType.byLayer;
            sphere_ent.Color = color;

            if (zoom_invariant)
            {
                // The untranslated copy is used as the anchor, so the sphere scales around the
                // vertex.
                ZoomInvariantMesh zoom_inv_sphere = new ZoomInvariantMesh(sphere_ent, test_pt, _vl);
                // Bounds and normals are refreshed after wrapping so picking and shading match the
                // moved mesh.
                Geometer.UpdateBoundingBox(zoom_inv_sphere, null);
                zoom_inv_sphere.UpdateNormals();
                return zoom_inv_sphere;
            }
            else
            {
                return sphere_ent;
            }
        }
        #endregion

        #region ObjectManipulator Logic
        /// <summary>
        /// Configures the part properties of the ObjectManipulator and maintains backup
        /// </summary>
        /// <param name="viewport">The index of the viewport</param>
        /// <param name="action">The type of action performed on the annotation</param>
        private void CustomPartProperties(int viewport, ActionType action)
        {
            ObjectManipulator om = _om;

            if (om != null)
            {
                // The free-move ball is always enabled; only axis arrows and rings depend on the
                // plane.
                om.Ball.SetProperty(_omPartTranslateBackup, true);
                // In a plane view, only the two in-plane translate axes are on, and only the ring
                // around the normal can rotate, so dragging never leaves the plane.
                if (_vl.Viewports[viewport].Grid.Plane == Plane.XY)
                {
                    om.TranslateX.SetProperty(_omPartTranslateXBackup, true);
                    om.TranslateY.SetProperty(_omPartTranslateYBackup, true);
                    om.TranslateZ.SetProperty(_omPartTranslateZBackup, false);

                    om.RotateX.SetProperty(_omPartRotateXBackup, false);
                    om.RotateY.SetProperty(_omPartRotateYBackup, false);
                    if (action == ActionType.TRANSFORM)
                    {
                        // Rotation around Z is still gated by _rotate, so a TRANSFORM action on a
                        // non-rotating instance shows no ring.
                        om.RotateZ.SetProperty(_omPartRotateZBackup, _rotate);
                    }
                    else if (action == ActionType.RESIZE)
                    {
                        om.RotateZ.SetProperty(_omPartRotateZBackup, false);
                    }
                }
                else if (_vl.Viewports[viewport].Grid.Plane == Plane.XZ)
                {
                    om.TranslateX.SetProperty(_omPartTranslateXBackup, true);
                    om.TranslateY.SetProperty(_omPartTranslateYBackup, false);
                    om.TranslateZ.SetProperty(_omPartTranslateZBackup, true);

                    om.RotateX.SetProperty(_omPartRotateXBackup, false);
                    if (action == ActionType.TRANSFORM)
                    {
                        om.RotateY.SetProperty(_omPartRotateYBackup, _rotate);
                    }
                    else if (action == ActionType.RESIZE)
                    {
                        om.RotateY.SetProperty(_omPartRotateYBackup, false);
                    }
                    om.RotateZ.SetProperty(_omPartRotateZBackup, false);
                }
                else if (_vl.Viewports[viewport].Grid.Plane == Plane.YZ)
                {
                    om.TranslateX.SetProperty(_omPartTranslateXBackup, false);
                    om.TranslateY.SetProperty(_omPartTranslateYBackup, true);
                    om.TranslateZ.SetProperty(_omPartTranslateZBackup, true);

                    if (action == ActionType.TRANSFORM)
                    {
                        om.RotateX.SetProperty(_omPartRotateXBackup, _rotate);
                    }
                    else if (action == ActionType.RESIZE)
                    {
                        om.RotateX.SetProperty(_omPartRotateXBackup, false);
                    }
                    om.RotateY.SetProperty(_omPartRotateYBackup, false);
                    om.RotateZ.SetProperty(_omPartRotateZBackup, false);
                }
                else
                {
                    // If no grid plane matches, all three axes are enabled, with rotation only for
                    // TRANSFORM.
                    om.TranslateX.SetProperty(_omPartTranslateXBackup, true);
                    om.TranslateY.SetProperty(_omPartTranslateYBackup, true);
                    om.TranslateZ.SetProperty(_omPartTranslateZBackup, true);
                    if (action == ActionType.TRANSFORM)
                    {
                        om.RotateX.SetProperty(_omPartRotateXBackup, _rotate);
                        om.RotateY.SetProperty(_omPartRotateYBackup, _rotate);
                        om.RotateZ.SetProperty(_omPartRotateZBackup, _rotate);
                    }
                    else if (action == ActionType.RESIZE)
                    {
                        om.RotateX.SetProperty(_omPartRotateXBackup, false);
                        om.RotateY.SetProperty(_omPartRotateYBackup, false);
                        om.RotateZ.SetProperty(_omPartRotateZBackup, false);
                    }
                }

                // Part changes only show on screen after the UI elements are recompiled.
                _vl.CompileUserInterfaceElements();
            }
        }

        /// <summary>
        /// Backup the part properties of the ObjectManipulator
        /// </summary>
        private void save_part_properties()
        {
            //Save existing setting
            ObjectManipulator om = _om;
            if (om != null)
            {
                _omPartTranslateBackup = om.Ball.CreateProperty();
                _omPartTranslateXBackup = om.TranslateX.CreateProperty();
                _omPartTranslateYBackup = om.TranslateY.CreateProperty();
                _omPartTranslateZBackup = om.TranslateZ.CreateProperty();
                _omPartRotateXBackup = om.RotateX.CreateProperty();
                _omPartRotateYBackup = om.RotateY.CreateProperty();
                _omPartRotateZBackup = om.RotateZ.CreateProperty();
            }
        }

        /// <summary>
        /// Restores the part properties of the ObjectManipulator
        /// </summary>
        public void RestorePartProperties()
        {
            ObjectManipulator om = _om;
            if (om != null)
            {
                om.Ball.SetProperty(_omPartTranslateBackup, true);
                om.TranslateX.SetProperty(_omPartTranslateXBackup, true);
                om.TranslateY.SetProperty(_omPartTranslateYBackup, true);
                om.TranslateZ.SetProperty(_omPartTranslateZBackup, true);
                // Rotate rings come back only if this instance allows rotation; translation parts
                // are always restored as visible.
                om.RotateX.SetProperty(_omPartRotateXBackup, _rotate);
                om.RotateY.SetProperty(_omPartRotateYBackup, _rotate);
                om.RotateZ.SetProperty(_omPartRotateZBackup, _rotate);

                _vl.CompileUserInterfaceElements();
            }
        }

        #region ActionMode
        /// <summary>
        /// Evaluates from the specified action type which part properties to set and set them accordingly.
        /// </summary>
        private void configure_part_properties(ActionType action)
        {
            if (action == ActionType.RESIZE)
            {
                this.CustomPartProperties(_vl.ActiveViewportIndex, action);
                // CanRotate is set after the parts so the custom gizmo matches the chosen mode.
                _vl.CustomObjectManipulator.CanRotate = false;
            }
            else if (action == ActionType.TRANSFORM)
            {
                this.CustomPartProperties(_vl.ActiveViewportIndex, action);
                _vl.CustomObjectManipulator.CanRotate = _rotate;
            }
        }

        /// <summary>
        /// Saves the previous transformation
        /// </summary>
        private void save_transformation()
        {
            if (_om?.Transformation != null)
            {
                // Cloned because the manipulator keeps changing its own transformation during a
                // drag; a shared reference would make every delta zero.
                _previous_transformation = (Transformation)_om.Transformation.Clone();
            }
        }

        #endregion

        #region Transformations

        /// <summary>
        /// Adds a translation to the ObjectManipulator from its current location
        /// </summary>
        /// <param name="input"></param>
        private void add_translation(Vector3D input)
        {
            ObjectManipulator om = _om;
            if (input != null && om != null)
            {
                om.AddTranslation(input);
            }
        }
        #endregion


        #endregion

        public void ControlObjectManipulator(int index)
        {
            // Acts only when the gizmo is hidden or a different vertex is requested, so repeated
            // calls for the same vertex do not add the offset twice.
            if (_om.Visible != true || _current_index != index)
            {
                // A drag in progress locks the index so hover calls cannot switch to another
                // vertex mid-drag.
                if (IndexLocked == false && index != NO_INDEX && _isHidden == false)
                {
                    _vl.CustomObjectManipulator.Position = AnnotationVertices[index];//Setting the control to the same location
                    // The baseline is saved before the offset below is added, so the jump to the
                    // vertex is not counted as a drag.
                    save_transformation();
                    _current_index = index;

                    //Translation should be made dynamic and based on location vs distance
                    var loc = _om.Location();
                    // Moves the manipulator by the vector from its current location to the vertex,
                    // e.g. (1,0,0) to (3,2,0) adds (2,2,0).
                    add_translation(new Vector3D(loc, AnnotationVertices[index]));

                    _om.Visible = true;//Showing ObjectManipulator
                }
            }
        }

        protected virtual void on_mouse_drag(object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            if (_om == null) { return; }
            // This is the translation since the last saved baseline, which on_mouse_down sets to
            // the pose at drag start.
            var t = _om.Transformation.GetTranslation(_previous_transformation);

            if (e.ActionMode != ObjectManipulator.actionType.None)
            {
                if (_original_point != null && t != null)//Custom translation
                {
                    // The vertex becomes its mouse-down position plus the total drag offset, so
                    // errors do not add up across drag events.
                    UpdateVertex(_current_index, _original_point + t);
                    // The position is set twice: first back to the guide point, then to the
                    // manipulator location.
                    _vl.CustomObjectManipulator.Position = _guidePoint;//Returning guide to the current guide point
                    _vl.CustomObjectManipulator.Position = _om.Location();//Updating position
                    AnnotationCommands.SyncPreviews();
                }
            }

            // The guide point is captured after every drag event, including when nothing moved,
            // for use on the next event.
            _guidePoint = (Point3D)GeomGraph.GeometryDisplayControl.Guide.GuidePoint.Clone();
        }

        protected virtual void on_mouse_down(object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            // Without a selected vertex in range, the lock and start point are left unset, so drag
            // updates are skipped.
            if (_current_index == NO_INDEX || AnnotationVertices?.Count <= _current_index)
            {
                return;//On false, can't proceed
            }
            // Locks the vertex for the whole drag; on_mouse_up releases it.
            IndexLocked = true;
            _original_point = AnnotationVertices[_current_index];//Updating
            save_transformation();
            _vl.CursorLabel.ShowSuffix = false;
        }

        protected virtual void on_mouse_up(object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            IndexLocked = false;
            // Clearing the start point stops stray drag events after release from moving the
            // vertex.
            _original_point = null;

            AnnotationCommands.SyncPreviews();
        }

        #region Utility Variables/Functions
        /// <summary>
        /// Synchronizes the index to be 'saved', time of the event down to then if waiting for a 
        /// response
        /// </summary>
        private bool IndexLocked { get; set; }
        /// <summary>
        /// The saved point
        /// </summary>
        private Point3D _original_point { get; set; }

        private void UpdateVertex(int index, Point3D newPt)
        {
            // Out-of-range indexes, including NO_INDEX, are ignored without error.
            if (index >= 0 && index < SelectedNodeEntity.Vertices.Count())
            {
                SelectedNodeEntity.Vertices[index] = newPt;
            }
        }

        private ObjectManipulator _om
        {
            get
            {
                ObjectManipulator om = null;
                if (_vl != null)
                {
                    // Read fresh from the layout on every access, so Setup with a new layout
                    // switches manipulators.
                    om = _vl.ObjectManipulator;
                }
                return om;
            }
        }

        #endregion
    }
}
