using devDept.Geometry;
using System;
using static System.Math;

namespace LORRAVIA.Bolts
{
    /// <summary>
    /// Defines the geometric data for an imported Bolt.
    /// </summary>
    public class ImportedBoltGeometryData
    {

        #region Initialization

        /// <summary>
        /// Convenience overload that builds both endpoints from raw coordinates.
        /// </summary>
        public ImportedBoltGeometryData(double startX, double startY, double startZ, double endX, double endY, double endZ)
            : this(new Point3D(startX, startY, startZ), new Point3D(endX, endY, endZ))
        {

        }

        public ImportedBoltGeometryData(Point3D start, Point3D end)
        {
            Start = start;
            End = end;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The X coordinate for the start of the Bolt.
        /// </summary>
        public double StartX
        {
            get { return Start.X; }
        }

        /// <summary>
        /// The Y coordinate for the start of the Bolt.
        /// </summary>
        public double StartY
        {
            get { return Start.Y; }
        }

        /// <summary>
        /// The Z coordinate for the start of the Bolt.
        /// </summary>
        public double StartZ
        {
            get { return Start.Z; }
        }

        /// <summary>
        /// The X coordinate for the end of the Bolt.
        /// </summary>
        public double EndX
        {
            get { return End.X; }
        }

        /// <summary>
        /// The Y coordinate for the end of the Bolt.
        /// </summary>
        public double EndY
        {
            get { return End.Y; }
        }

        /// <summary>
        /// The Z coordinate for the end of the Bolt.
        /// </summary>
        public double EndZ
        {
            get { return End.Z; }
        }

        /// <summary>
        /// 3D Start Point
        /// </summary>
        public Point3D Start { get; }

        /// <summary>
        /// 3D End Point
        /// </summary>
        public Point3D End { get; }

        /// <summary>
        /// Total Length of the bolt
        /// </summary>
        public double Length { get { return Start.DistanceTo(End); } }


        /// <summary>
        /// Bolt Direction expressed as a normalized 3D Vector
        /// </summary>
        public Vector3D Direction
        {
            get
            {
                // Vector from start to end. A zero-length bolt gives a zero vector, which cannot
                // be normalized to a meaningful direction.
                var result = Vector3D.Subtract(End, Start);
                result.Normalize();
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Verifies that the imported Bolt is valid.
        /// </summary>
        /// <returns>
        /// A Boolean indicating whether the imported Bolt is valid.
        /// </returns>
        public bool Validate()
        {
            // Valid when start and end differ on at least one axis.
            return Validate(StartX, StartY, StartZ, EndX, EndY, EndZ);
        }

        /// <summary>
        /// Verifies that the imported Bolt is valid.
        /// </summary>
        /// <param name="startX">
        /// The X coordinate of the starting position.
        /// </param>
        /// <param name="startY">
        /// The Y coordinate of the starting position.
        /// </param>
        /// <param name="startZ">
        /// The Z coordinate of the starting position.
        /// </param>
        /// <param name="endX">
        /// The X coordinate of the ending position.
        /// </param>
        /// <param name="endY">
        /// The Y coordinate of the ending position.
        /// </param>
        /// <param name="endZ">
        /// The Z coordinate of the ending position.
        /// </param>
        /// <returns></returns>
        public static bool Validate(double startX, double startY, double startZ, double endX, double endY, double endZ)
        {
            // With double.Epsilon as tolerance this is almost an exact-equality test, so two
            // points a tiny distance apart still count as a valid bolt.
            return !Equals(startX, endX, double.Epsilon)
                || !Equals(startY, endY, double.Epsilon)
                || !Equals(startZ, endZ, double.Epsilon);
        }

        public static bool Equals(double value0, double value1, double epsilon = double.Epsilon)
        {
            // Inclusive tolerance. This static method hides object.Equals(object, object) inside
            // the class only when called with doubles.
            return Abs(value0 - value1) <= epsilon;
        }

        public static bool operator ==(ImportedBoltGeometryData b1, ImportedBoltGeometryData b2)
        {
            // Endpoints are compared per axis within 1e-6, so reversed bolts are not equal. A null
            // operand is equal only to null. Equals and GetHashCode are not overridden to match this operator.
            if (ReferenceEquals(b1, b2)) return true;
            if (ReferenceEquals(b1, null) || ReferenceEquals(b2, null)) return false;
            return Equals(b1.StartX, b2.StartX, 1e-6)
                && Equals(b1.StartY, b2.StartY, 1e-6)
                && Equals(b1.StartZ, b2.StartZ, 1e-6)

                && Equals(b1.EndX, b2.EndX, 1e-6)
                && Equals(b1.EndY, b2.EndY, 1e-6)
                && Equals(b1.EndZ, b2.EndZ, 1e-6);
        }

        public static bool operator !=(ImportedBoltGeometryData b1, ImportedBoltGeometryData b2)
        {
            return !(b1 == b2);
        }

        /// <summary>
        /// Applies an offset to the Geometry of this bolt.
        /// </summary>
        /// <param name="translation">The offset to apply.</param>
        public void ApplyOffset(Translation translation)
        {
            // Transforms the stored points in place, so every holder of Start or End sees the
            // offset.
            if (translation == null) throw new ArgumentNullException(nameof(translation));
            Start.TransformBy(translation);
            End.TransformBy(translation);
        }
    }

}
