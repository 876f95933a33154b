using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /// <summary>
    /// This corresponds to friction type for geotextiles. 
    /// This is used to indicate if the friction the user is entering is 
    /// evaluated for interaction constant, friction angle or friction constant.
    /// </summary>
    public enum GeosyntheticFrictionFactorFunctionType
    {
        /// <summary>
        /// CONSTANT takes a single interaction value, while FDEPTH takes a factor that varies with
        /// depth.
        /// </summary>
        [DescriptionWithFileLabel("Constant", "Constant")]
        CONSTANT = 0, //Interaction Constant
        [DescriptionWithFileLabel("F(depth)", "F(depth)")]
        FDEPTH = 1 //Interaction factor which is function of depth
    };
}
