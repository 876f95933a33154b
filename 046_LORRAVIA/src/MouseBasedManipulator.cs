/*
 * Turns mouse drags and typed amounts into transformations that translate, scale or rotate a shape
 * about a fixed origin. The constraint can be a world axis, a shape-local axis or the screen
 * plane, and Direction picks it for every method. Each screen point is first mapped by
 * ProjectionHandler.ScreenToWorld onto the plane through the shape origin facing the viewer. Each
 * Do method returns its own step and also premultiplies that step into TransformationMatrix, which
 * composes all steps since construction.
 */
using System;
using Deswik.Entities.Cad;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EyeshotExtensions;

////this should encompass all the functionality for the manipulation of the geometry in the main window
namespace LORRAVIA
{
    public class MouseBasedManipulator
    {
        /// <summary>
        /// X, Y and Z use world axes, the Local members use ShapeXAxis, ShapeYAxis or ShapeZAxis,
        /// and every other member falls back to the camera view normal.
        /// </summary>
        public enum ManipDirection
        {
            ScreenNormal,
            X,
            Y,
            Z,
            LocalX,
            LocalY,
            LocalZ,
            // Plane constraints; the manipulation itself treats them like ScreenNormal.
            XYPlane,
            YZPlane,
            XZPlane
        }

        public ManipDirection Direction { get; set; }

        /// <summary>
        /// Read only for the Local directions; GetCurrentAxis copies these, so the in-place
        /// Normalize in ProjectOnTo leaves them untouched.
        /// </summary>
        public Vector3D ShapeXAxis { get; set; }

        public Vector3D ShapeYAxis { get; set; }

        public Vector3D ShapeZAxis { get; set; }
        /// <summary>
        /// Only DoRotation, DoScaling and DoTranslation set these three values; the incremental and
        /// given-amount methods leave them as they were.
        /// </summary>
        public double RotationAngle { get; private set; }
        public double ScaleFactor { get; private set; }
        public double TranslateDistance { get; private set; }
        /// <summary>
        /// Starts as identity and takes each step as new × previous; nothing in this class resets
        /// it.
        /// </summary>
        public Transformation TransformationMatrix { get; set; }

        public readonly ProjectionHandler projectionHandler;
        public readonly Point2D initialMousePosition;
        public readonly Point3D objectOrigin;
        public readonly Point3D initialPosition;

        public MouseBasedManipulator(ProjectionHandler _projectionHandler, Point2D _initialMousePosition,
            Point3D _objectOrigin)
        {
            projectionHandler = _projectionHandler;
            initialMousePosition = _initialMousePosition;
            objectOrigin = _objectOrigin;
            Direction = ManipDirection.ScreenNormal;
            // The drag start on the screen plane; DoTranslation, DoScaling and DoRotation measure
            // from it, so their results are totals since the drag began, not per-move deltas.
            initialPosition = projectionHandler.ScreenToWorld(_initialMousePosition);
            TransformationMatrix = new Transformation(new Identity().Matrix);
            RotationAngle = 0;
            ScaleFactor = 0;
            TranslateDistance = 0;
        }

        /// <summary>
        /// ScreenNormal and the plane directions reach the last branch and return the same vector
        /// ScreenNormal() gives.
        /// </summary>
        Vector3D GetCurrentAxis()
        {
            Vector3D axis;
            if (Direction == ManipDirection.X)
                axis = Vector3D.AxisX;
            else if (Direction == ManipDirection.Y)
                axis = Vector3D.AxisY;
            else if (Direction == ManipDirection.Z)
                axis = Vector3D.AxisZ;
            else if (Direction == ManipDirection.LocalX)
                axis = new Vector3D(ShapeXAxis.X, ShapeXAxis.Y, ShapeXAxis.Z);
            else if (Direction == ManipDirection.LocalY)
                axis = new Vector3D(ShapeYAxis.X, ShapeYAxis.Y, ShapeYAxis.Z);
            else if (Direction == ManipDirection.LocalZ)
                axis = new Vector3D(ShapeZAxis.X, ShapeZAxis.Y, ShapeZAxis.Z);
            else
                axis = projectionHandler.ScreenNormal();
            return axis;
        }

        /// <summary>
        /// Returns (v1·û)û with û the unit v2: v1 = (3, 4, 0) and v2 = (2, 0, 0) give (3, 0, 0).
        /// </summary>
        Vector3D ProjectOnTo(Vector3D v1, Vector3D v2)
        {
            v2.Normalize();
            var product = Vector3D.Dot(v1, v2);
            return new Vector3D(v2.X * product, v2.Y * product, v2.Z * product);
        }

