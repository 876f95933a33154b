using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace LORRAVIA
{
    /// <summary>
    /// Writes a flow document as an XPS file of pages, for the print preview to show and print.
    /// The files are made in the temporary directory of the run.
    /// </summary>
    public class XPSDocumentCreator
    {
        private readonly TemporaryPersistence _tempPersist;

        public XPSDocumentCreator(TemporaryPersistence tempPersist)
        {
            _tempPersist = tempPersist;
        }

        /// <summary>
        /// Paginates the document onto pages of the paper size inside the margins, writes the pages
        /// to a new XPS file and returns its path. With removeOnExit the file is deleted when the
        /// program exits; otherwise it is kept.
        /// </summary>
        public string SaveAsXps(FlowDocument document, Size paperSize, Thickness margins, bool removeOnExit)
        {
            string path = removeOnExit && _tempPersist != null
                ? _tempPersist.getTemporaryFile("Preview", "xps")
                : TemporaryPersistence.get_temp_file("Preview", "xps");

            document.PagePadding = margins;
            DocumentPaginator paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            paginator.PageSize = paperSize;

            using (var xps = new XpsDocument(path, FileAccess.ReadWrite))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xps);
                writer.Write(paginator);
            }
            return path;
        }
    }
}
