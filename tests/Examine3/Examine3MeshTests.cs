using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Examine3;
using LORRAVIA;
using Xunit;
using static Examine3.Examine3MeshSettings;

namespace Tests.Examine3
{
    /// <summary>
    /// 005's mesh classes and its results file headers. The project (Examine3Project, with WPF
    /// fields) cannot be built under Mono, so the model graph's meshing is taken from the point it
    /// hands the surfaces to Examine3Mesher (Examine3ModelGraph.CreateSurfaceMesh): what is tested
    /// is that the user's mesh settings reach the remesher, that a failed remesh (the box here
    /// has no colour map, so its patch edges are not found) comes back as a failed mesh, and that
    /// one box external comes back as a mesh whose triangles keep their faces' colours.
    /// </summary>
    public class Examine3MeshTests
    {
        [Fact]
        public void MeshSettings_DensityFollowsThePresets()
        {
            var settings = new Examine3MeshSettings(eMeshDensity.LOW);
            Assert.Equal(eElementSize.RELATIVE, settings.MeshElementSizeType);
            Assert.Equal(new[] { 10.0, 50, 0.5, 0.5 }, new[] { settings.RelativeMinElementSize, settings.RelativeMaxElementSize, settings.Gradation1D, settings.Gradation2D });

            // An advanced value off the preset makes the density custom; putting it back, or
            // matching another preset, names that preset again.
            settings.RelativeMaxElementSize = 60;
            Assert.Equal(eMeshDensity.CUSTOM, settings.MeshDensity);
            settings.RelativeMaxElementSize = 50;
            Assert.Equal(eMeshDensity.LOW, settings.MeshDensity);
            settings.RelativeMinElementSize = 20;
            settings.RelativeMaxElementSize = 100;
            Assert.Equal(eMeshDensity.MEDIUM, settings.MeshDensity);

            // Choosing a preset loads its values.
            settings.MeshDensity = eMeshDensity.HIGH;
            Assert.Equal(new[] { 40.0, 200 }, new[] { settings.RelativeMinElementSize, settings.RelativeMaxElementSize });
        }

        private static bool Remesh(Examine3MeshSettings settings, out BoundaryRemesherSettings used)
        {
            Mesh box = Mesh.CreateBox(4, 3, 2);
            ColouredMesh surfaces = ColouredMesh.Create(box.Triangles, box.Vertices);
            Assert.NotNull(surfaces);
            var mesher = new Examine3Mesher(new List<IMeshRefinement>(), settings);
            var remeshSettings = new BoundaryRemesherSettings(RemeshSettings.Mode.Full, RemeshSettings.FeaturePreservation.High)
            {
                Remesher = new CM2Interop.CM2RemeshCLI(),
            };

            bool meshed = mesher.RefineBoundaries(surfaces, remeshSettings, out BoundaryRemesher remesher);

            Assert.NotNull(remesher);
            used = remesher.BoundaryRemesherSettings;
            return meshed;
        }

        [Fact]
        public void Mesher_PassesTheElementSizesOn_AndReportsAFailedRemesh()
        {
            var absolute = new Examine3MeshSettings(eMeshDensity.MEDIUM)
            {
                MeshElementSizeType = eElementSize.ABSOLUTE,
                AbsoluteMinElementSize = 0.1,
                AbsoluteMaxElementSize = 0.5,
                Gradation1D = 0.3,
                Gradation2D = 0.4,
            };
            var relative = new Examine3MeshSettings(eMeshDensity.HIGH);

            bool absoluteMeshed = Remesh(absolute, out BoundaryRemesherSettings absoluteUsed);
            bool relativeMeshed = Remesh(relative, out BoundaryRemesherSettings relativeUsed);

            // Absolute sizes are element lengths and turn automatic sizing off; relative ones are
            // resolutions, with automatic sizing on.
            Assert.Equal(new[] { 0.1, 0.5, 0.3, 0.4 }, new[] { absoluteUsed.MinH, absoluteUsed.MaxH, absoluteUsed.Gradation1D, absoluteUsed.Gradation2D });
            Assert.False(absoluteUsed.AutoResolution);
            Assert.Equal(new[] { 40.0, 200 }, new[] { relativeUsed.MinResolution, relativeUsed.MaxResolution });
            Assert.True(relativeUsed.AutoResolution);

            // The remesh failed: the mesher says so, and the graph then keeps no mesh.
            Assert.False(absoluteMeshed);
            Assert.False(relativeMeshed);
        }

