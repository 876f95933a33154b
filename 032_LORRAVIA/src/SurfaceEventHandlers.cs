/*
 * Boolean-returning handlers for building surfaces. The points variant also outputs the point
 * count after simplification.
 */
namespace LORRAVIA
{
	public delegate bool SurfaceFromContoursEventHandler(object sender, SurfaceFromContoursArguments args);

	public delegate bool SurfaceFromPointsEventHandler(object sender, SurfaceFromPointsArguments args, out int pointsAfterSimplification);
}
