namespace LORRAVIA
{
    /// <summary>
    /// this class contains ABSOLUTELY NO DATA whats soever.  It should only be used for its type checking (for polymorphsim with generics)
    /// </summary>
    public class NoDataObject
    {
        /// <summary>
        /// The single shared instance. The protected constructor means only subclasses can create
        /// others.
        /// </summary>
        public static NoDataObject Instance { get; private set; } = new NoDataObject();
        protected NoDataObject() { }
    }
}
