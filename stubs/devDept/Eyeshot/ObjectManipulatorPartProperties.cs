// Stand-in for devDept.Eyeshot.ObjectManipulatorPartProperties (outside library not served by any registry): the look of one part of the transform gizmo (colour, visibility, selectability) as plain state.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class ObjectManipulatorPartProperties
    {
        public ObjectManipulatorPartProperties(Color color, bool visible, bool selectable)
        {
            Color = color;
            Visible = visible;
            Selectable = selectable;
        }

        public Color Color { get; set; }

        public bool Visible { get; set; }

        public bool Selectable { get; set; }
    }
}
