/*
 * Persistable parameters for primitive geometry, with an abstract base and a box implementation.
 * The base fixes a type label at construction and offers static helpers that write and read points
 * and vectors as three doubles in X, Y, Z order. Each read must therefore mirror its write. The
 * box stores two corners, an optional rotation and three angles, and shifts its corners when the
 * graph's global offset changes. It serializes to a hierarchical document and can read its corners
 * back from a binary stream.
 */
using devDept.Geometry;
using System.IO;

namespace LORRAVIA
{
    /// <summary>
    /// Base class for serializable/persistable parameters for primitive geometry nodes
    /// </summary>
    public abstract class PrimitiveParameters : PropertyChangedRaiser, ISerialHierarchicalConvertible
    {
        public string TypeLabel { get; private set; }

        public abstract void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue);

        public abstract SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);
        public abstract void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);
        public abstract void FromSerial(BinaryReader reader, double version);

        protected PrimitiveParameters(string typeLabel)
        {
            TypeLabel = typeLabel;
        }

        public static void WritePoint3D(BinaryWriter writer, Point3D pt)
        {
            writer.Write(pt.X);
            writer.Write(pt.Y);
            writer.Write(pt.Z);
        }

        public static void WriteVector3D(BinaryWriter writer, Vector3D pt)
        {
            writer.Write(pt.X);
            writer.Write(pt.Y);
            writer.Write(pt.Z);
        }

        /// <summary>
        /// Reads the three doubles in the order WritePoint3D writes them; BinaryReader throws
        /// EndOfStreamException if the stream ends early.
        /// </summary>
        public static Point3D ReadPoint3D(BinaryReader reader)
        {
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            double z = reader.ReadDouble();

            return new Point3D(x, y, z);
        }

        public static Vector3D ReadVector3D(BinaryReader reader)
        {
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            double z = reader.ReadDouble();

            return new Vector3D(x, y, z);
        }
    }

    /// <summary>
    /// Serializable/Persistable parameters for primitive box
    /// </summary>
    public class PrimitiveBoxParameters : PrimitiveParameters
    {
        public const string PARAM_FOR_BOX = "BoxParameters";

        public static readonly Point3D DEFAULT_CORNER_MIN = new Point3D(0.0, 0.0, 0.0);
        public static readonly Point3D DEFAULT_CORNER_MAX = new Point3D(10.0, 10.0, 10.0);

        private Transformation _rotation;

        public PrimitiveBoxParameters() : base(PARAM_FOR_BOX)
        {
            // The defaults are cloned so that later edits to Corner0 or Corner1 never change the
            // shared static points.
            Corner0 = DEFAULT_CORNER_MIN.Clone() as Point3D;
            Corner1 = DEFAULT_CORNER_MAX.Clone() as Point3D;
            Rotation = null;
        }

        public PrimitiveBoxParameters(Point3D corner0, Point3D corner1, Transformation rotation = null) : base(PARAM_FOR_BOX)
        {
            Corner0 = corner0?.Clone() as Point3D;
            Corner1 = corner1?.Clone() as Point3D;
            Rotation = rotation?.Clone() as Transformation;
        }

        /// <summary>
        /// Corners are copied coordinate by coordinate, so other must have both corners set. The
        /// rotation is cloned straight into the field, which skips the Rotation setter and its
        /// change notification. Angles ends up referring to the same array as other's.
        /// </summary>
        public PrimitiveBoxParameters(PrimitiveBoxParameters other):base(PARAM_FOR_BOX)
        {
            if (other != null)
            {
                Corner0 = new Point3D(other.Corner0.X, other.Corner0.Y, other.Corner0.Z);
                Corner1 = new Point3D(other.Corner1.X, other.Corner1.Y, other.Corner1.Z);
                _rotation = other.Rotation?.Clone() as Transformation;
                if (other.Angles!=null)
                {
                    Angles = other.Angles;
                }
            }
        }

        /// <summary>
        /// corner 0 of box in local coordinates
        /// </summary>
        public Point3D Corner0 {get;set;}

        /// <summary>
        /// corner 1 of box in local coordinates
        /// </summary>
        public Point3D Corner1 { get; set; }

        public Transformation Rotation { get { return _rotation; } set { if (_rotation != value) { _rotation = value; RaisePropertyChanged(nameof(Rotation)); } } }

        public double[] Angles { get; set; } = new double[3];

        /// <summary>
        /// Each corner is first moved by the old offset and then by the negative of the new one, a
        /// net move of old minus new. With old (5,0,0) and new (2,0,0), a corner at (1,1,1) goes to
        /// (6,1,1) and then to (4,1,1).
        /// </summary>
        public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
        {
            if (oldValue != null)
            {
                if (Corner0 != null)
                {
                    Corner0 += oldValue;
                }
                if (Corner1 != null)
                {
                    Corner1 += oldValue;
                }
            }

            if (newValue != null)
            {
                if (Corner0 != null)
                {
                    Corner0 -= newValue;
                }
                if (Corner1 != null)
                {
                    Corner1 -= newValue;
                }
            }
        }

        /// <summary>
        /// Writes corners, rotation and angles into shDoc in that order and returns shObject
        /// unchanged; fromSerialObject must read them back in the same order.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shDoc.pointToBinary(Corner0);
            shDoc.pointToBinary(Corner1);
            shDoc.rotationToBinary(Rotation);
            shDoc.anglesToBinary(Angles);
            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            Corner0 = shDoc.pointFromBinary();
            Corner1 = shDoc.pointFromBinary();
            // Rotation and angles are read only when the version metadata is a number of at least
            // 1.002; for older documents they keep their current values.
            double version = shDoc.getVersionMetadata("RFC_GEOMETRY_NODE_VERSION_LABEL");
            if (!double.IsNaN(version) && version >= 1.002)
            {
                Rotation = shDoc.rotationFromBinary();
                Angles = shDoc.anglesFromBinary();
            }
        }
        /// <summary>
        /// Uses the absolute difference, so corner order does not matter: X values of 10 and 2 give
        /// 8 either way.
        /// </summary>
        public double SizeOfX()
        {
            return System.Math.Abs(Corner1.X - Corner0.X);
        }
        public double SizeOfY()
        {
            return System.Math.Abs(Corner1.Y - Corner0.Y);
        }
        public double SizeOfZ()
        {
            return System.Math.Abs(Corner1.Z - Corner0.Z);
        }

        /// <summary>
        /// Reads only the two corners, six doubles in all, and leaves rotation and angles as they
        /// are.
        /// </summary>
        public override void FromSerial(BinaryReader reader, double version)
        {
            Corner0 = ReadPoint3D(reader);
            Corner1 = ReadPoint3D(reader);
        }
    }
}
