/*
 * Command-prompt overlay for a 2D CAD view that gets its CAD2DViewContext from DataContext and
 * does four jobs: it passes typed text or Enter to the current event's ProcessAndAddEvent,
 * switches the coordinate input mode, lists the current event's commands in a popup, and places
 * itself by the display settings' CommandPromptDock. When a context arrives, it subscribes to
 * display-setting changes and calls ResetPosition. Dragging the move thumb then shifts the stack
 * panel margin away from that reset position, and a double click or a dock change resets it. The
 * last non-blank entry is remembered so Ctrl+Z can put it back in the edit box.
 */
using static LORRAVIA.CoordinateInputCommands;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Bars;

namespace LORRAVIA
{
    public partial class CommandsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Base margin that ResetPosition rebuilds from; it is zero on all sides, so only the thumb
        /// allowances are added.
        /// </summary>
        private Thickness _default_margin = new Thickness(0, 0, 0, 0);
        /// <summary>
        /// Running margin of the stack panel that drag deltas add to; Thickness is a struct, so
        /// after each change the field is assigned back to panel.Margin.
        /// </summary>
        protected Thickness stackpanel_margin = new Thickness(0, 0, 0, 0);
        /// <summary>
        /// Last non-blank text sent through ProcessEnter, kept whether or not processing succeeded;
        /// it stays null until then, which keeps Ctrl+Z recall off.
        /// </summary>
        private string _last_command;

        public CommandsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever DataContext is not a CAD2DViewContext, so every handler checks it before
        /// doing anything.
        /// </summary>
        private CAD2DViewContext viewContext
        {
            get { return DataContext as CAD2DViewContext; }
        }

