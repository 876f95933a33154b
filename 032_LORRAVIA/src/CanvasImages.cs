/*
 * Builds small icon bitmaps by laying WPF shapes on an in-memory Canvas and rasterising it into a
 * System.Drawing image. Each draw method creates a canvas: 60 by 60 for most, 30 by 30 for the
 * Small variants, or sized to the text for drawAsTextBlock. It adds paths, ellipses, rectangles or
 * text styled with the two brushes given at construction, then hands the canvas to convert.
 * convert lays the canvas out, renders it at 96 dpi, encodes it as PNG and returns a Bitmap read
 * from that PNG. Children are painted in the order they are added, so later shapes cover earlier
 * ones.
 */
using System;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;
using System.Drawing;
using Image = System.Drawing.Image;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace LORRAVIA
{
    /// <summary>
    /// A helper class with methods to draw shapes for the Main Canvas
    /// </summary>
    public
        class CanvasImages
    {
        /// <summary>
        /// Outline brush for the paths, the square and the text background, and the fill brush of
        /// the drawCircle(int) circle and the drawDot(String) dot.
        /// </summary>
        SolidColorBrush exterior;

        /// <summary>
        /// Fill brush for closed paths, the square and the text background; drawCircle(int) uses it
        /// for the circle's outline instead.
        /// </summary>
        SolidColorBrush interior;

        public CanvasImages(SolidColorBrush _exterior, SolidColorBrush _interior)
        {
            this.exterior = _exterior;
            this.interior = _interior;
        }

        /// <summary>
        /// Draw method that takes the shapes drawn on the canvas and converts them into an image for the entity color shapes
        /// </summary>
        /// <param name="c">this is the canvas you are transforming</param>
        /// <returns>the canvas image</returns>
        public Image convert(Canvas c)
        {
            // The layout transform is removed while rendering so the bitmap follows the canvas's
            // own Width and Height, and it is put back before returning.
            Transform savedTransform = c.LayoutTransform;
            c.LayoutTransform = null;
            System.Windows.Size canvasSize = new System.Windows.Size(c.Width, c.Height);

            // These canvases are never placed in a window, so Measure and Arrange have to run here
            // to give the children their layout positions before Render.
            c.Measure(canvasSize);
            c.Arrange(new Rect(canvasSize));

            // At 96 dpi one device-independent unit is one pixel, so a 60 by 60 canvas gives a 60
            // by 60 bitmap. The int casts truncate fractional sizes, and anything drawn outside
            // the canvas bounds is cut off.
            RenderTargetBitmap renderBitmap =
            new RenderTargetBitmap((int)canvasSize.Width, (int)canvasSize.Height
                                    , 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
            renderBitmap.Render(c);

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            // The stream is left open because a System.Drawing.Bitmap built from a stream keeps
            // reading from it for the bitmap's lifetime.
            var ms = new System.IO.MemoryStream();
            pngEncoder.Save(ms);
            c.LayoutTransform = savedTransform;

            return new System.Drawing.Bitmap(ms);

        }

        /// <summary>
        /// Creates path for shapes
        /// </summary>
        /// <param name="data">parse to create the path data</param>
        /// <returns></returns>
        public Path createPathNoFill(String data,Boolean flag)
        {
            // Same styling as createPath except for a transparent fill, so only the exterior
            // outline is painted.
            return new Path()
            {
                Data = Geometry.Parse(data),
                Margin = new Thickness(5, 5, 5, 5),
                Fill = System.Windows.Media.Brushes.Transparent,
                StrokeThickness = 3,
                Stroke = exterior

            };
        }

        /// <summary>
        /// The data string is parsed as WPF path markup, and malformed text makes Geometry.Parse
        /// throw. The 5-unit margin shifts the shape right and down, so a 0..50 shape lands at
        /// 5..55 inside a 60-unit canvas, and the 3-unit stroke is centred on the outline.
        /// </summary>
        public Path createPath(String data)
        {
            return new Path()
            {
                Data = Geometry.Parse(data),
                Margin = new Thickness(5, 5, 5, 5),
                Fill = interior,
                StrokeThickness = 3,
                Stroke = exterior

            };
        }

        /// <summary>
        /// Full-size icon canvas used by every non-Small method except drawAsTextBlock; convert
        /// turns its 60 by 60 units into a 60 by 60 pixel image.
        /// </summary>
        public Canvas createCanvas()
        {
            return new Canvas()
            {
                Width = 60,
                Height = 60
            };
        }

        /// <summary>
        /// draws circles for canvas
        /// </summary>
        /// <param name="radius"> </param>
        /// <returns> canvas image of circle </returns>
        public Image drawCircle(int radius = 25)
        {
            Canvas canvas = createCanvas();

            Ellipse circle = new Ellipse
            {
                Width = (radius * 2),
                Height = (radius * 2)
            };

            // The margin centres the circle: the default radius 25 gives (60 - 50) / 2 = 5, and
            // drawDot's radius 6 gives (60 - 12) / 2 = 24. Integer division drops the half for odd
            // differences, and a radius above 30 gives a negative margin.
            int center = ((int)canvas.Height - (2 * radius)) / 2;
            circle.VerticalAlignment = VerticalAlignment.Center;
            circle.HorizontalAlignment = HorizontalAlignment.Center;
            circle.Margin = new Thickness(center, center, center, center);
            // Here the exterior brush fills the circle and the interior brush draws its 1-unit
            // outline, the reverse of the path shapes.
            circle.Fill = exterior;
            circle.Stroke = interior;
            circle.StrokeThickness = 1;
            canvas.Children.Add(circle);

            return convert(canvas);
        }

        /// <summary>
        /// Uses the caller's brushes instead of the stored ones; the 55-unit circle sits at the
        /// canvas origin with no margin, leaving 5 units free at the right and bottom.
        /// </summary>
        public Image drawCircle(Brush fill, Brush Stroke)
        {
            Canvas canvas = createCanvas();

            Ellipse circle = new Ellipse
            {
                Width = 55,
                Height = 55,
                Fill = fill,
                Stroke = Stroke,
                StrokeThickness = 5

            };

            
            canvas.Children.Add(circle);

            return convert(canvas);
        }




        public Image drawRhomb()
        {
            Canvas canvas = createCanvas();
            // Rhombus with its corners at the edge midpoints of a 50-unit box, shown at 5..55
            // after the path margin.
            Path path = createPath("M 25,0 L 50,25 L 25,50 L 0,25 L 25,0 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }


        public Image drawTDown()
        {
            Canvas canvas = createCanvas();
            // Downward-pointing triangle with its apex at bottom centre (25,50) and its base along
            // the top edge, since y grows downward in WPF.
            Path path = createPath("M 25,50 L 50,0 L 0,0 L 25,50 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }

        public Image drawLeft()
        {
            Canvas canvas = createCanvas();
            // Left-pointing triangle only 25 units wide, so it fills the left half of the icon
            // area.
            Path path = createPath("M 0,25 L 25,0 L 25,50 L 0,25 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }

        public Image drawTUp()
        {
            Canvas canvas = createCanvas();
            // Upward-pointing triangle with its apex at top centre and its base along y = 50.
            Path path = createPath("M 25,0 L 50,50 L 0,50 L 25,0 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }

        public Image drawSquare(int h_size = 25)
        {
            Canvas canvas = createCanvas();
            System.Windows.Shapes.Rectangle square = new System.Windows.Shapes.Rectangle()
            {
                Width = 2 * h_size,
                Height = 2 * h_size,
            };
            // Same centring as drawCircle: the default h_size 25 gives a 50-unit square with a
            // 5-unit margin. Unlike drawCircle(int), interior fills the square and exterior
            // outlines it.
            int center = ((int)canvas.Height - (2 * h_size)) / 2;
            square.VerticalAlignment = VerticalAlignment.Center;
            square.HorizontalAlignment = HorizontalAlignment.Center;
            square.Margin = new Thickness(center, center, center, center);
            square.Fill = interior;
            square.Stroke = exterior;
            square.StrokeThickness = 1;
            canvas.Children.Add(square);

            return convert(canvas);
        }

        public Image drawDot()
        {
            // Radius 6 gives a 12-unit circle with a margin of 24, which puts it in the middle of
            // the 60-unit icon.
            return drawCircle(6);
        }


        public Image drawDCross()
        {
            Canvas canvas = createCanvas();
            // Two open diagonal lines form an X; they enclose no area, so only the exterior stroke
            // shows.
            Path path = createPath("M 0,0 L 50,50"),
                other_path = createPath("M 50,0 L 0,50");

            canvas.Children.Add(path);
            canvas.Children.Add(other_path);

            return convert(canvas);


        }

        public Image drawVCross()
        {
            Canvas canvas = createCanvas();
            // A horizontal and a vertical line through (25,25) form a plus sign.
            Path path = createPath("M 0,25 L 50,25"),
                other_path = createPath("M 25,0 L 25,50");

            canvas.Children.Add(path);
            canvas.Children.Add(other_path);

            return convert(canvas);
        }

        public Image drawTarget()
        {
            Canvas canvas = createCanvas();
            // The cross lines run from -20 to 70, beyond the 60-pixel bitmap, so they are cut at
            // the image edges and span the whole icon. The four wedges are quarter circles of
            // radius 25 about (25,25). Lower-right and upper-left are filled with the interior
            // brush, while lower-left and upper-right are outline only, giving alternating
            // quarters.
            Path
                path = createPath("M -20,25 L 70,25"),
                other_path = createPath("M 25,-20 L 25,70"),
                path_1 = createPath("M 25,25 L 50,25 A 25,25 0 0 1 25,50 z"),
                path_2 = createPathNoFill("M 25,25 L 25,50 A 25,25 0 0 1 0,25 z", true),
                path_3 = createPath("M 25,25 L 0,25 A 25,25 0 0 1 25,0 z"),
                path_4 = createPathNoFill("M 25,25 L 25,0 A 25,25 0 0 1 50,25 z", true);

            // The wedges are added after the cross lines, so the filled quarters paint over the
            // lines where they overlap.
            canvas.Children.Add(path);
            canvas.Children.Add(other_path);
            canvas.Children.Add(path_1);
            canvas.Children.Add(path_2);
            canvas.Children.Add(path_3);
            canvas.Children.Add(path_4);

            double
                left = -25,
                right = 25;
            canvas.SetValue(Canvas.LeftProperty, left);
            canvas.SetValue(Canvas.RightProperty, right);
            canvas.SetValue(Canvas.TopProperty, left);
            canvas.SetValue(Canvas.BottomProperty, right);

            return convert(canvas);
        }

        /// <summary>
        /// Half-size canvas for the Small variants; shapes keep the 5-unit path margin, so a
        /// 20-unit shape covers 5..25 of the 30-pixel image.
        /// </summary>
        public Canvas createCanvasSmall()
        {
            return new Canvas()
            {
                Width = 30,
                Height = 30
            };
        }

        private TextBlock createTextBlock(String text)
        {
            return new TextBlock()
            {
                Text = text,
                Margin = new Thickness(35, 5, 0, 5)
            };
        }

        /// <summary>
        /// Positions text by its left and top margins only; the right and bottom margins are 0.
        /// </summary>
        private TextBlock createTextBlock(String text, double margin, double top_margin = 4)
        {
            return new TextBlock()
            {
                Text = text,
                Margin = new Thickness(margin, top_margin, 0, 0)
            };
        }

        ///<summary>
        ///The methods below are the same functions as above but with smaller sizes for the thumbnails
        ///</summary>
        public Image drawRhombSmall()
        {
            Canvas canvas = createCanvasSmall();
            // A 20-unit rhombus, the half-scale counterpart of drawRhomb's 50-unit shape.
            Path path = createPath("M 10,0 L 20,10 L 10,20 L 0,10 L 10,0 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }

        public Image drawTDownSmall()
        {
            Canvas canvas = createCanvasSmall();
            // The drawTDown triangle scaled to 20 units, with the same vertex order.
            Path path = createPath("M 10,20 L 20,0 L 0,0 L 10,20 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }

        public Image drawTUpSmall()
        {
            Canvas canvas = createCanvasSmall();
            // The drawTUp triangle scaled to 20 units, with the same vertex order.
            Path path = createPath("M 10,0 L 20,20 L 0,20 L 10,0 z");

            canvas.Children.Add(path);

            return convert(canvas);
        }





        public Image drawDot(String text)
        {
            Canvas canvas = createCanvas();
            // A 5-unit dot at (10,10), with the label placed 25 units from the left and 4 from the
            // top. On the 60-unit canvas, any text extending past 60 units is cut from the image.
            Ellipse dot = new Ellipse()
            {
                Width = 5,
                Height = 5,
                Margin = new Thickness(10, 10, 10, 10)
            };
            dot.Fill = exterior;
            canvas.Children.Add(dot);
            canvas.Children.Add(createTextBlock(text, 25));
            return convert(canvas);
        }

        public Image drawDCrossSmall()
        {
            Canvas canvas = createCanvasSmall();
            // A 20-unit X on the small canvas, built the same way as drawDCross.
            Path
                path = createPath("M 0,0 L 20,20"),
                second_path = createPath("M 20,0 L 0,20");

            canvas.Children.Add(path);
            canvas.Children.Add(second_path);

            return convert(canvas);
        }


        public Image drawVCrossSmall()
        {
            Canvas canvas = createCanvasSmall();
            // A 20-unit plus sign crossing at (10,10).
            Path
                path = createPath("M 0,10 L 20,10"),
                second_path = createPath("M 10,0 L 10,20");

            canvas.Children.Add(path);
            canvas.Children.Add(second_path);

            return convert(canvas);
        }

        public Image drawTargetSmall()
        {
            Canvas canvas = createCanvasSmall();
            // The drawTarget layout at radius 10 about (10,10), with the cross lines running from
            // -5 to 25 so they reach past the 30-pixel edges.
            Path
                path = createPath("M -5,10 L 25,10"),
                other_path = createPath("M 10,-5 L 10,25"),
                path_1 = createPath("M 10,10 L 20,10 A 10,10 0 0 1 10,20 z"),
                path_2 = createPathNoFill("M 10,10 L 10,20 A 10,10 0 0 1 0,10 z", true),
                path_3 = createPath("M 10,10 L 0,10 A 10,10 0 0 1 10,0 z"),
                path_4 = createPathNoFill("M 10,10 L 10,0 A 10,10 0 0 1 20,10 z", true);

            canvas.Children.Add(path);
            canvas.Children.Add(other_path);
            canvas.Children.Add(path_1);
            canvas.Children.Add(path_2);
            canvas.Children.Add(path_3);
            canvas.Children.Add(path_4);

            // Every child added above is a Path, so the loop's cast holds; the stroke drops from
            // createPath's 3 units to 1.
            foreach (Path child in canvas.Children)
            {
                child.StrokeThickness = 1;
            }
            return convert(canvas);
        }

        public Image drawAsTextBlock(String text, int font_size = 10)
        {
            // The canvas starts without a size; its Width and Height are set below from the
            // measured text.
            Canvas canvas = new Canvas();
            int margin = 5;
            TextBlock t_block = createTextBlock(text, margin, margin);
            t_block.FontSize = font_size;
            // FormattedText is given the TextBlock's own font family, style, weight, stretch and
            // size, so the width and height it measures match the space the TextBlock takes.
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(t_block.FontFamily, t_block.FontStyle, t_block.FontWeight, t_block.FontStretch),
                t_block.FontSize,
                Brushes.Black
                , VisualTreeHelper.GetDpi(canvas).PixelsPerDip
                );
            // Adds the 5-unit margin on both sides: text measuring 40 by 13 gives a 50 by 23
            // canvas, and convert's int casts truncate any fractional size.
            canvas.Width = formattedText.Width + (margin * 2);
            canvas.Height = formattedText.Height + (margin * 2);

            // The background rectangle covers the whole canvas and is added before the text, so
            // the text is painted on top of it.
            System.Windows.Shapes.Rectangle background = new System.Windows.Shapes.Rectangle()
            {
                Width = canvas.Width,
                Height = canvas.Height,
                Fill = interior,
                Stroke = exterior,
                StrokeThickness = 2.5
            };

            canvas.Children.Add(background);
            canvas.Children.Add(t_block);

            return convert(canvas);
        }
    }
}
