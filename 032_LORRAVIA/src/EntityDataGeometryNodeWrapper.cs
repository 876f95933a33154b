/*
 * Holds a GeometryNode given at construction and exposes it read-only through
 * IGeometryNodeWrapper.
 */
using devDept.Eyeshot;

namespace LORRAVIA
{
    public class EntityDataGeometryNodeWrapper : IGeometryNodeWrapper
    {
        public EntityDataGeometryNodeWrapper(GeometryNode geometryNode)
        {
            GeometryNode = geometryNode;
        }

        public GeometryNode GeometryNode { get; }
    }
}
