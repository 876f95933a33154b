using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Used to specify the shear strength model of a bolt
    /// </summary>
    public enum BoltShearStrengthModel
    {
        /// <summary>
        /// The file label matches the display text for both members.
        /// </summary>
        [DescriptionWithFileLabel("Hyperbolic", "Hyperbolic")]
        HYPERBOLIC = 0,
        [DescriptionWithFileLabel("Linear", "Linear")]
        LINEAR = 1
    };

    /// <summary>
    /// Used to specify the type of connection
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Values 0 to 2 are explicit, so a default value means FREE.
        /// </summary>
        [System.ComponentModel.Description("Free")]
        FREE = 0,
        [System.ComponentModel.Description("Hinged")]
        HINGED = 1,
        [System.ComponentModel.Description("Rigid")]
        RIGID = 2
    };
}
