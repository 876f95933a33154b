namespace LORRAVIA
{
    /// <summary>
    /// A notification with no arguments: geometry changed, a point was set, a list was refreshed.
    /// </summary>
    public delegate void RFCGenericEventHandler();
}
