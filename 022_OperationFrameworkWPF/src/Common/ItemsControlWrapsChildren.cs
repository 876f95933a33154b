namespace OperationFrameworkWPF.Common
{
    using System.Windows;
    using System.Windows.Controls;

    /// <inheritdoc/>
    public class ItemsControlWrapsChildren : ItemsControl
    {
        /// <inheritdoc/>
        protected override DependencyObject GetContainerForItemOverride() => new ContentControl();

        /// <inheritdoc/>
        protected override bool IsItemItsOwnContainerOverride(object item) => false;
    }
}
