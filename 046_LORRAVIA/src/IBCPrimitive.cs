/*
 * Declares a primitive that builds blank entities, on a plane or in 2D, and that writes and reads
 * itself through a serialized element.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public interface IBCPrimitive
    {
        Entity getBlankEntity(Plane plane);
        Entity getBlank2DEntity();

        void Write(SerialHierarchicalObjectElement obj);
        void Read(SerialHierarchicalObjectElement obj);
    }
}
