/*
 * Builds a printable WPF FlowDocument from a list of document views, one page per view, each
 * framed by a header and a footer title block. CreateDocument first lays out the header and footer
 * in a scratch document only to learn their heights. It stores that sum with the page rectangle,
 * then calls AddPageForView for each view, with a page-break section between views. For CAD2D
 * views the viewport is switched to draw all layers, rendered to a bitmap sized to the usable page
 * area, and then restored; the containers holding those images are kept per view so RefreshImages
 * can re-render them and swap them into the existing document. Chart views are embedded as a
 * scaled image, and title blocks come in a detailed grid form or a simple one-row form, each
 * returning the height it reserves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Alphaleonis.Win32.Filesystem;
using Rectangle = System.Drawing.Rectangle;

namespace LORRAVIA
{
    /// <summary>
    /// Holds the document being built, plus the page rectangle and title block height from the last
    /// CreateDocument call; RecreateViewImages and RefreshImages read that state, so CreateDocument
    /// must run first.
    /// </summary>
    public class CAD2DFlowDocument
    {
        /// <summary>
        /// Font family for all title block text.
        /// </summary>
        protected const string DEFAULT_TB_FONT = "Tahoma";
        /// <summary>
        /// Passed as both the horizontal and vertical DPI of every rendered bitmap, so one bitmap
        /// pixel equals one WPF device-independent unit.
        /// </summary>
        protected const double DEFAULT_DPI = 96.0;//in windows this is 96 dpi. For More About dpi: ref https://stackoverflow.com/questions/26333790/high-resolution-high-quality-visual-directx-rendertargetbitmap
        /// <summary>
        /// The document assembled by CreateDocument; each call replaces it with a new instance, and
        /// RefreshImages edits it in place.
        /// </summary>
        public FlowDocument doc;
        /// <summary>
        /// Workspace captured in CreateDocument; the title block methods read their logo images
        /// from it.
        /// </summary>
        protected Workspace _ws;
        /// <summary>
        /// Page size from the last CreateDocument call; get_usable_width and get_usable_height
        /// derive the image area from it.
        /// </summary>
        protected Rectangle _document_rect;
        /// <summary>
        /// Used to expand placeholders in custom title block text before the text is placed in a
        /// run.
        /// </summary>
        protected PrintAutoText auto_text;

        /// <summary>
        /// Subtracted from both page dimensions when sizing view images, and from the height when
        /// sizing the filler images around them.
        /// </summary>
        private const double padding_for_safety = 48.0;
        /// <summary>
        /// Sum of the header and footer heights measured by CreateDocument, zero until then; every
        /// image size calculation subtracts it from the page height so that a view plus its title
        /// blocks fits on one page.
        /// </summary>
        private double header_and_footer_height;

        /// <summary>
        /// Maps each CAD2D view to the containers holding its rendered images, in the order
        /// RecreateViewImages produced them; filled by AddPageForView, cleared at the start of
        /// CreateDocument and read by RefreshImages.
        /// </summary>
        private Dictionary<DocumentViewModel, List<BlockUIContainer>> imageBlocksLookup =
            new Dictionary<DocumentViewModel, List<BlockUIContainer>>();


        /// <summary>
        /// Leaves all state empty; CreateDocument sets it.
        /// </summary>
        public CAD2DFlowDocument()
        {

        }

        /// <summary>
        /// Renders the element into a 32-bit premultiplied BGRA bitmap at the given DPI. The bitmap
        /// size comes from the element's ActualWidth and ActualHeight, truncated to whole pixels,
        /// which reflect its last layout pass; callers scale the result by setting Width and Height
        /// on the Image control that shows it.
        /// </summary>
        public static BitmapSource DrawToImage(FrameworkElement element,
            double desiredWidth, double desiredHeight, double dpi = DEFAULT_DPI)
        {
            RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)element.ActualWidth
                , (int)element.ActualHeight
                , dpi
                , dpi
                , PixelFormats.Pbgra32);
            // Draws the element as it currently looks, which is why PreProcessViewsForPrint
            // switches all layers on and invalidates before this runs.
            bmpCopied.Render(element);

            return bmpCopied;
        }

        /// <summary>
        /// Get need to be override to add new element which need to pre process for print. 
        /// </summary>
        /// <param name="current_view"></param>
        public virtual void PreProcessViewsForPrint(List<FrameworkElement> views, DocumentViewModel current_view)
        {
            if(current_view is CAD2DDocumentViewModel)
            {
                CAD2DDocumentViewModel cad2d_view_model =
                    current_view as CAD2DDocumentViewModel;

                CAD2DViewport viewport = cad2d_view_model.CADProjectViewContext.Viewport;
                if(viewport != null)
                {
                    // Set only temporarily, so that RestoreAllLayerDrawInformation in the post
                    // step can bring back the user's layer visibility.
                    viewport.SetAllLayersDrawTemporarily(true);
                    // Forces a redraw so the bitmap captured next includes the layers just
                    // enabled.
                    viewport.Invalidate(true);
                    views.Add(viewport.Control as FrameworkElement);
                }
            }
        }
        /// <summary>
        /// Called after print finished to clean up actions, i.e. reset layer visiblities
        /// </summary>
        /// <param name="views"></param>
        /// <param name="current_view"></param>
        public virtual void PostProcessViewsForPrint(List<FrameworkElement> views, DocumentViewModel current_view)
        {
            if (current_view is CAD2DDocumentViewModel)
            {
                CAD2DDocumentViewModel cad2d_view_model =
                    current_view as CAD2DDocumentViewModel;

                CAD2DViewport viewport = cad2d_view_model.CADProjectViewContext.Viewport;
                if (viewport != null)
                {
                    viewport.RestoreAllLayerDrawInformation();
                }
            }

        }

        /// <summary>
        /// Renders each element returned by PreProcessViewsForPrint to a bitmap and wraps it in an
        /// Image control. The control is scaled to fit the usable page area while keeping its
        /// aspect ratio, and PostProcessViewsForPrint runs once all elements are captured. The
        /// sizes depend on _document_rect and header_and_footer_height, so they are meaningful only
        /// after CreateDocument has set them.
        /// </summary>
        public void RecreateViewImages(DocumentViewModel current_view, 
            out List<System.Windows.Controls.Image> images)
        {
            // Usable area: the page height minus the header, footer and safety padding, and the
            // page width minus the padding.
            double page_height = get_usable_height();
            double page_width = get_usable_width();

            List<FrameworkElement> views =
                new List<FrameworkElement>();

            images = new List<System.Windows.Controls.Image>();

            PreProcessViewsForPrint(views,current_view);

            foreach (FrameworkElement el in views)
            {
                // widthToRender and heightToRender equal the actual size, so the ratios below are
                // 1 and the first fit always targets the full usable width.
                double widthToRender = el.ActualWidth;
                double heightToRender = el.ActualHeight;
                double current_width = (double)el.ActualWidth / (double)widthToRender * page_width;
                // Fit to width first. On an 816 by 1056 page with 84 points of title blocks the
                // usable area is 768 by 924, so an 800 by 600 view becomes 768 by floor(600 ×
                // 0.96) = 576.
                double desired_width = Math.Floor(current_width);
                double desired_height = Math.Floor(el.ActualHeight * (current_width / el.ActualWidth));

                // If the width-fitted height exceeds the usable height, fit to height instead. A
                // 400 by 1000 view first gives 768 by 1920, which is too tall, so it becomes
                // floor(400 × 0.924) = 369 by 924.
                if ((double)desired_height * (double)heightToRender / (double)el.ActualHeight > (double)page_height)
                {
                    double current_height = (double)el.ActualHeight / (double)heightToRender * page_height;
                    desired_height = Math.Floor(current_height);
                    desired_width = Math.Floor(el.ActualWidth * (current_height / el.ActualHeight));
                }
                // The bitmap is made at the element's own pixel size; the desired sizes are
                // applied to the Image control below, which scales the bitmap when laid out.
                ImageSource img = DrawToImage(el, 
                    desired_width, 
                    desired_height, 
                    DEFAULT_DPI);
                

                //converting from wpf-imagesource to system image control
                System.Windows.Controls.Image wimage = new System.Windows.Controls.Image();
                wimage.Source = img;
                wimage.Height = desired_height;
                wimage.Width = desired_width;
                images.Add(wimage);
            }
            // Restores the layer state changed by PreProcessViewsForPrint after every element has
            // been captured.
            PostProcessViewsForPrint(views,current_view);
        }

        /// <summary>
        /// Re-renders the view and swaps each new image into the container that AddPageForView
        /// created for it, so the existing document updates without being rebuilt. The i-th image
        /// goes into the i-th stored container, which relies on the view yielding its elements in
        /// the same order as when the page was built. A view with no entry in the lookup, such as a
        /// chart view, gets nothing replaced.
        /// </summary>
        public void RefreshImages(DocumentViewModel current_view)
        {
            List<System.Windows.Controls.Image> images;
            RecreateViewImages(current_view, out images);

            if (imageBlocksLookup.ContainsKey(current_view))
            {
                List<BlockUIContainer> blocks =
                    imageBlocksLookup[current_view];

                if(blocks != null)
                {
                    for(int ii = 0 ; ii < images.Count;  ii++)
                    {
                        System.Windows.Controls.Image image = images[ii];
                        // Setting Child replaces the old Image in place, so the container keeps
                        // its position in the table cell between its filler images.
                        blocks[ii].Child = image;
                    }
                }
            }
        }

        /// <summary>
        /// This sets up the flow document.
        /// If there are multiple view pages to print each view is set to be printed out on a new page
        /// </summary>
        /// <param name="doc_rect"></param>
        public virtual void CreateDocument(List<DocumentViewModel> listViews,
            Rectangle doc_rect)
        {
            // Workspace.This supplies the title block settings and logo images used by every title
            // block method.
            _ws = Workspace.This;
            _document_rect = doc_rect;
            doc = new FlowDocument();
            // The page and its single column take the full rectangle, so blocks span the whole
            // page width.
            doc.PageHeight = doc_rect.Height;
            doc.PageWidth = doc_rect.Width;
            doc.ColumnWidth = doc_rect.Width;

            // Cleared so a rebuilt document does not keep containers from an earlier build.
            // AddPageForView adds entries with Dictionary.Add, which throws on a duplicate key, so
            // each CAD2D view may appear only once in listViews.
            imageBlocksLookup.Clear();


            //set up the page
            TitleBlock header = _ws.TitleBlocks.header;
            TitleBlock footer = _ws.TitleBlocks.footer;

            // An implicit style keyed by the Table type gives every table in the document zero
            // margin, so stacked tables sit flush.
            Style style = new Style(typeof(Table));
            style.Setters.Add(new Setter(Table.MarginProperty, new Thickness(0)));
            doc.Resources.Add(typeof(Table), style);

            header_and_footer_height = 0;

            // A scratch document with the same page size and table style as doc, used only to lay
            // out the header and footer so their returned heights can be summed without adding
            // blocks to doc.
            FlowDocument tBlockPenetratioTest = new FlowDocument();
            tBlockPenetratioTest.PageHeight = doc_rect.Height;
            tBlockPenetratioTest.PageWidth = doc_rect.Width;
            tBlockPenetratioTest.ColumnWidth = doc_rect.Width;
            Style style1 = new Style(typeof(Table));
            style1.Setters.Add(new Setter(Table.MarginProperty, new Thickness(0)));
            tBlockPenetratioTest.Resources.Add(typeof(Table), style1);

            // Measured against the first view only, and the sum is reused for every page whichever
            // view it shows; two simple title blocks, for example, give 42 + 42 = 84.
            header_and_footer_height += this.AddTitleBlock(listViews.FirstOrDefault(), tBlockPenetratioTest, header);
            header_and_footer_height += this.AddTitleBlock(listViews.FirstOrDefault(), tBlockPenetratioTest, footer);

            // A page-break section goes before every view except the first, so each view starts a
            // new page.
            for (int ii = 0; ii < listViews.Count; ii++)
            {
                if (ii > 0)
                    AddPageBreak();

                AddPageForView(listViews[ii], doc_rect, _ws.TitleBlocks.header, footer);
            }
               
        }

        /// <summary>
        /// Height left for view images, for example 1056 − 84 − 48 = 924.
        /// </summary>
        private double get_usable_height()
        {
            return _document_rect.Height - header_and_footer_height - padding_for_safety;
        }

        /// <summary>
        /// Width left for view images, for example 816 − 48 = 768; the title blocks do not reduce
        /// it.
        /// </summary>
        private double get_usable_width()
        {
            return _document_rect.Width - padding_for_safety;
        }

        /// <summary>
        /// An empty section with BreakPageBefore set forces the blocks that follow onto a new page.
        /// </summary>
        protected void AddPageBreak()
        {
            Section section = new Section();
            section.BreakPageBefore = true;
            doc.Blocks.Add(section);
        }

        /// <summary>
        /// Appends one page for a view to doc: the header title block, then the view's content
        /// table, then the footer title block. CAD2D views get their rendered images in a one-row
        /// table, with filler images above and below each image so the content fills the page
        /// height, and their containers are recorded for RefreshImages. Chart views get their chart
        /// image scaled to the page, and any other view gets only the two title blocks.
        /// </summary>
        protected void AddPageForView(DocumentViewModel current_view,
            System.Drawing.Rectangle doc_rect,
            TitleBlock header_tblock,
            TitleBlock footer_tblock)
        {
            double padding_for_img = padding_for_safety;

            // The header goes first so it appears at the top of the page; its height was already
            // counted in CreateDocument, so the return value is not used here.
            AddTitleBlock(current_view, doc, header_tblock);

            List<Rectangle> trimmed_rects = new List<Rectangle>();
            List<BitmapSource> images = new List<BitmapSource>();


            //cad2d process
            if (current_view is CAD2DDocumentViewModel)
            {
                // A one-column table with a single row; each rendered image gets its own cell
                // appended to that row.
                Table tblMain = new Table();
                tblMain.Margin = new Thickness(0);
                tblMain.CellSpacing = 0;
                tblMain.Padding = new Thickness(0);
                tblMain.Background = Brushes.White;

                tblMain.Columns.Add(new TableColumn());

                tblMain.RowGroups.Add(new TableRowGroup());

                tblMain.BorderThickness = new Thickness(0.5);
                tblMain.BorderBrush = Brushes.Black;
                tblMain.RowGroups[0].Rows.Add(new TableRow());
     
                TableRow topRow = tblMain.RowGroups[0].Rows[0];

                // Total height of all rendered images, used below to work out how much vertical
                // space is left for the filler images.
                double desiredImageCellHeight = 0.0;
                
                List<System.Windows.Controls.Image> imgs;
                this.RecreateViewImages(current_view, out imgs);

                List<BlockUIContainer> containerBlocks = 
                    new List<BlockUIContainer>(imgs.Count);

                foreach (System.Windows.Controls.Image wimage in imgs)
                {
                    BlockUIContainer container = new BlockUIContainer(wimage);
                    containerBlocks.Add(container);

                    TableCell cell = new TableCell();
                    cell.Blocks.Add(container);
                    cell.BorderThickness = new Thickness(0.5);
                    cell.BorderBrush = Brushes.Black;
                    topRow.Cells.Add(cell);

                    desiredImageCellHeight += wimage.Height;
                }
                // Recorded in rendering order so RefreshImages can later pair new images with
                // these containers by index.
                imageBlocksLookup.Add(current_view, containerBlocks);

                TableCell celll = new TableCell();
                celll.RowSpan = 2;
                celll.BorderThickness = new Thickness(0.5);
                celll.BorderBrush = Brushes.Black;


                // The space left on the page after the images, title blocks and padding is split
                // evenly above and below. Example: 1056 − 576 − 84 − 48 = 348, so each filler is
                // 174 high. If the images alone overfill the page, the value goes negative and is
                // clamped to zero.
                double desired_stringCell_height = doc_rect.Height - desiredImageCellHeight - header_and_footer_height - padding_for_img;
                desired_stringCell_height /= 2;
                if (desired_stringCell_height < 0)
                {
                    desired_stringCell_height = 0;
                }

                // Every cell that holds an image gets one filler inserted before its content and
                // one appended after it, both showing title block image 0 at the computed height,
                // so the view image sits between two equal spacers.
                for (int kk = 0; kk < tblMain.RowGroups[0].Rows.Count; kk++)
                {
                    for (int ll = 0; ll < tblMain.RowGroups[0].Rows[kk].Cells.Count; ll++)
                    {
                        if (tblMain.RowGroups[0].Rows[kk].Cells[ll].Blocks.Count > 0)
                        {

                            // Only Height is set, so the displayed width follows from the image's
                            // aspect ratio under the Image control's default Uniform stretch.
                            System.Windows.Controls.Image manimg = _ws.TitleBlocks.GetTitleBlockImageAsControlImage(0);
                            manimg.Height = desired_stringCell_height;
                            BlockUIContainer tblControlStringOne =
                                new BlockUIContainer(manimg);

                            // Inserting before the first block places this filler above the view
                            // image.
                            tblMain.RowGroups[0].Rows[kk].Cells[ll].Blocks.InsertBefore(
                                tblMain.RowGroups[0].Rows[kk].Cells[ll].Blocks.ElementAt(0),
                                tblControlStringOne
                                );

                            System.Windows.Controls.Image manimg1 = _ws.TitleBlocks.GetTitleBlockImageAsControlImage(0);
                            manimg1.Height = desired_stringCell_height;
                            BlockUIContainer tblControlStringTwo =
                                new BlockUIContainer(manimg1);

                            tblMain.RowGroups[0].Rows[kk].Cells[ll].Blocks.Add(
                                tblControlStringTwo
                                );

                        }
                    }
                }

                doc.Blocks.Add(tblMain);
            }
            else if( current_view is ChartView)
            {
                ChartView cview = current_view as ChartView;
                // Renders the chart to an image source whose size drives the scaling below.
                ImageSource img = cview.ChartToImageSource(false);
 
                System.Windows.Controls.Image wimage = new System.Windows.Controls.Image();
                wimage.Source = img;

                // Unlike get_usable_height, the height limit here does not subtract the safety
                // padding, while the width limit does.
                double page_ht = doc_rect.Height - header_and_footer_height;
                double page_wd = doc_rect.Width - padding_for_img;
                double current_width;
                int numimg = 1;
                // Fit to width, then fall back to height. A 1200 by 600 chart on an 816 by 1056
                // page with 84 points of title blocks becomes 768 by floor(600 × 0.64) = 384,
                // which is below the 972 height limit, so that size stays.
                current_width = numimg * page_wd;
                wimage.Width = Math.Floor(current_width);
                wimage.Height = Math.Floor(img.Height * (current_width / img.Width));

                // When the width-fitted image is too tall, scale by height instead, keeping the
                // aspect ratio.
                if (wimage.Height > page_ht)
                {
                    double current_height = numimg * page_ht;
                    wimage.Height = Math.Floor(current_height);
                    wimage.Width = Math.Floor(img.Width * (current_height / img.Height));
                }

                // Uses the same bordered single-cell table as the CAD2D branch, but without filler
                // images; the container is not recorded, so RefreshImages does not update charts.
                Table tbl = new Table();
                tbl.Margin = new Thickness(0);
                tbl.CellSpacing = 0;
                tbl.Padding = new Thickness(0);
                tbl.Background = Brushes.White;
                tbl.Columns.Add(new TableColumn());
                tbl.RowGroups.Add(new TableRowGroup());
                tbl.BorderThickness = new Thickness(0.5);
                tbl.BorderBrush = Brushes.Black;
                tbl.RowGroups[0].Rows.Add(new TableRow());
                TableRow row = tbl.RowGroups[0].Rows[0];

                BlockUIContainer container = new BlockUIContainer(wimage);
                TableCell cell = new TableCell();
                cell.Blocks.Add(container);
                cell.BorderThickness = new Thickness(0.5);
                cell.BorderBrush = Brushes.Black;
                row.Cells.Add(cell);
                doc.Blocks.Add(tbl);
            }
            

            // The footer is added last so it follows the content, staying on the same page when
            // the content fits the height budget.
            AddTitleBlock(current_view, doc, footer_tblock);
        }

        /// <summary>
        /// Appends the title block to the given document in the layout chosen by its design type
        /// and returns the height it reserves. A design type matched by neither case adds nothing
        /// and returns 0. CreateDocument sums the return values into header_and_footer_height.
        /// </summary>
        public double AddTitleBlock(DocumentViewModel current_view,
            FlowDocument doc, TitleBlock tblock)
        {
            double tblHeight = 0;

            switch (tblock.design_type)
            {
                case TitleBlock.titleBlockDesign.kLORRAVIA:
                    tblHeight += CreateDetailedTitleBlock(current_view, doc, tblock);
                    break;
                case TitleBlock.titleBlockDesign.kSimple:
                    tblHeight += CreateSimpleTitleBlock(current_view, doc, tblock);
                    break;
            }
            return tblHeight;
        }

        /// <summary>
        /// Builds a one-row, two-column borderless table holding only the expanded custom text in
        /// its first cell. It returns 0 and adds nothing when the block is null, or when there is
        /// no custom text and the selected logo image is null. Otherwise it adds the table and
        /// returns the fixed height of 42.
        /// </summary>
        public double CreateCustomTitleBlock(DocumentViewModel current_view,
            FlowDocument doc, TitleBlock tblock)
        {
            if (tblock == null)
                return 0;

            System.Windows.Controls.Image testimg = _ws.TitleBlocks.GetTitleBlockImageAsControlImage(tblock.selected_image_index);


            // use_custom_text is nullable, so null counts as off; the logo image only decides
            // whether anything is added and is never placed in the table.
            if ((tblock.use_custom_text == false || tblock.use_custom_text == null || string.IsNullOrEmpty(tblock.custom_text_string))
                && testimg == null)
                return 0;

            int numcol = 2;
            int numrow = 1;
            double cellHeight = 12;
            // Fixed height estimate for one row: 40 × 1 + 1 × 2 = 42, returned whatever the text
            // length.
            double font_size = 40 * numrow + (double)(numrow * 2);

            double fontMarginLeft = 0;
            Thickness thicknessMarginPadding = new Thickness(2, 0, 0, 0);//used in rev table   
            Thickness fontThickness = new Thickness(0, 0, 0, 3);//used in title and author etc table 
            FontFamily font = new FontFamily(DEFAULT_TB_FONT);

            TableCell cell = null;
            Paragraph l1 = null;

            Table tblMain = new Table();
            tblMain.CellSpacing = 0;
            tblMain.Padding = new Thickness(0);
            tblMain.Background = Brushes.White;
            
            for (int ii = 0; ii < numcol; ii++)
            {
                tblMain.Columns.Add(new TableColumn());
            }
            tblMain.RowGroups.Add(new TableRowGroup());
            tblMain.BorderThickness = new Thickness(0);
            tblMain.BorderBrush = Brushes.White;
            for (int ii = 0; ii < numrow; ii++)
            {
                tblMain.RowGroups[0].Rows.Add(new TableRow());
            }

            int count = 0;

            //custom_text
            if (true == tblock.use_custom_text && !string.IsNullOrEmpty(tblock.custom_text_string))
            {
                cell = new TableCell();
                l1 = new Paragraph(new Run(auto_text?.ExpandAutoText(tblock.custom_text_string, null)));
                l1.FontFamily = font;
                l1.FontSize = cellHeight;
                l1.Margin = fontThickness;
                l1.FontStyle = FontStyles.Normal;
                l1.TextAlignment = TextAlignment.Left;
                cell.Blocks.Add(l1);
                cell.ColumnSpan = 1;
                cell.BorderThickness = new Thickness(fontMarginLeft);
                cell.BorderBrush = Brushes.White;
                tblMain.RowGroups[0].Rows[count].Cells.Add(cell);
            }

            count++;

            doc.Blocks.Add(tblMain);
            return font_size;
        }

        /// <summary>
        /// Text appended to the project title in the simple title block for CAD2D views; it returns
        /// an empty string here and is virtual so a subclass can supply it.
        /// </summary>
        public virtual string AddStageInfo(DocumentViewModel current_view)
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds a borderless one-row table with a centred title cell and, when custom text is
        /// enabled and non-empty, a left-aligned cell with the expanded text. It returns the fixed
        /// height of 42 (40 × 1 + 1 × 2) whatever the cells contain, or 0 with nothing added when
        /// the block is null.
        /// </summary>
        public double CreateSimpleTitleBlock(DocumentViewModel current_view, FlowDocument doc, TitleBlock tblock)
        {
            if (tblock == null)
                return 0;

            Project proj = current_view.Proj;

            int numcol = 2;
            int numrow = 1;
            double cellHeight = 12;
            double font_size = 40 * numrow + (double)(numrow * 2);

            double fontMarginLeft = 0;
            Thickness thicknessMarginPadding = new Thickness(2, 0, 0, 0);//used in rev table   
            Thickness fontThickness = new Thickness(0, 0, 0, 3);//used in title and author etc table 
            FontFamily font = new FontFamily(DEFAULT_TB_FONT);
            
            TableCell cell = null;
            Paragraph l1 = null;
            
            Table tblMain = new Table();
            tblMain.CellSpacing = 0;
            tblMain.Padding = new Thickness(0);
            tblMain.Background = Brushes.White;
            
            for (int ii = 0; ii < numcol; ii++)
            {
                tblMain.Columns.Add(new TableColumn());
            }
            tblMain.RowGroups.Add(new TableRowGroup());
            tblMain.BorderThickness = new Thickness(0);
            tblMain.BorderBrush = Brushes.White;
            for (int ii = 0; ii < numrow; ii++)
            {
                tblMain.RowGroups[0].Rows.Add(new TableRow());
            }

            int count = 0;

            //title

            string title_str = proj?.DescriptionSetting.project_title;
            // For CAD2D views the stage text is appended; string concatenation treats a null title
            // as empty, so a missing title yields just the stage text.
            if(current_view is CAD2DDocumentViewModel)
            {
                title_str += AddStageInfo(current_view);
            }

            cell = new TableCell();
            l1 = new Paragraph(new Run(title_str));
            l1.FontFamily = font;
            l1.FontSize = cellHeight;
            l1.Margin = fontThickness;
            l1.FontStyle = FontStyles.Normal;
            l1.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(l1);
            cell.ColumnSpan = 1;
            cell.BorderThickness = new Thickness(fontMarginLeft);
            cell.BorderBrush = Brushes.White;
            // The title cell is always added, so the row has one or two cells.
            tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            //custom_text
            if (true == tblock.use_custom_text && !string.IsNullOrEmpty(tblock.custom_text_string))
            {
                cell = new TableCell();
                l1 = new Paragraph(new Run(auto_text?.ExpandAutoText(tblock.custom_text_string, null)));
                l1.FontFamily = font;
                l1.FontSize = cellHeight;
                l1.Margin = fontThickness;
                l1.FontStyle = FontStyles.Normal;
                l1.TextAlignment = TextAlignment.Left;
                cell.Blocks.Add(l1);
                cell.ColumnSpan = 1;
                cell.BorderThickness = new Thickness(fontMarginLeft);
                cell.BorderBrush = Brushes.White;
                tblMain.RowGroups[0].Rows[count].Cells.Add(cell);
            }

            count++;

            doc.Blocks.Add(tblMain);
            return font_size;
        }

        /// <summary>
        /// Builds a bordered three-column, four-row grid: the logo cell fills column 0 across all
        /// rows, and the other two columns hold labelled fields. Those fields are the project
        /// title, then author and company, then date and file name, then custom text and analysis,
        /// each shown as a small italic label over a centred value. It returns 168 (40 × 4 + 4 ×
        /// 2), raised to the logo height plus margins when that is larger, or 0 with nothing added
        /// when the block is null. current_view may be null, in which case the project values are
        /// left empty.
        /// </summary>
        public double CreateDetailedTitleBlock(DocumentViewModel current_view, FlowDocument doc, TitleBlock tblock)
        {
            if (tblock == null)
                return 0;

            Project proj = current_view?.Proj;

            double font_size = 0;
            int numcol = 3;
            int numrow = 4;
            double cellHeight = 8;
            double fontTextHeight = 12;
            double fontStripThickness = 0.5;
            
            Thickness fontMargin = new Thickness(2, 0, 0, 0);
            Thickness fontThickness = new Thickness(0, 0, 0, 3);//used in title and author etc table 
            FontFamily font = new FontFamily(DEFAULT_TB_FONT);
            
            TableCell cell = null;
            Paragraph l1 = null;
            
            Table tblMain = new Table();
            tblMain.CellSpacing = 0;
            tblMain.Padding = new Thickness(0);
            tblMain.Background = Brushes.White;
            
            for (int ii = 0; ii < numcol; ii++)
            {
                tblMain.Columns.Add(new TableColumn());
            }
            tblMain.RowGroups.Add(new TableRowGroup());
            tblMain.BorderThickness = new Thickness(1);
            tblMain.BorderBrush = Brushes.Black;
            for (int ii = 0; ii < numrow; ii++)
            {
                tblMain.RowGroups[0].Rows.Add(new TableRow());
            }

            int count = 0;

            //TABLE PICTURE
            TableCell picture_cell = new TableCell();
            picture_cell.ColumnSpan = 1;
            // Because this cell spans every row, each later row holds only the two field cells
            // placed beside it.
            picture_cell.RowSpan = numrow;
            tblMain.RowGroups[0].Rows[count].Cells.Add(picture_cell);

            cell = new TableCell();
            l1 = new Paragraph(new Run("Project"));
            l1.FontFamily = font;
            l1.FontSize = cellHeight;
            l1.FontStyle = FontStyles.Italic;
            l1.TextAlignment = TextAlignment.Left;
            l1.Margin = fontMargin;
            l1.Foreground = Brushes.Black;
            cell.Blocks.Add(l1);

            l1 = new Paragraph(new Run(proj?.DescriptionSetting.project_title));
            l1.FontFamily = font;
            l1.FontSize = fontTextHeight;
            l1.Margin = fontThickness;
            l1.FontStyle = FontStyles.Normal;
            l1.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(l1);

            cell.ColumnSpan = 2;
            // The first row gets only a left border, below the table's own top edge; cells in
            // later rows also get a top border, which draws the lines between rows.
            cell.BorderThickness = new Thickness(fontStripThickness, 0, 0, 0);
            cell.BorderBrush = Brushes.Black;
            tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            count++;
            cell = new TableCell();
            l1 = new Paragraph(new Run("Author"));
            l1.FontFamily = font;
            l1.FontSize = cellHeight;
            l1.FontStyle = FontStyles.Italic;
            l1.TextAlignment = TextAlignment.Left;
            l1.Margin = fontMargin;
            l1.Foreground = Brushes.Black;
            cell.Blocks.Add(l1);

            l1 = new Paragraph(new Run(proj?.DescriptionSetting.author));
            l1.FontFamily = font;
            l1.FontSize = fontTextHeight;
            l1.Margin = fontThickness;
            l1.FontStyle = FontStyles.Normal;
            l1.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(l1);

            cell.ColumnSpan = 1;
            cell.BorderThickness = new Thickness(fontStripThickness, fontStripThickness, 0, 0);
            cell.BorderBrush = Brushes.Black;
            tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            cell = new TableCell();
            l1 = new Paragraph(new Run("Company"));
            l1.FontFamily = font;
            l1.FontSize = cellHeight;
            l1.FontStyle = FontStyles.Italic;
            l1.TextAlignment = TextAlignment.Left;
            l1.Margin = new Thickness(2, 0, 0, 0);
            l1.Foreground = Brushes.Black;
            cell.Blocks.Add(l1);

            l1 = new Paragraph(new Run(proj?.DescriptionSetting.company));
            l1.FontFamily = font;
            l1.FontSize = fontTextHeight;
            l1.Margin = fontThickness;
            l1.FontStyle = FontStyles.Normal;
            l1.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(l1);

            cell.ColumnSpan = 1;
            cell.BorderThickness = new Thickness(fontStripThickness, fontStripThickness, 0, 0);
            cell.BorderBrush = Brushes.Black;
            tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            count++;
            cell = new TableCell();
            l1 = new Paragraph(new Run("Date"));
            l1.FontFamily = font;
            l1.FontSize = cellHeight;
            l1.FontStyle = FontStyles.Italic;
            l1.TextAlignment = TextAlignment.Left;
            l1.Margin = fontMargin;
            l1.Foreground = Brushes.Black;
            cell.Blocks.Add(l1);

            // The save time is formatted as full month name, day, year and 12-hour time; with no
            // project the run text is null.
            l1 = new Paragraph(new Run(proj?.LastFileSaveTime.ToString("MMMM dd yyyy, hh:mm tt ")));
            l1.FontFamily = font;
            l1.FontSize = fontTextHeight;
            l1.Margin = fontThickness;
            l1.FontStyle = FontStyles.Normal;
            l1.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(l1);

            cell.ColumnSpan = 1;
            cell.BorderThickness = new Thickness(fontStripThickness, fontStripThickness, 0, 0);
            cell.BorderBrush = Brushes.Black;
            tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            cell = new TableCell();
            l1 = new Paragraph(new Run("File Name"));
            l1.FontFamily = font;
            l1.FontSize = cellHeight;
            l1.FontStyle = FontStyles.Italic;
            l1.TextAlignment = TextAlignment.Left;
            l1.Margin = new Thickness(2, 0, 0, 0);
            l1.Foreground = Brushes.Black;
            cell.Blocks.Add(l1);

            // A project that is new with no location gets a blank file name; otherwise only the
            // file name part of its location is shown.
            if(proj == null || proj.IsNewNoLocation)
            {
                l1 = new Paragraph(new Run(""));
            }
            else
            {
                l1 = new Paragraph(new Run(Path.GetFileName(proj.Location)));
            }
            l1.FontFamily = font;
            l1.FontSize = fontTextHeight;
            l1.Margin = fontThickness;
            l1.FontStyle = FontStyles.Normal;
            l1.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(l1);

            

            cell.ColumnSpan = 1;
            cell.BorderThickness = new Thickness(fontStripThickness, fontStripThickness, 0, 0);
            cell.BorderBrush = Brushes.Black;
            tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            count++;
            // Row 3 layout: custom text and a non-empty analysis share the row one column each;
            // custom text with an empty analysis spans both columns alone; without custom text the
            // analysis cell spans both columns, even when the analysis is empty.
            bool use_custom_text = false;
            //custom_text
            if (true == tblock.use_custom_text && !string.IsNullOrEmpty(tblock.custom_text_string))
            {
                use_custom_text = true;

                cell = new TableCell();
                l1 = new Paragraph(new Run(auto_text.ExpandAutoText(tblock.custom_text_string, null)));
                l1.FontFamily = font;
                l1.FontSize = fontTextHeight;
                l1.Margin = fontThickness;
                l1.FontStyle = FontStyles.Normal;
                l1.TextAlignment = TextAlignment.Center;
                cell.Blocks.Add(l1);

                cell.ColumnSpan = string.IsNullOrEmpty(proj?.DescriptionSetting.analysis) ? 2 : 1;
                cell.BorderThickness = new Thickness(fontStripThickness, fontStripThickness, 0, 0);
                cell.BorderBrush = Brushes.Black;
                tblMain.RowGroups[0].Rows[count].Cells.Add(cell);

            }
            if (use_custom_text == false || !string.IsNullOrEmpty(proj?.DescriptionSetting.analysis)) {
                cell = new TableCell();
                l1 = new Paragraph(new Run("Analysis"));
                l1.FontFamily = font;
                l1.FontSize = cellHeight;
                l1.FontStyle = FontStyles.Italic;
                l1.TextAlignment = TextAlignment.Left;
                l1.Margin = new Thickness(2, 0, 0, 0);
                l1.Foreground = Brushes.Black;
                cell.Blocks.Add(l1);

                l1 = new Paragraph(new Run(proj?.DescriptionSetting.analysis));
                l1.FontFamily = font;
                l1.FontSize = fontTextHeight;
                l1.Margin = fontThickness;
                l1.FontStyle = FontStyles.Normal;
                l1.TextAlignment = TextAlignment.Center;
                cell.Blocks.Add(l1);

                cell.ColumnSpan = use_custom_text ? 1 : 2;
                cell.BorderThickness = new Thickness(fontStripThickness, fontStripThickness, 0, 0);
                cell.BorderBrush = Brushes.Black;
                tblMain.RowGroups[0].Rows[count].Cells.Add(cell);
               
            }
            count++;
            int lastRow = count;

            count = 0;

            // Default reserved height for four rows: 40 × 4 + 4 × 2 = 168.
            font_size = 40 * numrow + (double)(numrow * 2);

            System.Windows.Controls.Image man_img = _ws.TitleBlocks.GetTitleBlockImageAsControlImage(tblock.selected_image_index);

            if(man_img != null)
            {
                // Logos taller than 168 are scaled down to 168, keeping their aspect ratio, and
                // shorter ones keep their natural size; a zero source height skips sizing, since
                // both branches divide by it or copy it.
                if (man_img.Source.Height != 0)
                {
                    if (font_size < man_img.Source.Height)
                    {
                        man_img.Height = font_size;
                        man_img.Width = man_img.Source.Width * (man_img.Height / man_img.Source.Height);
                    }
                    else
                    {
                        man_img.Height = man_img.Source.Height;
                        man_img.Width = man_img.Source.Width;

                    }
                }

                man_img.HorizontalAlignment = HorizontalAlignment.Center;
                man_img.VerticalAlignment = VerticalAlignment.Center;

                //append margin:
                double desiredWidthHeight = 10;
                // The vertical margin centres the logo in the reserved height and is never below
                // 10. A 100-high logo gives 0.5 × (168 − 100) − 9 = 25, while a 168-high logo
                // gives −9, which is raised to 10.
                double desiredHeightDistance = Math.Max(desiredWidthHeight, 0.5 * (font_size - man_img.Height) - 9);
                Thickness desiredMargin = new Thickness(desiredWidthHeight, desiredHeightDistance, desiredWidthHeight, desiredHeightDistance);

                BlockUIContainer container = new BlockUIContainer(man_img);
                container.Margin = desiredMargin;

                picture_cell.Blocks.Add(container);
                // Column 0 is sized to the logo width plus its two 10-point side margins.
                tblMain.Columns[0].Width = new GridLength(man_img.Width + 2 * desiredWidthHeight);
                // The logo with its margins can exceed 168: the 168-high logo gives 168 + 2 × 10 =
                // 188, which becomes the returned height, while the 100-high logo gives 150, so
                // 168 stays.
                double wd = man_img.Height + 2 * desiredHeightDistance;
                if (wd > font_size)
                {
                    font_size = wd;
                }
            }
            else
            {
                //print no pic available
                l1 = new Paragraph(new Run("Company logo"));
                // Without a logo, a placeholder label fills the picture cell and the reserved
                // height stays 168.
                l1.FontSize = cellHeight;
                l1.FontStyle = FontStyles.Italic;
                l1.TextAlignment = TextAlignment.Left;
                l1.Margin = new Thickness(2, 0, 0, 0);
                l1.Foreground = Brushes.Black;
                picture_cell.Blocks.Add(l1);
            }

            count = lastRow;

            doc.Blocks.Add(tblMain);

            return font_size;
        }
    }
}
