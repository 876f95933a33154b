/*
 * Base dialog window owned by a parent, by default the application's main window, and centred on
 * it, which raises property-change notifications for bindings. OK and Cancel set ModelessResult
 * before closing, so a window shown without ShowDialog can still report how it was closed. Closing
 * hands activation and focus back to the owner.
 */
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core;

namespace Tooler
{
    public abstract class ToolWindow : ThemedWindow, INotifyPropertyChanged
    {
        public ToolWindow() : this(Application.Current.MainWindow) { }
        public ToolWindow(Window parent)
        {
            this.Owner = parent;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool ModelessResult { get; protected set; }

        public virtual void OKButtonHandler(object sender, RoutedEventArgs args) { OKay(); }
        public virtual void OKay() { ModelessResult = true; this.Close(); }
        public virtual void CancelButtonHandler(object sender, RoutedEventArgs args) { Cancel(); }
        public virtual void Cancel() { ModelessResult = false; this.Close(); }

        /// <summary>
        /// The owner is activated after the base handler runs, even if a handler set e.Cancel.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.Owner != null)
            {
                this.Owner.Activate();
                this.Owner.Focus();
            }
        }
    }
}
