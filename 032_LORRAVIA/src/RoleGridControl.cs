/*
 * Extends the DevExpress grid so a right-click shows the shared VisibilityTreeViewItemPopupMenu
 * resource and Space or Return toggles a row's selection. Selection lives in each
 * GroupGridNodeViewModel's IsNodeSelected flag rather than in the grid's own selection. The key
 * handler clears the other rows before setting the current one.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Windows.Input;

namespace LORRAVIA
{
    public class RoleGridControl : GridControl
    {
        public RoleGridControl()
        {
            KeyDown += GroupGrid_KeyDown;
            MouseUp += GroupGrid_MouseUp;
        }

        private void GroupGrid_MouseUp(object sender, MouseButtonEventArgs args)
        {
            if (args.ChangedButton == MouseButton.Right)
            {
                var menu = FindResource("VisibilityTreeViewItemPopupMenu") as PopupMenu;
                if (menu != null && args != null)
                {
                    // When the click lands on content that is not a UIElement, such as a
                    // FrameworkContentElement inside text, its parent anchors the popup; with no
                    // UIElement found the menu is not shown and the event stays unhandled.
                    var owner = args.OriginalSource as System.Windows.UIElement;
                    if (owner == null)
                    {
                        owner = (args.OriginalSource as System.Windows.FrameworkContentElement)?.Parent as System.Windows.UIElement;
                    }

                    if (owner != null)
                    {
                        menu.ShowPopup(owner);
                        args.Handled = true;
                    }
                }
            }
        }

        private void GroupGrid_KeyDown(object sender, KeyEventArgs e)
        {
            var tempItem = (sender as DevExpress.Xpf.Grid.GridControl).CurrentItem;
            // The current row's flag is read before the clear below would wipe it. A selected row
            // is thus deselected, and an unselected one becomes the only selected row.
            bool wasSelected = false;
            if (tempItem is GroupGridNodeViewModel)
            {
                wasSelected = (tempItem as GroupGridNodeViewModel).IsNodeSelected;
            }

            if (tempItem != null)
            {
                if (e.Key == Key.Space || e.Key == Key.Return)
                {
                    //deselect everything first
                    if (((sender as DevExpress.Xpf.Grid.GridControl).ItemsSource as IReadOnlyList<GroupGridNodeViewModel>) is IReadOnlyList<GroupGridNodeViewModel> source)
                        foreach (var row in source)
                        {
                            row.IsNodeSelected = false;
                        }

                    if (tempItem is GroupGridNodeViewModel viewModel)
                        viewModel.IsNodeSelected = !wasSelected;

                    // Marked handled for any non-null current item, even one that is not a
                    // GroupGridNodeViewModel.
                    e.Handled = true;
                }
            }
        }
    }
}
