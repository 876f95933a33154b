/*
 * Base view model for a manufacturer library dialog. It exposes a bindable manufacturer list, the
 * selection, reference text and link, and a product image, and each setter raises a
 * property-change notification. Choosing a different manufacturer first notifies and then calls
 * the subclass hook ManufacturerChanged, so the hook sees the new value. Subclasses supply
 * image_path and ClearProperties, may override CheckVersioning, and use SplitCommonTypeString to
 * break common_type into three parts.
 */
using LORRAVIA.GenericViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LORRAVIA
{
    public abstract class GeneralManufacturerLibraryViewModel : DialogViewModelBase
    {
        #region binding properties
        private ObservableCollection<string> _manufacturerList = new ObservableCollection<string>();
        public ObservableCollection<string> ManufacturerList
        {
            get { return _manufacturerList; }
            // Unlike the other setters, this one notifies even when the same list is assigned
            // again.
            set
            {
                _manufacturerList = value;
                OnPropertyChanged("ManufacturerList");
            }
        }

        private string _selectedManufacturer;
        public string SelectedManufacturer
        {
            get { return _selectedManufacturer; }
            set
            {
                // Assigning the current value, including null over null, does nothing, so
                // ManufacturerChanged runs only on a real change.
                if (_selectedManufacturer != value)
                {
                    _selectedManufacturer = value;
                    OnPropertyChanged("SelectedManufacturer");
                    ManufacturerChanged();
                }
            }
        }

        private string _reference;
        public string Reference
        {
            get { return _reference; }
            set
            {
                if (_reference != value)
                {
                    _reference = value;
                    OnPropertyChanged("Reference");
                }
            }
        }

        private string _referenceHyperlink;
        public string ReferenceHyperlink
        {
            get { return _referenceHyperlink; }
            set
            {
                if (_referenceHyperlink != value)
                {
                    _referenceHyperlink = value;
                    OnPropertyChanged("ReferenceHyperlink");
                }
            }
        }

        private BitmapSource _productImage;
        public BitmapSource ProductImage
        {
            get { return _productImage; }
            set
            {
                if (_productImage != value)
                {
                    _productImage = value;
                    OnPropertyChanged("ProductImage");
                }
            }
        }
        
        #endregion

        protected abstract string image_path { get; }
        /// <summary>
        /// Stays null until a subclass assigns it.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, string> imageDictionary;
        /// <summary>
        /// Expected to hold parts joined by CommonTypesDefinitions.SEPARATOR, which
        /// SplitCommonTypeString reads.
        /// </summary>
        public string common_type;

        public override string DefaultTitle => "Manufacturer Library";

        protected abstract void ManufacturerChanged();

        public abstract void ClearProperties();

        /// <summary>
        /// The string is split only after the empty check, so a null or empty common_type leaves the
        /// parameters at their old values; fewer than three parts throws on index access.
        /// </summary>
        protected void SplitCommonTypeString(ref string select1, ref string select2, ref string select3)
        {
            string[] split = new string[1] { CommonTypesDefinitions.SEPARATOR };

            if (!string.IsNullOrEmpty(common_type))
            {
                // Example: "A - B - C" gives "A", "B" and "C", and any parts past the third are
                // ignored. CheckVersioning runs after the assignments, so an override can rewrite
                // the first two parts.
                string[] values = common_type.Split(split, StringSplitOptions.None);
                select1 = values[0];
                select2 = values[1];
                select3 = values[2]; //this applies to UX
                CheckVersioning(ref select1, ref select2);
            }
        }

        /// <summary>
        /// Does nothing by default, so without an override the split values pass through unchanged.
        /// </summary>
        protected virtual void CheckVersioning(ref string select1, ref string select2) { }

    }
}
