/*
 * Delegate for simplify-triangulation handlers that take a sender and the event args and return a
 * bool.
 */
namespace LORRAVIA
{
	public delegate bool SimplifyTriangulationEventHandler(object sender, SimplifyTriangulationEventArgs args);
}
