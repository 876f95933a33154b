/*
 * Code-behind for a user control that exposes three dependency properties for its XAML markup to
 * bind to: a header string, an expanded flag and a divider brush. The constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interaction logic for DividingExpander.xaml
    /// </summary>
    public partial class DividingExpander : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(DividingExpander), null);
        public string Header
        {
            // Registered with no metadata, so the default is null; `as` also yields null, not an
            // exception, for a value that is not a string.
            get => GetValue(HeaderProperty) as string;
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// The registered default is false, so the control starts collapsed until IsExpanded is set
        /// or bound.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(DividingExpander), new PropertyMetadata(false));
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// When no color is set, the divider uses the shared DarkSlateGray brush from the default
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty DividerColorProperty = DependencyProperty.Register(nameof(DividerColor), typeof(Brush), typeof(DividingExpander), new PropertyMetadata(Brushes.DarkSlateGray));
        public Brush DividerColor
        {
            get => GetValue(DividerColorProperty) as Brush;
            set => SetValue(DividerColorProperty, value);
        }
        public DividingExpander()
        {
            InitializeComponent();
        }
    }
}
