// Stand-in for devDept.Eyeshot.DrawParams (outside library not served by any registry): the arguments of an entity's draw call.
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class DrawParams : GfxEnvironmentParams
    {
        public ShaderParameters ShaderParams { get; set; }

        public Transformation Transformation { get; set; }

        public double[] ModelViewProj { get; set; }

        public bool Selected { get; set; }

        public bool PlanarReflections { get; set; }

        public double Deviation { get; set; }

        /// <summary>The planes bounding the view volume.</summary>
        public PlaneEquation[] Frustum { get; set; }
    }
}
