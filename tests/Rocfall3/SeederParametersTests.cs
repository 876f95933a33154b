/*
 * Saves one plane seeder's parameters into an in-memory hierarchical document, reopens those
 * bytes, and checks that the constant elevation and the plane height come back. Save and load use
 * the same root label, and a null root from beginLoad fails the test with the load log as its
 * message.
 */
using System.IO;
using LORRAVIA;
using Rocfall3;
using Xunit;

namespace Tests.Rocfall3
{
    /// <summary>
    /// A seeder's parameters as the node writer saves them and the node reader reads them back.
    /// </summary>
    public class SeederParametersTests
    {
        [Fact]
        public void PlaneSeeder_ByConstantElevation_ReadsBackItsElevationAndPlaneHeight()
        {
            // The distinct values 7 and 123 end up as planeHeight and constantElevation, so a
            // mix-up between the two on save or read shows in the asserts.
            var saved = new SeederPlaneParameters(LineDefinitionParameters.eLineHeightMethod.CONSTANT_HEIGHT, LineDefinitionParameters.eLineAngleMethod.CONSTANT_ANGLE,
                false, 0, 0, 7, 123, Rocfall3GeometryNodeExtension.eDefineZMethod.BY_VALUE);

            var document = new SerialHierarchicalDocumentWithMetadata();
            var stream = new MemoryStream();
            SerialHierarchicalObjectElement root = document.beginSave(stream, Rocfall3NodeWriter.ROCFALL3_MODEL_GRAPH_FILE_ROOT_LABEL, out _);
            // The begin and end calls are paired in order: the object is closed before the
            // document is saved.
            saved.toSerialObject(root.beginWriteNewObject("SeederParameters"), document);
            root.endWriteNewObject();
            document.endSave(true);

            var opened = new SerialHierarchicalDocumentWithMetadata();
            // A new stream over stream.ToArray() starts reading at position zero, wherever the
            // write stream's position was left.
            SerialHierarchicalObjectElement readRoot = opened.beginLoad(new MemoryStream(stream.ToArray()), Rocfall3NodeWriter.ROCFALL3_MODEL_GRAPH_FILE_ROOT_LABEL, out string log);
            Assert.True(readRoot != null, log);
            // ReadObjectElement reads the one object written under the root, and the reading
            // constructor fills the parameters from it.
            var read = new SeederPlaneParameters(readRoot.ReadObjectElement(), opened);
            opened.endLoad();

            Assert.Equal(123, read.constantElevation);
            Assert.Equal(7, read.planeHeight);
        }
    }
}
