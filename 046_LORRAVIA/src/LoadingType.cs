using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Gets the LoadingType as an integer
    /// Values of 0,1,2,3,4
    /// </summary>
    public enum LoadingType
    {
        /// <summary>
        /// Loading type none is given a value of 0.
        /// </summary>
        [System.ComponentModel.Description("Canceled / Unknown")]
        NONE = 0,

        /// <summary>
        /// Uniform lateral force arises in a plane normal to granular material.
        /// The magnitude is proportional to the vertical height (given load factor), inversely proportional to default bulk density 
        /// and the depth of the vertical surface.
        /// Loading type lateral pressure is given a value 1.
        /// </summary>
        [System.ComponentModel.Description("Lateral Force")]
        LATERAL_PRESSURE = 1,

        /// <summary>
        /// Force that acts normal to a given surface.
        /// Loading type normal pressure is given a value 2.
        /// </summary>
        [System.ComponentModel.Description("Normal Pressure")]
        NORMAL_PRESSURE = 2,

        /// <summary>
        /// Force that acts parallel to a plane.
        /// Loading type shear pressure is given a value 3.
        /// </summary>
        [System.ComponentModel.Description("Shear Pressure")]
        SHEAR_PRESSURE = 3,

        /// <summary>
        /// A known quantity of body force totaling the given load factor that is to act on a region.
        /// Loading type body force is given a value 4.
        /// </summary>
        [System.ComponentModel.Description("Body Force")]
        BODY_FORCE = 4
    };
}