        public Transformation DoTranslation(Point2D currentMousePosition)
        {
            var endPosition = projectionHandler.ScreenToWorld(currentMousePosition);
            var translationVector = new Vector3D(endPosition.X - initialPosition.X,
                endPosition.Y - initialPosition.Y, endPosition.Z - initialPosition.Z);
            // For screen and plane directions the axis is the very screen normal, so projection is
            // skipped and the point moves freely in the screen plane.
            if (GetCurrentAxis() != projectionHandler.ScreenNormal())
            {
                //need to make the vector projected on specific axis
                translationVector = ProjectOnTo(translationVector, GetCurrentAxis());
            }

            var transformation = new Transformation();
            transformation.Translation(translationVector);
            TranslateDistance = translationVector.Length;
            TransformationMatrix.Matrix = Matrix.Multiply4x4(transformation.Matrix, TransformationMatrix.Matrix);
            return transformation;
        }

        public Transformation DoScaling(Point2D currentMousePosition)
        {
            var xAxis = new Vector3D(1, 0, 0);
            var yAxis = new Vector3D(0, 1, 0);
            var zAxis = new Vector3D(0, 0, 1);
            var endPosition = projectionHandler.ScreenToWorld(currentMousePosition);
            // Ratio of current to starting distance from the origin: a start 2 units away and a
            // point now 3 away give 1.5. A start on the origin makes the divisor zero.
            var scaleFactor = endPosition.DistanceTo(objectOrigin) / initialPosition.DistanceTo(objectOrigin);
            ScaleFactor = scaleFactor;
            var zrotMat = new Transformation();
            var scaleMatrix = new Transformation();
            // For local directions R turns the shape axis onto the matching world axis about the
            // origin; otherwise R is a zero-angle rotation, the identity.
            if (Direction == ManipDirection.LocalX)
                zrotMat.Rotation(ShapeXAxis, xAxis, objectOrigin);
            else if (Direction == ManipDirection.LocalY)
                zrotMat.Rotation(ShapeYAxis, yAxis, objectOrigin);
            else if (Direction == ManipDirection.LocalZ)
                zrotMat.Rotation(ShapeZAxis, zAxis, objectOrigin);
            else
                zrotMat.Rotation(0, new Vector3D(0, 0, 1), objectOrigin);

            // World and local directions share one world-axis scale because R has already aligned
            // a local axis there; other directions scale uniformly.
            if (Direction == ManipDirection.LocalX || Direction == ManipDirection.X)
                scaleMatrix.Scaling(objectOrigin, scaleFactor, 1, 1);
            else if (Direction == ManipDirection.LocalY || Direction == ManipDirection.Y)
                scaleMatrix.Scaling(objectOrigin, 1, scaleFactor, 1);
            else if (Direction == ManipDirection.LocalZ || Direction == ManipDirection.Z)
                scaleMatrix.Scaling(objectOrigin, 1, 1, scaleFactor);
            else
                scaleMatrix.Scaling(objectOrigin, endPosition.DistanceTo(objectOrigin) / initialPosition.DistanceTo(objectOrigin));
            // These three lines form R⁻¹·S·R: align, stretch, turn back, which scales along the
            // shape axis about the origin.
            scaleMatrix.Matrix = Matrix.Multiply4x4(scaleMatrix.Matrix, zrotMat.Matrix);
            zrotMat.Matrix = Matrix.Inverse4(zrotMat.Matrix);
            scaleMatrix.Matrix = Matrix.Multiply4x4(zrotMat.Matrix, scaleMatrix.Matrix);
            TransformationMatrix.Matrix = Matrix.Multiply4x4(scaleMatrix.Matrix, TransformationMatrix.Matrix);
            return scaleMatrix;
        }

        //mouse based rotation, currently only do rotation based on individual bead
        public Transformation DoRotation(Point2D endPoint)
        {
            var axis = GetCurrentAxis();
            var rotMatrix = new Transformation();
            var endPosition = projectionHandler.ScreenToWorld(endPoint);
            var diff1 = new Vector3D(objectOrigin, initialPosition);
            var diff2 = new Vector3D(objectOrigin, endPosition);
            diff1.Normalize();
            diff2.Normalize();
            var cross = Vector3D.Cross(diff1, diff2);
            var angle = diff1.angle_to(diff2);
            // The cross product points along the axis for a counterclockwise turn seen from its
            // tip, otherwise the angle is negated: diff1 = (1, 0, 0), diff2 = (0, 1, 0) and axis Z
            // give cross (0, 0, 1) and +π/2.
            if (cross.angle_to(axis) > Math.PI / 2) angle = -angle;
            rotMatrix.Rotation(angle, axis, objectOrigin);
            RotationAngle = angle;
            TransformationMatrix.Matrix = Matrix.Multiply4x4(rotMatrix.Matrix, TransformationMatrix.Matrix);
            return rotMatrix;
        }

