/*
 * Read-only view model over one MaterialInfo, exposing its id, name and brush; ColorInfoViewModel
 * copies the id of the chosen material into its cluster.
 */
using ImageSegmentation.Models;
using System.Windows.Media;

namespace ImageSegmentation.ViewModels
{
    public class  MaterialInfoViewModel : ViewModelBase
    {
        public MaterialInfoViewModel(MaterialInfo info)
        {
            _info = info;
        }

        public string id
        {
            get { return _info.id; }
        }

        public SolidColorBrush materialColor
        {
            get { return _info.materialColor; }
        }
        public string materialName
        {
            get { return _info.materialName; }
        }
        private MaterialInfo _info;

    }
}
