/*
 * Makes the DevExpress editors select all their text when keyboard focus arrives: both edit
 * subclasses attach one shared handler, which queues SelectAll on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;

namespace LORRAVIA.UserInterface
{
    public static class LORRAVIATextEditBaseBehaviour

    {
#pragma warning disable S2930 
        public static void HandleIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var edit = sender as TextEditBase;
            // Only a change to true (focus arriving) selects; losing focus does nothing.
            if (edit != null && args.NewValue is Boolean && (Boolean)args.NewValue == true)
            {
                // Queued at Background priority so it runs after the input and focus work already
                // pending on the dispatcher.
                edit.Dispatcher.BeginInvoke(new Action(() => { edit.SelectAll(); }), DispatcherPriority.Background);
            }
        }
#pragma warning restore S2930 
    }

    public class LORRAVIASpinEdit : SpinEdit, ITextControl
    {
        public LORRAVIASpinEdit()
        {
            // Lets focus leave the editor even while its value fails validation.
            this.InvalidValueBehavior = DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveEditor;
            this.IsKeyboardFocusWithinChanged += LORRAVIATextEditBaseBehaviour.HandleIsKeyboardFocusWithinChanged;
        }

        /// <summary>
        /// This explicit implementation makes Text read-only through ITextControl; it returns the
        /// editor's base Text.
        /// </summary>
        string ITextControl.Text
        {
            get
            {
                return base.Text;
            }
        }
    }

    public class LORRAVIATextEdit : TextEdit
    {
        public LORRAVIATextEdit()
        {
            this.IsKeyboardFocusWithinChanged += LORRAVIATextEditBaseBehaviour.HandleIsKeyboardFocusWithinChanged;
        }
    }

    public class LORRAVIATextBox : TextBox
    {
        public LORRAVIATextBox()
        {
        }
    }
}
