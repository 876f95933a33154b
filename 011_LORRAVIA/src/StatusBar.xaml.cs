/*
 * Code-behind for the CAD view's status bar. It lets the user show or hide command groups, toggle
 * group labels, move the command prompt and cycle interaction modes. Every handler works through
 * the control's DataContext, which must be a CAD2DViewContext. If it is not, the handler does
 * nothing. The "more options" button builds a fresh popup menu on each click. That menu offers the
 * label toggle, show all and hide all, and one check item per status-bar group. Each check item
 * carries its group as DataContext, so OptionsItemClick can find the group to flip.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl
    {
        public StatusBar()
        {
            InitializeComponent();
        }
        private void OptionsItemClick(object sender, ItemClickEventArgs e)
        {
            // The group comes from the DataContext set on each check item when the popup menu is
            // built.
            var model = (e.Item as FrameworkContentElement).DataContext as StatusBarGroupModel;

            if (model != null)
            {
                // Flips the group's stored visibility rather than reading the item's check state.
                model.IsVisible = !model.IsVisible;
            }
        }

        private void ShowAllItemClick(object sender, ItemClickEventArgs e)
        {
            ShowHideAllItem(true);
        }

        private void HideAllItemClick(object sender, ItemClickEventArgs e)
        {
            ShowHideAllItem(false);
        }

        /// <summary>
        /// Sets all groups to the same visibility at once. true shows every group and false hides
        /// every group.
        /// </summary>
        private void ShowHideAllItem(bool value)
        {
            var model = this.DataContext as CAD2DViewContext;

            if (model != null)
            {
                // Applies to every group in StatusBarCommands, the same collection the popup
                // lists.
                foreach (var group in model.StatusBarCommands)
                {
                    group.IsVisible = value;
                }
            }
        }

        private void ToggleGroupLabelsItemClick(object sender, ItemClickEventArgs e)
        {
            CAD2DViewContext model = this.DataContext as CAD2DViewContext;

            if (model != null)
            {
                // A plain toggle of a display setting. Each click inverts the current value.
                model.DisplaySettings.ShowStatusBarGroupLabels = !model.DisplaySettings.ShowStatusBarGroupLabels;
            }
        }

        #region ribbon related status bar methods
        private void ButtonEdit_MoreOptionsClick(object sender, RoutedEventArgs e)
        {
            CAD2DViewContext model = this.DataContext as CAD2DViewContext;
            if (model != null)
            {
                // A new menu and new items are built on every click, so each check item starts
                // from the group's current IsVisible.
                PopupMenu popupMenu = new PopupMenu();
                List<BarItem> items = new List<BarItem>();

                BarButtonItem toggleLabelsItem = new BarButtonItem();
                toggleLabelsItem.Content = "Toggle Group Labels";
                // Every icon in the menu is converted at a size of 16.
                toggleLabelsItem.Glyph = UICommandModel.GetImageSourceFromIcon(Workspace.iconControl.GetIconFromDictionary("DisplayOptions"), 16);
                toggleLabelsItem.ItemClick += ToggleGroupLabelsItemClick;
                items.Add(toggleLabelsItem);
                items.Add(new BarItemSeparator());

                BarButtonItem showAllItem = new BarButtonItem();
                showAllItem.Content = "Show All";
                showAllItem.Glyph = UICommandModel.GetImageSourceFromIcon(Workspace.iconControl.GetIconFromDictionary("VisibleDark"), 16);
                showAllItem.ItemClick += ShowAllItemClick;
                items.Add(showAllItem);

                BarButtonItem hideAllItem = new BarButtonItem();
                hideAllItem.Content = "Hide All";
                hideAllItem.Glyph = UICommandModel.GetImageSourceFromIcon(Workspace.iconControl.GetIconFromDictionary("InvisibleDark"), 16);
                hideAllItem.ItemClick += HideAllItemClick;
                items.Add(hideAllItem);

                items.Add(new BarItemSeparator());

                // One check item per group, listed in the order of StatusBarCommands and placed
                // after the second separator.
                foreach (var group in model.StatusBarCommands)
                {
                    BarCheckItem optionItem = new BarCheckItem();
                    optionItem.DataContext = group;
                    optionItem.IsChecked = group.IsVisible;
                    optionItem.Content = group.Caption + " Group Visibility";
                    optionItem.Glyph = UICommandModel.GetImageSourceFromIcon(group.IconSource, 16);
                    optionItem.ItemClick += OptionsItemClick;
                    items.Add(optionItem);
                }

                // The list is handed to the menu only after all items are added, so the menu opens
                // with the full set of entries.
                popupMenu.ItemLinksSource = items;

                // Anchors the popup to the button that raised the click.
                popupMenu.PlacementTarget = sender as FrameworkElement;
                popupMenu.IsOpen = true;
            }
        }

        private void CommandsResetPosition_ItemClick(object sender, ItemClickEventArgs e)
        {
            CAD2DViewContext model = this.DataContext as CAD2DViewContext;

            if (model != null)
            {
                var item = sender as BarItem;
                if (item != null)
                {
                    // The clicked item's Tag selects the dock corner or edge.
                    var tag = (item.Tag as string);
                    if (tag != null)
                    {
                        // Maps each tag to a compass alignment; for example, "BottomCenter"
                        // becomes S. A tag not listed leaves CommandPromptDock unchanged.
                        switch (tag)
                        {
                            case "TopLeft":
                                model.DisplaySettings.CommandPromptDock = LORRAVIADisplaySettings.viewContentAlignment.NW;
                                break;
                            case "TopCenter":
                                model.DisplaySettings.CommandPromptDock = LORRAVIADisplaySettings.viewContentAlignment.N;
                                break;
                            case "TopRight":
                                model.DisplaySettings.CommandPromptDock = LORRAVIADisplaySettings.viewContentAlignment.NE;
                                break;
                            case "BottomLeft":
                                model.DisplaySettings.CommandPromptDock = LORRAVIADisplaySettings.viewContentAlignment.SW;
                                break;
                            case "BottomCenter":
                                model.DisplaySettings.CommandPromptDock = LORRAVIADisplaySettings.viewContentAlignment.S;
                                break;
                            case "BottomRight":
                                model.DisplaySettings.CommandPromptDock = LORRAVIADisplaySettings.viewContentAlignment.SE;
                                break;
                        }
                    }
                }
            }
        }

        private void InteractMode_Click(object sender, RoutedEventArgs e)
        {
            var tabletmodel = this.DataContext as CAD2DViewContext;
            if (tabletmodel != null)
            {
                // Advances to the next interaction mode, so repeated clicks step through the modes
                // that NextInteractMode provides.
                tabletmodel.NextInteractMode();
            }
        }

        #endregion

    }
}
