/*
 * Models an interactive box as eight corners kept in two lists: Coordinates, which may be rotated,
 * and UnRotatedCoordinates, which holds the axis-aligned corners. Initialize and
 * InitializePointsMaintainAxes write both lists from two opposite points, then may rotate
 * Coordinates about the box centre. Extent, centre and mesh queries read the unrotated list;
 * during a resize they read a fresh set from get_unrotated instead. GetCoordinates later commits
 * that set and clears the resizing flag. The mesh is rebuilt from those extents and the
 * manipulator's current rotation.
 */
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using EntityOperators;

namespace LORRAVIA
{
    public class DraggingBox : DraggingObject
    {
        /// <summary>
        /// Passes 8 points, one per corner, matching the indexing used in initialize_all_corners.
        /// </summary>
        public DraggingBox( Render.BaseViewportLayout v, bool rotate = true) : base( v, 8, rotate )
        {
        }

        public bool Initialize( Point3D min_pt, Point3D max_pt, Transformation t = null )
        {
            initialize_all_corners( min_pt, max_pt );
            // The corners are rotated about CentrePoint, and the manipulator axes are turned too;
            // the result reports whether a coordinate list exists.
            if ( t != null && Coordinates != null )
            {
                rotate_pts( t );
                rotate_axes( t );
            }
            return Coordinates != null;
        }

        public bool InitializePointsMaintainAxes( Point3D min_pt, Point3D max_pt, Transformation t = null)
        {
            initialize_all_corners( min_pt, max_pt );
            // Unlike Initialize, only the points are rotated and the manipulator axes keep their
            // orientation; the centre ball is then drawn again.
            if ( t != null && Coordinates != null )
                rotate_pts( t );

            DrawCenterBall();
            return Coordinates != null;
        }

        void initialize_all_corners( Point3D p0, Point3D p1 )
        {
            // Nothing is written unless both points exist and both lists have at least eight
            // slots. Corners are updated in place rather than replaced.
            if ( p0 != null && p1 != null &&
                 Coordinates != null && Coordinates.Count >= 8 &&
                 UnRotatedCoordinates != null && UnRotatedCoordinates.Count >= 8 )
            {
                // Sorting per axis lets the two points be any pair of opposite corners.
                var maxX = (p0.X > p1.X) ? p0.X : p1.X;
                var maxY = (p0.Y > p1.Y) ? p0.Y : p1.Y;
                var maxZ = (p0.Z > p1.Z) ? p0.Z : p1.Z;
                var minX = (p0.X < p1.X) ? p0.X : p1.X;
                var minY = (p0.Y < p1.Y) ? p0.Y : p1.Y;
                var minZ = (p0.Z < p1.Z) ? p0.Z : p1.Z;

                var xs = new double[2] { minX, maxX };
                var ys = new double[2] { minY, maxY };
                var zs = new double[2] { minZ, maxZ };

                // x varies fastest, then y, then z. Index 0 is (minX,minY,minZ), 1 is
                // (maxX,minY,minZ), 2 is (minX,maxY,minZ) and 7 is (maxX,maxY,maxZ). Both lists
                // receive the same values.
                var id = 0;
                foreach ( var z in zs )
                {
                    foreach ( var y in ys )
                    {
                        foreach ( var x in xs )
                        {
                            Custom.UpdateCoordinates( Coordinates[id], new Point3D( x, y, z ));
                            Custom.UpdateCoordinates( UnRotatedCoordinates[id], new Point3D( x, y, z ));
                            ++id;
                        }
                    }
                }
            }
        }

        public Point3D MaxPoint
        {
            get
            {
                Point3D max = null;
                // While resizing, extents come from get_unrotated, because GetCoordinates updates
                // the stored list only afterwards. The result is null when no list is available.
                if ( _isResizing )
                {
                    var unrotatedCoordinates = get_unrotated();
                    if ( unrotatedCoordinates != null )
                        Utility.BoundingBox( unrotatedCoordinates, out _, out max );
                }
                else if ( UnRotatedCoordinates != null )
                    Utility.BoundingBox( UnRotatedCoordinates, out _, out max );
                return max;
            }
        }

        public Point3D MinPoint
        {
            get
            {
                Point3D min = null;
                if ( _isResizing )
                {
                    var unrotatedCoordinates = get_unrotated();
                    if ( unrotatedCoordinates != null )
                        Utility.BoundingBox( unrotatedCoordinates, out min, out _ );
                }
                else if ( UnRotatedCoordinates != null )
                    Utility.BoundingBox( UnRotatedCoordinates, out min, out _ );
                return min;
            }
        }

