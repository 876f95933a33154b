using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The box dragged out for a box selection. It is drawn solid while the view selects only what
    /// lies wholly inside the box, and dashed while it also selects what the box crosses.
    /// </summary>
    public class DragSelectionWindowEntity : SelectionWindowEntity
    {
        private static readonly Brush _fill = CreateFill();
        private readonly CAD2DViewContext _context;

        public DragSelectionWindowEntity(LORRAVIA2DRect rect, CAD2DViewContext viewContext) : base(rect)
        {
            _context = viewContext;
        }

        private static Brush CreateFill()
        {
            var fill = new SolidColorBrush(Color.FromArgb(40, 0, 120, 215));
            fill.Freeze();
            return fill;
        }

        protected override Pen GetPen()
        {
            Pen dashed = ThemeControl.CurrentModePenDictionary["BlueHighlight"];
            if (_context != null && _context.SearchInsideOnly)
            {
                var solid = new Pen(dashed.Brush, dashed.Thickness);
                solid.Freeze();
                return solid;
            }
            return dashed;
        }

        protected override Brush GetFill()
        {
            return _fill;
        }
    }
}
