/*
 * Unit tests that fix how GridLayout places items on a grid and turns their cells into fractional
 * rectangles. Items are registered by id with set_item(id, row, column, row span, column span).
 * get_cell reads an item back as (row, column, row span, column span), and get_rect reads it as
 * (x, y, width, height) within a unit square. Other tests split a row or column and check the
 * divider lists, the item spans and the shifted rows, or move a divider and check that only its
 * two neighbouring tracks change size.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using LORRAVIA;

namespace Render.Test {
	[Microsoft.VisualStudio.TestTools.UnitTesting.TestClass]
	public class GridLayoutTest {
		[TestMethod]
		public void single_item() {
			// The constructor takes the row count and then the column count; one item covering a 1
			// by 1 grid gets the whole unit rectangle.
			var layout = new GridLayout(1, 1);
			layout.set_item(0, 0, 0, 1, 1);
			var rect = layout.get_rect(0);
			Assert.AreEqual((0d, 0d, 1d, 1d), rect);
			Assert.AreEqual((0, 0, 1, 1), layout.get_cell(0));
		}

		[TestMethod]
		public void split_layout_no_items() {
			var layout = new GridLayout(1, 1);
			// A single row and column has no inner dividers, so both lists start empty.
			CollectionAssert.AreEqual(Array.Empty<double>(), layout.dividers_v);
			CollectionAssert.AreEqual(Array.Empty<double>(), layout.dividers_h);
			// Splitting column 0 adds a vertical divider at that column's midpoint, 0.5 here, and
			// leaves the horizontal dividers alone.
			layout.add_vertical_divider(0);
			CollectionAssert.AreEqual(new double[] { 0.5 }, layout.dividers_v);
			CollectionAssert.AreEqual(Array.Empty<double>(), layout.dividers_h);
			layout.add_horizontal_divider(0);
			CollectionAssert.AreEqual(new double[] { 0.5 }, layout.dividers_v);
			CollectionAssert.AreEqual(new double[] { 0.5 }, layout.dividers_h);
		}

		[TestMethod]
		public void split_larger_layout_no_items() {
			// Three tracks per axis give two dividers each; moving them to 0.25 and 0.75 makes the
			// middle track's midpoint easy to check.
			var layout = new GridLayout(3, 3);
			layout.move_divider_v(0, 0.25);
			layout.move_divider_v(1, 0.75);
			layout.move_divider_h(0, 0.25);
			layout.move_divider_h(1, 0.75);
			CollectionAssert.AreEqual(new double[] { 0.25, 0.75 }, layout.dividers_v);
			CollectionAssert.AreEqual(new double[] { 0.25, 0.75 }, layout.dividers_h);
			// Splitting the middle column inserts its midpoint, 0.5, between the existing
			// dividers, so the list stays sorted.
			layout.add_vertical_divider(1);
			CollectionAssert.AreEqual(new double[] { 0.25, 0.5, 0.75 }, layout.dividers_v);
			CollectionAssert.AreEqual(new double[] { 0.25, 0.75 }, layout.dividers_h);
			layout.add_horizontal_divider(1);
			CollectionAssert.AreEqual(new double[] { 0.25, 0.5, 0.75 }, layout.dividers_v);
			CollectionAssert.AreEqual(new double[] { 0.25, 0.5, 0.75 }, layout.dividers_h);
		}

		[TestMethod]
		public void split_layout_items() {
			var layout = new GridLayout(1, 1);
			layout.set_item(0, 0, 0, 1, 1);
			Assert.AreEqual((0, 0, 1, 1), layout.get_cell(0));
			// An item covering the split column gets a column span one larger instead of staying
			// in one half; rows behave the same way.
			layout.add_vertical_divider(0);
			Assert.AreEqual((0, 0, 1, 2), layout.get_cell(0));
			layout.add_horizontal_divider(0);
			Assert.AreEqual((0, 0, 2, 2), layout.get_cell(0));
		}

		[TestMethod]
		public void split_layout_3times_at_top() {
			var layout = new GridLayout( 2, 1 );
			layout.set_item(0, 0, 0, 1, 1);
			layout.set_item(1, 1, 0, 1, 1);
			Assert.AreEqual((0, 0, 1, 1), layout.get_cell(0));
			Assert.AreEqual((1, 0, 1, 1), layout.get_cell(1));
			// Splitting row 0 widens item 0 to two rows and pushes item 1 from row 1 down to row
			// 2.
			layout.add_horizontal_divider(0);
			Assert.AreEqual((0, 0, 2, 1), layout.get_cell(0));
			Assert.AreEqual((2, 0, 1, 1), layout.get_cell(1));
		}

		[TestMethod]
		public void split_layout_3times_at_bottom() {
			var layout = new GridLayout( 2, 1 );
			layout.set_item(0, 0, 0, 1, 1);
			layout.set_item(1, 1, 0, 1, 1);
			Assert.AreEqual((0, 0, 1, 1), layout.get_cell(0));
			Assert.AreEqual((1, 0, 1, 1), layout.get_cell(1));
			// Splitting the last row widens only item 1; item 0 above it keeps its cell.
			layout.add_horizontal_divider(1);
			Assert.AreEqual((0, 0, 1, 1), layout.get_cell(0));
			Assert.AreEqual((1, 0, 2, 1), layout.get_cell(1));
		}

		[TestMethod]
		public void split_layout_items_with_spans() {
			var layout = new GridLayout(2, 2);
			layout.set_item(0, 0, 0, 1, 2);
			layout.set_item(1, 1, 0, 1, 2);
			Assert.AreEqual((0, 0, 1, 2), layout.get_cell(0));
			Assert.AreEqual((1, 0, 1, 2), layout.get_cell(1));
			// Both items already span both columns, so splitting column 0 raises each span from 2
			// to 3.
			layout.add_vertical_divider(0);
			Assert.AreEqual((0, 0, 1, 3), layout.get_cell(0));
			Assert.AreEqual((1, 0, 1, 3), layout.get_cell(1));
			// Only the item in the split row gains row span; the item below keeps a span of 1 and
			// moves down one row.
			layout.add_horizontal_divider(0);
			Assert.AreEqual((0, 0, 2, 3), layout.get_cell(0));
			Assert.AreEqual((2, 0, 1, 3), layout.get_cell(1));
		}

		[TestMethod]
		public void initial_ratios() {
			var layout = new GridLayout(2, 2);
			layout.set_item(0, 0, 0, 1, 1);
			layout.set_item(1, 0, 1, 1, 1);
			layout.set_item(2, 1, 0, 1, 1);
			layout.set_item(3, 1, 1, 1, 1);

			// With no dividers moved, each of the two tracks per axis is 0.5 long; x comes from
			// the column and y from the row, so item 1 at row 0, column 1 gets x 0.5 and y 0.
			var rect0 = layout.get_rect(0);
			var rect1 = layout.get_rect(1);
			var rect2 = layout.get_rect(2);
			var rect3 = layout.get_rect(3);

			Assert.AreEqual((0d, 0d, 0.5, 0.5), rect0);
			Assert.AreEqual((0, 0, 1, 1), layout.get_cell(0));

			Assert.AreEqual((0.5, 0d, 0.5, 0.5), rect1);
			Assert.AreEqual((0, 1, 1, 1), layout.get_cell(1));

			Assert.AreEqual((0d, 0.5, 0.5, 0.5), rect2);
			Assert.AreEqual((1, 0, 1, 1), layout.get_cell(2));

			Assert.AreEqual((0.5, 0.5, 0.5, 0.5), rect3);
			Assert.AreEqual((1, 1, 1, 1), layout.get_cell(3));
		}

		[TestMethod]
		public void initial_ratios_with_span() {
			var layout = new GridLayout(2, 2);
			layout.set_item(0, 0, 0, 2, 1);
			layout.set_item(1, 0, 1, 1, 1);
			layout.set_item(2, 1, 1, 1, 1);

			// Item 0 spans both rows, so its rect is one column wide (0.5) and the full height
			// tall (1).
			var rect0 = layout.get_rect(0);
			var rect1 = layout.get_rect(1);
			var rect2 = layout.get_rect(2);

			Assert.AreEqual((0d, 0d, 0.5, 1d), rect0);
			Assert.AreEqual((0, 0, 2, 1), layout.get_cell(0));

			Assert.AreEqual((0.5, 0d, 0.5, 0.5), rect1);
			Assert.AreEqual((0, 1, 1, 1), layout.get_cell(1));

			Assert.AreEqual((0.5, 0.5, 0.5, 0.5), rect2);
			Assert.AreEqual((1, 1, 1, 1), layout.get_cell(2));
		}

		[TestMethod]
		public void changing_ratios_increase_size() {
			// Thirds have no exact double value, so the rect checks here go through
			// _rects_close_enough instead of exact tuple equality.
			var zero_thirds = 0d;
			var one_thirds = 1d / 3d;
			var two_thirds = 2d / 3d;

			var layout = new GridLayout(1, 3);
			layout.set_item(0, 0, 0, 1, 1);
			layout.set_item(1, 0, 1, 1, 1);
			layout.set_item(2, 0, 2, 1, 1);

			var rect0 = layout.get_rect(0);
			var rect1 = layout.get_rect(1);
			var rect2 = layout.get_rect(2);

			Assert.IsTrue(_rects_close_enough((zero_thirds, 0, one_thirds, 1), rect0));
			Assert.IsTrue(_rects_close_enough((one_thirds, 0, one_thirds, 1), rect1));
			Assert.IsTrue(_rects_close_enough((two_thirds, 0, one_thirds, 1), rect2));

			// Moving divider 0 from 1/3 to 0.5 widens column 0 and shrinks only column 1; divider
			// 1 stays at 2/3, so column 2 keeps a width of 1/3.
			layout.move_divider_v(0, 0.5);
			rect0 = layout.get_rect(0);
			rect1 = layout.get_rect(1);
			rect2 = layout.get_rect(2);

			// l1 is the unchanged width of column 2, and l2 is what remains for column 1: 1 - (0.5
			// + 1/3) = 1/6, which puts column 2 at x = 0.5 + 1/6 = 2/3.
			var l0 = 0.5;
			var l1 = 1.0 / 3.0;
			var l2 = 1.0 - (l0 + l1);
			Assert.IsTrue(_rects_close_enough((0, 0, l0, 1), rect0));
			Assert.IsTrue(_rects_close_enough((l0, 0, l2, 1), rect1));
			Assert.IsTrue(_rects_close_enough((l0 + l2, 0, l1, 1), rect2));
		}

		[TestMethod]
		public void span_column_test() {
			// Two rows of three columns; item 3 spans columns 0 and 1 of the second row, so its
			// width is two thirds and its x and y come from its starting cell.
			var layout = new GridLayout(2, 3);
			layout.set_item(0, 0, 0, 1, 1);
			layout.set_item(1, 0, 1, 1, 1);
			layout.set_item(2, 0, 2, 1, 1);
			layout.set_item(3, 1, 0, 1, 2);
			layout.set_item(4, 1, 2, 1, 1);

			var rect0 = layout.get_rect(0);
			var rect1 = layout.get_rect(1);
			var rect2 = layout.get_rect(2);
			var rect3 = layout.get_rect(3);
			var rect4 = layout.get_rect(4);

			Assert.IsTrue(_rects_close_enough((0, 0, 1.0 / 3.0, 0.5), rect0));
			Assert.IsTrue(_rects_close_enough((1.0 / 3.0, 0, 1.0 / 3.0, 0.5), rect1));
			Assert.IsTrue(_rects_close_enough((2.0 / 3.0, 0, 1.0 / 3.0, 0.5), rect2));
			Assert.IsTrue(_rects_close_enough((0, 0.5, 2.0 / 3.0, 0.5), rect3));
			Assert.IsTrue(_rects_close_enough((2.0 / 3.0, 0.5, 1.0 / 3.0, 0.5), rect4));
		}

		[TestMethod]
		public void changing_ratios_decrease_size() {
			var layout = new GridLayout(1, 3);
			layout.set_item(0, 0, 0, 1, 1);
			layout.set_item(1, 0, 1, 1, 1);
			layout.set_item(2, 0, 2, 1, 1);

			var rect0 = layout.get_rect(0);
			var rect1 = layout.get_rect(1);
			var rect2 = layout.get_rect(2);

			Assert.IsTrue(_rects_close_enough((0, 0, 1.0 / 3.0, 1), rect0));
			Assert.IsTrue(_rects_close_enough((1.0 / 3.0, 0, 1.0 / 3.0, 1), rect1));
			Assert.IsTrue(_rects_close_enough((2.0 / 3.0, 0, 1.0 / 3.0, 1), rect2));

			// Moving the divider left to 0.2 gives column 1 the width that column 0 loses, 1 -
			// (0.2 + 1/3) ≈ 0.467, while column 2 still starts at 2/3.
			layout.move_divider_v(0, 0.2);
			rect0 = layout.get_rect(0);
			rect1 = layout.get_rect(1);
			rect2 = layout.get_rect(2);

			var l0 = 0.2;
			var l1 = 1.0 / 3.0;
			var l2 = 1.0 - (l0 + l1);
			Assert.IsTrue(_rects_close_enough((0, 0, l0, 1), rect0));
			Assert.IsTrue(_rects_close_enough((l0, 0, l2, 1), rect1));
			Assert.IsTrue(_rects_close_enough((l0 + l2, 0, l1, 1), rect2));
		}

		/// <summary>
		/// Compares the two rects component by component with the IsEqualTo extension on double, in
		/// the order x, y, width, height, and returns true only if all four match.
		/// </summary>
		bool _rects_close_enough((double, double, double, double) a, (double, double, double, double) b) {
			return (
				a.Item1.IsEqualTo(b.Item1) &&
				a.Item2.IsEqualTo(b.Item2) &&
				a.Item3.IsEqualTo(b.Item3) &&
				a.Item4.IsEqualTo(b.Item4)
			);
		}
	}
}
