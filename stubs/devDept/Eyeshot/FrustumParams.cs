// Stand-in for devDept.Eyeshot.FrustumParams (outside library not served by any registry): the arguments of an entity's in-frustum test: the planes bounding the view volume.
using devDept.Geometry;

namespace devDept.Eyeshot
{
    public class FrustumParams
    {
        public FrustumParams(PlaneEquation[] frustum, Environment environment)
        {
            Frustum = frustum;
        }

        public PlaneEquation[] Frustum { get; set; }
    }
}
