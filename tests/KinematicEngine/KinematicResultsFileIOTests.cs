/*
 * Round-trip tests for the block programs' results files. Each test builds results in memory and
 * writes them with a file IO writer through Write. Read then loads the bytes with the matching
 * reader, and the test compares the result field by field. Write and Read share RootLabel and keep
 * the document's call order: beginSave, write, endSave on the way out and beginLoad, read, endLoad
 * on the way back. Readers take elements in the order the writers put them, so the tests read back
 * in write order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using BlockKinematicEngine;
using devDept.Geometry;
using JointBlock_Model.Model.Results;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces;
using KinematicEngine.ExternalForces.Supports;
using KinematicEngine.ExternalForces.WaterForces;
using KinematicEngine.FileIO;
using LORRAVIA;
using Xunit;
using Bolt = KinematicEngine.Bolt;
using BoltResults = KinematicEngine.BoltResults;
using BlockResults = BlockKinematicEngine.BlockResults;

namespace Tests.KinematicEngine
{
    /// <summary>
    /// The results files of the block programs: 037's bolt and water pressure results and 014's
    /// computed blocks (BlockResultsIO), each written into a results document on a stream and read
    /// back, as 014's ComputedResultsBase writes and reads its results files.
    /// </summary>
    public class KinematicResultsFileIOTests
    {
        /// <summary>
        /// Write and Read both pass this label, so the root opened on load is the one opened on
        /// save.
        /// </summary>
        private const string RootLabel = "results";

        /// <summary>
        /// Uses a fresh stream and document on every call and runs the caller's writer against the
        /// root between beginSave and endSave.
        /// </summary>
        private static byte[] Write(Action<SerialHierarchicalObjectElement> write)
        {
            var stream = new MemoryStream();
            var doc = new SerialHierarchicalDocumentWithMetadata();
            // The version metadata is added to the document before beginSave opens the root.
            doc.addVersionMetadata("GARVENIX_RESULT_VERSION", 1.007, "F3");
            SerialHierarchicalObjectElement root = doc.beginSave(stream, RootLabel, out _);
            write(root);
            doc.endSave(false);
            // The bytes are taken only after endSave, so they include whatever endSave writes.
            return stream.ToArray();
        }

        /// <summary>
        /// Mirrors Write. The reader's result is taken before endLoad closes the document, and that
        /// result is then returned.
        /// </summary>
        private static T Read<T>(byte[] file, Func<SerialHierarchicalObjectElement, T> read)
        {
            var doc = new SerialHierarchicalDocumentWithMetadata();
            SerialHierarchicalObjectElement root = doc.beginLoad(new MemoryStream(file), RootLabel, out string log);
            // A null root fails here with the load log as the message, so an unreadable file
            // reports its log instead of failing inside the reader.
            Assert.True(root != null, log);
            T result = read(root);
            doc.endLoad(false);
            return result;
        }

        /// <summary>
        /// The pattern index is also the y of both end points, (0, p, 0) and (4, p, -1), so bolts
        /// from different patterns lie on different lines.
        /// </summary>
        private static Bolt MakeBolt(string id, int pattern)
        {
            return new Bolt(id, pattern, new Point3D(0, pattern, 0), new Point3D(4, pattern, -1), "prop-" + id);
        }

        /// <summary>
        /// Compares the five bolt fields by value, since the bolt read back is rebuilt from the
        /// file rather than being the written instance.
        /// </summary>
        private static void AssertSameBolt(IBolt expected, IBolt actual)
        {
            Assert.Equal(expected.BoltID, actual.BoltID);
            Assert.Equal(expected.PatternIndex, actual.PatternIndex);
            Assert.Equal(expected.StartPoint, actual.StartPoint);
            Assert.Equal(expected.EndPoint, actual.EndPoint);
            Assert.Equal(expected.BoltPropertyID, actual.BoltPropertyID);
        }

        /// <summary>
        /// Covers one block with a single bolt result (intersection, two-point force diagram, final
        /// force) and one block with no results.
        /// </summary>
        [Fact]
        public void BoltResults_ReadBackBlockByBlock()
        {
            Bolt bolt = MakeBolt("b1", 2);
            var diagram = new BoltForceDiagram(bolt)
            {
                new BoltForceDiagramPoint(new Point3D(0, 2, 0), 12.5, eBoltFailureMode.None),
                new BoltForceDiagramPoint(new Point3D(2, 2, -0.5), 40, eBoltFailureMode.PullOut),
            };
            var result = new IndividualBoltResult(
                new BlockBoltIntersection(bolt, new Point3D(1, 2, -0.25), new Point3D(3, 2, -0.75), "joint-3", "block-9"),
                diagram,
                new BoltForce(new Vector3D(0, 0, -40), eBoltFailureMode.PullOut));
            // block-10 has an empty result array, which checks that an empty block is still
            // written and comes back rather than being skipped.
            var written = new BoltResultsV2(new[]
            {
                new BlockBoltResults("block-9", new[] { result }),
                new BlockBoltResults("block-10", new IndividualBoltResult[0]),
            });

            byte[] file = Write(root => BoltResultsFileIO.WriteBoltResultsTwo(written, root));
            BoltResultsV2 read = Read(file, BoltResultsFileIO.ReadBoltResultsTwo);

            BlockBoltResults[] blocks = read.GetAllBlockBoltResults().ToArray();
            // The comparison is ordered. An ordinal sort would put "block-10" before "block-9", so
            // passing shows the reader keeps the written order.
            Assert.Equal(new[] { "block-9", "block-10" }, blocks.Select(b => b.blockID));
            Assert.Empty(blocks[1].boltResults);
            IndividualBoltResult r = blocks[0].boltResults.Single();
            AssertSameBolt(bolt, r.intersection.IntersectingBolt);
            Assert.Equal(new Point3D(1, 2, -0.25), r.intersection.FreeFaceIntersectionPt);
            Assert.Equal(new Point3D(3, 2, -0.75), r.intersection.RockIntersectionPt);
            Assert.Equal("joint-3", r.intersection.JointID);
            Assert.Equal("block-9", r.intersection.BlockID);
            AssertSameBolt(bolt, r.bfd.Bolt);
            Assert.Equal(new[] { 12.5, 40 }, r.bfd.Select(p => p.m_force));
            Assert.Equal(new[] { eBoltFailureMode.None, eBoltFailureMode.PullOut }, r.bfd.Select(p => p.m_mode).ToArray());
            // Checks a point of the diagram as well as its forces, so point locations survive per
            // entry.
            Assert.Equal(new Point3D(2, 2, -0.5), r.bfd[1].m_pt);
            Assert.Equal(eBoltFailureMode.PullOut, r.boltForce.failureMode);
            Assert.Equal(new Vector3D(0, 0, -40), r.boltForce.failureForce);
        }

        /// <summary>
        /// The older layout of labelled sections (intersections, force diagrams, failure modes);
        /// a block whose intersection list is null comes back with an empty list.
        /// </summary>
        [Fact]
        public void LabelledBoltResults_ReadBackSectionBySection()
        {
            Bolt bolt = MakeBolt("b2", 0);
            var written = new BoltResults();
            written.AddBoltIntersections(new Dictionary<string, IEnumerable<BlockBoltIntersection>>
            {
                { "block-1", new[] { new BlockBoltIntersection(bolt, new Point3D(1, 0, -0.25), new Point3D(2, 0, -0.5), "joint-1", "block-1") } },
                { "block-2", null },
            });
            written.AddBoltForceDiagrams(new[] { new BoltForceDiagram(bolt) { new BoltForceDiagramPoint(new Point3D(1, 0, 0), 7, eBoltFailureMode.Tensile) } });
            // The failure-mode key is the bolt ID and pattern index, matching MakeBolt("b2", 0).
            written.AddBoltFailureModes(new Dictionary<(string boltID, int PatIndex), eBoltFailureMode> { { ("b2", 0), eBoltFailureMode.Tensile } });

            byte[] file = Write(root => BoltResultsFileIO.WriteBoltResults(written, root));
            BoltResults read = Read(file, BoltResultsFileIO.ReadBoltResults);

            // Dictionary order is not defined, so the keys are sorted before comparing.
            Assert.Equal(new[] { "block-1", "block-2" }, read.BlockID2BoltIntersections.Keys.OrderBy(k => k));
            Assert.Empty(read.BlockID2BoltIntersections["block-2"]);
            BlockBoltIntersection intersection = read.BlockID2BoltIntersections["block-1"].Single();
            AssertSameBolt(bolt, intersection.IntersectingBolt);
            Assert.Equal(new Point3D(2, 0, -0.5), intersection.RockIntersectionPt);
            BoltForceDiagram diagram = read.BoltForceDiagrams.Single();
            Assert.Equal(7, diagram.Single().m_force);
            Assert.Equal(eBoltFailureMode.Tensile, read.BoltIDPatternIndex2BoltFailureMode[("b2", 0)]);
        }

        /// <summary>
        /// Covers a block with one joint holding two meshes (one with data, one with none) and a
        /// block with no joints at all.
        /// </summary>
        [Fact]
        public void WaterPressureResults_ReadBackPerBlockJointAndMesh()
        {
            var face = new FaceWaterPressureContour("joint-4");
            face.AddMeshWaterPressureData("mesh-a", new MeshWaterPressureContourData(
                new List<WaterPressurePointData>
                {
                    new WaterPressurePointData(new Point3D(0, 0, 0), 10),
                    new WaterPressurePointData(new Point3D(1, 0, 0), 20),
                    new WaterPressurePointData(new Point3D(0, 1, 0), 30),
                },
                new List<IndexTriangle> { new IndexTriangle(0, 1, 2) }));
            // Missing data (no points, no triangles) is written as empty.
            face.AddMeshWaterPressureData("mesh-b", new MeshWaterPressureContourData(null, null));
            // Joint pressures are added to the builder before Build.
            var block = new BlockWaterPressureContour.Builder("block-5");
            block.AddJointPressure(face);
            var written = new WaterPressureResults();
            written.AddFaceWaterPressureData(block.Build());
            // block-6 is built with no joints to check that an empty block round-trips.
            written.AddFaceWaterPressureData(new BlockWaterPressureContour.Builder("block-6").Build());

            byte[] file = Write(root => WaterPressureResultsFileIO.WriteWaterPressureResults(written, root));
            WaterPressureResults read = Read(file, WaterPressureResultsFileIO.ReadWaterPressureResults);

            Assert.Equal(new[] { "block-5", "block-6" }, read.BlockID2WaterPressureData.Keys.OrderBy(k => k));
            Assert.Empty(read.BlockID2WaterPressureData["block-6"].AllJointWaterPressures);
            FaceWaterPressureContour joint = read.BlockID2WaterPressureData["block-5"].AllJointWaterPressures.Single();
            Assert.Equal("joint-4", joint.JointID);
            Assert.Equal(new[] { "mesh-a", "mesh-b" }, joint.MeshWaterPressureData.Select(m => m.meshID));
            MeshWaterPressureContourData contour = joint.MeshWaterPressureData[0].contourData;
            Assert.Equal(new[] { 10.0, 20, 30 }, contour.PointWaterPressureData.Select(p => p.PressureValue));
            Assert.Equal(new Point3D(0, 1, 0), contour.PointWaterPressureData[2].PointLocation);
            IndexTriangle triangle = contour.Triangles.Single();
            // The triangle's indices point into the point list, so 0, 1, 2 name the three points
            // written above in order.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { triangle.V1, triangle.V2, triangle.V3 });
            Assert.Empty(joint.MeshWaterPressureData[1].contourData.PointWaterPressureData);
            Assert.Empty(joint.MeshWaterPressureData[1].contourData.Triangles);
        }

        /// <summary>
        /// 014's computed block: modeler ID, colour and kinematic result (BlockResultsIO), read back
        /// in that order; a block saved before it was computed has no result and is not rebuilt.
        /// </summary>
        [Fact]
        public void ComputedBlocks_ReadBackWithTheirResults_AndABlockWithoutResultsIsDropped()
        {
            // Every field is set to a distinct non-default value, so a field the IO skips or swaps
            // shows up as a mismatch.
            var results = new BlockResults("engine-12")
            {
                FactorOfSafety = 1.35,
                Weight = 420,
                Volume = 16,
                DrivingForce = 300,
                ResistingForce = 405,
                SlidingJoints = new[] { "joint-1", "joint-3" },
                SlidingDirection = new Vector3D(0.6, 0, -0.8),
                RequiredSupportPressure = 12,
                FailedDepth = 2.5,
                FreeFaceArea = 9,
                FailureIteration = 3,
                ProbabilityOfFailure = 0.25,
                IsSmall = true,
            };
            // Colour is compared through FromArgb with alpha 255, so the alpha channel must
            // survive as well as RGB.
            var computed = new ComputedBlock("engine-12", 12, Color.FromArgb(255, 10, 200, 30), results);
            // Built without colour or kinematic result: this is the block saved before being
            // computed.
            var uncomputed = new ComputedBlock("engine-13", 13);

            byte[] file = Write(root =>
            {
                ComputedBlockFileIO.WriteComputedBlock(computed, root);
                ComputedBlockFileIO.WriteComputedBlock(uncomputed, root);
            });
            // ReadComputedBlock is called twice on the same root, in the order the blocks were
            // written.
            ComputedBlock[] read = Read(file, root => new[] { ComputedBlockFileIO.ReadComputedBlock(root), ComputedBlockFileIO.ReadComputedBlock(root) });

            ComputedBlock block = read[0];
            Assert.Equal("engine-12", block.BlockID);
            Assert.Equal(12, block.ModelerBlockID);
            Assert.Equal(Color.FromArgb(255, 10, 200, 30), block.RandomColor);
            BlockResults r = block.KinematicBlockResults;
            // The nine double fields are checked in one array comparison. The string, vector, int
            // and bool fields are checked separately below.
            Assert.Equal(new[] { 1.35, 420, 16, 300, 405, 12, 2.5, 9, 0.25 },
                new[] { r.FactorOfSafety, r.Weight, r.Volume, r.DrivingForce, r.ResistingForce, r.RequiredSupportPressure, r.FailedDepth, r.FreeFaceArea, r.ProbabilityOfFailure });
            Assert.Equal(new[] { "joint-1", "joint-3" }, r.SlidingJoints);
            Assert.Equal(new Vector3D(0.6, 0, -0.8), r.SlidingDirection);
            Assert.Equal(3, r.FailureIteration);
            Assert.True(r.IsSmall);
            Assert.Null(read[1]);
        }

        /// <summary>
        /// Lets the test fill the base class's block dictionaries from plain IDs through
        /// SetupBlockDictionaries, without running a computation.
        /// </summary>
        private class ComputedResults : global::GarveNix.ComputedResultsBase
        {
            public ComputedResults(params string[] ids) => SetupBlockDictionaries(ids.Select(id => new BlockGenerator.BlockDefinition(id)).ToList());
        }

        /// <summary>
        /// 014's computed results take the int key as a modeler ID, as ContainsKey and TryGetValue do;
        /// the IDs start at 1.
        /// </summary>
        [Fact]
        public void ComputedResults_IntKeyIsTheModelerID()
        {
            var results = new ComputedResults("engine-a", "engine-b");

            // With two definitions the modeler IDs are 1 and 2, so key 2 reaches "engine-b", the
            // second one.
            Assert.Equal("engine-b", results[2].BlockID);
        }
    }
}
