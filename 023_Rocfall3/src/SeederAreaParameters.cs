/*
 * Extends the line seeding parameters with a list of Z values and a triangle index list for area
 * seeding, and carries both through serialization and settings copies. Each serialization override
 * runs the base class first, so the area data follows the line data in the stream.
 * fromSerialObject must read fields in the same order that toSerialObject writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace Rocfall3
{
    public class SeederAreaParameters : SeederLineParameters
    {
        public List<double> slopeIntersectionZPoints = new List<double>(); //for Area,
        public IndexTriangle[] meshTriangles = new IndexTriangle[0];

        public SeederAreaParameters(SeederAreaParameters other) : base(other)
        { }

        /// <summary>
        /// The list and array are stored as given, not copied, so later changes the caller makes to
        /// them show up here.
        /// </summary>
        public SeederAreaParameters(LineDefinitionParameters.eLineHeightMethod heightMethod, LineDefinitionParameters.eLineAngleMethod angleMethod,
            bool perpPlanes, double constHeight, double angleFromVert, double constElevation, Rocfall3GeometryNodeExtension.eDefineZMethod zMethod,
            List<double> z_points, IndexTriangle[] triangles) :
            base(heightMethod, angleMethod, perpPlanes, constHeight, angleFromVert, constElevation, zMethod)
        {
            slopeIntersectionZPoints = z_points;
            meshTriangles = triangles;
        }

        public SeederAreaParameters(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc) :
            base(shObject, shDoc)
        { }

        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            // Each collection is written as its count followed by its items, with three vertex
            // indices per triangle. For 2 Z values and 1 triangle, the stream holds int 2, two
            // doubles, int 1, then three ints.
            shObject.Write(slopeIntersectionZPoints.Count);
            foreach (double z in slopeIntersectionZPoints)
                shObject.Write(z);

            shObject.Write(meshTriangles.Length);
            foreach (IndexTriangle mt in meshTriangles)
            {
                shObject.Write(mt.V1);
                shObject.Write(mt.V2);
                shObject.Write(mt.V3);
            }

            return shObject;
        }

        public override void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);

            // Counts are read back in the order written; a zero count leaves an empty list or a
            // zero-length array.
            int numZ = shObject.ReadInt32();
            slopeIntersectionZPoints.Clear();
            for (int i = 0; i < numZ; i++)
                slopeIntersectionZPoints.Add(shObject.ReadDouble());

            int numTri = shObject.ReadInt32();
            CollectionUtil.Empty<IndexTriangle>(meshTriangles);
            // A new array sized from the stored count replaces the field before the triangles are
            // filled in by index.
            meshTriangles = new IndexTriangle[numTri];
            for (int i = 0; i < numTri; i++)
            {
                IndexTriangle nextTri = new IndexTriangle();
                nextTri.V1 = shObject.ReadInt32();
                nextTri.V2 = shObject.ReadInt32();
                nextTri.V3 = shObject.ReadInt32();
                meshTriangles[i] = nextTri;
            }
        }
        public override void copy_settings(Object other)
        {
            // Area fields are taken only when the source is also an area parameters object; the
            // base settings are copied in either case.
            SeederAreaParameters otherParams = other as SeederAreaParameters;
            if (otherParams != null)
            {               
                // These assign references, so afterwards both objects share the same list and
                // array, and editing one in place shows in the other.
                slopeIntersectionZPoints = otherParams.slopeIntersectionZPoints;
                meshTriangles = otherParams.meshTriangles;
            }

            base.copy_settings(other);
        }

    }
}
