/*
 * A tooltip that re-reads its Content binding each time it opens and collapses itself when the
 * refreshed content is null, so an empty tooltip is never shown.
 */
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class DynamicToolTip : ToolTip
    {
        public DynamicToolTip()
        {
            Opened += ResetContent;
        }
        public void ResetContent(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.GetBindingExpression(System.Windows.Controls.ToolTip.ContentProperty)).UpdateTarget();
            if (this.Content == null)
            {
                Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
