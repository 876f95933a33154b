using System.Globalization;
using System.Threading;
using LORRAVIA;
using Xunit;

namespace Tests.Persistence
{
    public class VersionMetadataTests
    {
        private static void InCulture(string name, System.Action action)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void XDocument_VersionSavedUnderCommaCulture_ReadsBackUnderDotCulture()
        {
            var doc = new XDocumentWithMetadata();
            InCulture("de-DE", () => doc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025));

            double version = double.NaN;
            InCulture("en-US", () => version = doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

            Assert.Equal(1.025, version);
        }

        [Fact]
        public void XDocument_VersionStoredWithCommaByOlderFiles_ReadsUnderCommaCulture()
        {
            var doc = new XDocumentWithMetadata();
            doc.Metadata["EXAMINE3_FILE_VERSION"] = "1,025";

            double version = double.NaN;
            InCulture("de-DE", () => version = doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

            Assert.Equal(1.025, version);
        }

        [Fact]
        public void SerialDocument_VersionSavedUnderCommaCulture_ReadsBackUnderDotCulture()
        {
            var doc = new SerialHierarchicalDocumentWithMetadata();
            InCulture("de-DE", () => doc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025));

            double version = double.NaN;
            InCulture("en-US", () => version = doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

            Assert.Equal(1.025, version);
        }
    }
}
