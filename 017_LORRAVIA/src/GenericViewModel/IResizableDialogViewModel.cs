namespace LORRAVIA.GenericViewModel
{
    /// <summary>
    /// interface for an resizable window (either model or non-model.)
    /// </summary>
    public interface IResizableDialogViewModel
    {
        /// <summary>
        /// Tells the dialog whether it may be resized; DialogWidth and DialogHeight give its size.
        /// </summary>
        bool isResizable { get; }
        double DialogWidth { get; }
        double DialogHeight { get; }
    }
}
