/*
 * Serializes per-block water pressure contours to a SerialHierarchicalObjectElement and rebuilds
 * them on read. Each block gets its own numbered sub-object holding its joints. Each joint holds
 * named meshes, and each mesh holds pressure points and index triangles. Every collection is
 * stored as a count followed by its records. Null collections are written as count 0, so they come
 * back as empty collections. Reading rebuilds each block through BlockWaterPressureContour.Builder
 * and adds it to a new WaterPressureResults.
 */
using devDept.Geometry;
using KinematicEngine.ExternalForces;
using KinematicEngine.ExternalForces.WaterForces;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KinematicEngine.FileIO
{
    public static class WaterPressureResultsFileIO
    {
        /// <summary>
        /// The label is suffixed with the block's position to name each block's sub-object, for
        /// example "waterpressureresult0", "waterpressureresult1".
        /// </summary>
        private const string RESULTS_FILE_WATER_PRESSURE_RESULT_LABEL = "waterpressureresult";
        public static void WriteWaterPressureResults(WaterPressureResults waterPressureResults, SerialHierarchicalObjectElement sho)
        {
            IReadOnlyDictionary<string, BlockWaterPressureContour> blockIsToWaterPressureContours = waterPressureResults.BlockID2WaterPressureData;
            // A null dictionary writes count 0 and the loop below runs over an empty dictionary,
            // so no sub-objects are written.
            int count = blockIsToWaterPressureContours == null ? 0 : blockIsToWaterPressureContours.Count;
            sho.Write(count);
            int idx = 0;
            foreach (KeyValuePair<string, BlockWaterPressureContour> blockIDToWaterPressureContour in blockIsToWaterPressureContours ?? new Dictionary<string, BlockWaterPressureContour>())
            {
                // The reader rebuilds these names from its loop index, so blocks must be numbered
                // from 0 in enumeration order. The third block written is found under suffix 2.
                string datId = string.Format("{0}{1}", RESULTS_FILE_WATER_PRESSURE_RESULT_LABEL, idx++);
                SerialHierarchicalObjectElement waterPressureResultBlockIDSep = sho.beginWriteNewObject(datId);
                waterPressureResultBlockIDSep.Write(blockIDToWaterPressureContour.Key);
                // Count() and the foreach below enumerate AllJointWaterPressures separately, so
                // both passes must yield the same faces.
                int jointCount = blockIDToWaterPressureContour.Value.AllJointWaterPressures.Count();
                waterPressureResultBlockIDSep.Write(jointCount);
                foreach (FaceWaterPressureContour faceWaterPressureContour in blockIDToWaterPressureContour.Value.AllJointWaterPressures)
                {
                    WriteFaceWaterPressureContour(faceWaterPressureContour, waterPressureResultBlockIDSep);
                }


                //write the end of an object
                sho.endWriteNewObject();
            }
        }

        /// <summary>
        /// Layout: joint ID, mesh count, then for each mesh its ID and its contour data. Null mesh
        /// data writes count 0 and nothing else.
        /// </summary>
        private static void WriteFaceWaterPressureContour(FaceWaterPressureContour faceWaterPressureContour, SerialHierarchicalObjectElement sho)
        {
            sho.Write(faceWaterPressureContour.JointID);
            int contourCount = faceWaterPressureContour.MeshWaterPressureData == null ? 0 : faceWaterPressureContour.MeshWaterPressureData.Count;
            sho.Write(contourCount);
            if (faceWaterPressureContour.MeshWaterPressureData != null)
            {
                foreach ((string meshID, MeshWaterPressureContourData contourData) in faceWaterPressureContour.MeshWaterPressureData)
                {
                    sho.Write(meshID);
                    WriteMeshWaterPressureContourData(contourData, sho);
                }
            }
        }

        /// <summary>
        /// Layout: point count, then each point's pressure and x, y, z; then triangle count and
        /// each triangle's three indices. A null collection writes count 0 and no records.
        /// </summary>
        private static void WriteMeshWaterPressureContourData(MeshWaterPressureContourData meshWaterPressureContourData, SerialHierarchicalObjectElement sho)
        {
            int pressureDataCount = meshWaterPressureContourData.PointWaterPressureData == null ? 0 : meshWaterPressureContourData.PointWaterPressureData.Count;
            sho.Write(pressureDataCount);
            if (meshWaterPressureContourData.PointWaterPressureData != null)
            {
                foreach (WaterPressurePointData waterPressurePointData in meshWaterPressureContourData.PointWaterPressureData)
                {
                    sho.Write(waterPressurePointData.PressureValue);
                    FileIOUtility.WritePoint3D(waterPressurePointData.PointLocation, sho);
                }
            }
            int triangleCount = meshWaterPressureContourData.Triangles == null ? 0 : meshWaterPressureContourData.Triangles.Count;
            sho.Write(triangleCount);
            if (meshWaterPressureContourData.Triangles != null)
            {
                foreach (IndexTriangle indexTriangle in meshWaterPressureContourData.Triangles)
                {
                    FileIOUtility.WriteIndexTriangle(indexTriangle, sho);
                }
            }
        }

        /// <summary>
        /// Reads the block count, then each block's sub-object by its indexed label. Joint faces
        /// are added to a builder seeded with the block ID, and the built contour goes into the
        /// result.
        /// </summary>
        public static WaterPressureResults ReadWaterPressureResults(SerialHierarchicalObjectElement sho)
        {
            WaterPressureResults wpr = new WaterPressureResults();
            int count = sho.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                SerialHierarchicalObjectElement wprRes = sho.ReadObjectElement(string.Format("{0}{1}", RESULTS_FILE_WATER_PRESSURE_RESULT_LABEL, i));
                BlockWaterPressureContour.Builder bwpc = new BlockWaterPressureContour.Builder(wprRes.ReadString());
                int jointCount = wprRes.ReadInt32();
                for (int j =0; j < jointCount; j++)
                {
                    FaceWaterPressureContour fwpc = ReadFaceWaterPressureContour(wprRes);
                    bwpc.AddJointPressure(fwpc);
                }
                BlockWaterPressureContour blockWaterPressureContour = bwpc.Build();
                wpr.AddFaceWaterPressureData(blockWaterPressureContour);
            }
            return wpr;
        }

        private static FaceWaterPressureContour ReadFaceWaterPressureContour(SerialHierarchicalObjectElement sho)
        {
            FaceWaterPressureContour fwpc = new FaceWaterPressureContour(sho.ReadString());
            int contourCount = sho.ReadInt32();
            for (int i = 0; i < contourCount; i ++)
            {
                string key = sho.ReadString();
                MeshWaterPressureContourData meshWaterPressureContourData = ReadMeshWaterPressureContourData(sho);
                fwpc.AddMeshWaterPressureData(key, meshWaterPressureContourData);
            }
            return fwpc;
        }

        private static MeshWaterPressureContourData ReadMeshWaterPressureContourData(SerialHierarchicalObjectElement sho)
        {
            int pressureDataCount = sho.ReadInt32();
            List<WaterPressurePointData> waterPressurePoints = new List<WaterPressurePointData>(pressureDataCount);
            for (int i = 0; i < pressureDataCount; i++)
            {
                double magnitude = sho.ReadDouble();
                Point3D loc = FileIOUtility.ReadPoint3D(sho);
                // The stream holds the pressure before the location, but the constructor takes the
                // location first.
                waterPressurePoints.Add(new WaterPressurePointData(loc, magnitude));
            }
            // The triangle count follows all pressure points, matching the order in which
            // WriteMeshWaterPressureContourData wrote them.
            int triangleCount = sho.ReadInt32();
            List<IndexTriangle> triangles = new List<IndexTriangle>(triangleCount);
            for (int i = 0; i < triangleCount; i++)
            {
                IndexTriangle indxTri = FileIOUtility.ReadIndexTriangle(sho);
                triangles.Add(indxTri);
            }
            return new MeshWaterPressureContourData(waterPressurePoints, triangles);
        }
    }
}