        [Fact]
        public void Mesher_OneBoxExternal_GivesItsMeshWithEachTriangleOnItsFace()
        {
            // One box external as the graph hands it over (Examine3ModelGraph.CreateSurfaceMesh):
            // a single part whose colours are its six faces, two triangles each.
            Mesh box = Mesh.CreateBox(4, 3, 2);
            var faces = new EntityOperators.Map.KeyedHashset<int, int>();
            for (int triangle = 0; triangle < box.Triangles.Length; triangle++)
                faces.Add(triangle, triangle / 2);
            ColouredMesh surfaces = ColouredMesh.Create(box.Triangles, box.Vertices, faces);
            var mesher = new Examine3Mesher(new List<IMeshRefinement>(), new Examine3MeshSettings(eMeshDensity.LOW));
            var remeshSettings = new BoundaryRemesherSettings(RemeshSettings.Mode.Full, RemeshSettings.FeaturePreservation.High)
            {
                Remesher = new CM2Interop.CM2RemeshCLI(),
                OptimLevel = 10,
                ShapeQuality = 1.0,
            };

            Assert.True(mesher.RefineBoundaries(surfaces, remeshSettings, out BoundaryRemesher refined, -1.0 * Misc.GetBoundingBoxCentre(surfaces.Vertices)));
            ColouredMesh merged = ColouredMesh.Create(refined.OMTs?.ToArray(), refined.OPts?.ToArray(), refined.Colr2Idx?.InverseMap(0));

            // The graph traces each triangle through its colour to the face it came from.
            Assert.Equal(12, merged.Triangles.Length);
            Assert.NotNull(merged.Idx2Colr);
            Assert.Equal(new[] { 2, 2, 2, 2, 2, 2 }, Enumerable.Range(0, 6).Select(face => merged.Idx2Colr.Count(kv => kv.Value.Contains(face))).ToArray());
        }

        /// <summary>The mesh quality check's angle measure (ComputeMeshQuality).</summary>
        private class QualityCheck : Examine3Mesh
        {
            private QualityCheck() : base(null) { }

            public static bool Angles(Point3D v1, Point3D v2, Point3D v3, out double min, out double max) => getAngles(v1, v2, v3, out min, out max);
        }

        [Fact]
        public void MeshQuality_RightTriangle_HasInteriorAngles45To90()
        {
            Assert.True(QualityCheck.Angles(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), out double min, out double max));

            Assert.Equal(45.0, min * 180 / Math.PI, 6);
            Assert.Equal(90.0, max * 180 / Math.PI, 6);
        }

        [Fact]
        public void ResultsFileHeader_GivesLabelsValuesAndColumnOrder()
        {
            Results.ParseHeaderLabelValueFromLine("Examine3 Results Version: 1.002", out string label, out string value);
            Assert.Equal(new[] { "Examine3 Results Version", "1.002" }, new[] { label, value });
            // The value follows the last colon.
            Results.ParseHeaderLabelValueFromLine("Started: 12:30", out label, out value);
            Assert.Equal(new[] { "Started: 12", "30" }, new[] { label, value });
            Results.ParseHeaderLabelValueFromLine("", out label, out value);
            Assert.Equal(new[] { "", "" }, new[] { label, value });

            Results.InitializeResultMapFromHeaderLine("ID, X, Y, Z, Sx, Ux, sx", out List<SOLID_FILE_CONTENTS> columns, SolidNodalResult.GetFileContentTypeFromFileLabel);

            Assert.Equal(new[]
            {
                SOLID_FILE_CONTENTS.NODE_ID, SOLID_FILE_CONTENTS.NODE_X, SOLID_FILE_CONTENTS.NODE_Y, SOLID_FILE_CONTENTS.NODE_Z,
                SOLID_FILE_CONTENTS.SIGMA_XX, SOLID_FILE_CONTENTS.DISPLACEMENT_X, SOLID_FILE_CONTENTS.UNDEFINED,
            }, columns.ToArray());
        }

        [Fact]
        public void ResultValues_AreReadAsDotDecimals_UnderACommaDecimalCulture()
        {
            TestCulture.In("de-DE", () =>
            {
                var node = new SolidNodalResult(new ResultsDataTypesSettings(new[] { SOLID_DATA_TYPES.SIGMA_1 }));

                Assert.True(node.SetResultValueFromFileLabel(SOLID_FILE_CONTENTS.NODE_X, "2.5"));
                Assert.True(node.SetResultValueFromFileLabel(SOLID_FILE_CONTENTS.SIGMA_1, "-12.75"));

                Assert.Equal(new[] { 2.5, -12.75 }, new[] { node.Results[SOLID_DATA_TYPES.LOC_X], node.Results[SOLID_DATA_TYPES.SIGMA_1] });
            });
        }

        [Fact]
        public void ResultColumns_AnUnknownOrDDColumnLeavesSigma1Alone()
        {
            var settings = new ResultsDataTypesSettings(new[] { SOLID_DATA_TYPES.SIGMA_1 });
            var node = new SolidNodalResult(settings);
            var fieldPoint = new FieldPointNodalResult(settings);
            node.SetResultValueFromFileLabel(SOLID_FILE_CONTENTS.SIGMA_1, "7");
            fieldPoint.SetResultValueFromFileLabel(FIELD_POINT_FILE_CONTENTS.SIGMA_1, "7");

            // A column after S1 whose label is not known, or a DD column of a field point file.
            node.SetResultValueFromFileLabel(SOLID_FILE_CONTENTS.UNDEFINED, "99");
            fieldPoint.SetResultValueFromFileLabel(FIELD_POINT_FILE_CONTENTS.UNKNOWN_X, "99");

            Assert.Equal(new[] { 7.0, 7.0 }, new[] { node.Results[SOLID_DATA_TYPES.SIGMA_1], fieldPoint.Results[SOLID_DATA_TYPES.SIGMA_1] });
        }
    }
}