        //mouse based incremental rotation, currently only do rotation based on individual bead
        public Transformation DoIncrementalRotation(Point2D startPoint, Point2D endPoint)
        {
            var axis = GetCurrentAxis();
            var rotMatrix = new Transformation();
            var endPosition = projectionHandler.ScreenToWorld(endPoint);
            var startPosition = projectionHandler.ScreenToWorld(startPoint);
            // Measures between the two given points, so passing the previous and current mouse
            // positions yields the per-move step.
            var diff1 = new Vector3D(objectOrigin, startPosition);
            var diff2 = new Vector3D(objectOrigin, endPosition);
            diff1.Normalize();
            diff2.Normalize();
            var cross = Vector3D.Cross(diff1, diff2);
            var angle = diff1.angle_to(diff2);
            if (cross.angle_to(axis) > Math.PI / 2) angle = -angle;
            rotMatrix.Rotation(angle, axis, objectOrigin);
            TransformationMatrix.Matrix = Matrix.Multiply4x4(rotMatrix.Matrix, TransformationMatrix.Matrix);
            return rotMatrix;
        }

        //rotation of an object around its axis by a fix amount of degree - degree needs to be converted to radian
        public Transformation DoRotationByGivenDegree(double degrees)
        {
            var axis = GetCurrentAxis();
            var rotMatrix = new Transformation();
            // 90 degrees gives π/2.
            var angle = degrees.ToRadians();
            rotMatrix.Rotation(angle, axis, objectOrigin);
            TransformationMatrix.Matrix = Matrix.Multiply4x4(rotMatrix.Matrix, TransformationMatrix.Matrix);
            return rotMatrix;
        }

        //scaling of an object by a fix amount
        public Transformation DoScalingByGivenFactor(double scaleFactor)
        {
            var xAxis = new Vector3D(1, 0, 0);
            var yAxis = new Vector3D(0, 1, 0);
            var zAxis = new Vector3D(0, 0, 1);
            var zrotMat = new Transformation();
            var scaleMatrix = new Transformation();

            // Same R⁻¹·S·R construction as DoScaling with the factor given directly: 2 with LocalY
            // doubles lengths along the shape Y axis through the origin.
            if (Direction == ManipDirection.LocalX)
                zrotMat.Rotation(ShapeXAxis, xAxis, objectOrigin);
            else if (Direction == ManipDirection.LocalY)
                zrotMat.Rotation(ShapeYAxis, yAxis, objectOrigin);
            else if (Direction == ManipDirection.LocalZ)
                zrotMat.Rotation(ShapeZAxis, zAxis, objectOrigin);
            else
                zrotMat.Rotation(0, new Vector3D(0, 0, 1), objectOrigin);

            if (Direction == ManipDirection.LocalX || Direction == ManipDirection.X)
                scaleMatrix.Scaling(objectOrigin, scaleFactor, 1, 1);
            else if (Direction == ManipDirection.LocalY || Direction == ManipDirection.Y)
                scaleMatrix.Scaling(objectOrigin, 1, scaleFactor, 1);
            else if (Direction == ManipDirection.LocalZ || Direction == ManipDirection.Z)
                scaleMatrix.Scaling(objectOrigin, 1, 1, scaleFactor);
            else
                scaleMatrix.Scaling(objectOrigin, scaleFactor);

            scaleMatrix.Matrix = Matrix.Multiply4x4(scaleMatrix.Matrix, zrotMat.Matrix);
            zrotMat.Matrix = Matrix.Inverse4(zrotMat.Matrix);
            scaleMatrix.Matrix = Matrix.Multiply4x4(zrotMat.Matrix, scaleMatrix.Matrix);
            TransformationMatrix.Matrix = Matrix.Multiply4x4(scaleMatrix.Matrix, TransformationMatrix.Matrix);
            return scaleMatrix;
        }

        public Transformation DoTranslationByGivenDistance(double distance)
        {
            // The axis is not normalised, so the step length is distance times the axis length.
            var translationVector = new Vector3D(GetCurrentAxis().X * distance, GetCurrentAxis().Y * distance,
                GetCurrentAxis().Z * distance);
            var transformation = new Transformation();
            transformation.Translation(translationVector);
            TransformationMatrix.Matrix = Matrix.Multiply4x4(transformation.Matrix, TransformationMatrix.Matrix);
            return transformation;
        }
    }
}
