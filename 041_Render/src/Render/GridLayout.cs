/*
 * Keeps a rows-by-columns grid that places item ids into cells, optionally spanning several cells.
 * Row and column borders are stored as fractional divider positions from 0 to 1. get_rect turns an
 * item's cell and spans into a normalized rectangle. Each divider set is kept in three copies: the
 * live one, an "original" snapshot and a "cached" snapshot, which the cache/restore methods copy
 * between. Every mutating method raises Changed so listeners can re-lay out. serialize and
 * deserialize write and read the whole state in one fixed field order.
 */
namespace Render
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LORRAVIA;
    using LORRAVIA.ObjectExtension;
       
    /// <summary>
    /// The size comes from two places: row_count and column_count are derived from the divider
    /// arrays, while _items has its own dimensions. Methods that resize the grid update the
    /// dividers before rebuilding _items.
    /// </summary>
    public class GridLayout
    {
        /// <summary>
        /// A null id marks an empty cell; a default Cell has a null id and zero spans. When an item
        /// is set, the spans count the rows and columns it covers, starting at this anchor cell.
        /// </summary>
        private struct Cell
        {
            public int? id;
            public int span_w;
            public int span_h;
        }

        /// <summary>
        /// Indexed [row, column]; only anchor cells hold ids, so cells covered by another cell's
        /// span are left as they were.
        /// </summary>
        private Cell[,] _items; 

        /// <summary>
        /// Column borders as fractions of the width, column_count - 1 of them. Entry i is the right
        /// edge of column i. _move_divider keeps the entries in ascending order.
        /// </summary>
        private double[] _dividers_v;

        private double[] _dividers_h;

        /// <summary>
        /// Snapshot taken at construction, on deserialize and when a divider is added;
        /// restore_original_divider_ratios returns to it.
        /// </summary>
        private double[] _original_dividers_v;

        private double[] _original_dividers_h;

        /// <summary>
        /// Stays null until cache_current_divider_ratios runs or a divider is added. serialize
        /// writes a flag for the null case.
        /// </summary>
        private double[] _cached_dividers_v;

        private double[] _cached_dividers_h;


        /// <summary>
        /// A 1x1 layout whose only cell holds item id 0.
        /// </summary>
        public static GridLayout One()
        {
            GridLayout layout = new GridLayout(1, 1);
            layout.set_item(0, 0, 0);
            return layout;
        }
        public event EventHandler Changed;

        /// <summary>
        /// Follows the divider array, so it changes as soon as dividers_h is reassigned.
        /// </summary>
        public int row_count { get =>  _dividers_h.Length + 1; }

        public int column_count { get => _dividers_v.Length + 1; }
        public double[] dividers_v
        {
            get { return _dividers_v.Copy<double[]>(); }
            set { 
                // Stores the caller's array reference itself, so later writes to that array by the
                // caller reach the layout.
                _dividers_v = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public double[] dividers_h
        {
            get { return _dividers_h.Copy<double[]>(); }
            set { 
                _dividers_h = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public GridLayout(int row_count, int column_count)
        {
            // Counts below 1 are raised to 1: (0, 3) gives one row, three columns, no horizontal
            // dividers and vertical dividers at 1/3 and 2/3. All cells start empty.
            row_count = Math.Max(1, row_count);
            column_count = Math.Max(1, column_count);
            this._items = new Cell[row_count, column_count];
            
            this._dividers_v = new double[column_count - 1];

            this._dividers_h = new double[row_count - 1];

            set_default_dividers();

            // The cached snapshot is left null here; only the original one is filled.
            cache_original_divider_ratios();
        }

        public void cache_original_divider_ratios()
        {
            cache_divider_ratios(ref _original_dividers_h, ref _original_dividers_v);
        }

        public void restore_original_divider_ratios()
        {
            // The cached snapshot is also set to the restored values, so a later
            // restore_divider_ratios_from_cached gives the same layout.
            restore_divider_ratios(_original_dividers_h, _original_dividers_v);
            cache_current_divider_ratios();
        }

        /// <summary>
        /// Returns null when an array is missing or a divider count differs from the snapshot.
        /// Otherwise it returns true if any divider differs from the original by exact double
        /// comparison.
        /// </summary>
        public bool? isCurrentDividerDifferentFromOriginal()
        {
            if(_original_dividers_v == null || _original_dividers_v == null ||
                _dividers_v == null || dividers_h == null)
                return null;
            if(_dividers_v.Length != _original_dividers_v.Length ||
                _dividers_h.Length != _original_dividers_h.Length)
                return null;
            bool isSame = true;
            for (int i = 0; i < _original_dividers_v.Length; i++)
            {
                isSame &= _dividers_v[i] == _original_dividers_v[i];
            }
            for (int i = 0; i < _original_dividers_h.Length; i++)
            {
                isSame &= _dividers_h[i] == _original_dividers_h[i];
            }
            return !isSame;
        }

        public void cache_current_divider_ratios()
        {
            cache_divider_ratios(ref _cached_dividers_h, ref _cached_dividers_v);
        }

        public void restore_divider_ratios_from_cached()
        {
            restore_divider_ratios(_cached_dividers_h, _cached_dividers_v);
        }

        /// <summary>
        /// Clones the arrays, so later in-place moves of the live dividers do not change the
        /// snapshot.
        /// </summary>
        protected void cache_divider_ratios(ref double[] h_input_divider, ref double[] v_input_divider)
        {
            h_input_divider = (double[])this._dividers_h.Clone();
            v_input_divider = (double[])this._dividers_v.Clone();
        }

        protected void restore_divider_ratios(double[] h_input_divider, double[] v_input_divider)
        {
            // With no snapshot the live dividers are reset to even spacing in place, keeping their
            // current lengths.
            if(h_input_divider == null || v_input_divider == null)
            {
                set_default_dividers();
                return;
            }
            // Cloned again, so the snapshot survives later edits and can be restored repeatedly.
            this._dividers_h = (double[])h_input_divider.Clone();
            this._dividers_v = (double[])v_input_divider.Clone();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the ids are exchanged; each position keeps its own spans. An item that spanned two
        /// columns therefore gets the other item's shape. If either id is absent, nothing changes
        /// and no event is raised.
        /// </summary>
        public void swap_cells(int id1, int id2)
        {
            if (!_find_item(id1, out Cell c1, out int row_1, out int col_1))
                return;
            if(!_find_item(id2, out Cell c2, out int row_2, out int col_2))
                return;

            this._items[row_1, col_1] = new Cell()
            {
                id = id2,
                span_h = c1.span_h,
                span_w = c1.span_w
            };
            this._items[row_2, col_2] = new Cell()
            {
                id = id1,
                span_h = c2.span_h,
                span_w = c2.span_w
            };

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collects the ids of non-empty cells with duplicates removed; the order of the returned
        /// array is not defined.
        /// </summary>
        public int[] get_all_unique_items()
        {
            HashSet<int> ids = new HashSet<int>();
            
            for (int row = 0; row < _items.GetLength(0); row++)
            {
                for (int col = 0; col < _items.GetLength(1); col++)
                {
                    if(_items[row, col].id is int id)
                        ids.Add(id);
                }
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Writes evenly spaced borders into the existing arrays, with the divisor taken from
        /// _items. For 4 columns the vertical dividers become 0.25, 0.5 and 0.75. Changed is raised
        /// even when both arrays are empty.
        /// </summary>
        public void set_default_dividers()
        {
            if(_dividers_v.Length != 0)
            {
                int cols = _items.GetLength(1);
                _dividers_v[0] = ((double)1 / (double)cols);

                for (int i = 1; i < _dividers_v.Length; i++)
                {
                    _dividers_v[i] = _dividers_v[i - 1] + ((double)1 / (double)cols);
                }
            }
            if(_dividers_h.Length != 0)
            {
                int rows = _items.GetLength(0);
                _dividers_h[0] = ((double)1 / (double)_items.GetLength(0));
                for (int i = 1; i < _dividers_h.Length; i++)
                {
                    _dividers_h[i] = _dividers_h[i - 1] + ((double)1 / (double)rows);
                }
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns (0, 0, 0, 0) when the id is not in the grid.
        /// </summary>
        public (double x, double y, double w, double h) get_rect(int item_id)
        {
            if (!_find_item(item_id, out Cell cell, out int row, out int column))
                return (0, 0, 0, 0);            

            return _get_rect(cell, row, column);
        }

        /// <summary>
        /// Returns all -1 when the id is not in the grid; the spans come back as rowspan = span_h
        /// and columnspan = span_w.
        /// </summary>
        public (int row, int column, int rowspan, int columnspan) get_cell(int item_id)
        {
            if (!_find_item(item_id, out Cell cell, out int row, out int column))
                return (-1, -1, -1, -1);
            return (row, column, cell.span_h, cell.span_w);
        }

        /// <summary>
        /// Field order: horizontal count and values, vertical count and values, then for each
        /// cached array a null flag, a count (0 when null) and the values, then rows, columns and
        /// every cell in row-major order as empty flag, id (0 when empty), span_h, span_w. The
        /// original snapshots are not written.
        /// </summary>
        public byte[] serialize()
        {
            LORRAVIA.IO.BitBuilder bb = new LORRAVIA.IO.BitBuilder();

            bb.add_int(_dividers_h.Length);
            foreach (double divider in _dividers_h)
            {
                bb.add_double(divider);
            }

            bb.add_int(_dividers_v.Length);
            foreach (double divider in _dividers_v)
            {
                bb.add_double(divider);
            }

            bb.add_bool(_cached_dividers_h == null);
            bb.add_int(_cached_dividers_h?.Length ?? 0);
            foreach (double divider in _cached_dividers_h ?? Array.Empty<double>())
            {
                bb.add_double(divider);
            }

            bb.add_bool(_cached_dividers_v == null);
            bb.add_int(_cached_dividers_v?.Length ?? 0);
            foreach (double divider in _cached_dividers_v ?? Array.Empty<double>())
            {
                bb.add_double(divider);
            }

            bb.add_int(_items.GetLength(0));
            bb.add_int(_items.GetLength(1));
            for (int row = 0; row < _items.GetLength(0); row++)
            {
                for (int col = 0; col < _items.GetLength(1); col++)
                {
                    Cell cell = _items[row, col];
                    bb.add_bool(!cell.id.HasValue);
                    bb.add_int(cell.id ?? 0);
                    bb.add_int(cell.span_h);
                    bb.add_int(cell.span_w);
                }
            }

            return bb.flush();
        }

        /// <summary>
        /// Reads the fields in exactly the order serialize writes them and replaces all state. When
        /// a null flag is set, the cached array is read with its count and then dropped to null.
        /// </summary>
        public void deserialize(byte[] bytes)
        {
            LORRAVIA.IO.BitReader br = new LORRAVIA.IO.BitReader(bytes);
            int h_count = br.get_int();
            _dividers_h = new double[h_count];
            for (int i = 0; i < h_count; i++)
            {
                _dividers_h[i] = br.get_double();
            }
            int v_count = br.get_int();
            _dividers_v= new double[v_count];
            for (int i = 0; i < v_count; i++)
            {
                _dividers_v[i] = br.get_double();
            }
            bool isEmpty = br.get_bool();
            int count_h_cached = br.get_int();
            _cached_dividers_h = new double[count_h_cached];
            for (int i = 0; i < count_h_cached; i++)
            {
                _cached_dividers_h[i] = br.get_double();
            }
            if(isEmpty)
                _cached_dividers_h = null;
            bool isEmptyV = br.get_bool();
            int count_v_cached = br.get_int();
            _cached_dividers_v = new double[count_v_cached];
            for (int i = 0; i < count_v_cached; i++)
            {
                _cached_dividers_v[i] = br.get_double();
            }
            if (isEmptyV)
                _cached_dividers_v = null;
            int rows = br.get_int();
            int cols = br.get_int();
            this._items = new Cell[rows, cols];

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    bool isEmptyX = br.get_bool();
                    int id = br.get_int();
                    int spanH = br.get_int();
                    int spanW = br.get_int();
                    // The id and spans are always read to keep the stream aligned, but they are
                    // stored only for non-empty cells. Empty cells stay default, with zero spans.
                    if (!isEmptyX)
                        _items[row, col] = new Cell()
                        {
                            id = id,
                            span_h = spanH,
                            span_w = spanW
                        };
                }
            }

            // The loaded live dividers become the new original snapshot, because none is stored in
            // the data.
            cache_original_divider_ratios();

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The left or top edge is the divider before the anchor cell, or 0 at the first row or
        /// column. The far edge is the divider after the last spanned cell, or 1 past the last
        /// divider. Example: _dividers_v = [0.25, 0.5, 0.75], column 1, span_w 2 gives x = 0.25 and
        /// colE = 2, so w = 0.75 and the width is 0.5.
        /// </summary>
        private (double x, double y, double w, double h) _get_rect(Cell cell, int row, int column)
        {
            double x = 0;
            double y = 0;
            if(row > 0)
                y += _dividers_h[row - 1];
            if (column > 0)
                x += _dividers_v[column - 1];

            double w = 1;
            double h = 1;
            int rowE = row + (cell.span_h - 1);
            if (rowE < _dividers_h.Length)
                h = _dividers_h[rowE];

            int colE = column + (cell.span_w - 1);
            if (colE < _dividers_v.Length)
                w = _dividers_v[colE];

            return (x, y, w - x, h - y);
        }

        /// <summary>
        /// Scans in row-major order and stops at the first cell whose id equals item_id; a null id
        /// never matches. On failure it returns false with row and column set to -1.
        /// </summary>
        private bool _find_item(int item_id, out Cell cell, out int row, out int column)
        {
            row = -1;
            column = -1;
            cell = default;
            for (int i = 0; i < _items.GetLength(0); i++)
            {
                for (int j = 0; j < _items.GetLength(1); j++)
                {
                    cell = _items[i, j];
                    if (_items[i, j].id == item_id)
                    {
                        row = i;
                        column = j;
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Returns divider indices bordering the item, with -1 where the border is the grid edge.
        /// Item1 is the horizontal divider before the anchor row (row - 1). Item3 is the horizontal
        /// divider after the last spanned row. Item4 is the vertical divider before the anchor
        /// column. Item2 is the vertical divider after the last spanned column.
        /// </summary>
        public (int v_left, int v_right, int h_down, int h_up) get_dividers_for_id(int i)
        {
            if (!_find_item(i, out Cell cell, out int row, out int column))
                return (-1, -1, -1, -1);

            (int, int, int, int) dividers = (-1, -1, -1, -1);

            if (row > 0)
                dividers.Item1 = row - 1;

            int rowE = row + (cell.span_h - 1);
            if (rowE < _dividers_h.Length)
                dividers.Item3 = rowE;

            if (column > 0)
                dividers.Item4 = column - 1;

            int colE = column + (cell.span_w - 1);
            if (colE < _dividers_v.Length)
                dividers.Item2 = colE;

            return dividers;
        }

        public void set_item(int item_id, int row, int column, int row_span = 1, int column_span = 1)
        {
            // Out-of-range positions are moved onto the nearest edge cell instead of being
            // rejected.
            row = row.Clip(0, _items.GetLength(0) - 1);
            column = column.Clip(0, _items.GetLength(1) - 1);

            // Spans are cut so the item ends at the grid edge: in a 3x3 grid, row 2 with row_span
            // 5 becomes span 1.
            row_span = row_span.Clip(1, _items.GetLength(0) - row);
            column_span = column_span.Clip(1, _items.GetLength(1) - column);

            _items[row, column].id = item_id;
            _items[row, column].span_w = column_span;
            _items[row, column].span_h = row_span;

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Coordinates are clipped like in set_item, so an out-of-range position clears the nearest
        /// edge cell. The cell's spans are reset to 0 along with the id.
        /// </summary>
        public void remove_item_at_location(int row, int column)
        {
            row = row.Clip(0, _items.GetLength(0) - 1);
            column = column.Clip(0, _items.GetLength(1) - 1);

            _items[row, column] = new Cell() { id = null };

            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void move_divider_v(int divider_index, double position)
        {
            _move_divider(divider_index, position, _dividers_v);
        }

        public void move_divider_h(int divider_index, double position)
        {
            _move_divider(divider_index, position, _dividers_h);
        }

        /// <summary>
        /// Works in place on the live array. The index is clipped into range and the position into
        /// [0, 1]. A move of under 0.0001 returns without raising Changed.
        /// </summary>
        private void _move_divider(int divider_index, double position, double[] dividers)
        {
            divider_index = divider_index.Clip(0, dividers.Length - 1);
            position = position.Clip(0, 1);

            if (dividers[divider_index].IsEqualTo(position, 0.0001))
                return;

            dividers[divider_index] = position;
            // fix adjacent dividers
            for (int i = 0; i < dividers.Length; i++)
            {
                if (divider_index == i)
                    continue;
                double p = dividers[i];
                if (i < divider_index && position < p)
                {
                    dividers[i] = position;
                }
                else if (i > divider_index && position > p)
                    dividers[i] = position;
            }

            // notify
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Splits column index into two. index is expected in 0..Length and is not clipped.
        /// </summary>
        public void add_vertical_divider(int index)
        {
            double left = index > 0 ? (_dividers_v[index - 1]) : 0.0;
            double right = index < _dividers_v.Length ? (_dividers_v[index]) : 1.0;
            // The new border sits midway between its neighbours or the edges: with [0.5] and index
            // 1, left is 0.5 and right is 1.0, so 0.75 is inserted.
            double position = (right - left) / 2.0 + left;

            // resize divider array
            List<double> temp_dividers = this._dividers_v.ToList();
            temp_dividers.Insert(index, position);
            this._dividers_v = temp_dividers.ToArray();
            // Both snapshots are replaced with the new array, because their old lengths no longer
            // match the grid.
            this._cached_dividers_v = temp_dividers.ToArray();
            this._original_dividers_v = temp_dividers.ToArray();

            // copy items with proper spans
            Cell[,] arr = this._items;
            // column_count already includes the inserted divider, so the new grid is one column
            // wider.
            this._items = new Cell[row_count, column_count];

            for (int i = 0; i < arr.GetLength(0); i++)
            {
                for (int j = 0; j < arr.GetLength(1); j++)
                {
                    Cell c = arr[i, j];
                    if (c.id != null)
                    {
                        // An item that covers the split column widens by one. An item wholly to
                        // its left stays where it is. An item starting after it moves one column
                        // right.
                        if(index >= j && index < j + c.span_w)
                        {
                            c.span_w++;
                            _items[i, j] = c;
                        }
                        else if(j + c.span_w <= index)
                        {
                            _items[i, j] = c;
                        }
                        else if (j >= index)
                        {
                            _items[i, j + 1] = c;
                        }
                    }
                }
            }

            // notify listeners
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Splits row index into two, mirroring add_vertical_divider with rows, span_h and the
        /// horizontal arrays. index is expected in 0..Length and is not clipped.
        /// </summary>
        public void add_horizontal_divider(int index)
        {
            double up = index > 0 ? (_dividers_h[index - 1]) : 0.0;
            double down = index < _dividers_h.Length ? (_dividers_h[index]) : 1.0;
            // With no horizontal dividers and index 0, up is 0.0 and down is 1.0, so the first
            // divider is placed at 0.5.
            double position = (down - up) / 2.0 + up;

            // resize divider array
            List<double> temp_dividers = this._dividers_h.ToList();
            temp_dividers.Insert(index, position);
            this._dividers_h = temp_dividers.ToArray();
            this._cached_dividers_h = temp_dividers.ToArray();
            this._original_dividers_h = temp_dividers.ToArray();

            // copy items with proper spans
            Cell[,] arr = this._items;
            // row_count already includes the inserted divider, so the new grid is one row taller.
            this._items = new Cell[row_count, column_count];

            for (int i = 0; i < arr.GetLength(0); i++)
            {
                for (int j = 0; j < arr.GetLength(1); j++)
                {
                    Cell c = arr[i, j];
                    if (c.id != null)
                    {
                        // An item that covers the split row grows by one row. An item wholly
                        // before it stays put. An item starting after it moves down one row.
                        if (index >= i && index < i + c.span_h)
                        {
                            c.span_h++;
                            _items[i, j] = c;
                        }
                        else if (i + c.span_h <= index)
                        {
                            _items[i, j] = c;
                        }
                        else if (i >= index)
                        {
                            _items[i + 1, j] = c;
                        }
                    }
                }
            }

            // notify listeners
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every array is copied with ToArray, so the two layouts share no storage; null snapshots
        /// stay null. Cell is a struct, so element assignment copies the value. Changed is raised
        /// on this instance only.
        /// </summary>
        public void copy_from(GridLayout layout)
        {
            this._cached_dividers_h = layout._cached_dividers_h?.ToArray();
            this._cached_dividers_v = layout._cached_dividers_v?.ToArray();
            this._original_dividers_h = layout._original_dividers_h?.ToArray();
            this._original_dividers_v = layout._original_dividers_v?.ToArray();
            this._dividers_h = layout._dividers_h.ToArray();
            this._dividers_v = layout._dividers_v.ToArray();

            this._items = new Cell[layout._items.GetLength(0), layout._items.GetLength(1)];
            for (int row = 0; row < layout._items.GetLength(0); row++)
            {
                for (int col = 0; col < layout._items.GetLength(1); col++)
                {
                    this._items[row, col] = layout._items[row, col];
                }
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public GridLayout duplicate()
        {
            // The constructor's grid and dividers are all overwritten by copy_from.
            GridLayout n = new GridLayout(row_count, column_count);
            n.copy_from(this);
            return n;
        }
    }
}
