/*
 * Builds a right-handed orthonormal frame from an origin and two in-plane directions, then
 * converts points and vectors between that frame and world coordinates. Either initialize method
 * fills the four axis properties and both 4x4 matrices, or, on failure, clears them all through
 * invalidate. The transform methods read the stored matrices, so they need a prior successful
 * initialize call.
 */
using System;

namespace LORRAVIA
{
    public class CoordinateSystem
    {
        /// <summary>
        /// Columns 0 to 2 hold the unit X, Y and Z axes in world terms and column 3 holds the
        /// origin. The bottom row is 0, 0, 0, 1, so the matrix maps local coordinates to world
        /// ones.
        /// </summary>
        double[,] _localToWorld; 
        /// <summary>
        /// Inverse of _localToWorld, set only when the inversion succeeds; null whenever the frame
        /// is not valid.
        /// </summary>
        double[,] _worldToLocal; 

        /// <summary>
        /// A new instance starts invalid, with all axes and matrices null, until an initialize call
        /// succeeds.
        /// </summary>
        public CoordinateSystem()
        {
            invalidate();
        }

        /// <summary>
        /// Runs on construction and after any failed initialize, so a partly built frame, such as
        /// one with an origin but no axes, is never left in place.
        /// </summary>
        public void invalidate()
        {
            this.OriginInWorld = null;
            this.XAxisInWorld = null;
            this.YAxisInWorld = null;
            this.ZAxisInWorld = null;
            _localToWorld = null;
            _worldToLocal = null;
        }

        /// <summary>
        /// X points from the origin toward p2, and Z is normal to the plane of the three points.
        /// For example, origin (1,2,3), p2 (2,2,3) and p3 (1,3,3) give X (1,0,0), Z (0,0,1) and Y
        /// (0,1,0).
        /// </summary>
        public bool initializeFromPoints(devDept.Geometry.Point3D originInWorld, devDept.Geometry.Point3D p2InWorld, devDept.Geometry.Point3D p3InWorld)
        {
            bool success = false;
            this.OriginInWorld = originInWorld;
            devDept.Geometry.Vector3D v1 = new devDept.Geometry.Vector3D(originInWorld, p2InWorld);
            devDept.Geometry.Vector3D v2 = new devDept.Geometry.Vector3D(originInWorld, p3InWorld);
            // When the three points are collinear or coincident, the cross product is zero and
            // Normalize reports false, so the method returns false.
            this.ZAxisInWorld = devDept.Geometry.Vector3D.Cross(v1, v2);
            if (this.ZAxisInWorld.Normalize())
            {
                this.XAxisInWorld = new devDept.Geometry.Vector3D(originInWorld, p2InWorld);
                if (this.XAxisInWorld.Normalize())
                {
                    // Z and X are unit length and perpendicular, because Z is normal to v1. Their
                    // cross product is therefore already a unit vector and needs no normalizing.
                    this.YAxisInWorld = devDept.Geometry.Vector3D.Cross(this.ZAxisInWorld, this.XAxisInWorld);
                    _localToWorld = new double[4, 4];
                    _localToWorld[0, 0] = this.XAxisInWorld.X;
                    _localToWorld[0, 1] = this.YAxisInWorld.X;
                    _localToWorld[0, 2] = this.ZAxisInWorld.X;
                    _localToWorld[0, 3] = this.OriginInWorld.X;
                    _localToWorld[1, 0] = this.XAxisInWorld.Y;
                    _localToWorld[1, 1] = this.YAxisInWorld.Y;
                    _localToWorld[1, 2] = this.ZAxisInWorld.Y;
                    _localToWorld[1, 3] = this.OriginInWorld.Y;
                    _localToWorld[2, 0] = this.XAxisInWorld.Z;
                    _localToWorld[2, 1] = this.YAxisInWorld.Z;
                    _localToWorld[2, 2] = this.ZAxisInWorld.Z;
                    _localToWorld[2, 3] = this.OriginInWorld.Z;
                    _localToWorld[3, 0] = 0.0;
                    _localToWorld[3, 1] = 0.0;
                    _localToWorld[3, 2] = 0.0;
                    _localToWorld[3, 3] = 1.0;
                    try
                    {
                        // A failed inversion is caught, so the method returns false instead of
                        // throwing.
                        _worldToLocal = devDept.Geometry.Matrix.Inverse4(_localToWorld);
                        success = true;
                    }
                    catch (Exception err) { success = false; }
                }
            }
            // Also clears OriginInWorld, which was set before the checks.
            if (!success)
                invalidate();
            return success;
        }

