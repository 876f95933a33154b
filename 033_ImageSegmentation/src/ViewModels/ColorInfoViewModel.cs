/*
 * Wraps one colour cluster's ColourInfo for display, exposing its brush and channel values, and
 * lets the user pick a material from a shared list. Picking a material copies the material's id
 * into the cluster's info. When the owning view model is in material colour mode and colours are
 * already collected, it then asks that view model to recolour the image, rebuild the palette and
 * reassign materials.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ImageSegmentation.Models;
using ImageSegmentation.ViewModels;


namespace ImageSegmentation.ViewModels
{
    public class ColorInfoViewModel : ViewModelBase
    {
        private ImageManipulationViewModel _viewM;
        public int clusterIndex;
        /// <summary>
        /// One-based label for lists: clusterIndex 0 shows as "1".
        /// </summary>
        public string listNumber { get { return (clusterIndex + 1).ToString(); } }

        public ColorInfoViewModel(int index, ColourInfo info, IList<MaterialInfoViewModel> materials, ImageManipulationViewModel viewModel)
        {
            clusterIndex = index;
            _info = info;
            materialsList = materials;
            // Assigned before the default selection below, because the selectedMaterial setter
            // reads _viewM's colour mode.
            _viewM = viewModel;
            // With a non-empty list, the first material becomes the default selection and its id
            // replaces the id in info.
            if(materialsList?.Count > 0)
            {
                selectedMaterial = materialsList[0];
            }

        }

        public SolidColorBrush Color
        {
            get { return _info.color; }
        }
        public string id
        {
            get { return _info.id; }

            set { _info.id = value; }
        }

        public int R
        {
            get { return _info.r_Value; }
        }
        public int B
        {
            get { return _info.b_Value; }
        }
        public int G
        {
            get { return _info.g_Value; }
        }
        
        public IList<MaterialInfoViewModel> materialsList { get; set;}

        MaterialInfoViewModel _selectedMaterial = null;
        public MaterialInfoViewModel selectedMaterial
        {
            get
            {
                return _selectedMaterial;
            }
            set
            {
                _selectedMaterial = value;
                // The cluster id follows the chosen material, so the id property reflects the
                // selection.
                _info.id = _selectedMaterial.id;

                //update color image
                OnPropertyChanged("selectedMaterial");
                // Recolouring only happens in material mode after colours exist, in the order
                // image, palette, then material reassignment.
                if(_viewM.selectedColorMode.colorMode == colorResultMode.MATERIAL)
                {
                    if(_viewM.colorsCollected)
                    {
                        _viewM.colorImage();
                        _viewM.colorPaletteFillAndShow();
                        _viewM.reassignMaterials();
                    }
                }
            }
        }
        private ColourInfo _info;

    }
}
