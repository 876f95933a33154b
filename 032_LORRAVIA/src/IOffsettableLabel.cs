/*
 * Contract for labels that can be shifted by a Vector3D offset.
 */
using devDept.Geometry;

namespace LORRAVIA
{
    public interface IOffsettableLabel
    {
        void applyOffset(Vector3D offset);
    }
}
