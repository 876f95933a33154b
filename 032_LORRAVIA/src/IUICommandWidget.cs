namespace LORRAVIA
{
    /// <summary>
    /// A menu item or button that sends a command; it passes itself as the sender of the command's
    /// UICommandParameter.
    /// </summary>
    public interface IUICommandWidget
    {
        /// <summary>
        /// The command model the widget shows.
        /// </summary>
        UICommandModel ButtonUICommand { get; }
    }
}
