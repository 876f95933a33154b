// Stand-in for DevExpress.Xpf.Docking.BaseLayoutItem (outside library not served by any registry):
// an item of a DockLayoutManager's layout: a panel or a group of items, with a caption.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Docking
{
    public abstract class BaseLayoutItem : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(object), typeof(BaseLayoutItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowCaptionProperty = DependencyProperty.Register(
            nameof(ShowCaption), typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowCloseProperty = DependencyProperty.Register(
            nameof(AllowClose), typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(true));

        static BaseLayoutItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseLayoutItem), new FrameworkPropertyMetadata(typeof(ContentControl)));
        }

        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public bool ShowCaption
        {
            get { return (bool)GetValue(ShowCaptionProperty); }
            set { SetValue(ShowCaptionProperty, value); }
        }

        public bool AllowClose
        {
            get { return (bool)GetValue(AllowCloseProperty); }
            set { SetValue(AllowCloseProperty, value); }
        }

        /// <summary>The group that holds the item, or null.</summary>
        internal LayoutGroup Group { get; set; }
    }
}
