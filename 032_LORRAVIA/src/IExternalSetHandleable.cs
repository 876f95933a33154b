/*
 * Receives an old and a new geometry node for handling.
 */
namespace LORRAVIA
{
	public interface IExternalSetHandleable
	{
		void HandleExternalSet(GeometryNode oldNode, GeometryNode newNode);
	}
}
