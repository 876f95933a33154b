// Stand-in for devDept.Eyeshot.ZoomSettings (outside library not served by any registry): the zoom action's settings as plain state.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class ZoomSettings
    {
        public ZoomSettings()
        {
            MouseButton = new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Shift);
            KeysStep = 25;
            Enabled = true;
            Speed = 1;
        }

        public ZoomSettings(MouseButton mouseButton, int keysStep, bool enabled, zoomStyleType style, bool invert, double speed, Color rubberBandColor)
        {
            MouseButton = mouseButton;
            KeysStep = keysStep;
            Enabled = enabled;
            Style = style;
            Invert = invert;
            Speed = speed;
            RubberBandColor = rubberBandColor;
        }

        public MouseButton MouseButton { get; set; }

        public int KeysStep { get; set; }

        public bool Enabled { get; set; }

        public zoomStyleType Style { get; set; }

        public bool Invert { get; set; }

        public double Speed { get; set; }

        public Color RubberBandColor { get; set; }

    public bool FitLabels { get; set; }

    public int FitMargin { get; set; }
    }
}
