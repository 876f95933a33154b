/*
 * Describes items laid over a viewport and, for images, tests whether a mouse point lands on them.
 * An element is placed either by aligning it in the viewport with a pixel offset or by a
 * percentage position, and contentAlignment says which point of the content sits at that anchor.
 * Text and image subclasses add what is drawn. Image hit tests rely on screenPoint and image being
 * assigned from outside and compare the anchor-minus-mouse offset with bounds taken from
 * contentAlignment. ClickableOverlayImage narrows a hit down to a row index using rowHeight.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace Eyeshot3DView
{
    public class OverlayElement
    {
        /// <summary>
        /// ALIGNMENT places an element by viewportAlignment plus the offset in pt; PERCENTAGE
        /// places it by pt_percentage.
        /// </summary>
        public enum PositionType { ALIGNMENT, PERCENTAGE }
        public bool visible { get; set; }
        public string ID { get; set; }
        public PositionType OverlayPositionType { get; set; }
        public System.Drawing.ContentAlignment viewportAlignment { get; set; }
        public System.Drawing.ContentAlignment contentAlignment { get; set; }
        /// <summary>
        /// Pixel offset given to the offset constructor; every other constructor leaves it at (0,
        /// 0).
        /// </summary>
        public System.Drawing.Point pt;
        public System.Drawing.PointF pt_percentage;
        public int ViewportIndex { get; set; }

        /// <summary>
        /// A default element starts hidden, aligned to the viewport centre, and uses its top-left
        /// corner as the content anchor.
        /// </summary>
        public OverlayElement()
        {
            visible = false;
            OverlayPositionType = PositionType.ALIGNMENT;
            viewportAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            contentAlignment = System.Drawing.ContentAlignment.TopLeft;
            ID = "";
            pt = new System.Drawing.Point(0);
            pt_percentage = new System.Drawing.PointF(0, 0);
            ViewportIndex = 0;
        }
        /// <summary>
        /// Percentage placement makes the element visible at once and leaves pt at zero.
        /// </summary>
        public OverlayElement(string id, float xPos_percent, float yPos_percent, System.Drawing.ContentAlignment content_alignment, int viewIndex)
        {
            visible = true;
            OverlayPositionType = PositionType.PERCENTAGE;
            viewportAlignment = System.Drawing.ContentAlignment.MiddleCenter; // not used when percentage is used as positioning system
            contentAlignment = content_alignment;
            ID = id;
            pt = new System.Drawing.Point(0, 0);
            pt_percentage = new System.Drawing.PointF(xPos_percent, yPos_percent);
            ViewportIndex = viewIndex;
        }
        /// <summary>
        /// Alignment placement with no offset, so pt stays at zero.
        /// </summary>
        public OverlayElement(string id, System.Drawing.ContentAlignment vp_align, System.Drawing.ContentAlignment content_alignment, int viewIndex)
        {
            visible = true;
            OverlayPositionType = PositionType.ALIGNMENT;
            viewportAlignment = vp_align;
            contentAlignment = content_alignment;
            ID = id;
            pt = new System.Drawing.Point(0, 0);
            pt_percentage = new System.Drawing.PointF(0, 0);  // not used when alignment is used as positioning system
            ViewportIndex = viewIndex;
        }
        /// <summary>
        /// Alignment placement whose pixel offset from the aligned viewport point is stored in pt.
        /// </summary>
        public OverlayElement(string id, System.Drawing.ContentAlignment vp_align, System.Drawing.Point offset, System.Drawing.ContentAlignment content_alignment, int viewIndex)
        {
            visible = true;
            OverlayPositionType = PositionType.ALIGNMENT;
            viewportAlignment = vp_align;
            contentAlignment = content_alignment;
            ID = id;
            pt = offset;
            pt_percentage = new System.Drawing.PointF(0, 0);  // not used when alignment is used as positioning system
            ViewportIndex = viewIndex;
        }
    }

    /// <summary>
    /// Adds the text, colour and font to draw at the element's position.
    /// </summary>
    public class OverlayText : OverlayElement
    {
        public string text;
        public System.Drawing.Color colour;
        public System.Drawing.Font font;

        /// <summary>
        /// The base parameterless constructor runs first, so contentAlignment is TopLeft and
        /// pt_percentage is zero; font stays null until assigned.
        /// </summary>
        public OverlayText()
        {
            visible = false;
            OverlayPositionType = PositionType.ALIGNMENT;
            viewportAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            ID = "";
            pt = new System.Drawing.Point(0);
            text = "";
            ViewportIndex = 0;
            colour = System.Drawing.Color.Black;
            font = null;
        }

        public OverlayText(string id, float xPos_percent, float yPos_percent, System.Drawing.ContentAlignment content_alignment, string txt, int viewIndex, System.Drawing.Color col, System.Drawing.Font f) : base(id, xPos_percent, yPos_percent, content_alignment, viewIndex)
        {
            // txt must not be null, because Clone is called on it.
            text = txt.Clone() as string;
            colour = col;
            font = f;
        }
        public OverlayText(string id, System.Drawing.ContentAlignment viewport_alignment, System.Drawing.ContentAlignment content_alignment, string txt, int viewIndex, System.Drawing.Color col, System.Drawing.Font f) : base(id, viewport_alignment, content_alignment, viewIndex)
        {
            text = txt.Clone() as string;
            colour = col;
            font = f;
        }
        public OverlayText(string id, System.Drawing.ContentAlignment viewport_alignment, System.Drawing.Point offset, System.Drawing.ContentAlignment content_alignment, string txt, int viewIndex, System.Drawing.Color col, System.Drawing.Font f) : base(id, viewport_alignment, offset, content_alignment, viewIndex)
        {
            text = txt.Clone() as string;
            colour = col;
            font = f;
        }
    }

    /// <summary>
    /// Image element whose screenPoint, the anchor in window coordinates with y growing downward,
    /// is assigned from outside and drives both hit tests.
    /// </summary>
    public class OverlayImage : OverlayElement
    {
        public System.Drawing.Bitmap image { get; set; }
        public System.Drawing.Point screenPoint { get; set; }
        
        /// <summary>
        /// Keeps the base defaults, so the element is hidden and image stays null until assigned.
        /// </summary>
        public OverlayImage()
        {
        }

        /// <summary>
        /// Height and Width read the bitmap directly and throw while image is null, which is why
        /// the hit tests check image first.
        /// </summary>
        public int Height { get { return image.Height; } }
        public int Width { get { return image.Width; } }

        /// <summary>
        /// These constructors only forward placement to the base, so image and screenPoint must be
        /// set afterwards.
        /// </summary>
        public OverlayImage(string id, float xPos_percent, float yPos_percent, System.Drawing.ContentAlignment content_alignment, int viewIndex) : base(id, xPos_percent, yPos_percent, content_alignment, viewIndex)
        {
        }

        public OverlayImage(string id, System.Drawing.ContentAlignment viewport_alignment, System.Drawing.ContentAlignment content_alignment, int viewIndex) : base(id, viewport_alignment, content_alignment, viewIndex)
        {
        }
        public OverlayImage(string id, System.Drawing.ContentAlignment viewport_alignment, System.Drawing.Point offset, System.Drawing.ContentAlignment content_alignment, int viewIndex) : base(id, viewport_alignment, offset, content_alignment, viewIndex)
        {
        }

        /// <summary>
        /// Returns true when mousepos lies on the image, inclusive of its edges. It works with d =
        /// screenPoint - mousepos; since y grows downward, a positive d.Y means the mouse is above
        /// the anchor.
        /// </summary>
        public bool IsOverlayImageClicked(System.Drawing.Point mousepos)
        {
            if (visible == false || image == null)
                return false;

            System.Drawing.Point pt = screenPoint;
            System.Drawing.ContentAlignment content_alignment = contentAlignment;
            double minx = 0;
            double maxx = Width;
            double miny = 0;
            double maxy = Height;

            // Bounds on d for each alignment: for BottomRight, d.X lies in [0, Width] and d.Y in
            // [0, Height], so the image spans left and up from the anchor; for TopLeft both ranges
            // are negative, so it spans right and down. E.g. a 40 by 20 TopLeft image at (100, 50)
            // accepts a mouse at (130, 60), where d = (-30, -10).
            switch (content_alignment)
            {
                case System.Drawing.ContentAlignment.BottomRight:
                    minx = 0;
                    maxx = +Width;
                    miny = 0;
                    maxy = +Height;
                    break;
                case System.Drawing.ContentAlignment.BottomCenter:
                    minx = -0.5 * Width;
                    maxx = 0.5 * Width;
                    miny = 0;
                    maxy = +Height;
                    break;
                case System.Drawing.ContentAlignment.BottomLeft:
                    minx = -1 * Width;
                    maxx = 0;
                    miny = 0;
                    maxy = Height;
                    break;
                case System.Drawing.ContentAlignment.MiddleRight:
                    minx = 0;
                    maxx = Width;
                    miny = -0.5 * Height;
                    maxy = 0.5 * Height;
                    break;
                case System.Drawing.ContentAlignment.MiddleCenter:
                    minx = -0.5 * Width;
                    maxx = 0.5 * Width;
                    miny = -0.5 * Height;
                    maxy = 0.5 * Height;
                    break;
                case System.Drawing.ContentAlignment.MiddleLeft:
                    minx = -1 * Width;
                    maxx = 0;
                    miny = -0.5 * Height;
                    maxy = 0.5 * Height;
                    break;
                case System.Drawing.ContentAlignment.TopRight:
                    minx = 0;
                    maxx = Width;
                    miny = -1 * Height;
                    maxy = 0;
                    break;
                case System.Drawing.ContentAlignment.TopCenter:
                    minx = -0.5 * Width;
                    maxx = 0.5 * Width;
                    miny = -1 * Height;
                    maxy = 0;
                    break;
                case System.Drawing.ContentAlignment.TopLeft:
                    minx = -1 * Width;
                    maxx = 0;
                    miny = -1 * Height;
                    maxy = 0;
                    break;
            }

            // In PERCENTAGE mode the x test ignores alignment and treats the anchor as the image's
            // left edge, accepting mouse x from screenPoint.X to screenPoint.X + Width; the y test
            // uses the alignment bounds in both modes.
            if (OverlayPositionType == PositionType.PERCENTAGE)
            {
                if (pt.X - mousepos.X > 0 || pt.X - mousepos.X < -Width)
                {
                    return false;
                }
            }
            else if (pt.X - mousepos.X > maxx || pt.X - mousepos.X < minx)
            {
                return false;
            }

            if (pt.Y - mousepos.Y > maxy || pt.Y - mousepos.Y < miny)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Image divided into rows and columns so that a click can be mapped to a row.
    /// </summary>
    public class ClickableOverlayImage : OverlayImage
    {
        public List<double> colWidth { get; set; }
        public List<double> rowHeight { get; set; }

        /// <summary>
        /// Row found by the last OverlayImageCellClicked call that reached its search, or -1.
        /// </summary>
        public int highlighted_row { get; set; } = -1;  //-1 when nothing is highlighted


        /// <summary>
        /// This constructor leaves colWidth and rowHeight null, so rowHeight must be assigned
        /// before OverlayImageCellClicked is called.
        /// </summary>
        public ClickableOverlayImage()
        {
        }
        /// <summary>
        /// Starts with empty row and column lists, so a hit returns -1 until rows are added.
        /// </summary>
        public ClickableOverlayImage(string id, float xPos_percent, float yPos_percent, System.Drawing.ContentAlignment content_alignment, int viewIndex) : base(id, xPos_percent, yPos_percent, content_alignment, viewIndex)
        {
            colWidth = new List<double>();
            rowHeight = new List<double>();
        }

        public ClickableOverlayImage(string id, System.Drawing.ContentAlignment viewport_alignment, System.Drawing.ContentAlignment content_alignment, int viewIndex) : base(id, viewport_alignment, content_alignment, viewIndex)
        {
            colWidth = new List<double>();
            rowHeight = new List<double>();
        }
        public ClickableOverlayImage(string id, System.Drawing.ContentAlignment viewport_alignment, System.Drawing.Point offset, System.Drawing.ContentAlignment content_alignment, int viewIndex) : base(id, viewport_alignment, offset, content_alignment, viewIndex)
        {
            colWidth = new List<double>();
            rowHeight = new List<double>();
        }

        /// <summary>
        /// Returns the clicked row index and stores it in highlighted_row. The early -1 returns,
        /// for a hidden element, no image or a miss, leave highlighted_row unchanged; a hit resets
        /// it to -1 before the search.
        /// </summary>
        public int OverlayImageCellClicked(System.Drawing.Point mousepos)
        {
            if (visible == false || image == null)
                return -1;

            if (IsOverlayImageClicked(mousepos) == false)
            {
                return -1;
            }

            System.Drawing.Point pt = screenPoint;

            System.Drawing.ContentAlignment content_alignment = contentAlignment;
            double starty = 0;
            // starty is the d.Y of the image's bottom edge: 0 for bottom alignment, -Height/2 for
            // middle and -Height for top.
            switch (content_alignment)
            {
                case System.Drawing.ContentAlignment.BottomLeft:
                case System.Drawing.ContentAlignment.BottomCenter:
                case System.Drawing.ContentAlignment.BottomRight:
                    starty = 0; // start at the very bottom of the image
                    break;
                case System.Drawing.ContentAlignment.MiddleLeft:
                case System.Drawing.ContentAlignment.MiddleCenter:
                case System.Drawing.ContentAlignment.MiddleRight:
                    starty = 0.5 * -Height; // start from the middle of the image
                    break;
                case System.Drawing.ContentAlignment.TopLeft:
                case System.Drawing.ContentAlignment.TopCenter:
                case System.Drawing.ContentAlignment.TopRight:
                    starty = -1 * Height; // start from the top of the image
                    break;
            }

            double cumulativeRowHeight = 0;

            highlighted_row = -1;  //-1 when nothing is highlighted
            // iterate from the bottom row upwards to the top row, checking if the click event y coordinate is within the row's yPos
            for (int j = rowHeight.Count - 1; j >= 0; j--)
            {
                if (pt.Y - mousepos.Y <= rowHeight[j] + cumulativeRowHeight + starty && pt.Y - mousepos.Y >= cumulativeRowHeight + starty)
                {
                    highlighted_row = j;
                }
                cumulativeRowHeight += rowHeight[j];
            }

            return highlighted_row;
        }
    }

}
