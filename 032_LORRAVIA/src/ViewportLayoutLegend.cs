/*
 * Renders a colour-scale legend for a contour range as overlay images and text placed on an
 * Eyeshot model. drawLegend takes the range's sample colours and values, draws a colour strip and
 * a value-label strip on separate WPF canvases, and turns each canvas into a GDI+ bitmap through a
 * PNG stream. It then lays out the title, subtitle, date span and min/max unit texts, shifts every
 * position by the viewport alignment and start offset, and writes the results into one
 * ViewportLegendData per viewport index 0 to 4. Entries are created on the first call and reused
 * on later calls, which replace their bitmaps, texts and text positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using devDept.Eyeshot;
using Eyeshot3DView;
using LORRAVIA.UserInterface;
using Rectangle = System.Windows.Shapes.Rectangle;
using Point = System.Drawing.Point;
using Size = System.Windows.Size;
using FontStyle = System.Drawing.FontStyle;

namespace LORRAVIA
{
    /// <summary>
    /// Drawing options that drawLegend reads. The constructor gives a 300-pixel vertical,
    /// unflipped, top-left legend titled "Title" with value labels.
    /// </summary>
    public class ViewportLegendDrawArgs
    {
        /// <summary>
        /// Chooses whether every value gets a numeric label or only the two ends get the
        /// replacement texts.
        /// </summary>
        public enum eLegendValueDisplayOptions
        {
            LEGEND_DISPLAY_VALUE_LABELS,
            LEGEND_DISPLAY_LOW_HIGH_TEXT_LABELS
        }
        public String title;
        public String subtitle;
        /// <summary>
        /// startDate and endDate are shown as "start to end" only when both are non-empty.
        /// </summary>
        public String startDate;
        public String endDate;
        /// <summary>
        /// Length in pixels of the colour strip and the label strip along their main axis, shared
        /// equally among their cells.
        /// </summary>
        public double legendLength;
        public Point startOffset;
        public bool flipped;
        public bool drawHorz;
        public ContentAlignment viewportAlignment;
        /// <summary>
        /// The value labels are drawn only when this holds one of the two enum members.
        /// </summary>
        public eLegendValueDisplayOptions showValues;
        public string lowValueReplacementText;
        public string highValueReplacementText;
        string _unitStr;
        
        public ViewportLegendDrawArgs()
        {
            title = "Title";
            subtitle = "";
            startDate = "";
            endDate = "";
            legendLength = 300;
            flipped = false;
            drawHorz = false;
            viewportAlignment = ContentAlignment.TopLeft;
            contentAlignment = ContentAlignment.TopLeft;
            startOffset = Point.Empty;
            showValues = eLegendValueDisplayOptions.LEGEND_DISPLAY_VALUE_LABELS;
            lowValueReplacementText = string.Empty;
            highValueReplacementText = string.Empty;
        }

        /// <summary>
        /// When empty or null, GetValueText returns "" and both min/max unit texts are blank.
        /// </summary>
        public string Unit {
            get => _unitStr;
            set => _unitStr = value;
        }
        /// <summary>
        /// Has no setter, so outside the constructor it cannot change from TopLeft.
        /// </summary>
        public ContentAlignment contentAlignment { get; }
    }

    public class ViewportLayoutLegend
    {
        /// <summary>
        /// Holds the text, font and unaligned position of one overlay text. Being a struct, the
        /// locals in drawLegend can have pos.X and pos.Y changed in place before being copied into
        /// overlays.
        /// </summary>
        private struct OverlayTextDrawArguments
        {
            public Point pos;
            public Font font;
            public string text;
            public OverlayTextDrawArguments(string text, Font font)
            {
                this.pos = System.Drawing.Point.Empty;
                this.text = text;
                this.font = font;
            }
            public OverlayTextDrawArguments(string text, Font font, Point pos)
            {
                this.pos = pos;
                this.text = text;
                this.font = font;
            }
        }
        string _associatedNodeID;
        /// <summary>
        /// Filled by drawLegend with one entry per viewport index 0 to 4. Later calls reuse
        /// existing entries by index.
        /// </summary>
        List<ViewportLegendData> _legends;
        /// <summary>
        /// CALIBRI_FONT is a compile-time constant, so these static fonts can use it even though it
        /// is declared below them.
        /// </summary>
        static readonly Font TITLE_TEXT_FONT = new Font(CALIBRI_FONT, 15.0f, FontStyle.Bold);
        static readonly Font SUBTITLE_TEXT_FONT = new Font(CALIBRI_FONT, 12.0f);
        static readonly Font UNIT_TEXT_FONT = new Font(CALIBRI_FONT, 10.0f);
        static readonly Font DATE_TEXT_FONT = new Font(CALIBRI_FONT, 10.0f);
        private const string CALIBRI_FONT = "Calibri";
        /// <summary>
        /// Theme key for the text colour. CreateOverlayText uses the same literal for new texts.
        /// </summary>
        private const string TEXT_COLOUR_KEY = "NodeTextColor";
        public string AssociatedID => _associatedNodeID;

        public List<ViewportLegendData> Legends
        {
            get { return _legends; }   // get method
            set { _legends = value; }  // set method
        }

        public ViewportLayoutLegend()
        {
            _legends = new List<ViewportLegendData>();
        }

        /// <summary>
        /// Returns an appropriate text cursor position for an optional subtitle text
        /// </summary>
        /// <param name="text">the text to be anchored</param>
        /// <param name="font_height">the font height for the other text</param>
        /// <returns></returns>
        Point GetPosition(Point offset, string text, int font_height)
        {
            // Empty text takes no vertical space, so it sits on the previous line's position.
            // Otherwise it goes one line lower: title at (0,0) with height 24 puts a subtitle at
            // (0,24).
            if (string.IsNullOrEmpty(text))
                return offset;
            return new Point(offset.X, offset.Y + font_height);
        }
        /// <summary>
        /// Creates an image-type overlay containing a legend for a DEM map viewport
        /// </summary>
        /// <param name="vl">a pointer to an EyeShot viewport that can be re-drawn</param>
        /// <param name="ID">the tag for the element associated with the underlying mesh</param>
        /// <param name="cRange">a ContourRange providing values to be mapped</param>
        /// <param name="args">drawing arguments for the legend</param>
        public void drawLegend(devDept.Eyeshot.Model vl, String ID, ContourRange cRange, ViewportLegendDrawArgs args)
        {
            // Above 11 samples, the labels are thinned to 11 evenly spaced values.
            const int maxLabels = 11;
            // Each sample supplies its minimum as the label value. The colour list drops the last
            // sample, so it holds one entry fewer than Samples.
            List<double> unfilteredValues = cRange.SamplesGeneric.Select(x => x.GetMin()).ToList();
            List<SolidColorBrush> brushColors = cRange.Samples.Take(cRange.Samples.Count() - 1).Select(x => new SolidColorBrush(x.SampleColour)).ToList();

            List<double> values = unfilteredValues.Count() > maxLabels ? getOptimalValueCount(unfilteredValues, maxLabels) : unfilteredValues;


            // Both lists are reversed together so the colours and labels keep matching ends. A
            // flipped legend starts with the last sample.
            if (args.flipped)
            {
                values.Reverse();
                brushColors.Reverse();
            }

            // Empty unless both dates are present. When empty, GetPosition places the date text on
            // the subtitle's position.
            string time_span = (args.startDate == "" || args.endDate == "") ? "" : args.startDate + " to " + args.endDate;

            Bitmap rectsBitmap = drawRectLegendImage(brushColors, args);
            Bitmap valuesBitmap = drawValueLegendImage(values, args);

            Point rectsDrawPos = Point.Empty;


            Point canvasEnd = Point.Empty;
            // The title sits at (0,0) before alignment. Subtitle and date are stacked below it by
            // GetPosition, one font height per non-empty line.
            OverlayTextDrawArguments titleTextArgs = new OverlayTextDrawArguments(args.title, TITLE_TEXT_FONT);
            OverlayTextDrawArguments subtitleTextArgs = new OverlayTextDrawArguments(args.subtitle, SUBTITLE_TEXT_FONT, GetPosition(titleTextArgs.pos, args.subtitle, TITLE_TEXT_FONT.Height));
            OverlayTextDrawArguments dateTextArgs = new OverlayTextDrawArguments(time_span, DATE_TEXT_FONT, GetPosition(subtitleTextArgs.pos, time_span, SUBTITLE_TEXT_FONT.Height));

            OverlayTextDrawArguments minUnitTextArgs = new OverlayTextDrawArguments(GetValueText(true, cRange, args.Unit), UNIT_TEXT_FONT);
            OverlayTextDrawArguments maxUnitTextArgs = new OverlayTextDrawArguments(GetValueText(false, cRange, args.Unit), UNIT_TEXT_FONT);

            Point valuesDrawPos, backgroundDrawPos;
            // Horizontal layout: the colour strip starts 20 px below the date line, and the label
            // image is placed at the same point.
            if (args.drawHorz)
            {
                int distAwayFromTexts = 20;
                rectsDrawPos = new Point(dateTextArgs.pos.X, dateTextArgs.pos.Y + distAwayFromTexts + dateTextArgs.font.Height);
                backgroundDrawPos = new Point(rectsDrawPos.X, rectsDrawPos.Y);
                // The colour strip is 15 px thick, so this places the min/max texts just under it.
                int beyondRectsOffset = 15;
                
                minUnitTextArgs.pos.X = rectsDrawPos.X;
                // The max text starts at 80% of the strip width, keeping it within the strip's
                // right part.
                maxUnitTextArgs.pos.X = minUnitTextArgs.pos.X + (int)(rectsBitmap.Width * 0.8);


                minUnitTextArgs.pos.Y = maxUnitTextArgs.pos.Y= rectsDrawPos.Y + beyondRectsOffset;
                // The block's extent for alignment uses the label image's width and the bottom of
                // the min/max text line.
                canvasEnd = new Point(valuesBitmap.Width, rectsDrawPos.Y + beyondRectsOffset + UNIT_TEXT_FONT.Height);
            }
            else
            {
                // Vertical layout: the strip starts 10 px below the date line. The label image is
                // shifted 18 px right, past the 15 px strip plus a 3 px gap.
                int distAwayFromTexts = 10;
                rectsDrawPos = new Point(dateTextArgs.pos.X, dateTextArgs.pos.Y + distAwayFromTexts + dateTextArgs.font.Height);
                Point valueOffset = new Point(18, 0);
                backgroundDrawPos = new Point(rectsDrawPos.X + valueOffset.X, rectsDrawPos.Y + valueOffset.Y);
                // Here the min/max texts keep their (0,0) positions. The height extent is the
                // strip's bottom plus one unit-text line.
                canvasEnd = new Point(valuesBitmap.Width, rectsDrawPos.Y + rectsBitmap.Height + UNIT_TEXT_FONT.Height);
            }
            // Every element gets the same shift from the same canvasEnd, so the block keeps its
            // internal layout wherever it is anchored.
            backgroundDrawPos = AlignmentConversion(args, canvasEnd, backgroundDrawPos);
            rectsDrawPos = AlignmentConversion(args, canvasEnd, rectsDrawPos);

            titleTextArgs.pos = AlignmentConversion(args, canvasEnd, titleTextArgs.pos);
            subtitleTextArgs.pos = AlignmentConversion(args, canvasEnd, subtitleTextArgs.pos);
            dateTextArgs.pos = AlignmentConversion(args, canvasEnd, dateTextArgs.pos);
            minUnitTextArgs.pos = AlignmentConversion(args, canvasEnd, minUnitTextArgs.pos);
            maxUnitTextArgs.pos = AlignmentConversion(args, canvasEnd, maxUnitTextArgs.pos);

            // Fixed count of viewport indices. Each index gets its own set of overlays, all
            // showing the same legend.
            for (int i = 0; i < 5; i++)
            {
                ViewportLegendData datum;
                // First use of this index: new overlays get fresh GUID names, the theme text
                // colour and the aligned positions. Image positions are set only here, since
                // SetOverlayDrawingSettings does not touch them.
                if (Legends.Count() <= i)
                {
                    datum = new ViewportLegendData();
                    datum.ValuesOverlayImage = new OverlayImage(Guid.NewGuid().ToString(), args.viewportAlignment, backgroundDrawPos, args.contentAlignment, i);
                    datum.RectanglesOverlayImage = new OverlayImage(Guid.NewGuid().ToString(), args.viewportAlignment, rectsDrawPos, args.contentAlignment, i);
                    datum.TitleOverlayText = CreateOverlayText(titleTextArgs, args.viewportAlignment, args.contentAlignment, i);
                    datum.SubtitleOverlayText = CreateOverlayText(subtitleTextArgs, args.viewportAlignment, args.contentAlignment, i);
                    datum.DateOverlayText = CreateOverlayText(dateTextArgs, args.viewportAlignment, args.contentAlignment, i);
                    datum.MinUnitText = CreateOverlayText(minUnitTextArgs, args.viewportAlignment, args.contentAlignment, i);
                    datum.MaxUnitText = CreateOverlayText(maxUnitTextArgs, args.viewportAlignment, args.contentAlignment, i);
                    Legends.Add(datum);
                }
                else
                {
                    // Reused entry: text colours are re-read from the theme, so a theme change
                    // shows up on the next draw.
                    datum = Legends[i];
                    System.Drawing.Color textColour = ThemeControl.GetViewportColor(TEXT_COLOUR_KEY);
                    datum.TitleOverlayText.colour = textColour;
                    datum.SubtitleOverlayText.colour = textColour;
                    datum.DateOverlayText.colour = textColour;
                    datum.MinUnitText.colour = textColour;
                    datum.MaxUnitText.colour = textColour;
                }
                // Applied on both paths: bitmaps, texts, fonts and text positions are replaced on
                // each call, and every overlay is made visible.
                SetOverlayDrawingSettings(ref datum.ValuesOverlayImage, valuesBitmap, true);
                SetOverlayDrawingSettings(ref datum.RectanglesOverlayImage, rectsBitmap, true);
                SetOverlayTextSettings(ref datum.TitleOverlayText, titleTextArgs, true);
                SetOverlayTextSettings(ref datum.SubtitleOverlayText, subtitleTextArgs, true);
                SetOverlayTextSettings(ref datum.DateOverlayText, dateTextArgs, true);
                SetOverlayTextSettings(ref datum.MinUnitText, minUnitTextArgs, true);
                SetOverlayTextSettings(ref datum.MaxUnitText, maxUnitTextArgs, true);
            }
            // Stored after drawing so AssociatedID reports the element the current legend belongs
            // to.
            _associatedNodeID = ID;
            // A null model is allowed; the overlays are still updated, just not redrawn here.
            vl?.Refresh();
        }


        /// <summary>
        /// Returns a string containing the text representing a legend value and its associated unit
        /// </summary>
        /// <param name="is_min_value">whether or not the text should represent the range contour minimum or maximum value</param>
        /// <param name="range">the range associated with a legend</param>
        /// <param name="unit">the unit associated with the value to be labelled</param>
        /// <returns></returns>
        string GetValueText(bool is_min_value, ContourRange range, string unit)
        {
            if (string.IsNullOrEmpty(unit))
                return "";
            // Uses the stage min/max of the range rather than the label values, so these stay
            // exact when labels are thinned. Example: min 2.5 with unit "m" gives "Min: 2.5 m".
            // The number is formatted with the current culture.
            double val = is_min_value ? range.ThisStageMin : range.ThisStageMax;
            string end_str = is_min_value ? "Min" : "Max";
            return end_str + ": " + val.ToString() + " " + unit;
        }

        private static OverlayText CreateOverlayText(OverlayTextDrawArguments args, ContentAlignment viewport_alignment,  ContentAlignment content_alignment, int viewport_idx)
        {
            // New texts take the theme text colour at creation. drawLegend refreshes it for reused
            // entries.
            return new OverlayText(Guid.NewGuid().ToString(), viewport_alignment, args.pos, content_alignment, args.text, viewport_idx, ThemeControl.GetViewportColor("NodeTextColor"), args.font);
        }

        /// <summary>
        /// Returns a point corresponding to a graphical overlay that has been re-positioned according to a viewport alignment and content alignment
        /// </summary>
        /// <param name="args">legend draw arguments</param>
        /// <param name="canvasEnd">greatest x and y extents of the overlay, relative to its associated content alignment point</param> 
        /// <param name="pt">an unaligned overlay point</param>
        /// <returns>an adjusted point according to the viewportAlignment,content alignment, and offset of the legend</returns>
        Point AlignmentConversion(ViewportLegendDrawArgs args, Point canvasEnd, Point pt)
        {
            // Only the viewport alignment is used. For a right or bottom anchor the block moves
            // back by its full width or height; for a centre or middle anchor it moves back by
            // half; for left and top it stays put.
            ContentAlignment a = args.viewportAlignment;
            double x_right = canvasEnd.X;
            double y_bottom = canvasEnd.Y;
            bool left_located = a == ContentAlignment.TopLeft || a == ContentAlignment.MiddleLeft || a == ContentAlignment.BottomLeft;
            bool center_located = a == ContentAlignment.TopCenter || a == ContentAlignment.MiddleCenter || a == ContentAlignment.BottomCenter;
            bool right_located = a == ContentAlignment.TopRight || a == ContentAlignment.MiddleRight || a == ContentAlignment.BottomRight;

            bool top_located = a == ContentAlignment.TopLeft || a == ContentAlignment.TopCenter || a == ContentAlignment.TopRight;
            bool middle_located = a == ContentAlignment.MiddleLeft || a == ContentAlignment.MiddleCenter || a == ContentAlignment.MiddleRight;
            bool bottom_located = a == ContentAlignment.BottomLeft || a == ContentAlignment.BottomCenter || a == ContentAlignment.BottomRight;
            if (left_located)
            {

            }
            else if (center_located)
            {
                pt.X -= (int)(x_right / 2);
            }
            else if (right_located)
            { 
                pt.X -= (int)x_right;
            }

            if (top_located)
            { 

            }
            else if (middle_located)
            {
                pt.Y -= (int)(y_bottom / 2);
            }
            else if (bottom_located)
            {
                pt.Y -= (int)y_bottom;
            }
            // Applied after the alignment shift. Example: BottomRight, canvasEnd (200,400), point
            // (0,0) and offset (10,10) give (-190,-390).
            pt.X += args.startOffset.X;
            pt.Y += args.startOffset.Y;
            return pt;
        }

        /// <summary>
        /// Copies position, text and font into the overlay passed by ref, replacing whatever it
        /// showed before.
        /// </summary>
        void SetOverlayTextSettings(ref OverlayText oText, OverlayTextDrawArguments args, bool visible = true)
        {
            oText.visible = visible;
            oText.pt = args.pos;
            oText.text = args.text;
            oText.font = args.font;
        }

        /// <summary>
        /// Replaces only the bitmap and visibility; the overlay keeps its existing position.
        /// </summary>
        void SetOverlayDrawingSettings(ref OverlayImage oimage, Bitmap img, bool visible)
        {
            oimage.image = img;
            oimage.visible = visible;
        }

        /// <summary>
        /// The caller must set the canvas Width and Height first, since they fix both the layout
        /// size and the bitmap size.
        /// </summary>
        System.Drawing.Image convert(Canvas c)
        {
            // Temporarily remove any layout transform
            Transform layoutTransform = c.LayoutTransform;
            // Dropped during rendering so the bitmap matches the canvas's own Width and Height. It
            // is put back before returning.
            c.LayoutTransform = null;

            // Make sure the canvas is the size specified by the caller
            Size size = new Size(c.Width, c.Height);
            c.Measure(size);
            c.Arrange(new Rect(size));
            // Render the canvas
            RenderTargetBitmap r = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            r.Render(c);
            // A PNG round trip turns the WPF bitmap into a System.Drawing.Bitmap while keeping the
            // alpha channel.
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(r));

            var memoryStream = new System.IO.MemoryStream();
            pngEncoder.Save(memoryStream);

            // Restore the old layout transform, if necessary
            c.LayoutTransform = layoutTransform;

            return new System.Drawing.Bitmap(memoryStream);
        }

        /// <summary>
        /// Cell length is legendLength divided by the value count, e.g. 300/11 ≈ 27.27 px. Cells
        /// run right when horizontal, down when vertical, and are 200 px across the other way.
        /// </summary>
        Bitmap drawValueLegendImage(List<double> values, ViewportLegendDrawArgs args)
        {
            Canvas c = new Canvas();
            bool horz = args.drawHorz;
            

            double totalLength = args.legendLength;

            double xVal = 0;
            double yVal = 0;
            double rectWidth = 200;

            double valueStep = totalLength / values.Count();


            double width, height;
            width = horz ? valueStep : rectWidth; 
            height = horz ? rectWidth : valueStep;

            for (int i = 0; i < values.Count(); i++)
            {
                double val = values[i];
                TextBlock valText = new TextBlock();
                valText.Width = width;
                valText.Height = height;
                // Positive values get a leading "+", negatives keep their "-" and zero has no
                // sign. Example: 3.456 shows as "+3.46", with two decimals and a
                // culture-independent format.
                if (val > 0)
                    valText.Text += "+";
                valText.Text += val.ToString("f2", CultureInfo.InvariantCulture);
                Canvas.SetLeft(valText, xVal);
                Canvas.SetTop(valText, yVal);
                switch (args.showValues)
                {
                    case ViewportLegendDrawArgs.eLegendValueDisplayOptions.LEGEND_DISPLAY_VALUE_LABELS:
                        c.Children.Add(valText);
                        break;
                    // Only the first and last cells get text. After a flip, the first cell holds
                    // the highest value, so the high replacement text goes there.
                    case ViewportLegendDrawArgs.eLegendValueDisplayOptions.LEGEND_DISPLAY_LOW_HIGH_TEXT_LABELS:
                        if (i == 0)
                        {
                            valText.Text = args.flipped ? args.highValueReplacementText : args.lowValueReplacementText;
                            c.Children.Add(valText);
                        }
                        else if (i == values.Count() - 1)
                        {
                            valText.Text = args.flipped ? args.lowValueReplacementText : args.highValueReplacementText;
                            c.Children.Add(valText);
                        }
                        break;
                    default:
                        break;
                }

                
                if (horz)
                    xVal += valueStep;
                else
                    yVal += valueStep;
            }
            // The loop leaves xVal or yVal at the full legend length, so one extra cell is added.
            // With 300 px and 11 values the vertical canvas is about 327 by 200.
            c.Width = xVal + width;
            c.Height = yVal + height;

            return (Bitmap)convert(c);
        }

        /// <summary>
        /// Creates and returns a bitmap image of a legend with coloured RGB rectangles
        /// </summary>
        /// <param name="colours">an array of colours to be plotted in sequence onto the image</param>
        /// <param name="args">the characteristics for the image including orientation, size, and number of elements</param>
        /// <returns>a Bitmap instance containing a legend</returns>
        Bitmap drawRectLegendImage(List<SolidColorBrush> colours, ViewportLegendDrawArgs args)
        {
            Canvas c = new Canvas();
            bool horz = args.drawHorz;
            

            double totalLength = args.legendLength;

            double xVal = 0;
            double yVal = 0;
            double rectWidth = 15;

            double valueStep = totalLength / colours.Count();

            for (int i = 0; i < colours.Count(); i++)
            {
                SolidColorBrush c3 = colours[i];
                Rectangle rectangle = new Rectangle();
                Canvas.SetLeft(rectangle, xVal);
                Canvas.SetTop(rectangle, yVal);
                rectangle.Width = horz ? valueStep : rectWidth;
                rectangle.Height = horz ? rectWidth : valueStep;
                rectangle.Fill = c3;
                c.Children.Add(rectangle);
                if (horz)
                    xVal += valueStep;
                else
                    yVal += valueStep;
            }
            // Like the label image, the canvas gets one extra cell beyond legendLength along its
            // main axis.
            c.Width = xVal + (horz ? valueStep : rectWidth);
            c.Height = yVal + (horz ? rectWidth : valueStep);

            return (Bitmap)convert(c);
        }

        /// <summary>
        /// Replaces a long value list with evenly spaced values that keep the first and last
        /// entries. Example: 21 values from 0 to 100 with 11 labels gives 0, 10, 20, …, 100.
        /// Intermediate input values are ignored.
        /// </summary>
        List<double> getOptimalValueCount(List<double> unfilteredValues, int optimalLabelNum)
        {
            if (optimalLabelNum == 0)
                optimalLabelNum = 10;
            // Caps the label count at the input size, so a short list gives at most as many values
            // as it had.
            optimalLabelNum = unfilteredValues.Count() < optimalLabelNum ? unfilteredValues.Count() : optimalLabelNum;
            double rangeMin = unfilteredValues.First(), rangeMax = unfilteredValues.Last();

            double optimalStepVal = (rangeMax - rangeMin) / (optimalLabelNum - 1);
            List<double> resultValues = new List<double>(optimalLabelNum);
            resultValues.Add(rangeMin);
            // Fills only the interior points, since both ends are added exactly rather than
            // computed from the step.
            for (int optimalIdx = 1; optimalIdx < optimalLabelNum - 1; optimalIdx++)
                resultValues.Add(rangeMin + optimalIdx * optimalStepVal);
            resultValues.Add(rangeMax);
            return resultValues;
        }
    }
}
