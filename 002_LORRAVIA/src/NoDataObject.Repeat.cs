namespace LORRAVIA
{
    /// <summary>
    /// This is meant to use as a proxy result of a computeModule (i.e. Function).
    /// </summary>
    public class NoDataObject
    {
        /// <summary>
        /// Single shared instance; the protected constructor leaves subclasses as the only way to
        /// make others.
        /// </summary>
        public static NoDataObject Instance { get; private set; } = new NoDataObject();

        protected NoDataObject() { }
    }
}
