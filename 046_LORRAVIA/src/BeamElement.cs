/*
 * Names two beam formulations, Bernoulli and Timoshenko, and two beam types, standard and truss,
 * each with a Description text.
 */
namespace LORRAVIA
{
    public enum BeamElementFormulation
    {
        [System.ComponentModel.Description("Bernoulli")]
        BERNOULLI,
        [System.ComponentModel.Description("Timoshenko")]
        TIMOSHENKO
    }

    public enum BeamType
    {
        [System.ComponentModel.Description("Standard")]
        STANDARD,
        [System.ComponentModel.Description("Truss")]
        TRUSS
    }
}
