/*
 * Base window for the application's dialogs. It opens centered over an owner, stays out of the
 * taskbar and cannot be resized. Escape cancels, F1 opens help, and Return resets focus; Okay and
 * Cancel record ModelessResult before closing, and closing reactivates the owner. Validation walks
 * the visual tree breadth-first, refreshes bindings that carry validation rules, and focuses the
 * first text box or element in error. The window also tracks whether the clipboard holds text,
 * builds header items and a title icon, and applies a themed style once the native window exists.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using LORRAVIA.GenericViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using FormsKey = System.Windows.Forms.Keys;
using FormsKeyEventArgs = System.Windows.Forms.KeyEventArgs;
using DrawingPoint = System.Drawing.Point;
using DrawingRect = System.Drawing.Rectangle;
using WinFormsScreen = System.Windows.Forms.Screen;


namespace LORRAVIA.UserInterface
{
    public class ModelessWindow : ThemedWindow, INotifyPropertyChanged
    {

        /// <summary>
        /// Raised with the name "KeyPressed" and the key event name ("Cancel" or "Done") after a
        /// key handler has acted. It is not raised for keys that set no event name.
        /// </summary>
        public event PropertyChangedExtendedEventHandler KeyEvents;

        /// <summary>
        /// Declared with new and exposed through the INotifyPropertyChanged listed on this class,
        /// so bindings to this window receive what NotifyPropertyChanged raises.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // ModelessResult keeps track of whether the dialog is accepted (okay) or cancelled
        private bool _modelessResult;
        private bool _forceNoUpdate = false;
        /// <summary>
        /// Resource key that dialogIcon falls back to when no iconName is set.
        /// </summary>
        private const string DEFAULT_ICON = "AppIcon";
        private string _iconName = null;

        // Default constructor
        public ModelessWindow() : this(System.Windows.Application.Current.MainWindow)
        {
        }

        // Extended constructor that takes parent as argument
        private bool showHelpButton = true;
        /// <summary>
        /// Each dialog is owned by parent, centered on it, hidden from the taskbar and fixed in
        /// size. The parameterless constructor passes the application's main window as parent.
        /// showHelpButton_ sets the visibility of the help header item created later in
        /// OnSourceInitialized.
        /// </summary>
        public ModelessWindow(System.Windows.Window parent, bool showHelpButton_ = true)
        {
            showHelpButton = showHelpButton_;

            this.Owner = parent;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // hide from task bar
            ShowInTaskbar = false;

            ResizeMode = System.Windows.ResizeMode.NoResize;

            // Escape, F1 and Return are handled on KeyDown. Copy and cut shortcuts are watched on
            // PreviewKeyUp, after the key press itself has been processed, so the clipboard is
            // read once the copy has happened.
            KeyDown += new KeyEventHandler(on_key_pressed);
            PreviewKeyUp += new KeyEventHandler(on_preview_key_up);

            Closing += new System.ComponentModel.CancelEventHandler(on_closing);
            // The clipboard status is refreshed when content is first rendered and whenever the
            // mouse enters the window. This catches text copied in other applications meanwhile.
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(on_focus);
            this.ContentRendered += new EventHandler(on_content_rendered);

            // Gives ClipboardHasContent its starting value before the window is shown.
            update_clipboard_status();
        }

        protected void Update_color()
        {
            // Only a SolidColorBrush stored under ProgramThemeColor is applied. A missing key or
            // another brush type leaves the background unchanged.
            var color = System.Windows.Application.Current.Resources["ProgramThemeColor"] as SolidColorBrush;
            if (color != null)
            {
                this.Background = color;

            }
        }

        private void update_clipboard_status()
        {
            string content = "";
            try
            {
                // Reading the clipboard can throw, for example while another process holds it
                // open. Any failure is treated as no content.
                content = System.Windows.Clipboard.GetData(System.Windows.DataFormats.Text) as string;
            }
            catch (Exception)
            {
            }
            // Non-text data and empty text both set ClipboardHasContent to false.
            if (string.IsNullOrEmpty(content))
            {
                ClipboardHasContent = false;
            }

            else
            {
                ClipboardHasContent = true;
            }

        }

        protected virtual void on_content_rendered(object sender, EventArgs e)
        {
            update_clipboard_status();
        }

        protected virtual void on_focus(object sender, RoutedEventArgs e)
        {
            update_clipboard_status();
        }

        protected virtual void on_closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaches the KeyDown handler, so Escape, F1 and Return are no longer handled once
            // closing starts.
            KeyDown -= new KeyEventHandler(on_key_pressed);
        }

        protected virtual void on_key_pressed(object sender, KeyEventArgs e)
        {
            string key_event = "";

            switch (e.Key)
            {
                // Escape marks the key handled, closes the dialog through Cancel, and then raises
                // KeyEvents with "Cancel".
                case Key.Escape:
                    {
                        key_event = "Cancel";
                        e.Handled = true;
                        Cancel();

                        break;
                    }

                // F1 only opens help and raises no KeyEvents entry.
                case Key.F1:
                    {
                        e.Handled = true;
                        OpenHelp();
                        break;
                    }

                // Return neither closes this dialog nor raises KeyEvents; only OnKeyPressed treats
                // Return as Okay.
                case Key.Return:
                    {
                        // This is expected to approximately cause a focus-change to the next field in the dialog.
                        // Users must move to the next field in the dialog to have the latest data 'committed' to the database.
                        FocusManager.SetFocusedElement(this, this);
                        break;
                    }
            }

            // Only the Escape case sets key_event, so this handler raises KeyEvents for Cancel
            // alone, with the window as sender.
            if (KeyEvents != null)
            {
                if (key_event != "")
                {
                    var args = new PropertyChangedExtendedEventArgs("KeyPressed", null, key_event);
                    KeyEvents(this, args);
                }
            }
        }

        protected virtual void on_preview_key_up(object sender, KeyEventArgs e)
        {
            Key key = e.Key;           
            // Ctrl+C and Ctrl+X refresh the clipboard status when either Ctrl key is still held at
            // key-up. Other keys are ignored.
            switch (key)
            {
                case Key.C:
                    {
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            update_clipboard_status();
                        }
                        break;
                    }
                case Key.X:
                    {
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            update_clipboard_status();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Mouse handler for selection changes. When ValidateParameters fails, it marks the event
        /// handled, which stops the event's further routing.
        /// </summary>
        protected virtual void OnSelectionChanging(object sender, MouseButtonEventArgs e)
        {
            if (!ValidateParameters())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// By default, only ValidatedTextBox, RangedValidatedTextBox and SpinEdit controls are
        /// checked. The method is virtual, so a derived dialog can replace it. okayButtonHandler
        /// and OnSelectionChanging both rely on it.
        /// </summary>
        protected virtual bool ValidateParameters()
        {
            return CheckValidityOfTextControls();

        }

        protected void ShowNotificationWindow(Point point, string message)
        {
            // Opens a non-modal error notice owned by this window, at the given point.
            var notification = new NotificationWindow(point, message, this, "Error", false, false, true);
            notification.Show();
        }

        /// <summary>
        /// False unless Okay ran. Closing the window by other means does not change it.
        /// </summary>
        public bool ModelessResult

        {
            get { return _modelessResult; }
            protected set { _modelessResult = value; }
        }

        /// <summary>
        /// Accepts and closes only when ValidateParameters passes. Otherwise the dialog stays open
        /// and focus sits on the first invalid text box.
        /// </summary>
        public virtual void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            if (ValidateParameters())
            {
                Okay();
            }
        }

        /// <summary>
        /// ModelessResult is set before Close, so Closing handlers and any caller reading it after
        /// the close see true.
        /// </summary>
        public virtual void Okay()
        {
            ModelessResult = true;
            Close();
        }

        public virtual void cancelButtonHandler(object sender, RoutedEventArgs args)
        {
            Cancel();
        }

        public virtual void Cancel()
        {
            ModelessResult = false;
            Close();
        }

        /// <summary>
        /// After the base closing logic runs, the owner is activated and focused, so keyboard focus
        /// goes back to it.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (Owner!=null)
            {
                Owner.Activate();
                Owner.Focus();
            }
        }

        /// <summary>
        /// Handles Windows Forms key events. Return focuses the window and then accepts through
        /// Okay without calling ValidateParameters; Escape cancels. Either key then raises
        /// KeyEvents ("Done" or "Cancel"), passing on the original sender.
        /// </summary>
        public virtual void OnKeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            string key_event = "";
            switch (e.KeyCode)
            {
                case FormsKey.Return:
                    {
                        key_event = "Done";

                        FocusManager.SetFocusedElement(this, this);

                        // This is expected to approximately cause a focus-change to the next field in the dialog.
                        // Users must move to the next field in the dialog to have the latest data 'committed' to the database.
                        Okay();

                        break;
                    }
                case FormsKey.Escape:
                    {
                        key_event = "Cancel";
                        Cancel();

                        break;
                    }
            }

            if (KeyEvents != null)
            {
                if (key_event != "")
                {
                    var args = new PropertyChangedExtendedEventArgs("KeyPressed", null, key_event);
                    KeyEvents(sender, args);
                }
            }
        }


        public bool ForceNoUpdate
        {
            get { return _forceNoUpdate; }
            set { _forceNoUpdate = value; }
        }

        /// <summary>
        /// Backed by a dependency property so XAML can bind to it. It is true when the clipboard
        /// held non-empty text at the last refresh.
        /// </summary>
        public bool ClipboardHasContent
        {
            get { return (bool)GetValue(ClipboardHasContentProperty); }
            set { SetValue(ClipboardHasContentProperty, value); }
        }

        public static readonly DependencyProperty ClipboardHasContentProperty =
            DependencyProperty.Register("ClipboardHasContent", typeof(bool), typeof(ModelessWindow), new PropertyMetadata(propertyChangedCallback: null));

        /// <summary>
        /// Reads the device-to-DIP transform of this window's presentation source. When this window
        /// has no source yet, for example before it is shown, the main window's source is used
        /// instead. At 150% zoom, M11 and M22 are 96/144 ≈ 0.667. With no source at all, the result
        /// stays (1.0, 1.0).
        /// </summary>
        public (double horizontal, double vertical) GetDPIScaling()
        {
            //Get DPI Scaling so location of the window can be properly adjusted based on floating point DPI zoom %
            (double horizontal, double vertical) dpiScaling = (1.0, 1.0);
            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget == null)
            {
                if (System.Windows.Application.Current?.MainWindow != null)
                {
                    source = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                }           
            }
            if (source?.CompositionTarget != null)
            {
                dpiScaling.horizontal = source.CompositionTarget.TransformFromDevice.M11;
                dpiScaling.vertical = source.CompositionTarget.TransformFromDevice.M22;
            }
            return dpiScaling;
        }

        /// <summary>
        /// Returns the working area (the screen minus the taskbar) of the monitor holding this
        /// window. By default its device-pixel values are multiplied by the DPI factors; for
        /// example, an area 2880 pixels wide at 150% becomes 1920 units.
        /// </summary>
        public DrawingRect GetWorkingArea(bool applyDPIScaling = true)
        {
            //Use windows forms screen call to easily get available area of current screen,
            //using System.Windows version would require additional pinvoke calls.           
            //Supports multi-monitor setups
            WinFormsScreen currentScreen = WinFormsScreen.FromHandle(new WindowInteropHelper(this).Handle);

            //Copy the rectangle and offset it based on screen's X and Y.  This allows coordinates
            //to not be dependant on the main screen for center calculations on non-main monitors.
            DrawingRect currentWorkArea = new DrawingRect(currentScreen.WorkingArea.Location, currentScreen.WorkingArea.Size);
            // Both position and size are scaled, so the rectangle can be compared directly with
            // Left, Top, Width and Height.
            if (applyDPIScaling)
            {
                var dpiScaling = GetDPIScaling();
                currentWorkArea.X = (int)(dpiScaling.horizontal * currentWorkArea.X);
                currentWorkArea.Y = (int)(dpiScaling.vertical * currentWorkArea.Y);
                currentWorkArea.Width = (int)(dpiScaling.horizontal * currentWorkArea.Width);
                currentWorkArea.Height = (int)(dpiScaling.vertical * currentWorkArea.Height);
            }

            return currentWorkArea;
        }

        /// <summary>
        /// Centers the window within the screen it's current located on.  Supports multi-monitor systems.
        /// Must call prior to ShowDialog();
        /// </summary>
        public void CenterWindowInWorkingArea()
        {

            //Find the centered location of the window within the current monitor
            var windowPlacement = GetWorkingArea();
            // Uses Width and Height, so both must hold real sizes when this runs. For an area of
            // 1920x1040 at (0,0) and a 400x300 window, Left is 960-200=760 and Top is 520-150=370.
            Left = windowPlacement.Width / 2.0 - this.Width / 2.0 + windowPlacement.Left;
            Top = windowPlacement.Height / 2.0 - this.Height / 2.0 + windowPlacement.Top;
        }

        /// <summary>
        /// Runs once the native window exists. Header items come from a DialogViewModelBase data
        /// context, so that context must be set before showing. Otherwise a local list holding only
        /// the help item is built. The themed resource dictionary is then merged, and its
        /// ThemedWindowLORRAVIAStyle replaces this window's Style.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (DataContext is DialogViewModelBase viewModel)
            {
                HeaderItemsSource = viewModel.HeaderItems;
            }
            else
            {
                InitializeHeaderItems();
                HeaderItemsSource = mwHeaderItems;
            }


            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new System.Uri("pack://application:,,,/ScientificComputing;component/View/ThemedWindowResourceDictionary.xaml");
            this.Resources.MergedDictionaries.Add(dict);
            this.Style = this.Resources["ThemedWindowLORRAVIAStyle"] as Style;
        }

        public string alternativeHelpString { get; set; }
       
        /// <summary>
        /// Asks an application that implements IHelpPageRetriever for a page, keyed by
        /// alternativeHelpString or, when that is empty, by this dialog's full type name. The page
        /// is started with Process.Start. Other application types and any failure open nothing.
        /// </summary>
        public virtual void OpenHelp()
        {
            try
            {
                if (Application.Current is IHelpPageRetriever helpPageRetriever)
                {
                    string helpPage;
                    if (string.IsNullOrEmpty(alternativeHelpString))
                    {
                        helpPage = helpPageRetriever.get_help_page(GetType().ToString());
                    }
                    else
                    {
                        helpPage = helpPageRetriever.get_help_page(alternativeHelpString);
                    }
                    Process.Start(helpPage);
                }

            }
            catch (Exception)
            {
            }
        }

        // To be used by derived classes to return their dialog information (if it has any).
        public virtual Hashtable SaveDialogState()
        {
            return null;
        }

        // To be used by derived classes to load their dialog information (if it has any).
        public virtual bool LoadDialogState(Hashtable state)
        {
            return false;
        }

        /// <summary>
        /// When true, both validity checks report success without walking the tree.
        /// </summary>
        public bool IgnoreValidationErrors { get; set; }

        // This will determine if there are any validation errors, and bring them into focus if detected, in which case it returns false.
        public bool CheckValidityOfCurrentControls()
        {
            // Starts the general walk at the window itself, so every enabled, visible
            // FrameworkElement in the dialog is inspected.
            return CheckValidityOfAllSubControls(this);
        }

        /// <summary>
        /// Only a FrameworkElement's own Visibility is checked, and other objects count as visible.
        /// The walks below skip a hidden element before queuing its children, so nothing inside a
        /// hidden panel is ever checked.
        /// </summary>
        public static bool IsControlVisible(DependencyObject depObj)
        {
            var fe = depObj as FrameworkElement;
            if (fe == null)
            {
                return true;
            }
            return fe.Visibility == Visibility.Visible;
        }

        // This will determine if there are errors in the visual tree, using a specific focus method to detect errors with fields not yet given focus.
        public bool CheckValidityOfTextControls()
        {
            if (IgnoreValidationErrors)
            {
                return true;
            }

            // Breadth-first walk of the visual tree from the window. The first error found ends
            // the walk, so only that control gets focus.
            var objects = new Queue<DependencyObject>();
            objects.Enqueue(this);
            while (objects.Count > 0)
            {
                var currentObject = objects.Dequeue();
                if (currentObject == null || !IsControlVisible(currentObject))
                {
                    continue;
                }
                // Both text box types are handled as TextBox. A disabled one is not inspected, but
                // its children are still queued.
                if (currentObject is ValidatedTextBox || currentObject is RangedValidatedTextBox)
                {
                    var vtb = (TextBox)currentObject;
                    if (!vtb.IsEnabled)
                    {
                        continue;
                    }

                    // Only locally set values are enumerated, so bindings applied through styles
                    // or templates are not examined.
                    var localProperties = currentObject.GetLocalValueEnumerator();
                    while (localProperties.MoveNext())
                    {
                        var localProperty = localProperties.Current;
                        if (!BindingOperations.IsDataBound(currentObject, localProperty.Property))
                        {
                            continue;
                        }

                        // Only plain BindingExpressions are checked; other binding kinds make be
                        // null and are skipped.
                        var be = localProperty.Value as BindingExpression;
                        if (!(be?.ParentBinding?.ValidationRules.Count > 0))
                        {
                            continue;
                        }

                        // Two-way and one-way-to-source bindings are refreshed from the source
                        // with UpdateTarget; other modes call UpdateSource. HasError is read only
                        // after this refresh.
                        switch (be.ParentBinding.Mode)
                        {
                            case BindingMode.OneWayToSource:
                            case BindingMode.TwoWay:
                                be.UpdateTarget();
                                break;
                            default:
                                be.UpdateSource();
                                break;
                        }

                        if (!be.HasError)
                        {
                            continue;
                        }

                        // Focuses the text box that holds the first failing binding and stops.
                        // Later errors stay unreported until the next check.
                        vtb.Focus();
                        return false;
                    }
                }
                else if (currentObject is DevExpress.Xpf.Editors.SpinEdit)
                {
                    // An enabled SpinEdit with a validation error fails the check but is not given
                    // focus.
                    var sne = (DevExpress.Xpf.Editors.SpinEdit)currentObject;
                    if (sne.IsEnabled)
                    {
                        if (sne.HasValidationError)
                        {
                            return false;
                        }
                    }
                }

                // Children are queued for text boxes and spin edits too, so editors nested in
                // their templates are also reached.
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(currentObject); i++)
                {
                    var child = VisualTreeHelper.GetChild(currentObject, i);
                    objects.Enqueue(child);
                }
            }

            return true;
        }

        // This will determine if there are any validation errors in the visual tree, by starting at the specified root and navigating through the children
        public bool CheckValidityOfAllSubControls(DependencyObject currentObject)
        {
            // Same walk as CheckValidityOfTextControls, from any root. Here every enabled
            // FrameworkElement's bound local values are checked, not only the two text box types.
            // A disabled element is not inspected, but its children are still queued.
            if (IgnoreValidationErrors)
            {
                return true;
            }

            var items = new Queue<DependencyObject>();
            items.Enqueue(currentObject);  // Add initial visual object here
            while (items.Count > 0)
            {
                var currentObject2 = items.Dequeue();
                if (currentObject2 == null)
                {
                    continue;
                }

                if (!IsControlVisible(currentObject2))
                {
                    continue;
                }

                if (currentObject2 is DevExpress.Xpf.Editors.SpinEdit)
                {
                    var sne = (DevExpress.Xpf.Editors.SpinEdit)currentObject2;
                    if (sne.IsEnabled)
                    {
                        if (sne.HasValidationError)
                        {
                            return false;
                        }
                    }
                }
                else if (currentObject2 is FrameworkElement fe && fe.IsEnabled)
                {
                    var localProperties = currentObject2.GetLocalValueEnumerator();
                    while (localProperties.MoveNext())
                    {
                        var localProperty = localProperties.Current;
                        if (!BindingOperations.IsDataBound(currentObject2, localProperty.Property))
                        {
                            continue;
                        }

                        var be = localProperty.Value as BindingExpression;
                        if (!(be?.ParentBinding?.ValidationRules.Count > 0))
                        {
                            continue;
                        }

                        switch (be.ParentBinding.Mode)
                        {
                            case BindingMode.OneWayToSource:
                            case BindingMode.TwoWay:
                                be.UpdateTarget();
                                break;
                            default:
                                be.UpdateSource();
                                break;
                        }

                        if (!be.HasError)
                        {
                            continue;
                        }

                        // Focus does nothing for an element that cannot take focus, but false is
                        // returned anyway.
                        fe.Focus();
                        return false;
                    }
                }

                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(currentObject2); i++)
                {
                    var child = VisualTreeHelper.GetChild(currentObject2, i);
                    items.Enqueue(child);
                }
            }

            return true;
        }

        #region HeaderItems

        /// <summary>
        /// Filled by InitializeHeaderItems only when the data context is not a DialogViewModelBase;
        /// otherwise it stays null.
        /// </summary>
        public ObservableCollection<BaseHeaderItemModel> mwHeaderItems { get; private set; }

        private void InitializeHeaderItems()
        {
            mwHeaderItems = new ObservableCollection<BaseHeaderItemModel>();

            // The help item is always added, and its visibility follows the constructor's
            // showHelpButton_ flag.
            HelpHeaderItemModel helpItem = CreateChildModel<HelpHeaderItemModel>();
            helpItem.IsVisible = showHelpButton;
            mwHeaderItems.Add(helpItem);
        }

        protected TChildModel CreateChildModel<TChildModel>()
        {
            // ViewModelSource creates a DevExpress POCO view model, and its parent view model is
            // set to this window.
            TChildModel childModel = ViewModelSource<TChildModel>.Create();
            childModel.SetParentViewModel(this);
            return childModel;
        }

        #endregion HeaderItems

        #region DialogIcon

        /// <summary>
        /// Raises change notices for both iconName and dialogIcon, so a bound icon image refreshes
        /// when the name changes.
        /// </summary>
        public string iconName
        {
            get { return _iconName; }
            set
            {
                _iconName = value;
                NotifyPropertyChanged("iconName");
                NotifyPropertyChanged("dialogIcon");
            }
        }

        /// <summary>
        /// An empty name is replaced with AppIcon through the setter, which raises notices from
        /// inside this getter. The icon is looked up in the theme's icon dictionary and rendered at
        /// 16 pixels. A null iconControl passes null to GetImageSourceFromIcon.
        /// </summary>
        public virtual ImageSource dialogIcon
        {
            get
            {
                if (string.IsNullOrEmpty(iconName))
                {
                    iconName = DEFAULT_ICON;
                }

                return IconControl.GetImageSourceFromIcon((ThemeControl.iconControl?.GetIconFromDictionary(iconName)), 16);
            }
        }

        #endregion DialogIcon
    }

}
