using System.Windows;
using System.Windows.Input;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ImageTextureTransformWindow.xaml: shows the texture image and lets
    /// the user place its two scale points, by typing them or picking them on the image. The
    /// view model (<see cref="ImageTextureTransformDialogBase"/>) holds the state.
    /// </summary>
    public partial class ImageTextureTransformWindow : ModelessWindow
    {
        private readonly ImageTextureTransformDialogBase _viewModel;

        public ImageTextureTransformWindow(Window parent, ImageTextureTransformDialogBase viewModel) : base(parent, true)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// The view model maps screen positions to image pixels through the shown image size.
        /// </summary>
        private void TextureImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _viewModel.textureImageActualWidth = e.NewSize.Width;
            _viewModel.textureImageActualHeight = e.NewSize.Height;
        }

        private void TextureImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.HandleImage_MouseDown(e.GetPosition(textureImage));
        }

        private void TextureImage_MouseMove(object sender, MouseEventArgs e)
        {
            _viewModel.HandleImage_MouseMove(e.GetPosition(textureImage));
        }
    }
}
