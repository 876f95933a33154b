using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;

using EntityOperators;
using System.Drawing;


namespace LORRAVIA
{
    /// <summary>
    /// Unit Guide used in a continuous way to show axis direction, normal, alignment
    /// </summary>
    /// <remarks>
    /// Since I didn't define a unit guide as an Entity, I have to make my own.
    /// --> I need to track the ID in case the entity is removed.  I can't just compare anymore.
    /// --> I need to track the piece that the guide originated from in case that piece is removed.
    /// </remarks>
    public class GuideUnit : PropertyChangedRaiser
    {
        /// <summary>
        /// These are fully opaque so guide lines draw at full strength; GuideColor hands back RED,
        /// GREEN and BLUE for lines along X, Y and Z.
        /// </summary>
        public static Color RED = Color.FromArgb(255, 255, 0, 0);
        public static Color GREEN = Color.FromArgb(255, 0, 255, 0);
        public static Color BLUE = Color.FromArgb(255, 0, 0, 255);
        public static Color BLACK = Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// Kept so the guide can be matched to its source piece when that piece goes away.
        /// </summary>
        private EntityPiece _attached_piece = null;
        private devDept.Geometry.Point3D _centre = Point3D.Origin;
        private List<Entity> _entities = new List<Entity>();
        private GuideType _guide_type = GuideType.AUTO;
        private string _id = "";

        /// <summary>
        /// See GuideUnit
        /// </summary>
        /// <param name="centre">Central point for the guide</param>
        /// <param name="u">Vector for X</param>
        /// <param name="v">Vector for Y</param>
        /// <param name="w">Vector for Z</param>
        /// <param name="type">Guide type</param>
        /// <param name="id">ID of guide, assigned by the Guides class</param>
        /// <param name="piece">The entity piece the guide is attached to (if any)</param>
        /// <param name="plane">Planar definition of a plane being used</param>
        public GuideUnit(Point3D centre, Vector3D u, Vector3D v, Vector3D w, GuideType type, string id = "", EntityPiece piece = null, Plane plane = null)
        {
            this._centre = centre;
            this._guide_type = type;
            this._id = id;
            this._attached_piece = piece;

            // Zero or null axes are dropped by add, so a guide can hold fewer than three lines;
            // Align relies on the count being exactly three.
            this.add(_centre, u, GuideColor(u, plane), type);
            this.add(_centre, v, GuideColor(v, plane), type);
            this.add(_centre, w, GuideColor(w, plane), type);
        }

        /// <summary>
        /// See GuideUnit
        /// </summary>
        /// <param name="centre">Central point for the guide</param>
        /// <param name="plane">Plane defining the orientation</param>
        /// <param name="planar">Determine if the plane is planar</param>
        /// <param name="type">Guide type</param>
        /// <param name="id">ID of guide, assigned by the Guides class</param>
        /// <param name="piece">The entity piece the guide is attached to (if any)</param>
        public GuideUnit(Point3D centre, Plane plane, bool planar, GuideType type, string id = "", EntityPiece piece = null)
            : this(centre, plane?.AxisX, plane?.AxisY, (plane != null && !planar) ? plane.AxisZ : null, type, id, piece: piece, plane: plane)
        { }

        /// <summary>
        /// See GuideUnit
        /// </summary>
        /// <param name="centre">Central point for the guide</param>
        /// <param name="input">Vector for Normal</param>
        /// <param name="type">Guide type</param>
        /// <param name="id">ID of guide, assigned by the Guides class</param>
        /// <param name="piece">The entity piece the guide is attached to (if any)</param>
        public GuideUnit(Point3D centre, Vector3D input, GuideType type, string id = "", EntityPiece piece = null)
        {
            // Normalizes the caller's vector in place; add normalizes again, which leaves a unit
            // vector unchanged.
            if (input != null && !input.IsZero) { input.Normalize(); }

            this._centre = centre;
            this._guide_type = type;
            this._id = id;
            this._attached_piece = piece;

            this.add(_centre, input, color: GuideUnit.RED, type: type);
        }

        /// <summary>
        /// See GuideUnit
        /// </summary>
        /// <param name="centre">Central point for the guide</param>
        /// <param name="type">Guide type</param>
        /// <param name="id">ID of guide, assigned by the Guides class</param>
        /// <param name="piece">The entity piece the guide is attached to (if any)</param>
        public GuideUnit(Point3D centre, GuideType type, string id = "", EntityPiece piece = null)
        {
            this._centre = centre;
            this._guide_type = type;
            this._id = id;
            this._attached_piece = piece;

            // A point guide holds a single Point entity and no Line, so Update, Project and Align
            // leave it alone.
            this.add(_centre, GuideUnit.BLACK, type: type);
        }

