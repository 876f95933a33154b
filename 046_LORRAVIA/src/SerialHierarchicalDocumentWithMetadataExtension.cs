using devDept.Geometry;
using System.IO;
using System.Reflection;

namespace LORRAVIA {
    /// <summary>
    /// Implementation of serialization or deserial of some data types like Vector3D or Point 3D
    /// that are not supported by the generic table writer.
    /// 
    /// These methods should be much much faster than table serialization serialization because
    /// the binary's data fields are directly accessed, instead of property wrapper.
    /// 
    /// Non-recursive version does not add any table or row index. Must be called between AddTable and AddRow, and
    /// after all data fields are added EndRow and EndTable must be invoked.
    /// </summary>
    public static class SerialHierarchicalDocumentWithMetadataExtension {
        #region Backing Field string
        /// <summary>
        /// Since table writer or reader recursively construct a deeper writer of reader object
        /// on the tree structure, writer and reader fields in SerialHierarchicalDocumentWithMetadata
        /// are created as backing fields. These two fields cannot be directly accessed with C# field
        /// accessor.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private static string GetBackingFieldString(string fieldName) {
            // This is the name the C# compiler gives the hidden field behind an auto-property, for
            // example "Writer" becomes "<Writer>k__BackingField". If the library turned that
            // property into a field with a different name, the reflection lookup would find
            // nothing.
            return $"<{fieldName}>k__BackingField";
        }
        #endregion
        #region GetInternalWriter
        /// <summary>
        /// Writer is a private field accessed by backing field. Eyeshot does not provider
        /// method to access it
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>

        private static BinaryWriter GetInternalWriter(SerialHierarchicalDocumentWithMetadata doc) {
            // If no field of this name exists, GetField returns null and the GetValue call throws.
            // If the field holds a different type, "as" returns null and the first Write call
            // throws.
            return typeof(SerialHierarchicalDocumentWithMetadata).GetField(
                GetBackingFieldString(SerialHierarchicalDocumentWithMetadata.GetWriterFieldName()),
                BindingFlags.Instance | BindingFlags.NonPublic
                ).GetValue(doc) as BinaryWriter;
        }
        #endregion
        #region GetInternalReader
        /// <summary>
        /// Reader is a private field accessed by backing field. Eyeshot does not provider
        /// method to access it
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static BinaryReader GetInternalReader(SerialHierarchicalDocumentWithMetadata doc) {
            // Same lookup as the writer, but for the reader field; the same null cases apply.
            return typeof(SerialHierarchicalDocumentWithMetadata).GetField(
                GetBackingFieldString(SerialHierarchicalDocumentWithMetadata.GetReaderFieldName()),
                BindingFlags.Instance | BindingFlags.NonPublic
                ).GetValue(doc) as BinaryReader;
        }
        #endregion

        #region Point Extension Methods
        /// <summary>
        /// Extension method to write a Point to binary, without writing a new table and a new row. This must
        /// be called between while a Table and a Row are opened.
        /// </summary>
        /// <param name="point"></param>
        public static void pointToBinary(this SerialHierarchicalDocumentWithMetadata instance, Point3D point) {
            // Writes straight to the document's underlying stream, so the library adds no length
            // or type marker around these values. The reader must call pointFromBinary at exactly
            // the same position.
            BinaryWriter writer = GetInternalWriter(instance);
            // Layout is X, Y, Z as three 8-byte doubles, 24 bytes in all. pointFromBinary reads
            // them back in this order.
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
        }

        /// <summary>
        /// Extension method to read a Point from binary, without chaning the cursor focus in the binary.
        /// This must be called when a Table and a Row are opened. For example, if the structure is
        /// Row
        ///   Point
        /// point.PointFromBinary will work, but row.PointFromBinary and point.PointFromBinary will not
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static Point3D pointFromBinary(this SerialHierarchicalDocumentWithMetadata instance) {
            BinaryReader reader = GetInternalReader(instance);

            // The order of these three reads must match pointToBinary exactly. Any other order
            // silently swaps coordinates, with no error.
            Point3D point = new Point3D();
            point.X = reader.ReadDouble();
            point.Y = reader.ReadDouble();
            point.Z = reader.ReadDouble();
            return point;
        }
        #endregion

