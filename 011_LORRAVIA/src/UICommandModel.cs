using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The model of a command as the menus, toolbars and the properties pane show it. A command
    /// can leave a transient message on it, such as a hint on how to enable it.
    /// </summary>
    public class UICommandModel : PropertyChangedRaiser
    {
        private string _transientMessage = "";

        /// <summary>
        /// A hint shown with the command until the command changes it (empty for none).
        /// </summary>
        public string TransientMessage
        {
            get { return _transientMessage; }
            set { _set_field_and_notify_if_changed(ref _transientMessage, value); }
        }

        /// <summary>
        /// The image of an icon file at the given size (see IconControl.GetImageSourceFromIcon).
        /// </summary>
        public static ImageSource GetImageSourceFromIcon(string iconFile, double size = 16)
        {
            return IconControl.GetImageSourceFromIcon(iconFile, size);
        }
    }
}