        /// <summary>
        /// Type of guide used to define functionality
        /// </summary>
        public GuideType GuideType { get { return _guide_type; } }

        /// <summary>
        /// Get ID string assigned to Guide
        /// </summary>
        public string ID { get { return _id; } }

        /// <summary>
        /// Get the attached peice that this guide is constructed from
        /// </summary>
        public EntityPiece AttachedPiece { get { return this._attached_piece; } }

        /// <summary>
        /// Get the centre of this guide
        /// </summary>
        public Point3D Centre { get { return (Point3D)this._centre.Clone(); } }

        /// <summary>
        /// Add entities to a list, typically the initial setup of a drawn entities list
        /// </summary>
        /// <param name="input">Entity list to add to</param>
        /// <remarks>Adds Type of entity</remarks>
        public void OnList(IList<Entity> input)
        {
            foreach (var keep in _entities)
            {
                if (keep is Line)
                {
                    var keep_line = keep as Line;
                    // A zero-length line has no direction to draw or to compare for overlap.
                    if (keep_line.Tangent.IsZero) { continue; }

                    // Ignore double-ups of the lines (i.e. coincident lines)
                    var skip = false;
                    // Any line already in the list that overlaps this one, guide or not,
                    // suppresses it, so coincident edges are not drawn twice.
                    foreach (var bg in input.Where(entity => entity is Line))
                    {
                        var bg_line = bg as Line;
                        if (EntityOperators.Filter.EdgesOverlap(keep_line.StartPoint, keep_line.EndPoint, bg_line.StartPoint, bg_line.EndPoint))
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip) { continue; }
                }
                // Contains stops the same entity being added twice when OnList runs repeatedly.
                if (!input.Contains(keep))
                {
                    input.Add(keep);
                }
            }
        }

        /// <summary>
        /// Remove guide from a list, typically used in deselecting the guide in the Entities Manager
        /// </summary>
        /// <param name="input">Entity list to remove entities from</param>
        public void OffList(IList<Entity> input)
        {
            foreach (var discard in _entities)
            {
                if (input.Contains(discard))
                {
                    input.Remove(discard);
                }
            }
        }

        /// <summary>
        /// Determines if this guide has a particular ID assigned to it
        /// </summary>
        /// <param name="id">ID to check this guide for</param>
        /// <returns>Matching state for IDs</returns>
        public bool HasID(string id)
        {
            var result = false;
            if (id != null)
            {
                // Empty-string IDs match each other, so an unassigned guide matches an empty
                // query.
                result = this._id.Equals(id);
            }
            return result;
        }

        /// <summary>
        /// Move the guide to a new location
        /// </summary>
        /// <param name="input">Location to move to</param>
        /// <remarks>Because of the translate in the backend of Eyeshot, guides need this functionality</remarks>
        public void Move(Point3D input)
        {
            if (input != null)
            {
                // Translates by the difference from the old centre, e.g. centre (1,1,1) moving to
                // (4,1,1) shifts every entity by (3,0,0).
                var translate = new Vector3D(this._centre, input);

                foreach (var entity in this._entities)
                {
                    entity.Translate(translate);
                }
                // Cloned so later changes to the caller's point do not move the stored centre.
                this._centre = (Point3D)input.Clone();
            }
        }

