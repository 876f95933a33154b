/*
 * Checks the intersection tolerance in two places: Metric's High option computed from a mesh's
 * triangles and points, and GeometrySettings written to a serial document and read back from it.
 */
using System.IO;
using CM2Util;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The tolerance of 027's intersection: derived from the mesh, and stored with the geometry
    /// settings (046).
    /// </summary>
    public class IntersectToleranceTests
    {
        /// <summary>
        /// A triangle whose three corners coincide adds nothing to the weighted edge length.
        /// </summary>
        [Fact]
        public void HighTolerance_IgnoresACollapsedTriangle()
        {
            var pts = new[] { new Point3D(0, 0, 0), new Point3D(3, 0, 0), new Point3D(0, 4, 0), new Point3D(1, 1, 1) };
            var mts = new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(3, 3, 3) };

            // Only the 3-4-5 right triangle counts, and the expected 4 equals the mean of its edge
            // lengths 3, 4 and 5.
            double tol = Metric.GetIntersectTolerance(IntersectSettings.ToleranceOptions.High, mts, pts, 0, 1e-9, double.MaxValue, 1);

            Assert.Equal(4.0, tol, 9);
        }

        [Fact]
        public void SavedToleranceBelowTheDefaultMinimum_ReadsBack()
        {
            var saved = new GeometrySettings();
            // The saved Tol of 1e-8 is below the default minimum, so MinTol is lowered to 1e-9 to
            // keep Tol at or above it.
            saved.IntersectSettings.MinTol = 1e-9;
            saved.IntersectSettings.Tol = 1e-8;

            var doc = new SerialHierarchicalDocumentWithMetadata();
            // The settings version label goes on the document before beginSave starts writing.
            doc.addVersionMetadata(PersisterConstants.CM2_SETTINGS_VERSION_LABEL, PersisterConstants.CM2_SETTINGS_VERSION, "F3");
            var stream = new MemoryStream();
            saved.toSerialObject(doc.beginSave(stream, "ROOT", out _), doc);
            doc.endSave(true);
            var read = new SerialHierarchicalDocumentWithMetadata();
            var loaded = new GeometrySettings();
            // The load reads a new stream over the written bytes, so it starts at position zero
            // rather than at the end of the saved stream.
            loaded.fromSerialObject(read.beginLoad(new MemoryStream(stream.ToArray()), "ROOT", out _), read);
            read.endLoad(false);

            // The tolerance must come back as saved and not be raised to the default minimum.
            Assert.Equal(1e-8, loaded.IntersectSettings.Tol);
        }
    }
}