        #region Transformation related extension methods
        /// <summary>
        /// Extension method to write a Point to binary, without writing a new table and a new row. This must
        /// be called between while a Table and a Row are opened.
        /// 
        /// </summary>
        /// <param name="point"></param>
        /// <remarks>
        /// If Transformation Matrix rotation is null, a 4 by 4 zero matrix is written.
        /// </remarks>
        public static void rotationToBinary(this SerialHierarchicalDocumentWithMetadata instance, Transformation rotation) {
            // Always writes 16 doubles (128 bytes), row by row, so rotationFromBinary can read a
            // fixed-size block.
            BinaryWriter writer = GetInternalWriter(instance);
            // A null rotation keeps this all-zero matrix, so it is saved as 16 zeros instead of
            // being skipped. That keeps the byte count fixed.
            double[,] rotationMatrix = new double[4, 4];
            if (rotation != null) {
                // Uses the Transformation's own matrix array without copying it. The method only
                // reads from it.
                rotationMatrix = rotation.Matrix;
            }
            for (short rowIndex = 0; rowIndex < 4; rowIndex++) {
                for (short columnIndex = 0; columnIndex < 4; columnIndex++) {
                    writer.Write(rotationMatrix[rowIndex, columnIndex]);
                }
            }
        }
        /// <summary>
        /// Extension method to read a Transformation from binary, without chaning the cursor focus in the binary.
        /// This must be called when a Table and a Row are opened. For example, if the structure is
        /// Row
        ///   Point
        /// point.PointFromBinary will work, but row.PointFromBinary and point.PointFromBinary will not
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static Transformation rotationFromBinary(this SerialHierarchicalDocumentWithMetadata instance) {
            // Reads the 16 doubles back in the same row-major order that rotationToBinary wrote
            // them. A null rotation saved earlier comes back as a Transformation built from a zero
            // matrix, not as null.
            BinaryReader writer = GetInternalReader(instance);
            double[,] rotationMatrix = new double[4, 4];

            for (short rowIndex = 0; rowIndex < 4; rowIndex++) {
                for (short columnIndex = 0; columnIndex < 4; columnIndex++) {
                    rotationMatrix[rowIndex, columnIndex] = writer.ReadDouble();
                }
            }

            return new Transformation(rotationMatrix);
        }
        #endregion

        #region Angle related extension methods
        /// <summary>
        /// Extension method to write an three dimensional double array to binary, without writing a new table and a new row. This must
        /// be called between while a Table and a Row are opened.
        /// 
        /// </summary>
        /// <param name="angles"></param>
        public static void anglesToBinary(this SerialHierarchicalDocumentWithMetadata instance, double[] angles) {
            // Writes exactly the first three elements. An array shorter than 3 throws
            // IndexOutOfRangeException; anything past index 2 is not saved.
            BinaryWriter writer = GetInternalWriter(instance);
            writer.Write(angles[0]);
            writer.Write(angles[1]);
            writer.Write(angles[2]);
        }
        /// <summary>
        /// Extension method to read a three dimensionaldouble array  from binary, without chaning the cursor focus in the binary.
        /// This must be called when a Table and a Row are opened. For example, if the structure is
        /// Row
        ///   Point
        /// point.PointFromBinary will work, but row.PointFromBinary and point.PointFromBinary will not
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static double[] anglesFromBinary(this SerialHierarchicalDocumentWithMetadata instance) {
            BinaryReader writer = GetInternalReader(instance);
            // C# evaluates array initializer elements left to right, so the values come back in
            // the order they were written.
            return new double[] { writer.ReadDouble(), writer.ReadDouble(), writer.ReadDouble() };
        }
        #endregion
        #region Vector2D and Vector3D Extension Methods
        /// <summary>
        /// Writes 16 bytes: X, then Y. Read it back with vector2DFromBinary, not
        /// vector3DFromBinary, or every value after it is misaligned.
        /// </summary>
        public static void vectorToBinary(this SerialHierarchicalDocumentWithMetadata instance, Vector2D vec) {
            BinaryWriter writer = GetInternalWriter(instance);
            writer.Write(vec.X);
            writer.Write(vec.Y);
        }