        /// <summary>
        /// Same construction as initializeFromPoints, but the directions are given directly: X
        /// follows v1, and v2 only sets the plane and the sense of Z.
        /// </summary>
        public bool initializeFromPointVectors(devDept.Geometry.Point3D originInWorld, devDept.Geometry.Vector3D v1InWorld, devDept.Geometry.Vector3D v2InWorld)
        {
            bool success = false;
            this.OriginInWorld = originInWorld;
            this.ZAxisInWorld = devDept.Geometry.Vector3D.Cross(v1InWorld, v2InWorld);
            if (this.ZAxisInWorld.Normalize())
            {
                // Builds a copy from the components, so normalizing X leaves the caller's
                // v1InWorld unchanged.
                this.XAxisInWorld = new devDept.Geometry.Vector3D(v1InWorld.X, v1InWorld.Y, v1InWorld.Z);
                if (this.XAxisInWorld.Normalize())
                {
                    this.YAxisInWorld = devDept.Geometry.Vector3D.Cross(this.ZAxisInWorld, this.XAxisInWorld);
                    _localToWorld = new double[4, 4];
                    _localToWorld[0, 0] = this.XAxisInWorld.X;
                    _localToWorld[0, 1] = this.YAxisInWorld.X;
                    _localToWorld[0, 2] = this.ZAxisInWorld.X;
                    _localToWorld[0, 3] = this.OriginInWorld.X;
                    _localToWorld[1, 0] = this.XAxisInWorld.Y;
                    _localToWorld[1, 1] = this.YAxisInWorld.Y;
                    _localToWorld[1, 2] = this.ZAxisInWorld.Y;
                    _localToWorld[1, 3] = this.OriginInWorld.Y;
                    _localToWorld[2, 0] = this.XAxisInWorld.Z;
                    _localToWorld[2, 1] = this.YAxisInWorld.Z;
                    _localToWorld[2, 2] = this.ZAxisInWorld.Z;
                    _localToWorld[2, 3] = this.OriginInWorld.Z;
                    _localToWorld[3, 0] = 0.0;
                    _localToWorld[3, 1] = 0.0;
                    _localToWorld[3, 2] = 0.0;
                    _localToWorld[3, 3] = 1.0;
                    try {
                        _worldToLocal = devDept.Geometry.Matrix.Inverse4(_localToWorld);
                        success = true;
                    } catch (Exception err) { success = false; }
                }
            }
            if (!success)
                invalidate();
            return success;
        }

        /// <summary>
        /// With the example frame above, local (1,1,0) maps to world (2,3,3).
        /// </summary>
        public devDept.Geometry.Point3D localToWorldPoint(devDept.Geometry.Point3D p)
        {
            return multiply(_localToWorld, p);
        }

        public devDept.Geometry.Vector3D localToWorldVector(devDept.Geometry.Vector3D v)
        {
            return multiply(_localToWorld, v);
        }

        public devDept.Geometry.Point3D worldToLocalPoint(devDept.Geometry.Point3D p)
        {
            return multiply(_worldToLocal, p);
        }

        public devDept.Geometry.Vector3D worldToLocalVector(devDept.Geometry.Vector3D v)
        {
            return multiply(_worldToLocal, v);
        }

        public devDept.Geometry.Point3D OriginInWorld { get; private set; }
        public devDept.Geometry.Vector3D XAxisInWorld { get; private set; }
        public devDept.Geometry.Vector3D YAxisInWorld { get; private set; }
        public devDept.Geometry.Vector3D ZAxisInWorld { get; private set; }

        /// <summary>
        /// Applies the 3x4 affine part, which includes the translation column. A null matrix, as on
        /// a frame that was never initialized, throws a NullReferenceException.
        /// </summary>
        public static devDept.Geometry.Point3D multiply(double[,] matrix, devDept.Geometry.Point3D p)
        {
            return new devDept.Geometry.Point3D(matrix[0, 0] * p.X + matrix[0,1] * p.Y + matrix[0, 2] * p.Z + matrix[0, 3],
                                                matrix[1, 0] * p.X + matrix[1,1] * p.Y + matrix[1, 2] * p.Z + matrix[1, 3],
                                                matrix[2, 0] * p.X + matrix[2,1] * p.Y + matrix[2, 2] * p.Z + matrix[2, 3]);
        }

        /// <summary>
        /// Uses only the 3x3 rotation part and skips column 3, so vectors are rotated but never
        /// shifted by the origin.
        /// </summary>
        public static devDept.Geometry.Vector3D multiply(double[,] matrix, devDept.Geometry.Vector3D v)
        {
            return new devDept.Geometry.Vector3D(matrix[0, 0] * v.X + matrix[0,1] * v.Y + matrix[0, 2] * v.Z,
                                                 matrix[1, 0] * v.X + matrix[1,1] * v.Y + matrix[1, 2] * v.Z,
                                                 matrix[2, 0] * v.X + matrix[2,1] * v.Y + matrix[2, 2] * v.Z);
        }
    }
}
