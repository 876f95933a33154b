using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Export
{
    /// <summary>
    /// GeometryExporter's file writers create their files through AlphaFS (Win32 calls) and
    /// WriteFile holds WPF message boxes, so neither runs under Mono; these are the rules the
    /// writers rest on.
    /// </summary>
    public class GeometryExporterTests
    {
        [Fact]
        public void ThirdPartyFormats_TakeOnlyEntitiesWithABoundingBox()
        {
            Mesh box = Mesh.CreateBox(1, 2, 3);
            var emptyPath = new LinearPath(new Point3D[0]);

            // The filter in front of the OBJ, STL, STEP, IGES and DXF writers.
            List<Entity> exported = GeometryExporter.getThirdPartyExportableEntities(new Entity[] { box, emptyPath, null });

            Assert.Equal(new Entity[] { box }, exported);
        }

        [Fact]
        public void ContourLayerNames_WriteAPerUnitAsANegativePower()
        {
            // The DXF contour export names one layer per legend band: the band, then its unit.
            Assert.Equal("1.5 - 3 kNm-2", GeometryExporter.getLayerName("1.5 - 3", "kN/m2"));
            Assert.Equal("1.5 - 3 kgm-1", GeometryExporter.getLayerName("1.5 - 3", "kg/m"));
            Assert.Equal("1.5 - 3 mm", GeometryExporter.getLayerName("1.5 - 3", "mm"));
            Assert.Equal("1.5 - 3", GeometryExporter.getLayerName("1.5 - 3", ""));
        }
    }
}