        /// <summary>
        /// Only a CommandPromptDock change matters here; it docks the control again through
        /// ResetPosition.
        /// </summary>
        private void DisplaySettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (viewContext != null)
            {
                if (e.PropertyName == "CommandPromptDock")
                {
                    ResetPosition();
                }
            }
        }

        /// <summary>
        /// After the mode changes, focus goes back to the edit box so typing can continue straight
        /// after a menu choice.
        /// </summary>
        private void ChangeCoordSystem(eRegCoordinatesMode mode)
        {
            var viewContext = this.viewContext;
            if (viewContext == null)
                return;

            viewContext.CoordsMode = mode;
            EnsureMainEditFocus();
        }

        protected void SelectAbsolute(object sender, RoutedEventArgs e)
        {
            ChangeCoordSystem(eRegCoordinatesMode.ABSOLUTE);
        }

        protected void SelectRelative(object sender, RoutedEventArgs e)
        {
            ChangeCoordSystem(eRegCoordinatesMode.RELATIVE);
        }

        protected void SelectSlopeRatio(object sender, RoutedEventArgs e)
        {
            ChangeCoordSystem(eRegCoordinatesMode.RATIO);
        }

        protected void SelectPolar(object sender, RoutedEventArgs e)
        {
            ChangeCoordSystem(eRegCoordinatesMode.DIST_ANGLE);
        }

        /// <summary>
        /// Blank or whitespace text, for example "   ", is sent as a Return key action, and any
        /// other text is sent as a text action and remembered. The result is true only when a
        /// current event exists and reports true, so a null context or no event gives false; the
        /// error message is not used.
        /// </summary>
        private bool ProcessEnter(CAD2DViewContext context, string text)
        {
            string error = null;
            if (string.IsNullOrWhiteSpace(text))
                return context?.getCurrentEvent()?.ProcessAndAddEvent(new KeyClickAction(Key.Return), ref error) == true;
            else
            {
                var result = context?.getCurrentEvent()?.ProcessAndAddEvent(new KeyClickAction(text), ref error);
                _last_command = text;
                return result == true;
            }
        }

        /// <summary>
        /// Preview handler, so it runs before the TextBox handles the key. Enter clears the box and
        /// marks the key handled only when processing succeeds, so failed input stays for editing.
        /// Ctrl+Z with a remembered command puts that text back in the box, and Ctrl plus the
        /// OemQuestion key opens the command list under the help button.
        /// </summary>
        private void MainEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewContext = this.viewContext;
            if (viewContext == null)
                return;

            if (!viewContext.CommandsOn)
                return;

            string text = (sender as TextBox)?.Text;

            // Set on every key while commands are on; MainEdit_LostKeyboardFocus clears it again.
            viewContext.DoesCommandsControlHaveKeyboardFocus = true;

            bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (e.Key == Key.Return)
            {
                if (ProcessEnter(viewContext, text))
                {
                    (sender as TextBox)?.Clear();
                    e.Handled = true;
                }
            }
            else if (_last_command != null && e.Key == Key.Z && control)
            {
                Keyboard.ClearFocus();
                MainEdit.Text = _last_command;
                MainEdit.Focus();
            }
            else if (e.Key == Key.OemQuestion && control)
                OpenHelpList(HelpButton);
        }

        /// <summary>
        /// Sends the box text the same way as Enter, but the box is not cleared afterwards.
        /// </summary>
        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            ProcessEnter(viewContext, MainEdit.Text);
        }

        public void ClearInputText()
        {
            MainEdit?.Clear();
        }

        private void MainEdit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var viewContext = this.viewContext;
            if (viewContext == null)
                return;

            viewContext.DoesCommandsControlHaveKeyboardFocus = false;
        }

        /// <summary>
        /// The selection is collapsed first and then widened to all text when there is any, so the
        /// next keystroke replaces an earlier entry instead of adding to it.
        /// </summary>
        private void EnsureMainEditFocus()
        {
            Keyboard.ClearFocus();
            MainEdit.Focus();
            MainEdit.Select(0, 0);
            if (MainEdit.Text.Length > 0)
                MainEdit.SelectAll();
        }

        /// <summary>
        /// Focuses the edit box each time it becomes visible; the null check covers the event
        /// firing before MainEdit exists.
        /// </summary>
        private void MainEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                if (MainEdit != null)
                {
                    EnsureMainEditFocus();
                    toggleHelpVisibility();
                }
        }

        /// <summary>
        /// Opens the cmButton popup resource placed at the clicked button; the cast assumes the
        /// resource is a PopupMenu.
        /// </summary>
        private void coordSystem_Click(object sender, RoutedEventArgs e)
        {
            Popup menu = FindResource("cmButton") as PopupMenu;
            menu.PlacementTarget = sender as Button;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Reads the current event's COMMAND_LIST component dynamically and builds a new menu on
        /// each call, so it always matches the current event. Each item becomes a bar button with a
        /// 16-size icon, the cmButtonTemplate template and CommandsMenu_ItemClick as its handler.
        /// If there is no event or no list, nothing opens.
        /// </summary>
        private void OpenHelpList(FrameworkElement sender)
        {
            var viewContext = this.viewContext;
            if (viewContext == null)
                return;

            dynamic commands = viewContext.getCurrentEvent()?.GetUIComponent(eUIComponent.COMMAND_LIST);

            if (commands != null)
            {
                PopupMenu menu = new PopupMenu();
                List<BarButtonItem> buttons = new List<BarButtonItem>();
                foreach (dynamic item in commands)
                {
                    // Assigning from dynamic converts at run time, so an item that is not a
                    // KeyEventCommand throws here.
                    KeyEventCommand command = item;
                    var _button = new BarButtonItem()
                    {
                        DataContext = command,
                        Content = command,
                        Glyph = UICommandModel.GetImageSourceFromIcon(command.CommandIcon, 16f),
                        ContentTemplate = Resources["cmButtonTemplate"] as DataTemplate
                    };
                    _button.ItemClick += new ItemClickEventHandler(CommandsMenu_ItemClick);
                    buttons.Add(_button);
                }

                menu.ItemLinksSource = buttons;
                menu.PlacementTarget = sender;
                menu.IsOpen = true;
            }
        }

        /// <summary>
        /// Return sends blank text, which ProcessEnter turns into a Return key action. Escape
        /// cancels and cleans up the current event, then clears the box. Any other key is sent as
        /// its enum name, for example Key.A as "A", which also becomes the remembered command.
        /// </summary>
        private void CommandsMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.Item.DataContext is KeyEventCommand command)
            {
                var viewContext = this.viewContext;
                if (viewContext == null)
                    return;

                Key key = command.keys.key;
                if (key == Key.Return)
                    ProcessEnter(viewContext, "");
                else if (key == Key.Escape)
                {
                    viewContext.getCurrentEvent()?.CancelOperation();
                    viewContext.getCurrentEvent()?.Cleanup();
                    ClearInputText();
                }
                else
                    ProcessEnter(viewContext, key.ToString());
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            OpenHelpList(sender as FrameworkElement);
        }

        private void MainEdit_KeyUp(object sender, KeyEventArgs e)
        {
            toggleHelpVisibility();
        }

        private void toggleHelpVisibility()
        {
        }

        /// <summary>
        /// Offsets add up per delta, measured from the docked edge; for example, when docked right,
        /// dragging 10 px to the right lowers Right by 10 and moves the panel right.
        /// </summary>
        private void MoveButton_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var panel = CommandsControlStackpanel;

            // If we are docked to the right, the change in horizontal is reversed because we are using the left edge to resize
            if (HorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                stackpanel_margin.Right -= e.HorizontalChange;
            else
                stackpanel_margin.Left += e.HorizontalChange;

            // If we are docked to the bottom, the change in vertical is reversed because we are using the top edge to resize
            if (VerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                stackpanel_margin.Bottom -= e.VerticalChange;
            else
                stackpanel_margin.Top += e.VerticalChange;

            panel.Margin = stackpanel_margin;
        }

        private void MoveButton_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void MoveButton_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// A double click undoes any dragging by restoring the docked position.
        /// </summary>
        private void MoveButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetPosition();
        }

        /// <summary>
        /// Maps the dock value to alignments: left_* and right_* set horizontal Left or Right,
        /// *_top and *_bottom set vertical Top or Bottom, and a value in neither group centers on
        /// that axis. For example, right_bottom gives Right and Bottom, the move button in column
        /// 0, a Left margin of 0 and a Bottom margin of 20.
        /// </summary>
        private void ResetPosition()
        {
            HorizontalAlignment _new_halign;
            VerticalAlignment _new_valign;

            var viewContext = this.viewContext;
            if (viewContext == null)
                return;

            var position = viewContext.DisplaySettings.CommandPromptDock;

            bool bottom = (position == LORRAVIADisplaySettings.viewContentAlignment.left_bottom) ||
                            (position == LORRAVIADisplaySettings.viewContentAlignment.center_bottom) ||
                            (position == LORRAVIADisplaySettings.viewContentAlignment.right_bottom);

            bool top = (position == LORRAVIADisplaySettings.viewContentAlignment.left_top) ||
                        (position == LORRAVIADisplaySettings.viewContentAlignment.center_top) ||
                        (position == LORRAVIADisplaySettings.viewContentAlignment.right_top);

            bool left = (position == LORRAVIADisplaySettings.viewContentAlignment.left_bottom) ||
                        (position == LORRAVIADisplaySettings.viewContentAlignment.left_middle) ||
                        (position == LORRAVIADisplaySettings.viewContentAlignment.left_top);

            bool right = (position == LORRAVIADisplaySettings.viewContentAlignment.right_bottom) ||
                            (position == LORRAVIADisplaySettings.viewContentAlignment.right_middle) ||
                            (position == LORRAVIADisplaySettings.viewContentAlignment.right_top);


            _new_halign = left ? HorizontalAlignment.Left :
                right ? HorizontalAlignment.Right : HorizontalAlignment.Center;

            _new_valign = bottom ? VerticalAlignment.Bottom : top ? VerticalAlignment.Top : VerticalAlignment.Center;

            HorizontalAlignment = _new_halign;
            VerticalAlignment = _new_valign;
            
            // the position of the move button alternates front/back
            Grid.SetColumn(MoveButton, (HorizontalAlignment == System.Windows.HorizontalAlignment.Left) ? 2 : 0);

            // We add a bit onto the margin so the thumb is completely contained in the CommandsControl.
            // This is for aesthetic purposes only, to look nicer
            var panel = CommandsControlStackpanel;

            // Adds 20 px on the left unless docked right, and 20 px at the bottom when docked
            // bottom. Right and Top are reset to the default, so earlier drag offsets are dropped.
            stackpanel_margin.Left = _default_margin.Left + ((HorizontalAlignment == System.Windows.HorizontalAlignment.Right) ? 0 : 20);
            stackpanel_margin.Right = _default_margin.Right;
            stackpanel_margin.Top = _default_margin.Top;
            stackpanel_margin.Bottom = _default_margin.Bottom + ((VerticalAlignment == System.Windows.VerticalAlignment.Bottom) ? 20 : 0);
            panel.Margin = stackpanel_margin;
        }

        /// <summary>
        /// Each new view context is subscribed to for dock changes, and the control is docked at
        /// once so it starts in the configured place.
        /// </summary>
        private void CommandsControlStackpanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewContext = this.viewContext;
            if (viewContext != null)
            {
                viewContext.DisplaySettings.PropertyChanged += DisplaySettings_PropertyChanged;
                ResetPosition();
            }
        }
    }
}
