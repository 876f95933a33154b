/*
 * Declares a handler that receives both the old and the new geometry node.
 */
using LORRAVIA;

namespace BlockModel
{
    public interface IExternalSetHandleable
    {
        void HandleExternalSet(GeometryNode oldNode, GeometryNode newNode);
    }
}
