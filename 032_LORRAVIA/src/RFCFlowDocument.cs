/*
 * Abstract base for printable flow documents. Derived classes build the page content in
 * CreateDocument and supply stage text through AddStageInfo, while this class builds the title
 * blocks they can add. AddTitleBlock picks one of three builders by the block's design type. Each
 * builder appends a Table to the given FlowDocument and returns a height estimate of 42 units per
 * table row. The builders read the workspace _ws for title-block images, the active project and
 * the active view, so it must be set before a title block is built. Custom text is expanded
 * through auto_text.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class RFCFlowDocument
    {
        /// <summary>
        /// The built document. PreviewWindow shows and prints this instance after CreateDocument
        /// has run.
        /// </summary>
        public   FlowDocument doc;
        protected Workspace   _ws;
        protected Project     _proj;
        protected System.Drawing.Rectangle _document_rect;

        protected const double TABLE_BORDER_THICKNESS = 1;
        protected const double CELL_BORDER_THICKNESS = 1;

        /// <summary>
        /// Four quadrant positions, clockwise from top left. TOTAL_NUM_VIEWS equals 4, the count of
        /// the values before it.
        /// </summary>
        protected enum fourWayView
        {
            VIEW_LEFT_TOP,
            VIEW_RIGHT_TOP,
            VIEW_RIGHT_BOTTOM,
            VIEW_LEFT_BOTTOM,
            TOTAL_NUM_VIEWS
        };

        protected PrintAutoText auto_text;
        protected System.Windows.Media.Brush TABLE_BORDER_BRUSH = System.Windows.Media.Brushes.Black;
        protected System.Windows.Media.Brush CELL_BORDER_BRUSH = System.Windows.Media.Brushes.LightGray;

        /// <summary>
        /// Receives the content rectangle (page minus margins, origin 0,0) from
        /// PreviewWindow.CreatePreviewDocument and must leave the finished document in doc.
        /// </summary>
        public abstract void CreateDocument(System.Drawing.Rectangle doc_rect);
        /// <summary>
        /// Text appended to the project title in the simple title block while the active view is a
        /// CADDocumentViewModel.
        /// </summary>
        public abstract string AddStageInfo();
        /// <summary>
        /// Adds the block matching tblock.design_type and returns its height; any other design
        /// value adds nothing and returns 0. tblock is read here, so a null block throws before
        /// reaching the builders' own null checks.
        /// </summary>
        public double AddTitleBlock(FlowDocument doc, TitleBlock tblock) 
        {
            var height = 0.0;
            switch (tblock.design_type)
            {
                case TitleBlock.titleBlockDesign.DETAILED:
                    height += CreateDetailedTitleBlock(doc, tblock);
                    break;

                case TitleBlock.titleBlockDesign.SIMPLE:
                    height += CreateSimpleTitleBlock(doc, tblock);
                    break;
                case TitleBlock.titleBlockDesign.CUSTOM:
                    height += CreateCustomTitleBlock(doc, tblock);
                    break;
            }

            return height;
        }

        /// <summary>
        /// Builds a two-column, one-row table that holds only the expanded custom text, in its
        /// first cell.
        /// </summary>
        public double CreateCustomTitleBlock(FlowDocument doc, TitleBlock tblock)
        {
            if (tblock == null)
                return 0.0;

            var image = _ws.TitleBlocks.GetTitleBlockImageAsControlImage(tblock.selected_image_index);

            // Nothing is added and 0 is returned when custom text is off or empty and no image
            // exists for selected_image_index. The image only decides this; it is never placed in
            // this table.
            if (tblock.use_custom_text != true || string.IsNullOrEmpty(tblock.custom_text_string))
            {
                if (image == null)
                    return 0.0;
            }

            int columns = 2;
            int rows = 1;          //needed for stage info block
            var height = 0.0;

            double font_size = 12.0;
            double text_padding = 0.0;
            System.Windows.Thickness text_margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 3.0);
            System.Windows.Media.FontFamily font_family = new FontFamily("Tahoma");
            TableCell cell = null;

            // The table has no cell spacing or padding, a white background and a zero-width
            // border, so it prints without lines.
            var title_block_table = new System.Windows.Documents.Table();
            title_block_table.CellSpacing = 0;
            title_block_table.Padding = new System.Windows.Thickness(0.0);
            title_block_table.Background = System.Windows.Media.Brushes.White;

            for (int i = 0; i < columns; ++i)
            {
                title_block_table.Columns.Add(new System.Windows.Documents.TableColumn());
            }

            // A single row group holds every row, so cells are always reached as
            // RowGroups[0].Rows[n].
            title_block_table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());
            title_block_table.BorderThickness = new System.Windows.Thickness(0.0);
            title_block_table.BorderBrush = System.Windows.Media.Brushes.White;

            for (int i = 0; i < rows; ++i)
            {
                title_block_table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            }

            int num_rows = 0;

            // Estimated height is 40 plus 2 per row, so 42 here. It is returned even when the text
            // cell is skipped and the row stays empty.
            height += (double)(40 * rows) + (double)(2 * rows);

            if (tblock.use_custom_text == true && !string.IsNullOrEmpty(tblock.custom_text_string))
            {
                cell = new System.Windows.Documents.TableCell();
                // The null-conditional skips expansion when auto_text is null.
                var session_title = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(auto_text?.ExpandAutoText(tblock.custom_text_string)));
                session_title.FontFamily = font_family;
                session_title.FontSize = font_size;

                session_title.Margin = text_margin;
                session_title.FontStyle = System.Windows.FontStyles.Normal;
                session_title.TextAlignment = TextAlignment.Left;
                cell.Blocks.Add(session_title);
                cell.ColumnSpan = 1;
                cell.BorderThickness = new System.Windows.Thickness(text_padding);
                cell.BorderBrush = System.Windows.Media.Brushes.White;
                title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            }

            num_rows++; // should end up with num_rows = 1
                        //avoid stage info completely

            doc.Blocks.Add(title_block_table);

            return height;
        }

        /// <summary>
        /// Builds a two-column, one-row table. The first cell holds the active project's title,
        /// centered. The second holds the expanded custom text when it is on and non-empty. Returns
        /// 0 without adding anything for a null block, otherwise 42.
        /// </summary>
        public double CreateSimpleTitleBlock(FlowDocument doc, TitleBlock tblock)
        {
            if (tblock == null)
                return 0.0;

            // This is the workspace's active project rather than _proj. It is read below, so it
            // must be set.
            var proj = _ws.ActiveProject;

            int columns = 2;
            int rows = 1;          //needed for stage info block
            var height = 0.0;

            double font_size = 12.0;
            double text_padding = 0.0;
            System.Windows.Thickness text_border_thickness = new System.Windows.Thickness(2.0, 0.0, 0.0, 0.0);
            System.Windows.Thickness text_margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 3.0);
            System.Windows.Media.FontFamily font_family = new FontFamily("Tahoma");
            TableCell cell = null;
            Paragraph para = null;

            var title_block_table = new System.Windows.Documents.Table();
            title_block_table.CellSpacing = 0;
            title_block_table.Padding = new System.Windows.Thickness(0.0);
            title_block_table.Background = System.Windows.Media.Brushes.White;

            for (int i = 0; i < columns; ++i)
            {
                title_block_table.Columns.Add(new System.Windows.Documents.TableColumn());
            }

            title_block_table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());
            title_block_table.BorderThickness = new System.Windows.Thickness(0.0);
            title_block_table.BorderBrush = System.Windows.Media.Brushes.White;

            for (int i = 0; i < rows; ++i)
            {
                title_block_table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            }

            int num_rows = 0;

            height += (double)(40 * rows) + (double)(2 * rows);

            var proj_name = proj.DescriptionSetting.project_title;

            // Stage text is appended only while the active document view is a
            // CADDocumentViewModel; for other views the cell shows just the title.
            if (_ws.ActiveDocumentView is CADDocumentViewModel)
            {
                proj_name += AddStageInfo();
            }

            cell = new System.Windows.Documents.TableCell();
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(proj_name));
            para.FontFamily = font_family;
            para.FontSize = font_size;
            
            para.Margin = text_margin;
            para.FontStyle = System.Windows.FontStyles.Normal;
            para.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(para);
            cell.ColumnSpan = 1;
            cell.BorderThickness = new System.Windows.Thickness(text_padding);
            cell.BorderBrush = System.Windows.Media.Brushes.White;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);

            if (tblock.use_custom_text == true && !string.IsNullOrEmpty(tblock.custom_text_string))
            {
                cell = new System.Windows.Documents.TableCell();
                para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(auto_text?.ExpandAutoText(tblock.custom_text_string)));
                para.FontFamily = font_family;
                para.FontSize = font_size;
                
                para.Margin = text_margin;
                para.FontStyle = System.Windows.FontStyles.Normal;
                para.TextAlignment = TextAlignment.Left;
                cell.Blocks.Add(para);
                cell.ColumnSpan = 1;
                cell.BorderThickness = new System.Windows.Thickness(text_padding);
                cell.BorderBrush = System.Windows.Media.Brushes.White;
                title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            }

            num_rows++; // should end up with num_rows = 1
                        //avoid stage info completely

            doc.Blocks.Add(title_block_table);

            return height;
        }

        /// <summary>
        /// Builds a bordered table with three columns and four rows. Column 0 is one cell spanning
        /// all four rows, holding the image or a placeholder label. The other two columns hold
        /// label/value pairs in this order: Project across both columns, then Author and Company,
        /// then Date and File Name, then custom text and/or Analysis. Returns 0 for a null block,
        /// otherwise at least 168.
        /// </summary>
        public double CreateDetailedTitleBlock(FlowDocument doc, TitleBlock tblock)
        {
            if (tblock == null)
                return 0.0;

            var proj = _ws.ActiveProject;

            double height = 0.0;

            int columns = 3;
            int rows = 4;          //needed for stage info block

            double font_size = 8.0;
            double font_size_title = 12.0;
            double text_padding = 0.5;
            System.Windows.Thickness text_border_thickness = new System.Windows.Thickness(2.0, 0.0, 0.0, 0.0);
            System.Windows.Thickness text_margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 3.0);
            System.Windows.Media.FontFamily font_family = new FontFamily("Tahoma");
            TableCell cell = null;
            Paragraph para = null;

            var title_block_table = new System.Windows.Documents.Table();
            title_block_table.CellSpacing = 0;
            title_block_table.Padding = new System.Windows.Thickness(0.0);
            title_block_table.Background = System.Windows.Media.Brushes.White;

            for (int i = 0; i < columns; ++i)
            {
                title_block_table.Columns.Add(new System.Windows.Documents.TableColumn());
            }

            title_block_table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());
            // This table, unlike the other two builders' tables, has a 1-unit black outer border.
            // Its cells draw half-unit inner lines.
            title_block_table.BorderThickness = new System.Windows.Thickness(1);
            title_block_table.BorderBrush = System.Windows.Media.Brushes.Black;
            
            for (int i = 0; i < rows; ++i)
            {
                title_block_table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            }

            int num_rows = 0;

            // Added first so it takes column 0 in every row it spans. Its content is filled in
            // after the text cells, once the image is known.
            var image_cell = new System.Windows.Documents.TableCell();
            image_cell.ColumnSpan = 1;
            image_cell.RowSpan = rows;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(image_cell);

            cell = new System.Windows.Documents.TableCell();
            // Each cell pairs a small italic label paragraph with a larger, centered value
            // paragraph. This row's value spans columns 1 and 2.
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Project"));
            para.FontFamily = font_family;
            para.FontSize = font_size;
            para.FontStyle = System.Windows.FontStyles.Italic;
            para.TextAlignment = TextAlignment.Left;
            para.Margin = text_border_thickness;
            para.Foreground = System.Windows.Media.Brushes.Black;
            cell.Blocks.Add(para);

            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(proj.DescriptionSetting.project_title));
            para.FontFamily = font_family;
            para.FontSize = font_size_title;
            
            para.Margin = text_margin;
            para.FontStyle = System.Windows.FontStyles.Normal;
            para.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(para);
            cell.ColumnSpan = 2;
            // Only a left edge is drawn here, separating the cell from the image column. The cells
            // in lower rows also draw a top edge.
            cell.BorderThickness = new System.Windows.Thickness(text_padding, 0.0, 0.0, 0.0);
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            num_rows++;

            cell = new System.Windows.Documents.TableCell();
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Author"));
            para.FontFamily = font_family;
            para.FontSize = font_size;
            para.FontStyle = System.Windows.FontStyles.Italic;
            para.TextAlignment = TextAlignment.Left;
            para.Margin = text_border_thickness;
            para.Foreground = System.Windows.Media.Brushes.Black;
            cell.Blocks.Add(para);

            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(proj.DescriptionSetting.author));
            para.FontFamily = font_family;
            para.FontSize = font_size_title;

            para.Margin = text_margin;
            para.FontStyle = System.Windows.FontStyles.Normal;
            para.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(para);
            cell.ColumnSpan = 1;
            cell.BorderThickness = new System.Windows.Thickness(text_padding, text_padding, 0.0, 0.0);
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);

            cell = new System.Windows.Documents.TableCell();
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Company"));
            para.FontFamily = font_family;
            para.FontSize = font_size;
            para.FontStyle = System.Windows.FontStyles.Italic;
            para.TextAlignment = TextAlignment.Left;
            para.Margin = new System.Windows.Thickness(2.0, 0.0, 0.0, 0.0);
            para.Foreground = System.Windows.Media.Brushes.Black;
            cell.Blocks.Add(para);

            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(proj.DescriptionSetting.company));
            para.FontFamily = font_family;
            para.FontSize = font_size_title;

            para.Margin = text_margin;
            para.FontStyle = System.Windows.FontStyles.Normal;
            para.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(para);
            cell.ColumnSpan = 1;
            cell.BorderThickness = new System.Windows.Thickness(text_padding, text_padding, 0.0, 0.0);
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            num_rows++;

            cell = new System.Windows.Documents.TableCell();
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Date"));
            para.FontFamily = font_family;
            para.FontSize = font_size;
            para.FontStyle = System.Windows.FontStyles.Italic;
            para.TextAlignment = TextAlignment.Left;
            para.Margin = text_border_thickness;
            para.Foreground = System.Windows.Media.Brushes.Black;
            cell.Blocks.Add(para);

            var analysis_time = proj.LastFileSaveTime;

            // Shows the project's last save time as full month name, two-digit day, year and a
            // 12-hour clock with AM/PM designator, followed by a trailing space.
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(analysis_time.ToString("MMMM dd yyyy, hh:mm tt ")));
            para.FontFamily = font_family;
            para.FontSize = font_size_title;

            para.Margin = text_margin;
            para.FontStyle = System.Windows.FontStyles.Normal;
            para.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(para);
            cell.ColumnSpan = 1;
            cell.BorderThickness = new System.Windows.Thickness(text_padding, text_padding, 0.0, 0.0);
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);

            cell = new System.Windows.Documents.TableCell();
            para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("File Name"));
            para.FontFamily = font_family;
            para.FontSize = font_size;
            para.FontStyle = System.Windows.FontStyles.Italic;
            para.TextAlignment = TextAlignment.Left;
            para.Margin = new System.Windows.Thickness(2.0, 0.0, 0.0, 0.0);
            para.Foreground = System.Windows.Media.Brushes.Black;
            cell.Blocks.Add(para);

            // A new project without a location shows an empty file name. Otherwise only the
            // file-name part of Location is shown, without folders.
            if (proj.IsNewNoLocation)
                para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(""));
            else
                para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(Alphaleonis.Win32.Filesystem.Path.GetFileName(proj.Location)));
            para.FontFamily = font_family;
            para.FontSize = font_size_title;
            
            para.Margin = text_margin;
            para.FontStyle = System.Windows.FontStyles.Normal;
            para.TextAlignment = TextAlignment.Center;
            cell.Blocks.Add(para);
            cell.ColumnSpan = 1;
            cell.BorderThickness = new System.Windows.Thickness(text_padding, text_padding, 0.0, 0.0);
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            num_rows++;

            // True when the last row holds custom text. It decides whether the Analysis cell is
            // added and how the cells share columns 1 and 2.
            var use_company_logo_for_image = false;
            if (tblock.use_custom_text == true && !string.IsNullOrEmpty(tblock.custom_text_string))
            {
                use_company_logo_for_image = true;
                cell = new System.Windows.Documents.TableCell();
                // This call has no null-conditional, so auto_text must be set whenever custom text
                // is used.
                para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(auto_text.ExpandAutoText(tblock.custom_text_string)));
                para.FontFamily = font_family;
                para.FontSize = font_size_title;
                
                para.Margin = text_margin;
                para.FontStyle = System.Windows.FontStyles.Normal;
                para.TextAlignment = TextAlignment.Center;
                cell.Blocks.Add(para);
                // Custom text spans both value columns when Analysis is empty, because no Analysis
                // cell follows in that case.
                cell.ColumnSpan = string.IsNullOrEmpty(proj.DescriptionSetting.analysis) ? 2 : 1;
                cell.BorderThickness = new System.Windows.Thickness(text_padding, text_padding, 0.0, 0.0);
                cell.BorderBrush = System.Windows.Media.Brushes.Black;
                title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            }

            // Analysis is shown in two cases. With no custom text it spans both columns, even when
            // empty. When it has a value, it shares the row with the custom text.
            if (!use_company_logo_for_image || !string.IsNullOrEmpty(proj.DescriptionSetting.analysis))
            {
                cell = new System.Windows.Documents.TableCell();
                para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Analysis"));
                para.FontFamily = font_family;
                para.FontSize = font_size;
                para.FontStyle = System.Windows.FontStyles.Italic;
                para.TextAlignment = TextAlignment.Left;
                para.Margin = text_border_thickness;
                para.Foreground = System.Windows.Media.Brushes.Black;
                cell.Blocks.Add(para);

                para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(proj.DescriptionSetting.analysis));
                para.FontFamily = font_family;
                para.FontSize = font_size_title;
                
                para.Margin = text_margin;
                para.FontStyle = System.Windows.FontStyles.Normal;
                para.TextAlignment = TextAlignment.Center;
                cell.Blocks.Add(para);
                cell.ColumnSpan = use_company_logo_for_image ? 1 : 2;
                cell.BorderThickness = new System.Windows.Thickness(text_padding, text_padding, 0.0, 0.0);
                cell.BorderBrush = System.Windows.Media.Brushes.Black;
                title_block_table.RowGroups[0].Rows[num_rows].Cells.Add(cell);
            }

            num_rows++;

            // The row counter is saved and reset around the image section and restored afterwards,
            // so it ends at 4.
            int temp_num_rows = num_rows;

            num_rows = 0;

            // Four rows at 40 + 2 each give 168, the base against which the image margins are
            // centered.
            height += (double)(40 * rows) + (double)(2 * rows);

            var image = _ws.TitleBlocks.GetTitleBlockImageAsControlImage(tblock.selected_image_index);

            #region Block UI & image stuff
            System.Windows.Documents.BlockUIContainer block_ui_container = null;

            
            // With no image for selected_image_index, the spanning cell shows an italic
            // placeholder label instead.
            if (image == null)                                                                            //for custom logo
            {
                var project_title = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Company logo"));
                project_title.FontSize = font_size;

                project_title.FontStyle = System.Windows.FontStyles.Italic;
                project_title.TextAlignment = TextAlignment.Left;
                project_title.Margin = text_border_thickness;
                project_title.Foreground = System.Windows.Media.Brushes.Black;
                image_cell.Blocks.Add(project_title);
            }
            else
            {
                // A zero source height skips sizing, so there is no division by it. Taller images
                // are scaled to 100 high keeping their aspect ratio, so 400 x 200 becomes 200 x
                // 100. Smaller images keep their natural size.
                if (image.Source.Height != 0.0)
                {
                    if (100.0 < image.Source.Height)
                    {
                        image.Height = 100.0;
                        image.Width = image.Source.Width * (image.Height / image.Source.Height);
                    }
                    else
                    {
                        image.Height = image.Source.Height;
                        image.Width = image.Source.Width;
                    }
                }

                image.HorizontalAlignment = HorizontalAlignment.Center;
                image.VerticalAlignment = VerticalAlignment.Center;

                double image_margin_LR = 10.0;
                // The vertical margin centers the image in the 168 estimate minus one label line
                // (font 8 + 1), and is never below 10. For example, a 100-high image gets max(10,
                // 34 - 9) = 25.
                double image_margin_TB = Math.Max(image_margin_LR, 0.5 * (height - image.Height) - (font_size + 1.0));
                Thickness image_pos = new Thickness(image_margin_LR, image_margin_TB, image_margin_LR, image_margin_TB);

                // A TableCell holds only blocks, so the image control is wrapped in a
                // BlockUIContainer carrying the margins.
                block_ui_container = new System.Windows.Documents.BlockUIContainer(image);
                block_ui_container.Margin = image_pos;
                image_cell.Blocks.Add(block_ui_container);
                // Column 0 is fixed to the image width plus both side margins, 200 + 20 = 220 in
                // the example; the other two columns share the rest.
                title_block_table.Columns[0].Width = new System.Windows.GridLength(image.Width + (2.0 * image_margin_LR));
                // The height grows only if the padded image exceeds 168. For any image sized by
                // the branch above, the padded height is h + 2 * (75 - h/2) = 150, so 168 is kept.
                var hgt_cand = image.Height + (2.0 * image_margin_TB);
                if (hgt_cand > height)
                {
                    height = hgt_cand;
                }
            }

            num_rows = temp_num_rows;
            #endregion
            
            doc.Blocks.Add(title_block_table);
            
            return height;
        }
    }
}
