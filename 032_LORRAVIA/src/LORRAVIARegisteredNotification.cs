namespace LORRAVIA
{
    /// <summary>
    /// A notification that has been raised in a view; the display settings keep the list of them
    /// (with the scene) for the notifications dialog.
    /// </summary>
    public class LORRAVIARegisteredNotification
    {
    }
}
