/*
 * Compares vector directions by the sign of the dot product; perpendicular vectors count as
 * neither same nor opposite.
 */
using devDept.Geometry;

namespace LORRAVIA.Bolts
{
    public class VectorsOppositeDirectionValidator
    {
        public bool DirectionsOpposite(Vector3D v1, Vector3D v2) => Vector3D.Dot(v1, v2) < 0;
        public bool DirectionsSame(Vector3D v1, Vector3D v2) => Vector3D.Dot(v1, v2) > 0;
    }
}
