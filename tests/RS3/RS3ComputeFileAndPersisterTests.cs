using System;
using System.Xml.Linq;
using LORRAVIA;
using RS3;
using Xunit;

namespace Tests.RS3
{
    /// <summary>
    /// What of 054's project, compute file and results can run without a project: RS3Project has
    /// WPF fields, so it cannot be built under Mono, and with it go FileIO's load and save,
    /// CreateMeshAction, ComputeFileWriter.SaveComputeFile and the ResultsCache reads (they all
    /// start from the project). Tested here are the compute file's element lines and element type
    /// codes, which the section writers write every element with, and the version rule of the
    /// persister for project entries of the old XML format, three values that a copy or a unit
    /// change must keep (analysis settings, pore fluid weight, Norsand OCR), the local frame's
    /// point maps and the frame lookup of a coordinate cluster. The archive under FileIO is tested
    /// in tests/IO.
    /// </summary>
    public class RS3ComputeFileAndPersisterTests
    {
        [Fact]
        public void ComputeFile_ElementLinesAreOneBased_AndTypeCodesFollowTheNodeCount()
        {
            // The section writers pass 0-based ids and the file's base (1).
            Assert.Equal("5 nodes: [1,3,6]" + Environment.NewLine, 4.ChangeElement(new[] { 0, 2, 5 }, 1));
            Assert.Equal("4 nodes: []" + Environment.NewLine, 4.ChangeElement(new int[0], 0));
            Assert.Equal("", 4.ChangeElement(null, 1));

            Assert.Equal("elements:", ComputeFileWriter.Sections.ELEMENTS.StringOf());
            Assert.Equal("add elements:", ComputeFileWriter.Sections.ADD_ELEMENTS.StringOf());

            // Plate elements (wick drain planes, liners) by node count, line elements likewise;
            // any other count has no element type, and the writer skips the element.
            var plates = new[] { 3, 4, 6, 8, 5 };
            Assert.Equal(new[] { "T3", "Q4", "T6", "Q8", null }, Array.ConvertAll(plates, n => n.PlateType(out string code) ? code : null));
            var lines = new[] { 2, 3, 4 };
            Assert.Equal(new[] { "L2", "L3", null }, Array.ConvertAll(lines, n => n.LineType(out string code) ? code : null));
        }

        [Fact]
        public void OldFormatProjectEntry_TakesItsVersionFromTheElement_Or2007()
        {
            var withVersion = new XObjectElement(XElement.Parse("<RS3Project><Version>3.012</Version></RS3Project>"));
            var withoutVersion = new XObjectElement(XElement.Parse("<RS3Project><Title>Old</Title></RS3Project>"));

            Assert.Equal(3.012, global::RS3.Persister.ReadOldFileVersion(withVersion));
            Assert.Equal(2.007, global::RS3.Persister.ReadOldFileVersion(withoutVersion));
        }

        [Fact]
        public void AnalysisSettings_CopyFromAnotherModel_KeepsItsJointTensionSettings()
        {
            // The save and load path writes the units through WPF, so the copy is tested here.
            var source = new AnalysisSettings(new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA })
            {
                joint_tension_reduce_factor = 0.25
            };

            var copy = new AnalysisSettings(source, new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA });

            Assert.True(copy.joint_tension_reduces_joint_stiffness);
            Assert.Equal(0.25, copy.joint_tension_reduce_factor);
        }

        [Fact]
        public void PoreFluidWeight_KPaToMPa_KeepsItsThirdSignificantFigure()
        {
            var kPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };
            var mPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
            var gw = new global::RS3.GroundwaterSettings { PoreFluidWeight = 9.81 };

            gw.ConvertToUnit(kPa, mPa);

            // 9.81 kN/m3 is 0.00981 MN/m3, not 0.01.
            Assert.Equal(0.00981, gw.PoreFluidWeight, 8);
        }

        [Fact]
        public void NorsandOCR_KPaToMPa_StaysTheSameRatio()
        {
            var kPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };
            var mPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
            var norsand = new NorsandStrength(null) { OverConsolidationRatio = 2.5 };

            norsand.ConvertToUnit(kPa, mPa);

            Assert.Equal(2.5, norsand.OverConsolidationRatio, 8);
        }

        [Fact]
        public void LocalFrame_PointToBaseFrame_UndoesPointToThisFrame()
        {
            // A frame turned 90 degrees about Z and moved off the origin.
            var frame = new global::RS3.DefinedCoordinates();
            frame.setAxesDirectly(new devDept.Geometry.Vector3D(0, 1, 0), new devDept.Geometry.Vector3D(-1, 0, 0), new devDept.Geometry.Vector3D(0, 0, 1));
            frame.SetTranslationVector(10, 20, 30);

            double[] point = { 1, 2, 3 };
            double[] back = frame.GetPointCoordinatesInBaseFrame(frame.GetPointCoordinatesInThisFrame(point));

            Assert.Equal(point[0], back[0], 9);
            Assert.Equal(point[1], back[1], 9);
            Assert.Equal(point[2], back[2], 9);
        }

        [Fact]
        public void ClusterFrameLookup_NodeOnNoClusterFace_GivesNoFrame()
        {
            var cluster = new global::RS3.CoordinateCluster(1, "cluster");
            var frame = new global::RS3.DefinedCoordinates();
            cluster.Frames.Add(frame);
            cluster.EntityPiecesREFIDs = new System.Collections.Generic.List<(string, int)> { ("face", 0) };
            // Face node lists are 0-based, node ids 1-based.
            var faceNodes = new System.Collections.Generic.Dictionary<(string, int), System.Collections.Generic.List<System.Collections.Generic.List<int>>>
            {
                [("face", 0)] = new System.Collections.Generic.List<System.Collections.Generic.List<int>> { new System.Collections.Generic.List<int> { 0, 1, 2 } },
            };

            Assert.Same(frame, cluster.GetDefinedCoordinatesForNodeID(2, faceNodes));
            Assert.Null(cluster.GetDefinedCoordinatesForNodeID(10, faceNodes));
        }
    }
}
