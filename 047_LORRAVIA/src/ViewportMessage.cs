using System.Windows.Media;

namespace LORRAVIA
{

    /// <summary>
    /// The representation of a line of text visible in the viewport
    /// </summary>
    public class ViewportMessage
    {
        /// <summary>
        /// All values are stored as given and cannot be changed afterwards. Nothing is copied or
        /// checked for null.
        /// </summary>
        public ViewportMessage(string text_, LORRAVIA2DPoint point_, Pen outline_color_)
        {
            text = text_;
            point = point_;
            outline_color = outline_color_;
        }

        public string text { get; }
        public LORRAVIA2DPoint point { get; }
        public Pen outline_color { get; }
    }
}
