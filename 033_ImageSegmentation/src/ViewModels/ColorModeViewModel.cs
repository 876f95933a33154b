/*
 * Read-only wrapper exposing a ColorMode's display name and result mode to bindings; it holds the
 * model and never changes it.
 */
using ImageSegmentation.Models;

namespace ImageSegmentation.ViewModels
{
    public class ColorModeViewModel : ViewModelBase
    {
        public ColorModeViewModel(ColorMode cMode)
        {
            _colorMode = cMode;
        }
        public string colorModeName
        {
            get { return _colorMode.colorModeName; }
        }
        public colorResultMode colorMode
        {
            get { return _colorMode.colorMode; }
        }
        private ColorMode _colorMode;
    }
}
