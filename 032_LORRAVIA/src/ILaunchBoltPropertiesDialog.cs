
namespace LORRAVIA
{
    /// <summary>
    /// Interface for launching the bolt properties dialog.<br />
    /// This smell is a result of a refactoring procedure in progress.
    /// </summary>
    public interface ILaunchBoltPropertiesDialog
    {
        /// <summary>
        /// Settable, so the host decides how the properties dialog is shown.
        /// </summary>
        RFCSenderEventHandler ShowPropertiesLauncher { get; set; }
        void OnShowPropertiesCommand();
        BoltData selected_bolt_prop { get; set; }
        DelayedObservableCollection<BoltData> bolt_prop_collection { get; }
        /// <summary>
        /// bolt_prop_collection has no setter, so it is refreshed in place through this method.
        /// </summary>
        void UpdateBoltPropCollection();
    }
}
