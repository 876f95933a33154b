using System;

namespace LORRAVIA
{
    /// <summary>
    /// The message bar (flow bar) of a 3D document view: the hyperlink of the message it shows
    /// runs the action set with the message.
    /// </summary>
    public class FlowbarNotifications : PropertyChangedRaiser
    {
        /// <summary>
        /// What clicking the message's hyperlink does; nothing while no message has a link.
        /// </summary>
        public Action HyperlinkAction { get; set; }

        /// <summary>
        /// Called when the user clicks the hyperlink of the message.
        /// </summary>
        public void HyperlinkClicked()
        {
            HyperlinkAction?.Invoke();
        }
    }
}
