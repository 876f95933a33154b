// Stand-in for RFCInterpolationTypeCLI of the native interpolation engine's interop (not to be had):
// the engine's 2D and 3D interpolation methods.
namespace RFCInterpolationInterop
{
    public class RFCInterpolationTypeCLI
    {
        public enum InterpolationType2DManaged
        {
            nearest_neighbour,
            linear,
            kriging,
            universal_kriging,
            power_law,
            multiquadric
        }

        public enum InterpolationType3DManaged
        {
            nearest_neighbour,
            linear,
            hybrid,
            kriging,
            polynomial_linear,
            multiquadric,
            universal_kriging,
            polynomial_exponential,
            inverse_distance,
            natural_neighbour
        }
    }
}
