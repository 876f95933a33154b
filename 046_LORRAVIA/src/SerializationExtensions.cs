/*
 * Writes point lists and index-triangle lists to a binary hierarchical stream as count-prefixed
 * sequences, and reads them back. The count goes through the object element, while each item goes
 * through the document. Readers must therefore run in the same order the writers ran.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA {
    public static class SerializationExtensions {
        public static SerialHierarchicalObjectElement toSerialObject(this IReadOnlyList<Point3D> pointList, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            // The count comes first so the reader knows how many points follow.
            shObject.Write(pointList.Count);
            for (int j = 0; j < pointList.Count; j++) {
                shDoc.pointToBinary(pointList[j]);
            }
            return shObject;
        }

        public static void fromSerialObject(this IList<Point3D> pointList, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            // Appends to the given list instead of replacing it, so any items already in the list
            // are kept ahead of the read points.
            int numPnts = shObject.ReadInt32();
            for (int j = 0; j < numPnts; j++) {
                pointList.Add(shDoc.pointFromBinary());
            }
        }

        public static SerialHierarchicalObjectElement toSerialObject(this IReadOnlyList<IndexTriangle> triList, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            // Same count-then-items layout as for points, using the triangle encoders.
            shObject.Write(triList.Count);
            for (int j = 0; j < triList.Count; j++) {
                shDoc.indexTriangleToBinary(triList[j]);
            }
            return shObject;
        }
        public static void fromSerialObject(this IList<IndexTriangle> triList, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            int numTris = shObject.ReadInt32();
            for (int j = 0; j < numTris; j++) {
                triList.Add(shDoc.indexTriangleFromBinary());
            }
        }
    }
}
