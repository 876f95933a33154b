// Stand-in for devDept.Eyeshot.ToolBar (outside library not served by any registry): a viewport's toolbar as plain state (position, visibility, buttons); it is never drawn, so it covers no part of the screen.
using System.Collections.Generic;
using System.Drawing;

namespace devDept.Eyeshot
{

    public class ToolBar
    {
        public enum positionType
        {
            TopLeft,
            TopCenter,
            TopRight,
            CenterLeft,
            CenterRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
            Left,
            HorizontalTopCenter,
            VerticalBottomRight,
        }

        public ToolBar(positionType position, bool visible, ToolBarButton[] buttons)
        {
            Position = position;
            Visible = visible;
            Buttons = new List<ToolBarButton>(buttons ?? new ToolBarButton[0]);
        }

        /// <summary>The standard toolbar: home, magnifying glass, zoom window, zoom, pan, rotate and zoom fit.</summary>
        public static ToolBar GetDefaultToolBar()
        {
            return new ToolBar(positionType.HorizontalTopCenter, true, new ToolBarButton[]
            {
                new HomeToolBarButton("Home", ToolBarButton.styleType.PushButton, true, true),
                new MagnifyingGlassToolBarButton("Magnifying Glass", ToolBarButton.styleType.ToggleButton, true, true),
                new ZoomWindowToolBarButton("Zoom Window", ToolBarButton.styleType.ToggleButton, true, true),
                new ZoomToolBarButton("Zoom", ToolBarButton.styleType.ToggleButton, true, true),
                new PanToolBarButton("Pan", ToolBarButton.styleType.ToggleButton, true, true),
                new RotateToolBarButton("Rotate", ToolBarButton.styleType.ToggleButton, true, true),
                new ZoomFitToolBarButton("Zoom Fit", ToolBarButton.styleType.PushButton, true, true),
            });
        }

        public positionType Position { get; set; }

        public bool Visible { get; set; }

        public bool IsEnabled { get; set; } = true;

        public List<ToolBarButton> Buttons { get; }

        /// <summary>The toolbar's screen rectangle in a viewport; it is never drawn, so it is empty.</summary>
        public Rectangle GetBounds(Viewport viewport)
        {
            return Rectangle.Empty;
        }

        /// <summary>Whether a screen point lies on the toolbar; it is never drawn, so none does.</summary>
        public bool Contains(Point mousePosition)
        {
            return false;
        }
    }
}
