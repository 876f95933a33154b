using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// One toolbar of a ModelAwareToolbarTray and its buttons.
    /// </summary>
    public class ToolbarModel
    {
        public ObservableCollection<IUICommandWidget> Buttons { get; } = new ObservableCollection<IUICommandWidget>();
    }
}
