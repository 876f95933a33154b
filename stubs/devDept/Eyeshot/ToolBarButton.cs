// Stand-in for devDept.Eyeshot.ToolBarButton (outside library not served by any registry): a toolbar button as plain state; it is never drawn or clicked on screen.
using System;
using System.Drawing;

namespace devDept.Eyeshot
{

    public class ToolBarButton
    {
        public enum styleType
        {
            PushButton,
            ToggleButton,
        }

        public ToolBarButton(Image image, string name, string toolTipText, styleType style, bool visible)
            : this(image, name, toolTipText, style, visible, true)
        {
        }

        public ToolBarButton(Image image, string name, string toolTipText, styleType style, bool visible, bool enabled)
        {
            Image = image;
            Name = name;
            ToolTipText = toolTipText;
            Style = style;
            Visible = visible;
            Enabled = enabled;
        }

        /// <summary>A button drawn from a WPF image (the WPF viewport's toolbar).</summary>
        public ToolBarButton(System.Windows.Media.ImageSource image, string name, string toolTipText, styleType style, bool visible)
            : this(null, name, toolTipText, style, visible, true)
        {
            ImageSource = image;
        }

        public event EventHandler Click;

        public System.Windows.Media.ImageSource ImageSource { get; set; }

        public Image Image { get; set; }

        public Image HoverImage { get; set; }

        public Image DownImage { get; set; }

        public string Name { get; set; }

        public string ToolTipText { get; set; }

        public styleType Style { get; set; }

        public bool Visible { get; set; }

        public bool Enabled { get; set; }

        public bool Pushed { get; set; }
    }
}
