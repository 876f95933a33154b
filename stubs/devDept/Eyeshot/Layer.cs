// Stand-in for devDept.Eyeshot.Layer (outside library not served by any registry): a named layer with its colour, line weight and visibility as plain state.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class Layer
    {
        public Layer(string name)
            : this(name, Color.Black)
        {
        }

        public Layer(string name, Color color)
        {
            Name = name;
            Color = color;
            LineWeight = 1;
            Visible = true;
        }

        public string Name { get; set; }

        public Color Color { get; set; }

        public float LineWeight { get; set; }

        public bool Visible { get; set; }

        /// <summary>The key under which the layer is kept in a LayerKeyedCollection: its name.</summary>
        public string GetKey()
        {
            return Name;
        }
    }
}
