// Stand-in for DevExpress.Xpf.Bars.BarCheckItem (outside library not served by any registry):
// an item with a check state; a click toggles it, or, with a GroupIndex, checks it and unchecks
// the items of the same group beside it. Each change raises CheckedChanged.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
    public class BarCheckItem : BarItem
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool?), typeof(BarCheckItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BarCheckItem)d).OnIsCheckedChanged()));

        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register(
            nameof(GroupIndex), typeof(int), typeof(BarCheckItem), new PropertyMetadata(-1));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>Items sharing a non-negative GroupIndex act as one choice.</summary>
        public int GroupIndex
        {
            get { return (int)GetValue(GroupIndexProperty); }
            set { SetValue(GroupIndexProperty, value); }
        }

        public event ItemClickEventHandler CheckedChanged;

        protected override void OnItemClick(BarItemLink link)
        {
            IsChecked = GroupIndex >= 0 ? true : IsChecked != true;
            base.OnItemClick(link);
        }

        private void OnIsCheckedChanged()
        {
            if (IsChecked == true && GroupIndex >= 0 && Parent is ItemsControl owner)
            {
                foreach (var other in owner.Items.OfType<BarCheckItem>())
                {
                    if (other != this && other.GroupIndex == GroupIndex)
                        other.IsChecked = false;
                }
            }
            CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null));
        }
    }
}
