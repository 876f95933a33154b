using System.Windows.Media.Imaging;

namespace Scenes
{
    /// <summary>
    /// A view that can picture itself for a scene.
    /// </summary>
    public interface IScreenshotCreator
    {
        BitmapSource createScreenshot();
    }
}
