namespace LORRAVIA
{
    /// <summary>
    /// This will be used in the Context Menu.
    /// </summary>
    public interface IRenderMode
    {
        /// <summary>
        /// Text shown for this mode in the context menu.
        /// </summary>
        string Description { get; }
    }
}
