namespace LORRAVIA
{
    /// <summary>
    /// Indicate that the object has a corresponding ViewOptionsBase.<br />
    /// Presently used to bootstrap the two-way binding of the properties <br />
    /// between the dynamic non-read-only ViewOptionsBase classes
    /// and the ordinary classes that we diagnoses their corressponding dynamic
    /// non-read-only ViewOptionsBase object properties.
    /// </summary>
    public interface IGenericViewOptionsProvider
    {
        /// <summary>
        /// Returned as the base type, so binding code works without knowing the concrete options
        /// class.
        /// </summary>
        ViewOptionsBase ViewOptionsAsBase { get; }
    }
}
