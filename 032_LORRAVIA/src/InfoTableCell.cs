/*
 * Builds a WPF Canvas for one info-table cell, drawn either as centred, wrapped text or as a small
 * coloured square, both on a bordered background. The cell kind is fixed by the constructor used,
 * and drawCell dispatches to the matching routine. The styling comes from an
 * InfoTableCellDrawParam, and each cell keeps its own copy of it. A width or height of -1 means
 * that dimension is sized from the content: measured text for text cells, font size plus margins
 * for colour boxes.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public class InfoTableCell
    {
        public enum ITCellType
        {
            IGCT_STRING = 0,
            IGCT_COLOUR_BOX
        }

        private ITCellType cell_type;
        /// <summary>
        /// The cell's own parameter object, made by clone in the parameterized constructors; the
        /// brushes and font family inside it are still the caller's objects, because clone passes
        /// the same references.
        /// </summary>
        private InfoTableCellDrawParam drawParam;
        private string str;
        private SolidColorBrush box_colour;

        public InfoTableCell()
        {
            cell_type = ITCellType.IGCT_STRING;
            // Default cell: empty text, AliceBlue fill and outline, 5-unit margin, 12-point Arial.
            drawParam = new InfoTableCellDrawParam(Brushes.AliceBlue, Brushes.AliceBlue, 5, 12, 
                                                   new FontFamily("Arial"), FontWeights.Normal);
            str = "";
            box_colour = Brushes.Black;
        }

        public InfoTableCell(string text, InfoTableCellDrawParam draw_param)
        {
            cell_type = ITCellType.IGCT_STRING;
            // Cloning means later changes to the caller's size, margin or brush properties do not
            // reach this cell.
            drawParam = draw_param.clone() as InfoTableCellDrawParam;
            // Null text is stored as an empty string so that Str and the text measurement never
            // see null.
            if (text == null)
            {
                str = "";
                return;
            }
            str = text.Clone() as string;
        }

        public InfoTableCell(SolidColorBrush boxColour, InfoTableCellDrawParam draw_param)
        {
            cell_type = ITCellType.IGCT_COLOUR_BOX;
            drawParam = draw_param.clone() as InfoTableCellDrawParam;
            // A colour-box cell keeps its own copy of the brush; a null boxColour throws here.
            box_colour = boxColour.Clone();
        }

        /// <summary>
        /// Builds a new Canvas on every call; -1 for width or height sizes that dimension to the
        /// content, and any other value is used as given.
        /// </summary>
        public void drawCell(out Canvas c, double width = -1, double height = -1)
        {
            switch (cell_type)
            {
                case ITCellType.IGCT_STRING:
                    drawAsTextBlock(out c, str, width, height);
                    break;
                case ITCellType.IGCT_COLOUR_BOX:
                    drawAsColourBox(out c, width, height);
                    break;
                default:
                    drawAsTextBlock(out c, str, width, height);
                    break;
            }
        }

        /// <summary>
        /// The text is measured with FormattedText using the same typeface and size as the
        /// TextBlock, and that measurement decides the canvas size and the vertical offset.
        /// </summary>
        private void drawAsTextBlock(out Canvas c, string text, double width = -1, double height = -1)
        {
            c = new Canvas();

            float font_size = (float)drawParam.font_size;
            int margin_size = drawParam.margin_size;

            Brush interiorBrush = drawParam.interior;
            Brush exteriorBrush = drawParam.exterior;
            FontFamily font = drawParam.font_type;
            FontWeight f_weight = drawParam.font_weight;
            FontStyle f_style = drawParam.font_style;
            FontStretch f_stretch = drawParam.font_stretch;
            Brush font_color = new SolidColorBrush(drawParam.font_color);

            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.TextWrapping = TextWrapping.Wrap;

            textBlock.FontSize = font_size;
            textBlock.FontWeight = f_weight;
            textBlock.FontStyle = f_style;
            textBlock.FontStretch = f_stretch;
            textBlock.FontFamily = font;
            textBlock.Foreground = font_color;

            FormattedText formattedText = new FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface(font, textBlock.FontStyle, f_weight, textBlock.FontStretch),
                    font_size,
                    Brushes.Black, System.Windows.Media.VisualTreeHelper.GetDpi(c).PixelsPerDip);

            // With a fixed width, the measurement wraps at the width minus both margins: width 100
            // and margin 5 wrap at 90, and a margin wider than half the width clamps the limit to
            // 0.
            if (width != -1)
            {
                double max_width = width - margin_size * 2;
                formattedText.MaxTextWidth = max_width > 0 ? max_width : 0;
            }
            
            // A given width makes the TextBlock span the whole cell so that centred alignment
            // centres the text; otherwise the block is as wide as the measured text and the canvas
            // adds a margin on each side.
            textBlock.Width = width != -1 ? width : formattedText.Width;
            c.Width = width != -1 ? width : formattedText.Width + margin_size * 2;
            c.Height = height != -1 ? height : formattedText.Height + margin_size * 2;

            // Vertical centring: a measured height of 15 with no fixed height and margin 5 gives a
            // 25-high canvas and a top of 12.5 - 7.5 = 5.
            Canvas.SetTop(textBlock, c.Height / 2 - formattedText.Height / 2);
            
            Border border = new Border();
            border.Width = c.Width;
            border.Height = c.Height;
            border.Background = interiorBrush;
            border.BorderBrush = exteriorBrush;
            border.BorderThickness = new Thickness(1.5);
            // The border is added first so the text, added after it, is drawn on top.
            c.Children.Add(border);
            c.Children.Add(textBlock);
        }
        
        private void drawAsColourBox(out Canvas c, double width = -1, double height = -1)
        {
            c = new Canvas();
            int margin_size = drawParam.margin_size;
            double font_size = drawParam.font_size;
            Brush interiorBrush = drawParam.interior;
            Brush exteriorBrush = drawParam.exterior;

            // Without a fixed size the cell is a square of font size plus two margins: font size
            // 12 and margin 5 give 22 by 22, with the 12 by 12 swatch centred at (5, 5).
            c.Width = width == -1 ? font_size + margin_size * 2 : width;
            c.Height = height == -1 ? font_size + margin_size * 2 : height;

            Border border = new Border();
            border.Width = c.Width;
            border.Height = c.Height;
            border.Background = interiorBrush;
            border.BorderBrush = exteriorBrush;
            border.BorderThickness = new Thickness(1.5);

            Border colorBorder = new Border();
            colorBorder.HorizontalAlignment = HorizontalAlignment.Right;
            colorBorder.VerticalAlignment = VerticalAlignment.Center;
            colorBorder.Width = font_size;
            colorBorder.Height = font_size;
            colorBorder.Background = box_colour;
            colorBorder.BorderBrush = Brushes.Black;
            colorBorder.BorderThickness = new Thickness(1);

            Canvas.SetLeft(colorBorder, c.Width / 2 - colorBorder.Width / 2);
            Canvas.SetTop(colorBorder, c.Height / 2 - colorBorder.Height / 2);

            // Background first and swatch second, so the swatch stays visible above the fill.
            c.Children.Add(border);
            c.Children.Add(colorBorder);
        }

        public ITCellType CellType { get { return cell_type; } }
        public string Str { get { return str; } }
        public SolidColorBrush BoxColor { get { return box_colour; } }
    }

    /// <summary>
    /// Bundle of brushes, margin and font settings used by both cell kinds; the shorter
    /// constructors default font colour to black and style to normal, and only the longest one sets
    /// font stretch.
    /// </summary>
    public class InfoTableCellDrawParam
    {
        public InfoTableCellDrawParam(SolidColorBrush Interior, SolidColorBrush Exterior, int MarginSize, double fontSize, FontFamily fontType, FontWeight fontWeight)
        {
            initialize(Interior, Exterior, MarginSize, fontSize, fontType, fontWeight);
            font_color = Colors.Black;
            font_style = FontStyles.Normal;
        }

        public InfoTableCellDrawParam(SolidColorBrush Interior, SolidColorBrush Exterior, int MarginSize, double fontSize, FontFamily fontType, FontWeight fontWeight, Color fontColor)
        {
            initialize(Interior, Exterior, MarginSize, fontSize, fontType, fontWeight);
            font_color = fontColor;
            font_style = FontStyles.Normal;
        }

        public InfoTableCellDrawParam(SolidColorBrush Interior, SolidColorBrush Exterior, int MarginSize, double fontSize, FontFamily fontType, FontWeight fontWeight, Color fontColor, FontStyle fontStyle)
        {
            initialize(Interior, Exterior, MarginSize, fontSize, fontType, fontWeight);
            font_color = fontColor;
            font_style = fontStyle;
        }

        public InfoTableCellDrawParam(SolidColorBrush Interior, SolidColorBrush Exterior, int MarginSize, double fontSize, FontFamily fontType, FontWeight fontWeight, Color fontColor, FontStyle fontStyle, FontStretch fontStretch)
        {
            initialize(Interior, Exterior, MarginSize, fontSize, fontType, fontWeight);
            font_color = fontColor;
            font_style = fontStyle;
            font_stretch = fontStretch;
        }

        void initialize(SolidColorBrush Interior, SolidColorBrush Exterior, int MarginSize, double fontSize, FontFamily fontType, FontWeight fontWeight)
        {
            interior = Interior;
            exterior = Exterior;
            font_size = fontSize;
            font_type = fontType;
            font_weight = fontWeight;
            margin_size = MarginSize;
        }

        /// <summary>
        /// Returns a new parameter object with every property passed across; the brush and font
        /// family objects are shared, not duplicated.
        /// </summary>
        public object clone()
        {
            return new InfoTableCellDrawParam(this.interior, this.exterior, this.margin_size, this.font_size, this.font_type, this.font_weight, this.font_color, this.font_style, this.font_stretch);
        }

        public SolidColorBrush interior { get; set; }
        public SolidColorBrush exterior { get; set; }
        public double font_size { get; set; }
        public FontWeight font_weight { get; set; }
        public FontFamily font_type { get; set; }
        public Color font_color { get; set; }
        public FontStyle font_style { get; set; }
        public FontStretch font_stretch { get; set; }
        public int margin_size { get; set; }

    }
}