        /// <summary>
        /// Writes 24 bytes: X, Y, Z. This must be paired with vector3DFromBinary.
        /// </summary>
        public static void vectorToBinary(this SerialHierarchicalDocumentWithMetadata instance, Vector3D vec) {
            BinaryWriter writer = GetInternalWriter(instance);
            writer.Write(vec.X);
            writer.Write(vec.Y);
            writer.Write(vec.Z);
        }
        /// <summary>
        /// Extension method to read a vector from the binary writer without moving the data cursor.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        /// <remarks>If this extension method is invoked inside a hierarchical writer's AddRow and EndRow, 
        /// a hierarchy from the binary
        /// will be maintained. That is, the first table's first row can read multiple binaries until
        /// all data is extracted.
        /// However, the user can choose to invoked the method right after hierarchical writer's AddTable
        /// method. In this case, a vector can be read from any row.
        /// </remarks>
        public static Vector2D vector2DFromBinary(this SerialHierarchicalDocumentWithMetadata instance) {
            BinaryReader writer = GetInternalReader(instance);
            // Object initializer assignments run in order, so X is read before Y.
            return new Vector2D { X = writer.ReadDouble(), Y = writer.ReadDouble() };
        }
        /// <summary>
        /// Extension method to read a vector from the binary writer without moving the data cursor.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        /// <remarks>If this extension method is invoked inside a hierarchical writer's AddRow and EndRow, 
        /// a hierarchy from the binary
        /// will be maintained. That is, the first table's first row can read multiple binaries until
        /// all data is extracted.
        /// However, the user can choose to invoked the method right after hierarchical writer's AddTable
        /// method. In this case, a vector can be read from any row.
        /// </remarks>
        public static Vector3D vector3DFromBinary(this SerialHierarchicalDocumentWithMetadata instance) {
            BinaryReader writer = GetInternalReader(instance);
            Vector3D data = new Vector3D();
            data.X = writer.ReadDouble();
            data.Y = writer.ReadDouble();
            data.Z = writer.ReadDouble();
            return data;
        }
        #endregion

        #region IndexTriangle Extension Methods
        /// <summary>
        /// The V1, V2 and V3 indices are written as Int32 values, 12 bytes in all.
        /// indexTriangleFromBinary reads them with ReadInt32 and relies on this width.
        /// </summary>
        public static void indexTriangleToBinary(this SerialHierarchicalDocumentWithMetadata instance, IndexTriangle triangle) {
            BinaryWriter writer = GetInternalWriter(instance);
            writer.Write(triangle.V1);
            writer.Write(triangle.V2);
            writer.Write(triangle.V3);
        }
        /// <summary>
        /// Extension method to read a IndexTriangle from the binary writer without moving the data cursor.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static IndexTriangle indexTriangleFromBinary(this SerialHierarchicalDocumentWithMetadata instance) {
            BinaryReader writer = GetInternalReader(instance);
            IndexTriangle data = new IndexTriangle();
            data.V1 = writer.ReadInt32();
            data.V2 = writer.ReadInt32();
            data.V3 = writer.ReadInt32();
            return data;
        }
        #endregion


        #region Plain BinaryReader's Public Static Methods
        /// <summary>
        /// Same 24-byte layout as the extension overload. Use this when only a bare BinaryReader is
        /// at hand, for example when reading a block that was written through the extension
        /// methods.
        /// </summary>
        public static Point3D pointFromBinary(this BinaryReader reader) {
            Point3D data = new Point3D();
            data.X = reader.ReadDouble();
            data.Y = reader.ReadDouble();
            data.Z = reader.ReadDouble();
            return data;
        }
        public static Vector2D vector2DFromBinary(BinaryReader reader) {
            return new Vector2D { X = reader.ReadDouble(), Y = reader.ReadDouble() };
        }
        public static Vector3D vector3DFromBinary(this BinaryReader reader) {
            Vector3D data = new Vector3D();
            data.X = reader.ReadDouble();
            data.Y = reader.ReadDouble();
            data.Z = reader.ReadDouble();
            return data;
        }
        #endregion
    }
}
