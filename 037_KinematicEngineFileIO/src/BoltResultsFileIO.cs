/*
 * Serializes bolt analysis results to a SerialHierarchicalObjectElement stream and reads them
 * back, in two layouts. The first, used by WriteBoltResults and ReadBoltResults, puts block-bolt
 * intersections, bolt force diagrams and bolt failure modes each in a labelled sub-object. The
 * second, BoltResultsV2, writes block records one after another straight into the stream, so
 * fields are found only by position. Both layouts share the same bolt, intersection and force
 * diagram record writers and readers. Each reader must consume fields in exactly the order its
 * writer produced them, because every collection is stored as a count followed by that many
 * records.
 */
using devDept.Geometry;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces;
using KinematicEngine.ExternalForces.Supports;
using KinematicEngine.ExternalForces.WaterForces;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KinematicEngine.FileIO
{
    public static class BoltResultsFileIO
    {
        /// <summary>
        /// These labels name the sub-objects the writers open and the readers look up with
        /// ReadObjectElement; a section's writer and reader must use the same string.
        /// </summary>
        private const string RESULTS_FILE_BLOCK_BOLT_INTERSECTION_RESULT_LABEL = "blockboltintersection";
        private const string RESULTS_FILE_BOLT_FORCE_DIAGRAM_RESULT_LABEL = "boltforcediagram";
        private const string RESULTS_FILE_BOLT_FAILURE_MODE_RESULT_LABEL = "boltfailuremode";
        /// <summary>
        /// The sections go out in a fixed order: intersections, force diagrams, failure modes.
        /// ReadBoltResults reads them back in that same order.
        /// </summary>
        public static void WriteBoltResults(BoltResults boltResults, SerialHierarchicalObjectElement sho)
        {
            WriteBlockBoltIntersections(boltResults.BlockID2BoltIntersections, sho);
            WriteBoltForceDiagrams(boltResults.BoltForceDiagrams, sho);
            WriteBoltFailureModes(boltResults.BoltIDPatternIndex2BoltFailureMode, sho);
        }
        /// <summary>
        /// Layout inside the holder: pair count, then for each block its ID, its intersection count
        /// and its intersection records. For example, {"B1": two intersections} writes 1, "B1", 2,
        /// then two records. A null intersection list is written as count 0 with no records, so it
        /// reads back as an empty list.
        /// </summary>
        private static void WriteBlockBoltIntersections(IReadOnlyDictionary<string, IEnumerable<BlockBoltIntersection>> blockID2BoltIntersections, SerialHierarchicalObjectElement sho)
        {
            //begin new object
            SerialHierarchicalObjectElement blockBoltIntersectionsHolder = sho.beginWriteNewObject(RESULTS_FILE_BLOCK_BOLT_INTERSECTION_RESULT_LABEL);
            //write the count of the dictionary or holder
            int numBlockBoltIntersectionPairs = blockID2BoltIntersections.Count;
            // The pair count comes first so that the reader knows how many block entries to loop
            // over.
            blockBoltIntersectionsHolder.Write(numBlockBoltIntersectionPairs);
            //enumerable bolts
            foreach (KeyValuePair<string, IEnumerable<BlockBoltIntersection>> blockBoltIntersections in blockID2BoltIntersections)
            {
                blockBoltIntersectionsHolder.Write(blockBoltIntersections.Key);
                // Count() enumerates the sequence here and the foreach below enumerates it again,
                // so both passes must yield the same items for the count to match the records
                // written.
                int numBoltIntersections = blockBoltIntersections.Value == null ? 0 : blockBoltIntersections.Value.Count();
                blockBoltIntersectionsHolder.Write(numBoltIntersections);
                foreach (BlockBoltIntersection blockBoltIntersection in blockBoltIntersections.Value ?? Enumerable.Empty<BlockBoltIntersection>())
                {
                    WriteBlockBoltIntersection(blockBoltIntersection, blockBoltIntersectionsHolder);
                }
            }
            //write the end of an object
            sho.endWriteNewObject();
        }
        /// <summary>
        /// Record layout: bolt record, free-face point, rock point (three doubles each), joint ID,
        /// block ID. ReadBlockBoltIntersection reads these fields in the same order.
        /// </summary>
        private static void WriteBlockBoltIntersection(BlockBoltIntersection blockBoltIntersection, SerialHierarchicalObjectElement sho)
        {
            WriteBolt(blockBoltIntersection.IntersectingBolt, sho);
            FileIOUtility.WritePoint3D(blockBoltIntersection.FreeFaceIntersectionPt, sho);
            FileIOUtility.WritePoint3D(blockBoltIntersection.RockIntersectionPt, sho);
            sho.Write(blockBoltIntersection.JointID);
            sho.Write(blockBoltIntersection.BlockID);
        }
        /// <summary>
        /// The diagrams are not keyed, so the reader rebuilds them as a list in the same order they
        /// are enumerated here.
        /// </summary>
        private static void WriteBoltForceDiagrams(IReadOnlyCollection<BoltForceDiagram> boltForceDiagrams, SerialHierarchicalObjectElement sho)
        {
            //begin new object
            SerialHierarchicalObjectElement boltForceDiagramsHolder = sho.beginWriteNewObject(RESULTS_FILE_BOLT_FORCE_DIAGRAM_RESULT_LABEL);
            //write the count of the dictionary or holder
            int numBoltForceDiagrams = boltForceDiagrams.Count;
            boltForceDiagramsHolder.Write(numBoltForceDiagrams);
            //enumerable bolts
            foreach (BoltForceDiagram boltForceDiagram in boltForceDiagrams)
            {
                WriteBoltForceDiagram(boltForceDiagram, boltForceDiagramsHolder);

            }
            //write the end of an object
            sho.endWriteNewObject();
        }
        /// <summary>
        /// Layout: bolt record, point count, then for each point x, y, z, force and failure mode. A
        /// two-point diagram writes the bolt, 2, then twice (three doubles, one double, one enum).
        /// </summary>
        private static void WriteBoltForceDiagram(BoltForceDiagram boltForceDiagram, SerialHierarchicalObjectElement sho)
        {
            WriteBolt(boltForceDiagram.Bolt, sho);
            // ReadBoltForceDiagram reads exactly this many point records, so this Count must equal
            // the number of points the foreach yields.
            sho.Write(boltForceDiagram.Count);
            foreach (BoltForceDiagramPoint boltPt in boltForceDiagram)
            {
                FileIOUtility.WritePoint3D(boltPt.m_pt, sho);
                sho.Write(boltPt.m_force);
                sho.WriteEnum(boltPt.m_mode);
            }
        }
        /// <summary>
        /// Each entry splits its tuple key into bolt ID and pattern index, followed by the mode.
        /// The reader rebuilds the same tuple key from those two fields.
        /// </summary>
        private static void WriteBoltFailureModes(IReadOnlyDictionary<(string boltID, int PatIndex), eBoltFailureMode> boltIDPatternIndex2BoltFailureMode, SerialHierarchicalObjectElement sho)
        {
            //begin new object
            SerialHierarchicalObjectElement boltFailureModesHolder = sho.beginWriteNewObject(RESULTS_FILE_BOLT_FAILURE_MODE_RESULT_LABEL);
            //write the count of the dictionary or holder
            int numBoltFailureModes = boltIDPatternIndex2BoltFailureMode.Count;
            boltFailureModesHolder.Write(numBoltFailureModes);
            //enumerable bolts
            foreach (KeyValuePair<(string boltID, int PatIndex), eBoltFailureMode> boltFailureMode in boltIDPatternIndex2BoltFailureMode)
            {

                boltFailureModesHolder.Write(boltFailureMode.Key.boltID);
                boltFailureModesHolder.Write(boltFailureMode.Key.PatIndex);
                boltFailureModesHolder.WriteEnum(boltFailureMode.Value);

            }
            //write the end of an object
            sho.endWriteNewObject();
        }
        /// <summary>
        /// Bolt record: ID, pattern index, start point, end point, property ID. ReadBolt mirrors
        /// this and always builds a concrete Bolt, whatever IBolt implementation was written.
        /// </summary>
        private static void WriteBolt(IBolt bolt, SerialHierarchicalObjectElement sho)
        {
            sho.Write(bolt.BoltID);
            sho.Write(bolt.PatternIndex);
            FileIOUtility.WritePoint3D(bolt.StartPoint, sho);
            FileIOUtility.WritePoint3D(bolt.EndPoint, sho);
            sho.Write(bolt.BoltPropertyID);
        }

        /// <summary>
        /// Layout of a block record in the second format: block ID, result count, then each
        /// individual result. No named sub-object is opened, so the reader depends only on field
        /// order.
        /// </summary>
        public static void WriteBlockBoltResults(BlockBoltResults blockBoltResult, SerialHierarchicalObjectElement sho)
        {
            sho.Write(blockBoltResult.blockID);
            // Copying into an array fixes one set of results, so the Length written and the items
            // written below agree.
            IndividualBoltResult[] boltResults = (IndividualBoltResult[])blockBoltResult.boltResults.ToArray();
            sho.Write(boltResults.Length);
            foreach (var br in boltResults)
            {
                WriteIndividualBoltResult(br, sho);
            }
        }

        /// <summary>
        /// The failure mode is written before the vector. ReadBoltForce reads them in this order,
        /// even though the BoltForce constructor takes the vector first.
        /// </summary>
        public static void WriteBoltForce(BoltForce bf, SerialHierarchicalObjectElement sho)
        {
            sho.WriteEnum(bf.failureMode);
            FileIOUtility.WriteVector3D(bf.failureForce, sho);
        }

        /// <summary>
        /// Reuses the first format's record writers: intersection, force diagram, then bolt force.
        /// The bolt is therefore stored twice, once inside the intersection and once inside the
        /// diagram.
        /// </summary>
        public static void WriteIndividualBoltResult(IndividualBoltResult individualBoltResult, SerialHierarchicalObjectElement sho)
        {

            WriteBlockBoltIntersection(individualBoltResult.intersection, sho);
            WriteBoltForceDiagram(individualBoltResult.bfd, sho);
            WriteBoltForce(individualBoltResult.boltForce, sho);
        }

        /// <summary>
        /// Entry point of the second format. For example, two blocks with one result each write 2,
        /// then "ID1", 1, result, "ID2", 1, result, all directly into sho.
        /// </summary>
        public static void WriteBoltResultsTwo(BoltResultsV2 boltRes, SerialHierarchicalObjectElement sho)
        {
            BlockBoltResults[] bbRes = (BlockBoltResults[])boltRes.GetAllBlockBoltResults().ToArray();
            sho.Write(bbRes.Length);
            foreach (BlockBoltResults bbr in bbRes)
            {
                WriteBlockBoltResults(bbr, sho);
            }
        }

        #region read

        /// <summary>
        /// The three sections are read in the order WriteBoltResults wrote them, each found by its
        /// label. Each is then handed to the matching Add method on a fresh BoltResults.
        /// </summary>
        public static BoltResults ReadBoltResults(SerialHierarchicalObjectElement sho)
        {

            Dictionary<string, IEnumerable<BlockBoltIntersection>> blockID2BoltIntersections = ReadBlockBoltIntersections(sho);
            List<BoltForceDiagram> boltForceDiagrams = ReadBoltForceDiagrams(sho);
            Dictionary<(string boltID, int PatIndex), eBoltFailureMode> boltIDPatternIndex2BoltFailureMode = ReadBoltFailureModes(sho);

            //set the bolt results
            BoltResults blockResults = new BoltResults();
            blockResults.AddBoltIntersections(blockID2BoltIntersections);
            blockResults.AddBoltForceDiagrams(boltForceDiagrams);
            blockResults.AddBoltFailureModes(boltIDPatternIndex2BoltFailureMode);
            return blockResults;
        }
        private static Dictionary<string, IEnumerable<BlockBoltIntersection>> ReadBlockBoltIntersections(SerialHierarchicalObjectElement sho)
        {
            SerialHierarchicalObjectElement blockBoltIntersectionsResultHolder = sho.ReadObjectElement(RESULTS_FILE_BLOCK_BOLT_INTERSECTION_RESULT_LABEL);
            int numBlockBoltIntersectionPairs = blockBoltIntersectionsResultHolder.ReadInt32();

            //key = blockID
            Dictionary<string, IEnumerable<BlockBoltIntersection>> blockID2BoltIntersections = new Dictionary<string, IEnumerable<BlockBoltIntersection>>(numBlockBoltIntersectionPairs);

            for (int i = 0; i < numBlockBoltIntersectionPairs; i++)
            {
                string blockID = blockBoltIntersectionsResultHolder.ReadString();
                int numBoltIntersections = blockBoltIntersectionsResultHolder.ReadInt32();
                List<BlockBoltIntersection> blockBoltIntersections = new List<BlockBoltIntersection>(numBoltIntersections);
                for (int j = 0; j < numBoltIntersections; j++)
                {

                    BlockBoltIntersection blockBoltIntersection = ReadBlockBoltIntersection(blockBoltIntersectionsResultHolder);
                    blockBoltIntersections.Add(blockBoltIntersection);
                }
                // Dictionary.Add rejects a repeated block ID. The IDs were written from a
                // dictionary, so each appears once.
                blockID2BoltIntersections.Add(blockID, blockBoltIntersections);
            }
            return blockID2BoltIntersections;
        }
        private static BlockBoltIntersection ReadBlockBoltIntersection(SerialHierarchicalObjectElement sho)
        {
            Bolt bolt = ReadBolt(sho);
            Point3D freeFaceIntersection = FileIOUtility.ReadPoint3D(sho);
            Point3D rockIntersection = FileIOUtility.ReadPoint3D(sho);
            string jointID = sho.ReadString();
            string blockID = sho.ReadString();
            return new BlockBoltIntersection(bolt, freeFaceIntersection, rockIntersection, jointID, blockID);
        }
        private static List<BoltForceDiagram> ReadBoltForceDiagrams(SerialHierarchicalObjectElement sho)
        {
            SerialHierarchicalObjectElement boltForceDiagramsResultHolder = sho.ReadObjectElement(RESULTS_FILE_BOLT_FORCE_DIAGRAM_RESULT_LABEL);
            int numBoltForceDiagrams = boltForceDiagramsResultHolder.ReadInt32();

            List<BoltForceDiagram> boltForceDiagrams = new List<BoltForceDiagram>(numBoltForceDiagrams);

            for (int i = 0; i < numBoltForceDiagrams; i++)
            {
                BoltForceDiagram boltForceDiagram = ReadBoltForceDiagram(boltForceDiagramsResultHolder);
                boltForceDiagrams.Add(boltForceDiagram);
            }
            return boltForceDiagrams;
        }
        private static BoltForceDiagram ReadBoltForceDiagram(SerialHierarchicalObjectElement sho)
        {
            Bolt bolt = ReadBolt(sho);
            // The diagram is created from its bolt first; its points are then added in stored
            // order.
            BoltForceDiagram boltForceDiagram = new BoltForceDiagram(bolt);
            int numBoltFDPts = sho.ReadInt32();

            for (int i = 0; i < numBoltFDPts; i++)
            {
                Point3D pt = FileIOUtility.ReadPoint3D(sho);
                double force = sho.ReadDouble();
                eBoltFailureMode failureMode = sho.ReadEnum<eBoltFailureMode>();
                boltForceDiagram.Add(new BoltForceDiagramPoint(pt, force, failureMode));
            }
            return boltForceDiagram;
        }
        private static Dictionary<(string boltID, int PatIndex), eBoltFailureMode> ReadBoltFailureModes(SerialHierarchicalObjectElement sho)
        {
            SerialHierarchicalObjectElement boltFailureModeResultHolder = sho.ReadObjectElement(RESULTS_FILE_BOLT_FAILURE_MODE_RESULT_LABEL);
            int numBoltFailureModes = boltFailureModeResultHolder.ReadInt32();

            Dictionary<(string boltID, int PatIndex), eBoltFailureMode> boltIDPatternIndex2BoltFailureMode = new Dictionary<(string boltID, int PatIndex), eBoltFailureMode>(numBoltFailureModes);

            for (int i = 0; i < numBoltFailureModes; i++)
            {
                string boltID = boltFailureModeResultHolder.ReadString();
                int boltPatIndex = boltFailureModeResultHolder.ReadInt32();
                eBoltFailureMode boltFailureMode = (eBoltFailureMode)boltFailureModeResultHolder.ReadEnum<eBoltFailureMode>();
                // Add rejects a repeated (bolt ID, pattern index) key. The entries were written
                // from a dictionary keyed the same way, so each key appears once.
                boltIDPatternIndex2BoltFailureMode.Add((boltID, boltPatIndex), boltFailureMode);
            }
            return boltIDPatternIndex2BoltFailureMode;
        }
        private static Bolt ReadBolt(SerialHierarchicalObjectElement sho)
        {
            string id = sho.ReadString();
            int patIndex = sho.ReadInt32();
            Point3D sPt = FileIOUtility.ReadPoint3D(sho);
            Point3D ePt = FileIOUtility.ReadPoint3D(sho);
            string boltPropertyID = sho.ReadString();
            return new Bolt(id, patIndex, sPt, ePt, boltPropertyID);
        }

        /// <summary>
        /// Reads the block ID and result count in the order WriteBlockBoltResults wrote them. A
        /// count of 0 gives an empty result array.
        /// </summary>
        public static BlockBoltResults ReadBlockBoltResults(SerialHierarchicalObjectElement sho)
        {
            string blockId = sho.ReadString();
            int dataCount = sho.ReadInt32();
            IndividualBoltResult[] boltResults = new IndividualBoltResult[dataCount];
            for (int i = 0; i < dataCount; i++)
            {
                boltResults[i] = ReadIndividualBoltResult(sho);
            }
            return new BlockBoltResults(blockId, boltResults);
        }

        public static BoltForce ReadBoltForce(SerialHierarchicalObjectElement sho)
        {
            eBoltFailureMode failureMode = sho.ReadEnum<eBoltFailureMode>();
            Vector3D frcVec = FileIOUtility.ReadVector3D(sho);
            // The stream holds the mode first, but the constructor takes the vector first.
            return new BoltForce(frcVec, failureMode);
        }

        /// <summary>
        /// Reads intersection, force diagram, then bolt force, matching WriteIndividualBoltResult.
        /// </summary>
        public static IndividualBoltResult ReadIndividualBoltResult(SerialHierarchicalObjectElement sho)
        {
            BlockBoltIntersection bbInt = ReadBlockBoltIntersection(sho);
            BoltForceDiagram bfd = ReadBoltForceDiagram(sho);
            BoltForce boltForce = ReadBoltForce(sho);
            return new IndividualBoltResult(bbInt, bfd, boltForce);
        }

        /// <summary>
        /// Reads the block count and then that many block records, by position only, mirroring
        /// WriteBoltResultsTwo.
        /// </summary>
        public static BoltResultsV2 ReadBoltResultsTwo(SerialHierarchicalObjectElement sho)
        {
            int dataCount = sho.ReadInt32();
            BlockBoltResults[] data = new BlockBoltResults[dataCount];
            for (int i = 0; i < dataCount; i ++)
            {
                data[i] = ReadBlockBoltResults(sho);
            }
            return new BoltResultsV2(data);
        }
        #endregion read
    }
}
