// Stand-in for devDept.Eyeshot.MouseButton (outside library not served by any registry): the mouse button and modifier keys that start a viewport action.

namespace devDept.Eyeshot
{
    public class MouseButton
    {
        public MouseButton(mouseButtonsZPR button, modifierKeys modifier)
        {
            Button = button;
            ModifierKey = modifier;
        }

        public mouseButtonsZPR Button { get; set; }

        public modifierKeys ModifierKey { get; set; }
    }
}
