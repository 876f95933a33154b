// Stand-in for DevExpress.Xpf.Editors.ButtonInfoCollection (outside library not served by any
// registry): the buttons of a ButtonEdit.
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Editors
{
    public class ButtonInfoCollection : ObservableCollection<ButtonInfoBase>
    {
    }
}
