/*
 * User control that shows one image inside a ZoomPanCanvasDecorator and routes its buttons to it:
 * zoom in or out by 0.2 about the centre, toggle panning, and reset. The background follows the
 * theme: the theme colour for dark theme names, white otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ImageSegmentation.Views
{
	/// <summary>
	/// Interaction logic for ZoomPanViewportUserControl.xaml
	/// </summary>
	public partial class ZoomPanViewportUserControl : UserControl
	{
        /// <summary>
        /// The change callback pushes each new value straight into DisplayImage.Source, so binding
        /// Image is enough to display a picture.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(ZoomPanViewportUserControl), new UIPropertyMetadata(default(ImageSource), (o, args) =>
        {
            ((ZoomPanViewportUserControl)o).DisplayImage.Source = (ImageSource)args.NewValue;
        }));

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);

            set => SetValue(ImageProperty, value);
        }

        public ZoomPanViewportUserControl()
		{
			InitializeComponent();
            var back = Application.Current.Resources["ProgramThemeColor"];
            if (back != null && ((string)Application.Current.Resources["ProgramThemeName"]).Contains("Dark"))
                Background = (SolidColorBrush)back;
            else
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            }
        }

        private void _onZoomPositiveClicked(object sender, RoutedEventArgs e)
        {
            ZoomPanCanvasDecorator.ZoomInCenter(0.2);
        }

        private void _onZoomNegativeClicked(object sender, EventArgs e)
        {
            ZoomPanCanvasDecorator.ZoomOutCenter(0.2);
        }

        private void _onPanModeClicked(object sender, EventArgs e)
        {
            var button = (ToggleButton)sender;
            // IsChecked is nullable; only true enables left-button panning.
            ZoomPanCanvasDecorator.IsPanning = button.IsChecked == true;
        }

        private void _onZoomResetClicked(object sender, EventArgs e)
		{
            ZoomPanCanvasDecorator.Reset();
        }
	}
}