        public override Point3D CentrePoint
        {
            get
            {
                var centre = Point3D.Origin;

                // Averages the corners, which for a box's eight corners gives its centre. During a
                // resize the possibly rotated Coordinates are averaged; with no list the origin is
                // returned.
                if ( _isResizing )
                {
                    if ( Coordinates != null)
                    {
                        foreach ( var c in Coordinates )
                            centre += c;
                        centre /= Coordinates.Count;
                    }
                }
                else if (UnRotatedCoordinates != null)
                {
                    foreach ( var c in UnRotatedCoordinates )
                        centre += c;
                    centre /= UnRotatedCoordinates.Count;
                }

                return centre;
            }
        }

        void rotate_pts( Transformation t )
        {
            if ( t != null )
            {
                // Builds from t a transform about the centre; a null result leaves the corners
                // unchanged.
                var tp = ObjectManipulatorUtility.Rotation( t, CentrePoint, false );
                if ( tp != null )
                {
                    foreach ( var pt in Coordinates )
                        pt.TransformBy( tp );
                }
            }
        }

        protected override double CenterBallSize()
        {
            // The ball size is one twentieth of the mean extent: a 10×20×30 box gives
            // (10+20+30)/3/20 = 1.
            var dx = MaxPoint.X - MinPoint.X;
            var dy = MaxPoint.Y - MinPoint.Y;
            var dz = MaxPoint.Z - MinPoint.Z;
            return (dx + dy + dz) / 3.0 / 20.0;
        }

        public override Mesh Object
        {
            get
            {
                Mesh ret = null;
                // Builds the mesh from the unrotated extents, then turns it through GetBox by the
                // manipulator's current rotation.
                if ( Coordinates != null && UnRotatedCoordinates != null && ObjectManipulator != null )
                {
                    Point3D min = null, max = null;
                    if (_isResizing)
                    {
                        var unrotatedCoordinates = get_unrotated();
                        if ( unrotatedCoordinates != null )
                            Utility.BoundingBox( unrotatedCoordinates, out min, out max );
                    }
                    else
                        Utility.BoundingBox( UnRotatedCoordinates, out min, out max );
                    ret = GetBox(min, max, _vl.CustomObjectManipulator.Rotation, null);
                }
                return ret;
            }
        }

        /// <summary>
        /// Hides an inherited GetBox. Builds an axis-aligned box mesh between min and max. With t,
        /// the mesh is rotated about its centre cp and combined with a translation by offset minus
        /// cp when offset is given. Without t, neither rotation nor offset is applied.
        /// </summary>
        public new static Mesh GetBox( Point3D min, Point3D max, Transformation t, Point3D offset = null )
        {
            Mesh ret = null;
            if ( min != null && max != null)
            {
                // cp is the midpoint: (0,0,0) and (2,4,6) give (1,2,3).
                var cp = (min + max) / 2.0;
                ret = Custom.CustomBox( min, max );
                if ( ret != null && t != null )
                {
                    var rot = ObjectManipulatorUtility.Rotation( t, cp, false );
                    var trans = new Transformation();
                    if ( offset != null )
                    {
                        var offsetV = Vector3D.Subtract( offset, cp );
                        trans.Translation( offsetV );
                    }
                    else
                        trans.Identity();

                    var tp = trans * rot;
                    ret.TransformBy( tp );
                }
            }
            return ret;
        }

        public void Change2DToolAlign()
        {
            // Flips the manipulator between axis-aligned and box-aligned 2D mode, redraws it in
            // the active viewport and rewrites the cursor hint. The alignment line appears only
            // when rotation is enabled.
            _vl.CustomObjectManipulator.IsAxisAligned2D = !_vl.CustomObjectManipulator.IsAxisAligned2D;
            _vl.CustomObjectManipulator.Draw( _vl, _vl.ActiveViewportIndex );
            _vl.CursorLabel.Suffix = "Drag corners to resize box." + System.Environment.NewLine + "Drag center to translate" + (rotateEnabled ? "/rotate." : ".");
            if ( rotateEnabled )
                _vl.CursorLabel.Suffix += System.Environment.NewLine + "2D Tool is " + (_vl.CustomObjectManipulator.IsAxisAligned2D ? "axis-aligned" : "box-aligned.") ;

            // Makes the viewport repaint with the new state.
            _vl.Invalidate();
        }

        protected override void GetCoordinates()
        {
            // A rotation drag refreshes the rotated corners. A resize commits the unrotated
            // corners and clears the flag, so later extent queries read the stored list again.
            if ( IsRotating )
                Coordinates = get_rotated();

            if (_isResizing )
            {
                UnRotatedCoordinates = get_unrotated();
                _isResizing = false;
            }
        }
    }
}
