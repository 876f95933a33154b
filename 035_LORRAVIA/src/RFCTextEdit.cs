/*
 * Text and spin editors that select all of their text when keyboard focus enters them, through one
 * shared handler. RFCTextBox is a plain TextBox subclass with nothing added.
 */
using System;
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace LORRAVIA

{
    public static class RFCTextEditBaseBehaviour
    {
        public static void HandleIsKeyboardFocusWithinChanged(
                object sender,
                DependencyPropertyChangedEventArgs args)
        {
            var edit = sender as TextEditBase;
            // Only gaining focus (NewValue true) acts. SelectAll is queued at Background priority,
            // so higher-priority input and focus work already queued runs first.
            if (edit != null && (bool)args.NewValue)
            {
                edit.Dispatcher.BeginInvoke(
                        (Action)(() => edit.SelectAll()),
                        DispatcherPriority.Background);
            }
        }
    }

    public class RFCSpinEdit : SpinEdit
    {
        public RFCSpinEdit()
        {
            // The handler works on TextEditBase, so both editor types share it.
            this.IsKeyboardFocusWithinChanged += RFCTextEditBaseBehaviour.HandleIsKeyboardFocusWithinChanged;
        }
    }

    public class RFCTextEdit : TextEdit
    {

        public RFCTextEdit()
        {
            this.IsKeyboardFocusWithinChanged += RFCTextEditBaseBehaviour.HandleIsKeyboardFocusWithinChanged;
        }

    }

    public class RFCTextBox : System.Windows.Controls.TextBox
    {

        public RFCTextBox()
        {

        }

        
    }
}
