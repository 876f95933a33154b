/*
 * Holds a fixed rows-by-columns grid of cells, each set as a text label or a coloured box, and
 * renders the whole grid to one bitmap. drawGrid measures each row by its tallest cell and each
 * column by its widest cell. It then draws every cell at that size, places each cell canvas at
 * running x/y offsets on one canvas, and has CanvasImages convert that canvas. The grid's shape is
 * set by the constructor and never changes, so cells are replaced in place.
 */
using DevExpress.Xpf.Charts;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// A class for creating a table of coloured cells for rendering legends etc in 3D viewer.
    /// </summary>
    public class InfoTable
    {
        /// <summary>
        /// Row-major: the outer index is the row and the inner index is the column. The constructor
        /// fills every slot with a default cell, so any in-range cell can be drawn or replaced.
        /// </summary>
        protected  List<List<InfoTableCell>> _infoGrid;
        protected int _num_rows;
        protected int _num_cols;

        public InfoTable(int rows, int cols)
        {
            _num_rows = rows;
            _num_cols = cols;

            // Capacities are only hints; the loops add the cells. With zero rows, drawGrid later
            // produces a canvas of width 0 and height 1.
            _infoGrid = new List<List<InfoTableCell>>(_num_rows);
            for (int i = 0; i < _num_rows; i++)
            {
                _infoGrid.Add(new List<InfoTableCell>(_num_cols));
                for (int j = 0; j < _num_cols; j++)
                {
                    _infoGrid[i].Add(new InfoTableCell());
                }
            }
        }

        /// <summary>
        /// Set a string text table cell for the specified row and column.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="draw_param"></param>
        public void setLabel(string str, int row, int col, InfoTableCellDrawParam draw_param)
        {
            // Replaces the whole cell. A row or col outside the constructor's ranges makes the
            // List indexer throw ArgumentOutOfRangeException.
            _infoGrid[row][col] = new InfoTableCell(str, draw_param);
        }

        /// <summary>
        /// Set a coloured box table cell for the specified row and column.
        /// </summary>
        /// <param name="boxColour"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="draw_param"></param>
        public void setColourBox(System.Windows.Media.SolidColorBrush boxColour, int row, int col, InfoTableCellDrawParam draw_param)
        {
            _infoGrid[row][col] = new InfoTableCell(boxColour, draw_param);
        }

        /// <summary>
        /// Converts grid table to bitmap.
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap drawGrid()
        {
            var canvasImages = new CanvasImages(Brushes.AliceBlue, Brushes.AliceBlue);

            Canvas mainCanvas = new Canvas();

            double hTotal = 0;

            double x = 0;
            double y = 0;

            double wMax = 0;

            var grid = InfoGrid;
            for (int rowIndex = 0; rowIndex < grid.Count; rowIndex++)
            {
                x = 0;
                double row_height = getAutoRowHeight(rowIndex);

                for (int colIndex = 0; colIndex < grid[rowIndex].Count; colIndex++)
                {
                    // The column width is measured again for every row, and each measurement draws
                    // every cell in that column. Drawing therefore grows with rows × rows × cols.
                    double col_width = getAutoColWidth(colIndex);
                    grid[rowIndex][colIndex].drawCell(out Canvas c, col_width, row_height);
                    Canvas.SetLeft(c, x);
                    Canvas.SetTop(c, y);
                    mainCanvas.Children.Add(c);
                    x += col_width;
                }

                y += row_height;
                // Adds one extra unit to the width. For example, columns 40 and 60 wide give a
                // canvas width of 101.
                wMax = System.Math.Max(x + 1,wMax);
            }

            // The same one-unit margin applies to the height. For example, rows 20 and 30 high
            // give 51.
            hTotal = y + 1;

            mainCanvas.Width = wMax;
            mainCanvas.Height = hTotal;

            return (System.Drawing.Bitmap)canvasImages.convert(mainCanvas);
        }

        public double getAutoRowHeight(int row)
        {
            var row_grid = InfoGrid[row];
            double height = 0;

            foreach (InfoTableCell cell in row_grid)
            {
                // Measures a cell by drawing it with -1 for both sizes and reading back the canvas
                // Height. The canvas is then discarded.
                cell.drawCell(out Canvas c, -1, -1);
                double h = c.Height;
                height = System.Math.Max(height, h);
            }

            return height;
        }

        public double getAutoColWidth(int col)
        {
            List<List<InfoTableCell>> grid = InfoGrid;
            double width = 0;

            foreach (var row in grid)
            {
                // Every row has _num_cols cells, so col must be below Cols or this index throws.
                row[col].drawCell(out Canvas c, -1, -1);
                double w = c.Width;
                width = System.Math.Max(width, w);
            }

            return width;
        }

        public List<List<InfoTableCell>> InfoGrid { get { return _infoGrid; } }
        public int Rows { get { return _num_rows; } }
        public int Cols { get { return _num_cols; } }
    }
}
