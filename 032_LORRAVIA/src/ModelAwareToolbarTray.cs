using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// The toolbars of a main window, each shown or hidden by the active view mode (see the
    /// toolbar visibility converters). Replacing a bar or button (even by itself) raises a
    /// collection change, which makes the toolbars rebuild.
    /// </summary>
    public class ModelAwareToolbarTray
    {
        public ObservableCollection<ToolbarModel> BarsSource { get; } = new ObservableCollection<ToolbarModel>();
    }
}
