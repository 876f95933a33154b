// Stand-in for devDept.Eyeshot.PanSettings (outside library not served by any registry): the pan action's settings as plain state.

namespace devDept.Eyeshot
{
    public class PanSettings
    {
        public PanSettings()
        {
            MouseButton = new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Ctrl);
            KeysStep = 25;
            Enabled = true;
        }

        public PanSettings(MouseButton mouseButton, int keysStep, bool enabled)
        {
            MouseButton = mouseButton;
            KeysStep = keysStep;
            Enabled = enabled;
        }

        public MouseButton MouseButton { get; set; }

        public int KeysStep { get; set; }

        public bool Enabled { get; set; }
    }
}
