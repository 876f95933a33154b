/*
 * Shows a maximized preview of an RFCFlowDocument, owned by the parent window, and prints it. The
 * constructor takes the workspace print settings, forces portrait orientation and builds the
 * preview. CreatePreviewDocument turns the settings' page size and margins into the content
 * rectangle passed to the document's CreateDocument, then shows the result in Viewer. Page setup
 * edits the settings and rebuilds the preview. Printing works on a XAML-package copy of the
 * document. Closing writes the settings back to the workspace.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.IO;
using System.Printing;
using MessageBox = System.Windows.MessageBox;

namespace LORRAVIA
{
    public partial class PreviewWindow : Window
    {
        protected PrintAutoText auto_text;
        protected PrintSettings printDocumentSettings;
        protected RFCFlowDocument flow_doc;
        private Workspace _ws;

        public PreviewWindow(Project proj, Window parent, PrintAutoText obj, RFCFlowDocument doc)
        {
            _ws = Workspace.This;
            this.auto_text = obj;
            this.flow_doc = doc;
            this.ShowInTaskbar = false;

            InitializeComponent();
            Owner = parent;
            WindowState = WindowState.Maximized;
            // Orientation is reset to portrait each time a preview opens, whatever orientation was
            // stored on the last close.
            this.printDocumentSettings = this._ws.PrintSettings;
            this.printDocumentSettings.print_settings.PageOrientation = PageOrientation.Portrait;


            this.CreatePreviewDocument();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stores the settings, possibly changed by page setup, back on the workspace so the
            // next preview and print start from them.
            this._ws.PrintSettings = this.printDocumentSettings;

            base.OnClosing(e);
        }

        public void CreatePreviewDocument()
        {
            Size pageSize;
            // In landscape the paper's width and height swap, so an 816 x 1056 page is laid out as
            // 1056 x 816.
            if (printDocumentSettings.is_landscape())
            {
                pageSize = new Size(
                (double)printDocumentSettings.page_size.Height.Value,
               (double)printDocumentSettings.page_size.Width.Value);
            }

            else
            {
                pageSize = new Size(
                (double)printDocumentSettings.page_size.Width.Value,
               (double)printDocumentSettings.page_size.Height.Value);
            }


            // The content rectangle is the page minus its margins, with its origin always at 0,0.
            // For example, 816 x 1056 with 96 on every side gives 624 x 864.
            this.flow_doc.CreateDocument(
                new System.Drawing.Rectangle(0, 0,
                    (int)pageSize.Width - printDocumentSettings.page_margins.Left - (int)printDocumentSettings.page_margins.Right,
                    (int)pageSize.Height - printDocumentSettings.page_margins.Top - (int)printDocumentSettings.page_margins.Bottom));

            Viewer.Document = flow_doc.doc;
        }

        private void OnPageSetupClick(object sender, RoutedEventArgs e)
        {
            // Page setup works on printDocumentSettings directly. On success the preview is
            // rebuilt for the new size and margins. A false result with an empty message shows
            // nothing.
            if (PageSetupWindow.TryOpenPageSetupWindow(this, printDocumentSettings, new PrintAutoText(), this._ws.TitleBlocks, out var invalidMessage))
            {
                this.CreatePreviewDocument();
            }
            else if (!string.IsNullOrEmpty(invalidMessage)) 
            {
                MessageBox.Show(invalidMessage, "Page Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        

        /// <summary>
        /// Copies a document by saving its whole content range as a XAML package into a memory
        /// stream and loading that package into an empty FlowDocument. The copy can then be
        /// repaginated without changing the original.
        /// </summary>
        public static FlowDocument CloneFlowDocument(FlowDocument original)
        {
            var newDoc = new FlowDocument();
            var documentRange = new TextRange(original.ContentStart, original.ContentEnd);
            var xamlString = new MemoryStream();
            XamlWriter.Save(documentRange, xamlString);
            // The stream first receives XamlWriter output and then the package, and it is loaded
            // from the position where the package begins.
            var packageStart = xamlString.Position;
            documentRange.Save(xamlString, DataFormats.XamlPackage);
            xamlString.Position = packageStart;
            var range = new TextRange(newDoc.ContentEnd, newDoc.ContentEnd);
            range.Load(xamlString, DataFormats.XamlPackage);
            return newDoc;
        }
        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog dialog = new System.Windows.Controls.PrintDialog();
            // The dialog starts from the saved print ticket, so the last orientation and paper
            // choice are preselected.
            dialog.PrintTicket = printDocumentSettings.print_settings;
            dialog.PrintTicket.PageOrientation = printDocumentSettings.print_settings.PageOrientation;
            // keep the queue's ticket in step with the dialog's ticket
            if (dialog.PrintQueue != null)
            {
                dialog.PrintQueue.UserPrintTicket = dialog.PrintTicket;
            }
            // The clone is made before the dialog opens. The page sizes set below go on the copy,
            // so the document shown in Viewer keeps its layout.
            var doc = PreviewWindow.CloneFlowDocument(flow_doc.doc);
            if (dialog.ShowDialog() == true)
            {
                // For landscape the media size is rebuilt with the longer side as width, keeping
                // the named size when one exists. For example, 816 x 1056 becomes 1056 x 816.
                if (dialog.PrintTicket.PageOrientation == PageOrientation.Landscape)
                {
                    var long_side = Math.Max((double)dialog.PrintTicket.PageMediaSize.Height.Value, (double)dialog.PrintTicket.PageMediaSize.Width.Value);
                    var short_side = Math.Min((double)dialog.PrintTicket.PageMediaSize.Height.Value, (double)dialog.PrintTicket.PageMediaSize.Width.Value);
                    dialog.PrintTicket.PageMediaSize = dialog.PrintTicket.PageMediaSize.PageMediaSizeName.HasValue
                        ? new PageMediaSize(dialog.PrintTicket.PageMediaSize.PageMediaSizeName.Value, long_side, short_side)
                        : new PageMediaSize(long_side, short_side);
                }

                // Page height and width and column width all match the printable area, with no
                // gap, so the copy prints as one full-width column per page.
                doc.PageHeight = dialog.PrintableAreaHeight;
                doc.PageWidth = dialog.PrintableAreaWidth;
                doc.ColumnGap = 0;
                doc.ColumnWidth = dialog.PrintableAreaWidth;

                IDocumentPaginatorSource idpSource = doc;

                dialog.PrintDocument(idpSource.DocumentPaginator, "Printing FlowDocument");

                // The preview closes only after printing. A cancelled dialog leaves it open and
                // drops the copy.
                Close();
            }
        }
        private void OnClosed(object sender, EventArgs e)
        {
            // Releases flow_doc.doc from the viewer once the window has closed.
            Viewer.Document = null;
        }
    }
}