        /// <summary>
        /// Update the guide, with a new vector direction
        /// </summary>
        /// <param name="input">New vector for the guide</param>
        /// <param name="index">Index in the entity list of the guide to update (-1 updates all)</param>
        public void Update(Vector3D input, int index = -1)
        {
            if (input != null)
            {
                // An out-of-range or non-line index falls through to updating every line, so a bad
                // index is not ignored.
                if (index >= 0 && index < _entities.Count && _entities[index] is Line)
                {
                    var line = _entities[index] as Line;
                    var c = line.MidPoint;
                    // Keeps the midpoint fixed and sets half-length to the vector length; a unit
                    // input gives a line of length 2.
                    line.StartPoint = c - input;
                    line.EndPoint = c + input;
                    // Regen is needed so the changed endpoints are rebuilt before drawing.
                    line.Regen(0);
                }
                else
                {
                    foreach (var e in _entities)
                    {
                        if (e is Line)
                        {
                            var line = e as Line;
                            var c = line.MidPoint;                            
                            line.StartPoint = c - input;
                            line.EndPoint = c + input;
                            line.Regen(0);                        
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Projecting the guide onto a plane
        /// </summary>
        /// <param name="plane">The plane to project the guide onto</param>
        /// <param name="centre_only">See if you only want to update the centre position (boolean)</param>
        /// <remarks>
        /// See the solution for the original method
        /// https://stackoverflow.com/questions/9605556/how-to-project-a-3d-point-to-a-3d-plane/9605695
        /// </remarks>
        public void Project(Plane plane, bool centre_only = false)
        {
            if (plane != null)
            {
                // The stored original centre is projected, not the current one, so repeated
                // projections do not drift.
                var original_unit_centre = get_original_unit_centre(plane);
                if (original_unit_centre != null) { this.Move(input: original_unit_centre); }

                if (!centre_only)
                {
                    for (int i = 0; i < this._entities.Count; i++)
                    {
                        if (this._entities[i] is Line)
                        {
                            var line = this._entities[i] as Line;
                            if (line.EntityData != null && line.EntityData is Tuple<Point3D, Vector3D>)
                            {
                                var entity_data = line.EntityData as Tuple<Point3D, Vector3D>;
                                // Projecting the origin and the direction tip and subtracting
                                // gives the in-plane direction; e.g. (1,0,1) onto XY gives
                                // (1,0,0).
                                var a = plane.PointAt(plane.Project(Point3D.Origin));
                                var b = plane.PointAt(plane.Project(entity_data.Item2.AsPoint));
                                var update = new Vector3D(a, b);
                                // A direction normal to the plane projects to zero length, and
                                // normalizing that has no meaningful direction.
                                if (update.IsZero) { continue; }
                                update.Normalize();
                                this.Update(input: update, index: i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Revert to unit guide definition of centre and direction
        /// </summary>
        /// <param name="plane">The plane to align the guide onto</param>
        /// <remarks>
        /// See the solution for the original method
        /// https://stackoverflow.com/questions/9605556/how-to-project-a-3d-point-to-a-3d-plane/9605695
        /// </remarks>
        public void Align(Plane plane = null)
        {
            // Only axis guides are aligned; other types return with nothing changed.
            if (this.GuideType.HasFlag(GuideType.AXIS))
            {
                var original_unit_centre = get_original_unit_centre(plane);
                if (original_unit_centre != null) { this.Move(input: original_unit_centre); }

                // Plane should match up with the axis
                var axis_planes = new List<Plane>();
                if (plane != null)
                {
                    // Each plane is built with one axis as its normal, so axis_planes[i].AxisZ is
                    // that axis and entity i pairs with axis i.
                    axis_planes.Add(new Plane(plane.Origin, plane.AxisX));
                    axis_planes.Add(new Plane(plane.Origin, plane.AxisY));
                    axis_planes.Add(new Plane(plane.Origin, plane.AxisZ));
                }
                else
                {
                    axis_planes.Add(Plane.YZ); // Planar X
                    axis_planes.Add(Plane.ZX); // Planar Y
                    axis_planes.Add(Plane.XY); // Planar Z
                }                

                // Pairing by index only holds when the guide has exactly three lines.
                if (this._entities.Count != axis_planes.Count) { return; }

                if (this.GuideType.HasFlag(GuideType.ALIGN))
                {
                    for (int i = 0; i < this._entities.Count; i++)
                    {
                        Update(input: axis_planes[i].AxisZ, index: i);
                    }
                }
                else if (this.GuideType.HasFlag(GuideType.NORMAL))
                {
                    for (int i = 0; i < this._entities.Count; i++)
                    {
                        if (this._entities[i] is Line)
                        {
                            var normal = EntityOperators.Guide.EdgeNormalToPlane((this._entities[i] as Line).Tangent, axis_planes[i]);
                            if (normal != null) { Update(input: normal, index: i); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restore a guide to its default settings
        /// </summary>
        public void Restore()
        {
            // Uses the stored creation data, so Restore undoes every earlier Move, Project and
            // Align.
            var original_unit_centre = get_original_unit_centre();
            if (original_unit_centre != null) { this.Move(input: original_unit_centre); }

            for (int i = 0; i < this._entities.Count; i++)
            {
                if (this._entities[i] is Line)
                {
                    var line = this._entities[i] as Line;
                    // Point entities carry a null direction, so only lines are reset here.
                    if (line.EntityData != null && line.EntityData is Tuple<Point3D, Vector3D>)
                    {
                        var entity_data = line.EntityData as Tuple<Point3D, Vector3D>;
                        this.Update(input: entity_data.Item2, index: i);
                    }
                }
            }
        }

        /// <summary>
        /// See Guide
        /// </summary>
        /// <param name="centre">Point at which the line starts from (and the ending point is + input)</param>
        /// <param name="input">Direction to go parallel to</param>
        /// <param name="color">Color to make the line (make this easier to see if on a plane</param>
        /// <param name="type">Type of guide to make</param>
        private void add(Point3D centre, Vector3D input, Color color, GuideType type)
        {
            // Null or zero input adds nothing, so the entity count can be below the number of
            // vectors given.
            if (_entities != null && centre != null && input != null && !input.IsZero)
            {
                // Normalizes the caller's vector in place.
                input.Normalize();
                _entities.Add(item: GuideUnit.GuideEntity(centre, input.X, input.Y, input.Z, color, type));
            }
        }
        private void add(Point3D centre, Color color, GuideType type)
        {
            if (_entities != null && centre != null)
            {                
                _entities.Add(item: GuideUnit.GuideEntity(centre, color, type));
            }
        }
        private Point3D get_original_unit_centre(Plane plane = null)
        {
            Point3D result = null;
            if (_entities != null && _entities.Count > 0)
            {
                // Every entity made by GuideEntity stores a (centre, direction) tuple; the first
                // one holds the creation centre.
                var entity_data = _entities[0].EntityData as Tuple<Point3D, Vector3D>;
                result = entity_data.Item1;
                // Without a plane the stored centre is returned unprojected.
                if (plane != null && entity_data != null)
                {
                    result = plane.PointAt(plane.Project(entity_data.Item1));
                }
            }
            return result;
        }


        /// <summary>
        /// Create the unit cell guides for the axis created in set notation
        /// </summary>
        /// <param name="centre">Centre of the guide axis</param>
        /// <param name="x">Vector length in X</param>
        /// <param name="y">Vector length in Y</param>
        /// <param name="z">Vector length in Z</param>
        /// <param name="color">Color to make the guide line</param>
        /// <param name="type">Type of guide being constructed</param>
        /// <returns>Line that has been generated as a guide</returns>
        /// <remarks>Example: GuideEntity(new Point3D(5, 5, 5), 0.5, 0, 0, red, GuideType.AXIS)</remarks>
        public static Line GuideEntity(Point3D centre, double x, double y, double z, Color color, GuideType type)
        {
            // Create two line segments centered around point c
            var a = centre - new Point3D(x, y, z);
            // The line runs from centre - v to centre + v, so its midpoint is the centre and its
            // length is twice |v|.
            var b = centre + new Point3D(x, y, z);
            // Not selectable so picking in the viewport passes through the guide.
            var line = new Line(a, b)
            {
                Selectable = false,
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 2f
            };

            // Remember the original guide information for resetting the guide
            var entity_data = new Tuple<Point3D, Vector3D>(centre, new Vector3D(x, y, z));
            // Stores the creation centre and direction for Restore and Project to read back.
            line.EntityData = entity_data;

            return line;
        }
        public static devDept.Eyeshot.Entities.Point GuideEntity(Point3D centre, Color color, GuideType type)
        {
            var point = new devDept.Eyeshot.Entities.Point(centre)
            {
                Selectable = false,
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 2f
            };

            // Remember the original guide information for resetting the guide
            var entity_data = new Tuple<Point3D, Vector3D>(centre, null);
            // Direction is null because a point guide has no axis.
            point.EntityData = entity_data;

            return point;
        }
        public static Color GuideColor(Vector3D input, Plane plane = null)
        {
            var color = RED;

            if (input != null)
            {
                // A null plane falls back to the world axes.
                if (Vector3D.AreParallel(plane?.AxisX ?? Vector3D.AxisX, input))
                {
                    color = RED;
                }
                else if (Vector3D.AreParallel(plane?.AxisY ?? Vector3D.AxisY, input))
                {
                    color = GREEN;
                }
                else if (Vector3D.AreParallel(plane?.AxisZ ?? Vector3D.AxisZ, input))
                {
                    color = BLUE;
                }
            }

            return color;
        }
    }
}
