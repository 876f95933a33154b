using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Grid that spaces its cells apart: every child added without a margin of its own gets
    /// Padding as its margin.
    /// </summary>
    public class PaddedGrid : Grid
    {
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(PaddedGrid), new FrameworkPropertyMetadata(new Thickness(2)));
        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // A margin set on the child itself is kept.
            if (visualAdded is FrameworkElement child && child.ReadLocalValue(MarginProperty) == DependencyProperty.UnsetValue)
            {
                child.Margin = Padding;
            }
        }
    }
}
