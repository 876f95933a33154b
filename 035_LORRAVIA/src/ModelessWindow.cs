/*
 * A base dialog window that keeps an OK/Cancel result, reacts to keys, keeps a bindable clipboard
 * flag current, reshapes its native caption, and checks bound controls before it accepts. The
 * constructor stores the caption options, sets the owner, theme and placement, and subscribes the
 * key, mouse and render handlers. OnSourceInitialized applies those options once the native handle
 * exists and routes the caption's help button to OpenHelp. Okay and Cancel set ModelessResult and
 * close the window, and closing hands activation back to the owner. The two validity checks walk
 * the visual tree breadth-first, force binding updates, and stop at the first error, focusing that
 * control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace LORRAVIA {
    public class ModelessWindow : Window, INotifyPropertyChanged {
        /// <summary>
        /// A dependency property, so XAML such as paste buttons can bind to it. It starts false and
        /// is kept current by update_clipboard_status.
        /// </summary>
        public static readonly DependencyProperty ClipboardHasContentProperty = DependencyProperty.Register(
            "ClipboardHasContent", typeof(bool), typeof(ModelessWindow), new PropertyMetadata(false)
        );
        /// <summary>
        /// When true, both validity checks return true at once and touch no binding.
        /// </summary>
        public bool IgnoreValidationErrors { get; set; } = false;

        /// <summary>
        /// Okay sets this to true. Cancel sets it to false, and a window closed any other way keeps
        /// the default false.
        /// </summary>
        private bool _modelessResult = false;
        public bool ModelessResult {
            get {
                return _modelessResult;
            }
            protected set {
                _modelessResult = value;
            }
        }

        /// <summary>
        /// Uses the application's main window as owner, with no maximize button and with the close
        /// and help buttons shown.
        /// </summary>
        public ModelessWindow() : this(Application.Current.MainWindow, false) { }

        private bool show_question_mark_button = true;

        private bool ShowMaxWindowButton;
        private bool ShowCloseButton = true;

        /// <summary>
        /// The caption flags are only stored here. OnSourceInitialized reads them once, when the
        /// native window is created, so later changes to them do not alter the caption.
        /// </summary>
        public ModelessWindow(Window parent, bool show_max_window_button = false, bool show_close_button = true, bool show_question_mark = true) {
            ShowMaxWindowButton = show_max_window_button;
            ShowCloseButton = show_close_button;
            show_question_mark_button = show_question_mark;
            show_icon = true;
            this.Owner = parent;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowInTaskbar = false;

            // If the resource is missing or is not a SolidColorBrush, the window keeps its default
            // background.
            var color = Application.Current.Resources["ProgramThemeColor"] as SolidColorBrush;
            if (color != null) {
                this.Background = color;
            }
            this.ResizeMode = ResizeMode.NoResize;
            this.KeyDown += on_key_pressed;
            this.PreviewKeyUp += on_preview_key_up;
            this.Closing += on_closing;
            this.MouseEnter += on_focus;
            this.ContentRendered += on_content_rendered;

            // Takes a first reading before the window renders, so bindings to ClipboardHasContent
            // start with the right value.
            update_clipboard_status();
        }

        /// <summary>
        /// Reapplies the theme brush, for subclasses to call when ProgramThemeColor changes after
        /// construction.
        /// </summary>
        protected void Update_color() { 
            var color = Application.Current.Resources["ProgramThemeColor"] as SolidColorBrush;
            if (color != null) {
                this.Background = color;
            }
        }

        public bool ClipboardHasContent {
            get => (bool)GetValue(ClipboardHasContentProperty);
            set => SetValue(ClipboardHasContentProperty, value);
        }

        private void update_clipboard_status() {
            // Clipboard access can throw, for example while another process holds the clipboard.
            // The exception is swallowed, and content then counts as empty. Non-text data gives
            // null, which also yields false.
            string content = "";
            try {
                content = Clipboard.GetData(DataFormats.Text) as string;
            } catch (Exception) {
            }
            if (string.IsNullOrEmpty(content)) {
                ClipboardHasContent = false;
            } else {
                ClipboardHasContent = true;
            }
        }

        /// <summary>
        /// The clipboard can change while the dialog is open, so the flag is read again after the
        /// first render and each time the mouse enters.
        /// </summary>
        protected virtual void on_content_rendered(object sender, EventArgs e) {
            update_clipboard_status();
        }

        protected virtual void on_focus(object sender, RoutedEventArgs e) {
            update_clipboard_status();
        }

        /// <summary>
        /// Only KeyDown is detached, so Escape and F1 are no longer handled once closing begins.
        /// Base classes of overrides should still call this method to keep that behavior.
        /// </summary>
        protected virtual void on_closing(object sender, CancelEventArgs e) {
            this.KeyDown -= on_key_pressed;
        }

        // delegate for this window to update on keypress events with param type and value
        public event PropertyChangedExtendedEventHandler KeyEvents;

        // typical inotify property for delegate for when this window is open and we cant bind data after Close
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Lets subclasses raise PropertyChanged for their own properties. The caller's member name
        /// is filled in when none is passed.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Escape cancels the dialog and is the only key here that raises KeyEvents, with "Cancel".
        /// F1 opens help without raising KeyEvents. Enter moves focus to the window itself, so a
        /// focused text box loses focus and pushes its value through bindings that update on
        /// LostFocus. Enter is left unhandled so other handlers still see it.
        /// </summary>
        protected virtual void on_key_pressed(object sender, KeyEventArgs e) {
            string key_type = "";
            switch (e.Key) {
                case Key.Escape:
                    key_type = "Cancel";
                    e.Handled = true;
                    Cancel();
                    break;
                case Key.F1:
                    OpenHelp();
                    e.Handled = true;
                    break;

                case Key.Enter:
                    FocusManager.SetFocusedElement(this, this);
                    break;

                default:
                    break;
            }
            if (KeyEvents != null && key_type != "") {
                PropertyChangedExtendedEventArgs arg = new PropertyChangedExtendedEventArgs("KeyPressed", null, key_type);
                KeyEvents(this, arg);
            }
        }

        /// <summary>
        /// Releasing C or X while either Ctrl key is held likely means a copy or cut. The flag is
        /// read again so paste-bound controls update at once.
        /// </summary>
        protected virtual void on_preview_key_up(object sender, KeyEventArgs e) {
            switch (e.Key) {
                case Key.C:
                case Key.X:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                        Keyboard.IsKeyDown(Key.RightCtrl)) {
                        update_clipboard_status();
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Meant to be wired to mouse events on controls. Marking the event handled stops the click
        /// or selection while the current inputs are invalid.
        /// </summary>
        protected void OnSelectionChanging(object sender, MouseButtonEventArgs e) {
            if (!ValidateParameters()) {
                e.Handled = true;
            }
        }

        //  User can implement their own validation result if they wish. mainly purpose is for special combobox cases.
        // ValidationErrors only appear for textbox / valiatedtextboxes.
        protected virtual bool ValidateParameters() {
            return CheckValidityOfTextControls();
        }

        /// <summary>
        /// This overload takes Windows Forms key events. Here Enter raises "Done" and calls Okay
        /// directly, without ValidateParameters, while Escape raises "Cancel". The passed sender,
        /// not this window, goes to KeyEvents.
        /// </summary>
        public virtual void OnKeyPressed(object sender, System.Windows.Forms.KeyEventArgs e) {
            string key_type = "";
            switch (e.KeyCode) {

                case System.Windows.Forms.Keys.Enter:
                    key_type = "Done";
                    FocusManager.SetFocusedElement(this, this); // lamba-s to ensure entered text is entered
                    Okay();
                    break;
                case System.Windows.Forms.Keys.Escape:
                    key_type = "Cancel";
                    Cancel();
                    break;
                default:
                    break;
            }
            if (KeyEvents != null && key_type != "") {
                PropertyChangedExtendedEventArgs arg = new PropertyChangedExtendedEventArgs("KeyPressed", null, key_type);
                KeyEvents(sender, arg);
            }
        }

        protected void ShowNotificationWindow(Point point, string message) {
            NotificationWindow notification_window = new NotificationWindow(point, message, this, "Error", false);
            notification_window.Show();
        }

        /// <summary>
        /// Validates first, unlike Okay itself. Direct calls to Okay therefore close the window
        /// even when inputs are invalid.
        /// </summary>
        public virtual void okayButtonHandler(object sender, RoutedEventArgs args) {
            if (ValidateParameters()) {
                Okay();
            }
        }

        public virtual void Okay() {
            ModelessResult = true;
            this.Close();
        }

        public virtual void cancelButtonHandler(object sender, RoutedEventArgs args) {
            Cancel();
        }

        public virtual void Cancel() {
            ModelessResult = false;
            this.Close();
        }

        private bool _forceNoUpdate = false;
        public bool ForceNoUpdate {
            get {
                return _forceNoUpdate;
            }
            set {
                _forceNoUpdate = value;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            base.OnClosing(e);
            // base.OnClosing runs first, so Closing subscribers, including on_closing, have
            // already run when the owner is reactivated.
            if (Owner != null) { // The closing dialog typically steals final focus which ruins subdialog behavior. Take it back to owner.
                Owner.Activate();
                Owner.Focus();
            }
        }

        // Get screen DPI scaling values. May be top left of window if many screens
        public (double, double) GetDPIScaling() {
            (double x, double y) dpi_scaled = (1.0, 1.0);
            // TransformFromDevice maps device pixels to WPF units. At 150% scaling M11 and M22 are
            // about 0.667. If this window has no composition target yet, the main window's is
            // used, and with neither the result stays (1, 1).
            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget == null) {
                if (Application.Current?.MainWindow != null) {
                    source = PresentationSource.FromVisual(Application.Current.MainWindow);
                }
            }

            if (source?.CompositionTarget != null) {
                dpi_scaled.x = source.CompositionTarget.TransformFromDevice.M11;
                dpi_scaled.y = source.CompositionTarget.TransformFromDevice.M22;
            }

            return dpi_scaled;
        }

        // Get working area (xywh) of the computer monitor. May be top left monitor if many screens. Skips any task and top bar etc
        public System.Drawing.Rectangle GetWorkingArea(bool applyDPIScaling = true) {
            // Screen.FromHandle picks the screen holding most of this window. Its WorkingArea,
            // which leaves out the taskbar, is in device pixels. Scaling converts it to WPF units:
            // at 150% a width of 1920 becomes 1280.
            var thisScreen = System.Windows.Forms.Screen.FromHandle(
                        new System.Windows.Interop.WindowInteropHelper(this).Handle
                        );
            var scaledDpi = new System.Drawing.Rectangle(thisScreen.WorkingArea.Location, thisScreen.WorkingArea.Size);
            if (applyDPIScaling) {
                var display = this.GetDPIScaling();
                scaledDpi.X = (int)(display.Item1 * scaledDpi.X);
                scaledDpi.Y = (int)(display.Item2 * scaledDpi.Y);
                scaledDpi.Width = (int)(display.Item1 * scaledDpi.Width);
                scaledDpi.Height = (int)(display.Item2 * scaledDpi.Height);
            }
            return scaledDpi;
        }

        public void CenterWindowInWorkingArea() {
            var workingArea = this.GetWorkingArea();

            // With a working area 1280 wide at left 0 and a window 400 wide, Left becomes (1280 -
            // 400) / 2 + 0 = 440. Top is computed the same way.
            this.Left = ((workingArea.Width - this.Width) / 2) + workingArea.Left;
            this.Top = ((workingArea.Height - this.Height) / 2) + workingArea.Top;
        }

        #region Window styles
        /// <summary>
        /// Determines whether or not to show the window icon in the caption.
        /// </summary>
        /// <remarks>
        /// Even when set to false the icon will be shown in the taskbar.
        /// </remarks>
        public bool show_icon { get; set; }
        /// <summary>
        /// Win32 calls for reading and writing window style bits and for forcing the frame to
        /// redraw. They are used only by OnSourceInitialized.
        /// </summary>
        [DllImport("user32.dll")]
        extern private static uint GetWindowLong(
            IntPtr hwnd,
            int index);
        [DllImport("user32.dll")]
        extern private static int SetWindowLong(
            IntPtr hwnd,
            int index,
            uint newStyle);
        [DllImport("user32.dll")]
        extern private static bool SetWindowPos(
            IntPtr hwnd,
            IntPtr hwndInsertAfter,
            int x,
            int y,
            int width,
            int height,
            uint flags);

        /// <summary>
        /// Win32 style bits, window-long indexes, SetWindowPos flags and system command values,
        /// used by OnSourceInitialized and HelpHook.
        /// </summary>
        private const uint WS_EX_CONTEXTHELP = 0x400;
        private const uint WS_EX_DLG_MODAL_FRAME = 0x1;
        private const uint WS_MINIMIZEBOX = 0x00020000;
        private const uint WS_MAXIMIZEBOX = 0x00010000;
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CONTEXTHELP = 0xF180;
        private const uint WS_SYSMENU = 524288;

        /// <summary>
        /// This is the first point at which the native handle exists. The minimize box is always
        /// cleared, while the maximize box is only ever added, never cleared here. The style is
        /// written before the close check so that check reads the updated value.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle; // Retrieve window handle

            var flags = GetWindowLong(hwnd, GWL_STYLE);
            flags &= ~(WS_MINIMIZEBOX); // Remove minimize from the caption div

            if (ShowMaxWindowButton) {
                flags |= WS_MAXIMIZEBOX;
            }

            SetWindowLong(hwnd, GWL_STYLE, flags);
            // Clearing the system-menu bit removes the whole caption menu, the close button with
            // it.
            if (ShowCloseButton == false) {
                uint styles = GetWindowLong(hwnd, GWL_STYLE);
                styles &= ~WS_SYSMENU; // remove close button
                SetWindowLong(hwnd, GWL_STYLE, styles);
            }

            // Get current extended flags
            var exflags = GetWindowLong(hwnd, GWL_EXSTYLE);

            // Set new extended flags to display help button
            if (show_question_mark_button) {
                exflags |= WS_EX_CONTEXTHELP; // Add extended style to the window
            }

            if (!show_icon) {
                exflags |= WS_EX_DLG_MODAL_FRAME; // Remove icon from the window; still visible on taskbar
            }
            SetWindowLong(hwnd, GWL_EXSTYLE, exflags);

            // Refresh window
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);

            // Clicking the caption's help button sends WM_SYSCOMMAND with SC_CONTEXTHELP, which
            // WPF does not route, so a message hook catches it.
            var source = PresentationSource.FromVisual(this) as HwndSource; // Backup system message if ? is found
            source?.AddHook(HelpHook);
        }

        IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Windows uses the low four bits of the wParam command value internally, so they are
            // masked off before the comparison.
            if (msg == WM_SYSCOMMAND && ((int)(Int32)wParam & 0xFFF0) == SC_CONTEXTHELP) {
                OpenHelp();
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Asks the RFCApp for a help page keyed by this window's full type name and launches it
        /// with Process.Start. Any failure, including an application that is not an RFCApp, is
        /// swallowed, so help silently does nothing.
        /// </summary>
        protected virtual void OpenHelp() {
            try {
                var current_app = Application.Current as RFCApp;
                string helpFile = current_app.get_help_page(this.GetType().ToString());
                Process.Start(helpFile);
            } catch (Exception) {
            }

        }
        #endregion

        /// <summary>
        /// The default saves nothing. Overrides return a Hashtable that their own LoadDialogState
        /// override can read.
        /// </summary>
        public virtual Hashtable SaveDialogState() {
            // override to save whole dialog state
            return null;
        }

        /// <summary>
        /// Returning false tells the caller no state was restored.
        /// </summary>
        public virtual bool LoadDialogState(Hashtable state) {
            // same as above but to load
            return false;
        }

        /// <summary>
        /// Checks every enabled, visible control in the window, not only ValidatedTextBox.
        /// </summary>
        public bool CheckValidityOfCurrentControls() {
            return CheckValidityOfAllSubControls(this);
        }

        /// <summary>
        /// Only the element's own Visibility is checked, and anything that is not a
        /// FrameworkElement counts as visible. The validity checks enqueue children only of visible
        /// nodes, so a hidden or collapsed element's whole subtree is skipped.
        /// </summary>
        public static bool IsControlVisible(DependencyObject depObj) {
            // https://stackoverflow.com/questions/5431839/how-to-check-if-a-user-control-in-a-wpf-window-is-visible
            FrameworkElement control = depObj as FrameworkElement;
            if (control == null ||
                control.Visibility == Visibility.Visible) {
                return true;
            } else {
                return false;
            }
        }

        // Update binded objs in dialog
        public bool CheckValidityOfTextControls() {
            // Only ValidatedTextBox controls have their bindings checked. Disabled ones are
            // skipped, but their children are still walked.
            if (IgnoreValidationErrors)
                return true;
            Queue<DependencyObject> objs = new Queue<DependencyObject>();
            objs.Enqueue(this);
            while (objs.Count > 0) {
                DependencyObject obj = objs.Dequeue();

                if (obj != null && IsControlVisible(obj)) {
                    ValidatedTextBox validated_text = obj as ValidatedTextBox;
                    // Test if tobe validated
                    if (validated_text != null &&
                        validated_text.IsEnabled) {
                        // Get bindings
                        LocalValueEnumerator localVals = obj.GetLocalValueEnumerator();
                        while (localVals.MoveNext()) {
                            LocalValueEntry entry = localVals.Current;
                            // Only bindings with validation rules are forced. OneWay and OneTime
                            // bindings re-read their source. Other modes push the control's value
                            // to the source, which runs the rules and sets HasError. The first
                            // error focuses its control and ends the walk, leaving later controls
                            // unchecked.
                            if (BindingOperations.IsDataBound(obj, entry.Property)) {
                                var bindingExpression = (entry.Value as BindingExpression);
                                if (bindingExpression != null && bindingExpression.ParentBinding.ValidationRules.Count > 0) {
                                    var mode = bindingExpression.ParentBinding.Mode;
                                    if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) {
                                        bindingExpression.UpdateTarget();
                                    } else {
                                        bindingExpression.UpdateSource();
                                    }

                                    if (bindingExpression.HasError) {
                                        validated_text.Focus();
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    // addl children
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); ++i) {
                        var child = VisualTreeHelper.GetChild(obj, i);
                        objs.Enqueue(child);
                    }
                }
            }
            return true;
        }

        // Update binded objs in dialog
        public bool CheckValidityOfAllSubControls(DependencyObject currentObject) {
            // Works like CheckValidityOfTextControls, but from any start node and for every
            // enabled FrameworkElement. It also adds the DevExpress SpinEdit case.
            if (IgnoreValidationErrors)
                return true;
            Queue<DependencyObject> objs = new Queue<DependencyObject>();
            objs.Enqueue(currentObject);
            while (objs.Count > 0) {
                DependencyObject obj = objs.Dequeue();

                if (obj != null &&
                    IsControlVisible(obj)) {

                    // devx ctrls seem to be able to know if there is an error via checking controls
                    var spin = obj as DevExpress.Xpf.Editors.SpinEdit;
                    // A SpinEdit reports its own error state, so its bindings are not forced. The
                    // walk still continues into its children.
                    if (spin != null) {
                        if (((UIElement)spin).IsEnabled &&
                            ((DevExpress.Xpf.Editors.BaseEdit)spin).HasValidationError) {
                            return false;
                        }
                    } else {
                        // Test if tobe validated
                        FrameworkElement element = obj as FrameworkElement;
                        if (element != null &&
                            element.IsEnabled) {
                            // Get bindings
                            LocalValueEnumerator localVals = obj.GetLocalValueEnumerator();
                            while (localVals.MoveNext()) {
                                LocalValueEntry entry = localVals.Current;
                                if (BindingOperations.IsDataBound(obj, entry.Property)) {
                                    var bindingExpression = (entry.Value as BindingExpression);
                                    if (bindingExpression != null && bindingExpression.ParentBinding.ValidationRules.Count > 0) {
                                        var mode = bindingExpression.ParentBinding.Mode;
                                        if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) {
                                            bindingExpression.UpdateTarget();
                                        } else {
                                            bindingExpression.UpdateSource();
                                        }

                                        if (bindingExpression.HasError) {
                                            element.Focus();
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); ++i) {
                        var child = VisualTreeHelper.GetChild(obj, i);
                        objs.Enqueue(child);
                    }

                }
            }
            return true;
        }
    }
}
