using System.Windows.Input;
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
        /// The name the command is shown with.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// The key of the command's icon in the theme's icon dictionaries; null for none.
        /// </summary>
        public string IconKey { get; set; }

        /// <summary>
        /// The icon of IconKey in the current theme (read again when a theme change rebuilds the
        /// menus); null without an icon key.
        /// </summary>
        public ImageSource Glyph
        {
            get { return string.IsNullOrEmpty(IconKey) ? null : GetImageSourceFromIcon(Workspace.iconControl.GetIconFromDictionary(IconKey)); }
        }

        /// <summary>
        /// The command the model sends; null for a model that only names a submenu.
        /// </summary>
        public ICommand Command { get; set; }

        /// <summary>
        /// The image of an icon file at the given size (see IconControl.GetImageSourceFromIcon).
        /// </summary>
        public static ImageSource GetImageSourceFromIcon(string iconFile, double size = 16)
        {
            return IconControl.GetImageSourceFromIcon(iconFile, size);
        }
    }
}
