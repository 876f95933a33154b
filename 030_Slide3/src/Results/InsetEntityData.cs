using System.Drawing;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// One piece of a geology volume left after cutting away the sliding mass, with the colour of
    /// the material applied to its node and the node it was cut from.
    /// </summary>
    public class InsetEntityData
    {
        public Entity Ent { get; private set; }
        public Color Colour { get; set; }
        public GeometryNode Node { get; private set; }

        public InsetEntityData(Entity ent, Color colour, GeometryNode node)
        {
            Ent = ent;
            Colour = colour;
            Node = node;
        }
    }
}
