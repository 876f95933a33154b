namespace LORRAVIA
{
    /// <summary>
    /// Marks an operation that modifies the external (the outer volume) in place: imprints,
    /// splits and unions hanging under the external. The graph treats the external's children
    /// of this kind as part of the external itself.
    /// </summary>
    public interface IExternalModifier
    {
    }
}
