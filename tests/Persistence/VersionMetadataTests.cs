/*
 * Checks that a version number kept as document metadata reads back the same under any current
 * culture, for both the XML document and the serial hierarchical document. TestCulture.In runs
 * each call under the named culture, so a value written where the decimal separator is a comma
 * must read back as 1.025 where it is a dot.
 */
using LORRAVIA;
using Xunit;

namespace Tests.Persistence
{
    public class VersionMetadataTests
    {
        [Fact]
        public void XDocument_VersionSavedUnderCommaCulture_ReadsBackUnderDotCulture()
        {
            var doc = new XDocumentWithMetadata();
            TestCulture.In("de-DE", () => doc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025));

            // Starting at NaN means an unset value cannot pass, since NaN never equals 1.025.
            double version = double.NaN;
            TestCulture.In("en-US", () => version = doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

            Assert.Equal(1.025, version);
        }

        [Fact]
        public void XDocument_VersionStoredWithCommaByOlderFiles_ReadsUnderCommaCulture()
        {
            var doc = new XDocumentWithMetadata();
            // The text is put into Metadata directly, not through addVersionMetadata, so only the
            // reading side is tested.
            doc.Metadata["EXAMINE3_FILE_VERSION"] = "1,025";

            double version = double.NaN;
            TestCulture.In("de-DE", () => version = doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

            Assert.Equal(1.025, version);
        }

        [Fact]
        public void SerialDocument_VersionSavedUnderCommaCulture_ReadsBackUnderDotCulture()
        {
            var doc = new SerialHierarchicalDocumentWithMetadata();
            TestCulture.In("de-DE", () => doc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025));

            double version = double.NaN;
            TestCulture.In("en-US", () => version = doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

            Assert.Equal(1.025, version);
        }
    }
}
