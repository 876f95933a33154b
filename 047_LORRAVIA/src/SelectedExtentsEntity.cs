using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// The bounding rectangle of the selected nodes, shown while the display settings ask for it
    /// (DrawBoundsRect). Its pen is the one the display settings hold for this entity type.
    /// </summary>
    public class SelectedExtentsEntity : SelectionWindowEntity
    {
        private readonly CAD2DDisplaySettings _displaySettings;

        public SelectedExtentsEntity(LORRAVIA2DRect rect, CAD2DDisplaySettings displaySettings) : base(rect)
        {
            _displaySettings = displaySettings;
        }

        protected override Pen GetPen()
        {
            return _displaySettings.GetNodeTypeDrawingPen(GetType());
        }
    }
}
