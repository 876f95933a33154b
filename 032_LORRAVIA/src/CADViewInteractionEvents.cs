/*
 * Exposes mouse, keyboard and focus events for a CAD view, plus static Raise methods that route
 * input to them. Each Raise method finds the CADViewInteractionEvents attached to
 * sender.CADProject through CADViewInteractionAttachmentSource. It fires the matching event only
 * when such an object is attached and the event has subscribers, passing the CADProjectViewContext
 * as the sender. Mouse up, click and double-click, and all three key methods, then call
 * CommandManager.InvalidateRequerySuggested, even when nothing was attached.
 */
using System;
using System.Windows;
using System.Windows.Forms;


namespace LORRAVIA
{
    public class CADViewInteractionEvents {
        /// <summary>
        /// The mouse and key events use Windows Forms handler types, while the attachment itself is
        /// a WPF dependency property.
        /// </summary>
        public event System.Windows.Forms.MouseEventHandler MouseMove;
        public event System.Windows.Forms.MouseEventHandler MouseWheel;
        public event System.Windows.Forms.MouseEventHandler MouseDown;
        public event System.Windows.Forms.MouseEventHandler MouseUp;
        public event System.Windows.Forms.MouseEventHandler MouseClick;
        public event System.Windows.Forms.MouseEventHandler MouseDoubleClick;
        public event EventHandler MouseEnter;
        public event EventHandler MouseHover;
        public event EventHandler MouseLeave;

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;

        public event EventHandler GotFocus;
        public event EventHandler LostFocus;

        public static void RaiseMouseMove(CADProjectViewContext sender, MouseEventArgs args) {
            // If CADProject is not a DependencyObject, the as-cast yields null, so
            // GetInteractionEvents returns null and nothing fires.
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            // An event with no subscribers is null, so both checks are needed before invoking.
            if (evt != null && evt.MouseMove != null)
                evt.MouseMove(sender, args);
        }
        public static void RaiseMouseWheel(CADProjectViewContext sender, MouseEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseWheel != null)
                evt.MouseWheel(sender, args);
        }
        public static void RaiseMouseUp(CADProjectViewContext sender, MouseEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseUp != null)
                evt.MouseUp(sender, args);

            // Asks WPF commands to re-evaluate CanExecute after the handlers run, since a mouse
            // release can change command state.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        public static void RaiseMouseDown(CADProjectViewContext sender, MouseEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            // Mouse down, move, wheel, enter, hover and leave do not trigger a command requery.
            if (evt != null && evt.MouseDown != null)
                evt.MouseDown(sender, args);
        }
        public static void RaiseMouseClick(CADProjectViewContext sender, MouseEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseClick != null)
                evt.MouseClick(sender, args);

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        public static void RaiseMouseDoubleClick(CADProjectViewContext sender, MouseEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseDoubleClick != null)
                evt.MouseDoubleClick(sender, args);

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        public static void RaiseMouseEnter(CADProjectViewContext sender, EventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseEnter!=null)
                evt.MouseEnter(sender, args);
        }
        public static void RaiseMouseHover(CADProjectViewContext sender, EventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseHover != null)
                evt.MouseHover(sender, args);
        }
        public static void RaiseMouseLeave(CADProjectViewContext sender, EventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.MouseLeave != null)
                evt.MouseLeave(sender, args);
        }

        public static void RaiseKeyDown(CADProjectViewContext sender, KeyEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.KeyDown != null)
                evt.KeyDown(sender, args);

            // Key events requery commands, so shortcuts and enabled states refresh after each
            // keystroke.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        public static void RaiseKeyUp(CADProjectViewContext sender, KeyEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.KeyUp != null)
                evt.KeyUp(sender, args);

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        public static void RaiseKeyPress(CADProjectViewContext sender, KeyPressEventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.KeyPress != null)
                evt.KeyPress(sender, args);

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        public static void RaiseGotFocus(CADProjectViewContext sender, EventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            // Focus changes are forwarded without a command requery.
            if (evt != null && evt.GotFocus != null)
                evt.GotFocus(sender, args);
        }
        public static void RaiseLostFocus(CADProjectViewContext sender, EventArgs args) {
            var evt = CADViewInteractionAttachmentSource.GetInteractionEvents(sender.CADProject as DependencyObject);

            if (evt != null && evt.LostFocus != null)
                evt.LostFocus(sender, args);
        }
    }
}
