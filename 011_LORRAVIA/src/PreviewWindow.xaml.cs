using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using LORRAVIA;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : Window
    {
        protected PrintAutoText auto_text;
        protected PrintSettings printDocumentSettings;
        protected XpsDocument previous_doc;

        protected CAD2DFlowDocument flow_doc;

        private Workspace _ws;

        public ObservableCollection<ViewTreeItem> docViews { get; set; } = new ObservableCollection<ViewTreeItem>();

        // batch printing is the exporting of sheets with titleblocks as 1 document
        //                and exporting all projects as 1 document, but 1 page per sheet/drawing
        public bool IsBatchPrinting { get; set; }

        /// <summary>
        /// Depth-first in tree order; this order defines the page order, so page N is the Nth entry
        /// in the result.
        /// </summary>
        private void getSelectedViewsRecursive(ObservableCollection<ViewTreeItem> items, IList<DocumentViewModel> views)
        {
            foreach (var item in items)
            {
                // if selected and the node holds a view
                if(item.selected && item.vm != null)
                {
                    views.Add(item.vm);
                }

                // if the node has children, recursively call
                if (item.children?.Count > 0)
                {
                    getSelectedViewsRecursive(item.children, views);
                }
            }
        }

        // builds list of views based on tree view checkboxes
        public List<DocumentViewModel> selectedDocViews
        {
            get
            {
                List<DocumentViewModel> selectedDocViews_ = new List<DocumentViewModel>();
                getSelectedViewsRecursive(docViews, selectedDocViews_);
                return selectedDocViews_;
            }
        }

        public PreviewWindow(Project proj, Window parent, DocumentViewModel activeDocumentView, bool batchPrinting)
        {
            _ws = Workspace.This;
            auto_text = new PrintAutoText();

            flow_doc = new CAD2DFlowDocument();

            // Note: project name or project number does not have to be unique
            // but I need a unique string for key, so for now I'm arbitrarily assigning project names
            // to be Project {number}
            if((_ws as CAD2DWorkspace)?.ProjectsViews is IReadOnlyDictionary<string, Tuple<Project, List<DocumentViewModel>, List<ModelessWindow>>> projectsViews)
            {
                int count = 1;
                foreach (var item in projectsViews)
                {
                    List<DocumentViewModel> tempViews = item.Value.Item2;
                    // The labels are numbered in dictionary enumeration order and only serve as
                    // display text.
                    ViewTreeItem projectItem = new ViewTreeItem($"Project {count++}");
                    docViews.Add(projectItem);
                    foreach (var docView in tempViews)
                    {
                        projectItem.children.Add(new ViewTreeItem(docView.Title, docView));
                    }
                }
            }
            
            IsBatchPrinting = batchPrinting;
            ShowInTaskbar = false;
            DataContext = this;
            // Must follow setting DataContext and filling docViews so the tree binds to the
            // populated list.
            this.InitializeComponent();
            Owner = parent;
            WindowState = WindowState.Maximized;
            printDocumentSettings = _ws.PrintSettings;
            previous_doc = null;
            CreatePreviewDocument();
            // Pages are 1-based; if the active view is not selected, IndexOf gives -1, index
            // becomes 0, and CanGoToPage rejects it.
            int index = selectedDocViews.IndexOf(activeDocumentView) + 1;
            if (Viewer.CanGoToPage(index))
            {
                Viewer.GoToPage(index);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The package is closed and its temp file deleted before the window goes away, so no
            // XPS file is left locked on disk.
            ReleaseXPSDoc();
            _ws.PrintSettings = printDocumentSettings;
            // Unregisters the name so a later instance can register "Viewer" again.
            this.UnregisterName("Viewer");
            base.OnClosing(e);
        }

        private void ReleaseXPSDoc()
        {
            if (previous_doc != null)
            {
                // The package must be removed from the store and closed before the file can be
                // deleted.
                PackageStore.GetPackage(previous_doc.Uri).Close();
                if (Alphaleonis.Win32.Filesystem.File.Exists(previous_doc.Uri.LocalPath))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(previous_doc.Uri.LocalPath);
                }
                previous_doc = null;
            }
        }

        private System.Windows.Size paper_size;

        /// <summary>
        /// Releases the previous XPS file first, because each rebuild writes a new temp document.
        /// </summary>
        public void CreatePreviewDocument()
        {
            ReleaseXPSDoc();

            // Fixed 96 dpp if paper is standard size
            if (printDocumentSettings.is_landscape())
            {
                paper_size = new System.Windows.Size((double)printDocumentSettings.page_size.Height, (double)printDocumentSettings.page_size.Width);
            }
            else
            {
                paper_size = new System.Windows.Size((double)printDocumentSettings.page_size.Width, (double)printDocumentSettings.page_size.Height);
            }

            // The drawing area is the paper minus the margins. For example, 1100 wide with margins
            // of 50 left and 50 right leaves 1000.
            flow_doc.CreateDocument(selectedDocViews, new System.Drawing.Rectangle(0, 0, (int)paper_size.Width - (int)printDocumentSettings.page_margins.Left - (int)printDocumentSettings.page_margins.Right, (int)paper_size.Height - (int)printDocumentSettings.page_margins.Top - (int)printDocumentSettings.page_margins.Bottom));
            // Note: Each sheet/drawing within project is page

            RefreshDocument();
        }

        /// <summary>
        /// Keeps the vertical scroll position across a regenerate, clamping to the end when the new
        /// document is shorter.
        /// </summary>
        private void RefreshDocument()
        {
            var scrollViewer = Viewer?.Template.FindName("PART_ContentHost", Viewer) as ScrollViewer;
            double? previousVerticalOffset = scrollViewer?.VerticalOffset;

            // The document is opened read-only from the temp file; it stays open as previous_doc
            // until ReleaseXPSDoc runs.
            ReleaseXPSDoc();
            XpsDocument doc = new XpsDocument(new XPSDocumentCreator(_ws.TempPersist).SaveAsXps(flow_doc.doc, paper_size, printDocumentSettings.page_margins, true), FileAccess.Read);
            this.previous_doc = doc;
            Viewer.Document = previous_doc.GetFixedDocumentSequence();

            if (previousVerticalOffset != null)
            {
                if (scrollViewer.ScrollableHeight >= (double)previousVerticalOffset)
                {
                    scrollViewer.ScrollToVerticalOffset((double)previousVerticalOffset);
                }
                else
                {
                    scrollViewer.ScrollToEnd();
                }
            }
        }

        private void OnPageSetupClick(object sender, RoutedEventArgs ev)
        {
            // Page setup edits printDocumentSettings in place; the preview is rebuilt only when
            // the dialog succeeds.
            if (!PageSetupWindow.TryOpenPageSetupWindow(this, printDocumentSettings, new PrintAutoText(), _ws.TitleBlocks, out string errorMessage))
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(errorMessage, "Page Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return;
            }
            CreatePreviewDocument();
        }

        private void OnPrintClick(object sender, RoutedEventArgs ev)
        {
            PrintDialog dlg = new PrintDialog();

            dlg.PrintTicket = printDocumentSettings.print_settings;
            dlg.PrintQueue.UserPrintTicket = dlg.PrintTicket;

            // fixed document should exist already
            var fd = flow_doc.doc;

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // Handle landscape different than automatic
                if (dlg.PrintTicket.PageOrientation == System.Printing.PageOrientation.Landscape)
                {
                    double max_side = System.Math.Max((double)dlg.PrintTicket.PageMediaSize.Height, (double)dlg.PrintTicket.PageMediaSize.Width);
                    double min_side = System.Math.Min((double)dlg.PrintTicket.PageMediaSize.Height, (double)dlg.PrintTicket.PageMediaSize.Width);
                    dlg.PrintTicket.PageMediaSize = dlg.PrintTicket.PageMediaSize.PageMediaSizeName.HasValue
                        ? new System.Printing.PageMediaSize(
                        (System.Printing.PageMediaSizeName)dlg.PrintTicket.PageMediaSize.PageMediaSizeName,
                        max_side, min_side)
                        : new System.Printing.PageMediaSize(max_side, min_side);
                }

                PrintQueue pq = dlg.PrintQueue;

                XpsDocumentWriter dw = PrintQueue.CreateXpsDocumentWriter(pq);

                // Prints the already built XPS sequence rather than the flow document, so the
                // output matches the preview.
                dw.Write(previous_doc.GetFixedDocumentSequence(), dlg.PrintTicket);
                Close();
            }

        }

        private void OnZoomInClick(object sender, RoutedEventArgs e)
        {
            ZoomInOut(true);
        }

        private void OnZoomOutClick(object sender, RoutedEventArgs e)
        {
            ZoomInOut(false);
        }

        /// <summary>
        /// Zoom and pan only affect the view shown on the current page, and only for CAD2D views;
        /// only that page's images are rebuilt.
        /// </summary>
        private void ZoomInOut(bool zoomIn)
        {
            // Note to self, for some reason I get ambiguous method errors
            // when passing in an a strongly typed CAD2DDocumentViewModel document_view member
            // from a string index call on a CAD2DFlowDocument for the both the image refreshing
            // and the zoomInOut call, so I have to strongly type it here
            // (Again this does not happen with an arbitrary documentview, only the strongly typed CAD2DDocumentViewModel)
            DocumentViewModel current = GetCurrentlyViewedView();
            if(current is CAD2DDocumentViewModel cad2DDocumentView)
            {
                cad2DDocumentView.CADProjectViewContext.Viewport.Transform.zoom_in_out(zoomIn);

                // refresh images and then create a preview document
                flow_doc.RefreshImages(cad2DDocumentView);
                RefreshDocument();
            }
        }

        private void OnMoveLeftClick(object sender, RoutedEventArgs e)
        {
            MoveTransform(true, false, false, false);
        }

        private void OnMoveRightClick(object sender, RoutedEventArgs e)
        {
            MoveTransform(false, true, false, false);
        }

        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            MoveTransform(false, false, true, false);
        }

        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            MoveTransform(false, false, false, true);
        }

        private void MoveTransform(bool left, bool right, bool up, bool down)
        {
            // Note to self, for some reason I get ambiguous method errors
            // when passing in an a strongly typed CAD2DDocumentViewModel document_view member
            // from a string index call on a CAD2DFlowDocument for the both the image refreshing
            // and the move transform call, so I have to strongly type it here
            // (Again this does not happen with an arbitrary documentview, only the strongly typed CAD2DDocumentViewModel)
            DocumentViewModel current = GetCurrentlyViewedView();
            if(current is CAD2DDocumentViewModel cad2DDocumentView)
            {
                // Each pan step moves the view by 5 percent.
                double move_percentage = 5;
                cad2DDocumentView.CADProjectViewContext.Viewport.Transform.pan_left_right_up_down(left, right, up, down, move_percentage);

                // refresh images and then create a preview document
                flow_doc.RefreshImages(cad2DDocumentView);
                RefreshDocument();
            }
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            CreatePreviewDocument();
        }

        private void OnButtonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Viewer.Document = null;
        }

        /// <summary>
        /// Maps the viewer's 1-based page number to the selected views list, relying on one page
        /// per selected view; returns null when there is no matching page.
        /// </summary>
        DocumentViewModel GetCurrentlyViewedView()
        {
            int current_index = Viewer.MasterPageNumber - 1;
            var drawings_selected = selectedDocViews;
            if (current_index >= 0 && drawings_selected.Count > current_index)
            {
                return drawings_selected[current_index];
            }
            return null;
        }

        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(e.NewValue is ViewTreeItem item)
            {
                int index = selectedDocViews.IndexOf(item.vm) + 1;
                if (Viewer.CanGoToPage(index))
                {
                    Viewer.GoToPage(index);
                }
            }
        }

        /// <summary>
        /// Hides the viewer's built-in print, copy and zoom buttons so printing and zooming go
        /// through this window's own handlers.
        /// </summary>
        private void Viewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove items from viewer that we do not need.
            if (MainWindow.FindNameInVisualTree(Viewer, "PrintButton") is Button button)
            {
                button.Visibility = System.Windows.Visibility.Collapsed;

            }
            if (MainWindow.FindNameInVisualTree(Viewer, "CopyButton") is Button copy_button)
            {
                copy_button.Visibility = System.Windows.Visibility.Collapsed;

            }
            if (MainWindow.FindNameInVisualTree(Viewer, "ZoomInButton") is Button ZoomIn_button)
            {
                ZoomIn_button.Visibility = System.Windows.Visibility.Collapsed;

            }
            if (MainWindow.FindNameInVisualTree(Viewer, "ZoomOutButton") is Button ZoomOut_button)
            {
                ZoomOut_button.Visibility = System.Windows.Visibility.Collapsed;

            }
        }
    }
}
