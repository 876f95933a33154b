namespace LORRAVIA
{
    /// <summary>
    /// Extends IRFCProperty, so every defaults-backed class also builds a property tree.
    /// </summary>
    public interface IHasDefaultsIO : IRFCProperty
    {
        //File string name
        string DEFAULTS_FILENAME { get; }

        //Callback function that resets defaults of class
        void restore_defaults();
    }
}
