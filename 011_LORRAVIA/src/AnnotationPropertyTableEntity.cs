/*
 * Renders a grid of strings as a table. Every cell is measured as FormattedText, columns are sized
 * to their widest cell and rows to their tallest, and the font can be rescaled so the table fits
 * the width of the polyline box. The table is then placed in the box or docked to an edge of the
 * view. Background, header band, cell text or colour swatches, and grid lines are drawn in that
 * order. The grid comes from SetGridData, and font, padding, colours and dock position come from
 * display settings. When the table is drawn at its natural size, its world rectangle is stored for
 * Crosses, so hit testing reflects the last draw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;


namespace LORRAVIA
{
	/*******************************************************************
	 * Property table Entity
	 *******************************************************************/
	public class AnnotationPropertyTableEntity : AnnotationRectangularEntity
	{

		/// <summary>
		/// Holds one measured cell; a set colorVal turns the cell into a colour swatch instead of
		/// text.
		/// </summary>
		protected class PropertyTableCell
		{
			public PropertyTableCell(FormattedText formatText_, double width_, double height_, double x, double y)
			{
				formatText = formatText_;
				width = width_;
				height = height_;
				textPoint_X = x;
				textPoint_Y = y;
			}

			public System.Windows.Media.Color? colorVal { get; set; }
			public FormattedText formatText { get; set; }
			public double width { get; set; }
			public double height { get; set; }
			public double textPoint_X { get; set; }
			public double textPoint_Y { get; set; }

			public bool isColor { get { return colorVal != null; } }
			public void SetPoint(double x, double y)
			{
				this.textPoint_X = x;
				this.textPoint_Y = y;
			}

			/// <summary>
			/// Keeps the wrap width at least 1 even when the cell width is zero or negative.
			/// </summary>
			public void SetWidth(double val)
			{
				this.width = val;
				this.formatText.MaxTextWidth = System.Math.Max(this.width, 1);
			}
		}

		protected override bool isFilled { get { return true; } }

		private Typeface typeFace = new Typeface("Arial");

		/// <summary>
		/// Empty means Crosses falls back to the base results; otherwise it holds the world
		/// rectangle of the last table drawn at natural size.
		/// </summary>
		protected LORRAVIA2DRect constantSizeActualRect { get; set; } = LORRAVIA2DRect.Empty;

		private double fontSize = LORRAVIADisplaySettings.GetDefaultFontSize();
		private double text_padding = 3.0;

		public AnnotationPropertyTableEntity(
		Polyline2D polyline,
		AnnotationPolylineNode node,
		CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
			this.DisplaySettingsUpdated(entDisplaySettings);
		}

		/// <summary>
		/// Does not call the base update; this class sets its own background brush and pen. Nothing
		/// changes unless the settings are property table settings, so fontBrush stays null until
		/// they are. Each brush is frozen, which makes it immutable in WPF.
		/// </summary>
		public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
		{
			if (entDisplaySettings != null)
			{
				AnnotationPropertyTableDisplaySettings s = entDisplaySettings as AnnotationPropertyTableDisplaySettings;
				if (s != null)
				{
					this.typeFace = new Typeface(s.PropertyTableFont);

					this.fontSize = s.PropertyTableFontSize;
					this.text_padding = s.PropertyTablePadding;

					this.dockPosition = s.PropertyTableDock;

					this.fontBrush = new SolidColorBrush(s.PropertyTableFontColor);
					this.fontBrush.Freeze();

					//base implementation uses this
					this.backgroundBrush = new SolidColorBrush(s.PropertyTableBackgroundColor);
					this.backgroundBrush.Freeze();

					this.backgroundHeaderBrush = new SolidColorBrush(s.PropertyTableHeaderBackgroundColor);
					this.backgroundHeaderBrush.Freeze();

					this.set_drawingPen(s.PropertyTableBorder, s.PropertyTableBorderThickness);

				}
			}
		}
		private System.Windows.Media.SolidColorBrush fontBrush;
		private System.Windows.Media.SolidColorBrush backgroundHeaderBrush;

		public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
		{
			// After a natural-size draw, any overlap with the stored table rectangle adds one
			// context for this entity.
			if (this.constantSizeActualRect.IsEmpty == false)
			{
				List<EntityIntersectionContext> list = new List<EntityIntersectionContext>();
				list.AddRange(base.Crosses(rect, insideOnly));

				if (rect.DoesRectOverlap(this.constantSizeActualRect))
				{
					list.Add(new EntityIntersectionContext(this));
				}
				return list;
			}
			else
			{
				return base.Crosses(rect, insideOnly);
			}
			
		}

		/// <summary>
		/// Row 0 is the header and sets the column count; when the grid is null, DrawEntity draws
		/// nothing.
		/// </summary>
		private List<List<string>> infoGrid = null;
		public void SetGridData(List<List<string>> data)
		{
			infoGrid = data;
		}

		/// <summary>
		/// ColorConverter throws FormatException for an unrecognised string, which is turned into
		/// false with a default colour.
		/// </summary>
		private static bool TryParseColor(string value, out System.Windows.Media.Color color)
		{
			try
			{
				color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
				return true;
			}
			catch (FormatException)
			{
				color = default(System.Windows.Media.Color);
				return false;
			}
		}

		private AnnotationPropertyTableDisplaySettings.ePropertyTableDock dockPosition;
		public override void DrawEntity(System.Windows.Media.DrawingContext context, DBTransform transform)
		{
			IList<LORRAVIA2DPoint> points = _polyline.PointsForDrawing;

			if (points.Count > 1)
			{
				// The node's autoScale asks for the table to be fitted to the box; any dock other
				// than None forces natural size. A node of another type gives null, which also
				// takes the natural-size path.
				bool? constantSize = (this.Node as AnnotationPropertyTableNode)?.autoScale;
				if (this.dockPosition != AnnotationPropertyTableDisplaySettings.ePropertyTableDock.None)
                {
					constantSize = false;
                }

				System.Windows.Point from = transform.to_device_point(points[0]);
				System.Windows.Point to = transform.to_device_point(points[1]);

				System.Windows.Rect rect = new System.Windows.Rect(from, to);
				System.Windows.Point whatTopLeft = rect.TopLeft;
				System.Windows.Point whatRightBottom = rect.BottomRight;

				System.Windows.Point textPoint = new System.Windows.Point();
				Pen linePen = this.GetLinePen();
				// The header band and all grid lines use the highlight pen while the entity is
				// selected, and the plain drawing pen otherwise.
				Pen headerLinePen = this.IsSelected ? this._viewContext.GetHighlightPenForEntity(this) : this.drawingPen;

				textPoint.X = whatTopLeft.X < whatRightBottom.X ? whatTopLeft.X + this.text_padding : whatRightBottom.X + text_padding;
				textPoint.Y = whatTopLeft.Y < whatRightBottom.Y ? whatTopLeft.Y + this.text_padding : whatRightBottom.Y + text_padding;

				// The box width in device units is the target width for scaling.
				double width = System.Math.Abs(whatRightBottom.X - whatTopLeft.X);

				//properties list
				if (this.infoGrid != null)
				{
					List<List<PropertyTableCell>> allCells = new List<List<PropertyTableCell>>();
					List<double> colWidths = new List<double>();
					List<double> rowHeights = new List<double>();

					double totalWidth = 0.0;
					double totalHeight = 0.0;

					double allCellsY = 0.0;
					double cellY = 0.0;

					//i is the row
					for (int i = 0; i < this.infoGrid.Count; i++)
					{
						List<PropertyTableCell> rows = new List<PropertyTableCell>();

						double maxRowHeigth = 0.0;
						cellY = 0.0;

						//j is the column
						for (int j = 0; j < this.infoGrid[i].Count; ++j)
						{
							string cellValue = "";
							if (i == 0)
							{
								// Header words are split onto separate lines, so "Max Temp"
								// measures as two stacked lines; this makes header columns
								// narrower and the header row taller.
								cellValue = this.infoGrid[i][j].Replace(" ", Environment.NewLine);
							}
							else
							{
								cellValue = this.infoGrid[i][j];
							}

							System.Windows.Media.Color? colVal = null;
							FormattedText formattedText = null;
							// Values shaped like "#AARRGGBB" (nine characters starting with '#')
							// are parsed as colours; an invalid one of that length is drawn as
							// text.
							if (cellValue.Length == "#B54D4DFF".Length && cellValue.StartsWith("#") && TryParseColor(cellValue, out var parsedColor))
							{
								colVal = parsedColor;

								formattedText = new FormattedText(
									"",
									System.Globalization.CultureInfo.CurrentCulture,
									System.Windows.FlowDirection.LeftToRight,
									typeFace,
									fontSize,
									this.fontBrush,
									transform.GetDPI());
							}
							else
							{
								formattedText = new FormattedText(
									cellValue,
									System.Globalization.CultureInfo.CurrentCulture,
									System.Windows.FlowDirection.LeftToRight,
									typeFace,
									fontSize,
									this.fontBrush,
									transform.GetDPI());
							}

							maxRowHeigth = System.Math.Max(maxRowHeigth, formattedText.Height);

							// The stored position offsets are not used for drawing; positions are
							// computed in the drawing loop below.
							PropertyTableCell cel = new PropertyTableCell(formattedText, formattedText.Width, formattedText.Height, cellY, allCellsY);
							if (colVal != null)
								cel.colorVal = colVal;

							rows.Add(cel);

							//column widths
							if (i == 0)
							{
								colWidths.Add(formattedText.Width);
							}
							else
							{
								colWidths[j] = System.Math.Max(colWidths[j], formattedText.Width);
							}
						}

						allCells.Add(rows);
						rowHeights.Add(maxRowHeigth);
					
					}

					for (int i = 0; i < colWidths.Count; i++)
					{
						// Padding is added on both sides; raw widths 40 and 60 with padding 3
						// become 46 and 66, for a total of 112.
						colWidths[i] += this.text_padding * 2.0;
						totalWidth += colWidths[i];
					}
					if (totalWidth == 0)
					{
						// A grid with no columns or no measurable width draws nothing and leaves
						// the stored hit rectangle unchanged.
						return;
					}

					if (constantSize == true)
					{
						double maxColWidthVal = 0.0;
						int maxColWidth = 0;
						for (int i = 0; i < colWidths.Count; i++)
						{
							// Columns are stretched in proportion to fill the box; with a box
							// width of 224 and a total of 112, widths 46 and 66 become 92 and 132.
							colWidths[i] = colWidths[i] * (width / totalWidth);

							//look for the longer width text
							if (colWidths[i] > maxColWidthVal)
							{
								maxColWidthVal = colWidths[i];
								maxColWidth = i;
							}
						}

						double maxFormattedTextWidth = 0.0;
						int maxFormattedColWidth = 0;
						//look for the max width of the text
						for (int i = 0; i < allCells.Count; i++)
						{
							if (maxColWidth < allCells[i].Count && allCells[i][maxColWidth].formatText.Width > maxFormattedTextWidth)
							{
								maxFormattedTextWidth = allCells[i][maxColWidth].formatText.Width;
								maxFormattedColWidth = i;
							}
						}

						bool smaller = width < totalWidth;
						string maxCell = infoGrid[maxFormattedColWidth][maxColWidth];

						double maxFormattedCellValueWidth = new FormattedText(
							maxCell,
							System.Globalization.CultureInfo.CurrentCulture,
							System.Windows.FlowDirection.LeftToRight,
							typeFace,
							fontSize,
							this.fontBrush,
							transform.GetDPI()).Width + (this.text_padding * 2.0);

						double maxCellUpdatedFontSize = AnnotationPolyEntity.getScaledFontSize(maxCell, maxFormattedCellValueWidth, colWidths[maxColWidth], fontSize, typeFace, transform);

						//calculate in the max allowed with FormatText
						double textWidth = new FormattedText(
							maxCell,
							System.Globalization.CultureInfo.CurrentCulture,
							System.Windows.FlowDirection.LeftToRight,
							typeFace,
							smaller ? fontSize - 1 : fontSize + 1,
							this.fontBrush,
							transform.GetDPI()).Width + (this.text_padding * 2.0);

						// Worked case: natural cell width 66, trial width 60 and column width 132
						// give 60/66≈0.909 and 66/132=0.5, so the adjustment is ≈1.82; font 12
						// then becomes ≈21.8, about 19.6 after the 0.9 factor, and never less than
						// 1.
						double desiredRatio = textWidth / maxFormattedCellValueWidth;
						double currentRatio = maxFormattedCellValueWidth / colWidths[maxColWidth];
						double adjustment = desiredRatio / currentRatio;

						maxCellUpdatedFontSize = fontSize * (adjustment);
						maxCellUpdatedFontSize = maxCellUpdatedFontSize * 0.9; //let it be a little bit smaller
						maxCellUpdatedFontSize = System.Math.Max(1, maxCellUpdatedFontSize);

						// Every cell is re-measured at the single new size, and each row height is
						// replaced by its tallest cell, while column widths keep their scaled
						// values. Colour cells are re-measured with their text, but they still
						// draw as swatches because colorVal is unchanged.
						for (int i = 0; i < allCells.Count; i++)
						{
							double maxRowHeight = 0.0;
							for (int j = 0; j < allCells[i].Count; ++j)
							{
								string cellValue = infoGrid[i][j];
								if (i == 0)
								{
									cellValue = this.infoGrid[i][j].Replace(" ", Environment.NewLine);
								}

								allCells[i][j].formatText = new FormattedText(
									cellValue,
									System.Globalization.CultureInfo.CurrentCulture,
									System.Windows.FlowDirection.LeftToRight,
									typeFace,
									maxCellUpdatedFontSize,
									this.fontBrush,
									transform.GetDPI());

								maxRowHeight = System.Math.Max(maxRowHeight, allCells[i][j].formatText.Height);

							}
							rowHeights[i] = maxRowHeight;
						}
					}

					// Padding is added above and below each row here, for both the scaled and the
					// natural path.
					for (int i = 0; i < rowHeights.Count; i++)
					{
						rowHeights[i] = rowHeights[i] + (this.text_padding * 2.0);
						totalHeight += rowHeights[i];
					}

					// Docked edges are inset by half the pen thickness so the border stroke stays
					// inside the view.
					double pen_extra = this.drawingPen.Thickness / 2.0;

					// Vertical docking: top uses the view origin, bottom uses the view extent
					// minus the table height and a further 20 when a ruler is shown, and middle
					// centres the table. With dock None, Y stays at the box corner.
					if (this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.TopLeft ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.TopCenter ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.TopRight)
					{
						whatTopLeft.Y = transform.get_view_origin().Y + pen_extra;
					}
					else if (this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.BottomLeft ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.BottomCenter ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.BottomRight)
					{
						whatTopLeft.Y = transform.get_view_extent().Y - (totalHeight) - pen_extra;
						if (this._viewContext?.DisplaySettings.DrawRuler == true)
                        {
							whatTopLeft.Y -= 20.0; //ruler size
						}
					}
					else if (this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.MiddleLeft ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.MiddleCenter ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.MiddleRight)
					{
						whatTopLeft.Y = transform.get_view_extent().Y / 2.0 - (totalHeight / 2.0);
					}


					// Horizontal docking works the same way, but only the left docks step past the
					// ruler.
					if (this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.TopLeft ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.MiddleLeft ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.BottomLeft)
					{
						whatTopLeft.X = transform.get_view_origin().X + pen_extra;
						if (this._viewContext?.DisplaySettings.DrawRuler == true)
						{
							whatTopLeft.X += 20.0; //ruler size
						}
					}
					else if (this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.TopRight ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.MiddleRight ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.BottomRight)
					{
						whatTopLeft.X = transform.get_view_extent().X - (totalWidth) - pen_extra;
					}
					else if (this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.BottomCenter ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.MiddleCenter ||
						this.dockPosition == AnnotationPropertyTableDisplaySettings.ePropertyTableDock.TopCenter)
					{
						whatTopLeft.X = transform.get_view_extent().X / 2.0 - (totalWidth / 2.0);
					}

					System.Windows.Point whatBottomRight = whatRightBottom;
					double bottomY = (whatTopLeft.Y + totalHeight);

					// In fitted mode the background spans the box width while its height comes
					// from the rows, and the stored hit rectangle is cleared so Crosses uses the
					// base results.
					if (constantSize == true)
					{
						context.DrawRectangle(backgroundBrush, linePen, new System.Windows.Rect(whatTopLeft, new System.Windows.Point(whatBottomRight.X, bottomY)));
						constantSizeActualRect = LORRAVIA2DRect.Empty;
					}
					else
					{
						// At natural size the table's device rectangle is converted to world
						// coordinates for Crosses, and the right and bottom edges move to the
						// table's own extent.
						constantSizeActualRect = new LORRAVIA2DRect(transform.to_lorravia_world_point(whatTopLeft),
							transform.to_lorravia_world_point(whatTopLeft.X + totalWidth, whatTopLeft.Y + totalHeight));

						context.DrawRectangle(backgroundBrush, linePen, new System.Windows.Rect(whatTopLeft, new System.Windows.Point(whatTopLeft.X + totalWidth, whatTopLeft.Y + totalHeight)));
						whatBottomRight.X = whatTopLeft.X + totalWidth;
						whatBottomRight.Y = whatTopLeft.Y + totalHeight;
						bottomY = whatBottomRight.Y; //just in case it was modified up (i.e. constant size == false
					}

					if (rowHeights.Count > 0)
					{
						// The header band is as tall as the first row but never extends past the
						// table bottom.
						context.DrawRectangle(backgroundHeaderBrush, headerLinePen, new System.Windows.Rect(whatTopLeft, new System.Windows.Point(whatBottomRight.X, Math.Min(whatTopLeft.Y + rowHeights[0], whatBottomRight.Y))));
					}

					double cellAllY = whatTopLeft.Y; //start at the Y 
					double cellX;
					for (int i = 0; i < allCells.Count; i++)
					{
						cellX = whatTopLeft.X;
						for (int j = 0; j < allCells[i].Count; ++j)
						{
							// Text is drawn at the column's midpoint x with centred alignment, so
							// it centres on that x.
							allCells[i][j].formatText.TextAlignment = System.Windows.TextAlignment.Center;

							double cellTextX = colWidths[j] / 2.0; //middle of x cell
							double cellTextY = this.text_padding;
							if (i == 0)
							{
								// Header text is centred vertically in its row; body text sits one
								// padding below the row top.
								cellTextY = rowHeights[i] / 2.0 - allCells[i][j].formatText.Height / 2.0;
							}

							if (allCells[i][j].isColor)
							{
								//draw color
								double guessSize = (rowHeights[i] / 1.5) - text_padding;

								System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(allCells[i][j].colorVal.Value);
								brush.Freeze();

								context.DrawRectangle(brush, linePen,
									new System.Windows.Rect(
										new System.Windows.Point(cellX + cellTextX - (guessSize / 2.0), cellAllY + (rowHeights[i]-guessSize)/2.0),
										new System.Windows.Size(guessSize,guessSize)
										)
									); //rect
							}
							else
                            {
								context.DrawText(allCells[i][j].formatText, new System.Windows.Point(cellX + cellTextX, cellAllY + cellTextY));
							}

							cellX = cellX + colWidths[j];
						}

						//draw Y lines
						if (i != 0)
						{
							// Each body row gets a line along its top; the header's lower edge is
							// already outlined by the header band rectangle.
							context.DrawLine(headerLinePen, new System.Windows.Point(whatTopLeft.X, cellAllY), new System.Windows.Point(whatBottomRight.X, cellAllY));
						}

						cellAllY = cellAllY + rowHeights[i];
					}

					//draw X lines
					cellX = whatTopLeft.X;
					// Draws one divider between each pair of adjacent columns, so there are one
					// fewer than the number of columns, each running from the table top to
					// bottomY.
					for (int i = 0; i < colWidths.Count - 1; i++)
					{
						cellX = cellX + colWidths[i];
						context.DrawLine(headerLinePen, new System.Windows.Point(cellX, whatTopLeft.Y), new System.Windows.Point(cellX, bottomY));
					}
				}


			}

		}
	}

}
