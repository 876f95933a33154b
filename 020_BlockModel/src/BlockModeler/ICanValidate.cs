namespace LORRAVIA
{
    /// <summary>
    /// Parameters that can tell whether their current values are acceptable, before a dialog
    /// takes them.
    /// </summary>
    public interface ICanValidate
    {
        /// <summary>
        /// True when the parameters hold no error.
        /// </summary>
        bool ValidateParameters();
    }
}
