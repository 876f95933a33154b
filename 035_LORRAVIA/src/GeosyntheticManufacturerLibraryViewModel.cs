/*
 * Lets the user pick a geosynthetic product by manufacturer, production set, type and connection
 * count, and stores the chosen product as a GUID string in common_type. Each selection setter
 * starts the next step. A manufacturer change fills the set list, a set change refreshes the image
 * and type list, and a type or connection change recomputes the GUID and refreshes the reference,
 * image or strip coverage. The constructor loads the product library. PostInitialized must then
 * run to check or rebuild common_type and push the stored product into the selections.
 * GetRefreshedFactors reads the design factors for whatever GUID is current.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LORRAVIA
{
    public class GeosyntheticManufacturerLibraryViewModel : GeneralManufacturerLibraryViewModel
    {
        public bool is_end_anchored { get { return _is_end_anchored; } set { _is_end_anchored = value; OnPropertyChanged("is_end_anchored"); } }
        public ObservableCollection<string> TypeList { get { return _typeList; } set { _typeList = value; OnPropertyChanged("TypeList"); } }
        public ObservableCollection<string> ProductionSetList { get { return _productionSetList; } set { _productionSetList = value; OnPropertyChanged("ProductionSetList"); } }
        public ObservableCollection<int> ConnectionsList { get { return _connectionsList; } set { _connectionsList = value; OnPropertyChanged("ConnectionsList"); } }
        /// <summary>
        /// The GUID is recomputed from all four selections before StripCoverage is refreshed, so
        /// the coverage is read for the new product.
        /// </summary>
        public int SelectedConnection
        {
            get { return _selectedConnection; }
            set { if (_selectedConnection != value) { _selectedConnection = value; common_type = geo_col.GetGUID(SelectedManufacturer, SelectedSet, SelectedGeosyntheticType, value); OnPropertyChanged("SelectedConnection"); RefreshStripCoverage(); }  }
        }
        public double StripCoverage
        {
            get { return _stripCoverage; }
            set { if (_stripCoverage != value) { _stripCoverage = value; OnPropertyChanged("StripCoverage"); } }
        }
        public bool ShowStripCoverage
        {
            get { return _showStripCoverage; }
            set { if (_showStripCoverage != value) { _showStripCoverage = value; OnPropertyChanged("ShowStripCoverage"); } }
        }
        /// <summary>
        /// Changing the set does not recompute common_type directly. It changes only through the
        /// SelectedGeosyntheticType setter, and RefreshType calls that setter only while no type is
        /// selected.
        /// </summary>
        public string SelectedSet { get { return _selectedSet; } set { if (_selectedSet != value) { _selectedSet = value; OnPropertyChanged("SelectedSet"); RefreshImage(); RefreshType(); } } }
        /// <summary>
        /// Recomputes the GUID with the current manufacturer, set and connection first, because the
        /// reference, the main properties and the special image all read common_type.
        /// </summary>
        public string SelectedGeosyntheticType
        {
            get { return _selectedType; }
            set { if (_selectedType != value) { _selectedType = value; common_type = geo_col.GetGUID(SelectedManufacturer, SelectedSet, value, SelectedConnection); OnPropertyChanged("SelectedGeosyntheticType"); RefreshReference(); RefreshMainProperties(); CheckForSpecialTypeImage(); } }
        }
        
        public override string DefaultTitle { get { return "Geosynthetic Manufacturer Library"; } }
        /// <summary>
        /// Prefix for the image file names in the pack URIs built by RefreshImage and
        /// CheckForSpecialTypeImage.
        /// </summary>
        protected override string image_path { get { return "/Icons/geotextiles/"; } }

        private bool _is_end_anchored;
        int _selectedConnection;
        double _stripCoverage;
        bool _showStripCoverage;
        private ObservableCollection<string> _typeList = new ObservableCollection<string>();
        private ObservableCollection<string> _productionSetList = new ObservableCollection<string>();
        private ObservableCollection<int> _connectionsList = new ObservableCollection<int>();
        string _selectedSet;
        string _selectedType;
        /// <summary>
        /// Connection count given to the constructor. EnsureCommonTypeGUID uses it when it has to
        /// find a GUID from name parts.
        /// </summary>
        int _connection;

        /// <summary>
        /// Product library. Its property lookups take the GUID held in common_type.
        /// </summary>
        protected GeosyntheticPropertiesCollection geo_col;
        Units _units;

        /// <summary>
        /// Set to true at the end of PostInitialized. Before that, EnsureCommonTypeGUID sets it to
        /// true only when no GUID could be found.
        /// </summary>
        protected bool initialized;

        /// <summary>
        /// type may be a GUID or a stored name string; PostInitialized sorts this out later. If the
        /// library fails to load, the view model closes and returns before imageDictionary is set.
        /// </summary>
        public GeosyntheticManufacturerLibraryViewModel(Units units, string type, int connection)
        {
            _units = units;
            common_type = type;
            _connection = connection;
            geo_col = new GeosyntheticPropertiesCollection();
            if (!geo_col.InitializeLibrary())
            {
                Close();
                return;
            }
            imageDictionary = CommonTypesDefinitions.GeosyntheticImageDictionary;
        }

        /// <summary>
        /// Returns whether a GUID for the stored product was found. Each selection setter below can
        /// overwrite common_type through GetGUID, so the checked value is saved in temp_guid and
        /// written back at the end.
        /// </summary>
        public bool PostInitialized()
        {
            //This is done to ensure the common_type is valid in the case of a
            //file loading from a XML of an earlier version
            bool real_guid = EnsureCommonTypeGUID();

            //This is done because as we are loading we do not want the just guaranteed
            //proper guid to be overwritten. However, this needs to be in the proper order
            //otherwise the common_type is just empty when it is loaded from the xml if version does not cause setting
            string temp_guid = common_type;
            ManufacturerList = new ObservableCollection<string>(geo_col.GetManufacturerList());
            SelectedManufacturer = geo_col.GetManufacturer(common_type);
            SelectedSet = geo_col.GetProductionSet(temp_guid);
            SelectedGeosyntheticType = geo_col.GetType(temp_guid);
            Reference = geo_col.GetReference(temp_guid);
            ReferenceHyperlink = geo_col.GetReferenceHyperlink(temp_guid);
            // Fixed connection choices. The first entry, 4, is the fallback.
            ConnectionsList = new ObservableCollection<int>() { 4, 5, 6, 8 };
            // A library value of 0 selects the fallback. For example, 0 gives 4 and 6 gives 6. The
            // setter recomputes common_type, and the next line puts the saved GUID back.
            SelectedConnection = (int)geo_col.GetConnections(temp_guid) == 0 ? ConnectionsList[0] : (int)geo_col.GetConnections(temp_guid);
            common_type = temp_guid;
            initialized = true;
            return real_guid;
        }

        /// <summary>
        /// Returns true at once when common_type is already a known GUID, and leaves initialized
        /// false in that case.
        /// </summary>
        private bool EnsureCommonTypeGUID()
        {
            //First check the table as maybe it already has the correct guid and just needs to be loaded
            //This step gets finished later. Need to by pass the table reentrancy part of the initial guids
            bool guid_exists = true;
            if (!geo_col.CheckExists(common_type))
            {
                string manufacturer = string.Empty;
                string set = string.Empty;
                string type = string.Empty;
                // Splits the stored string into manufacturer, set and type names, so that an older
                // stored product can be looked up by name together with _connection.
                SplitCommonTypeString(ref manufacturer, ref set, ref type);
                guid_exists = geo_col.GetGUIDExists(manufacturer, set, type, _connection);
                // An empty common_type means no product was stored, so no message is shown for it.
                if (!guid_exists && common_type != "")
                {
                    MessageBox.Show("Could not find selected common type. The manufacturer may have requested this product be removed or renamed.");
                }
                // common_type is replaced with the lookup result whether or not the product was
                // found.
                common_type = geo_col.GetGUID(manufacturer, set, type, _connection);
            }
            initialized = !guid_exists ? true : false;
            return guid_exists;
        }

        /// <summary>
        /// Maps older Tensar manufacturer and set names to their current names. select1 is checked
        /// against the manufacturer constant, and select2 against the RE, BX and UX set names.
        /// </summary>
        protected override void CheckVersioning(ref string select1, ref string select2)
        {
            if (select1 == CommonTypesDefinitions.TENSAR_OLD) { select1 = CommonTypesDefinitions.TENSAR; }
            if (select2 == CommonTypesDefinitions.TENSAR_RE_OLD) { select2 = CommonTypesDefinitions.TENSAR_RE; }
            else if (select2 == CommonTypesDefinitions.TENSAR_BX_OLD) { select2 = CommonTypesDefinitions.TENSAR_BX; }
            else if (select2 == CommonTypesDefinitions.TENSAR_UX_OLD) { select2 = CommonTypesDefinitions.TENSAR_UX; }
        }

        protected override void ManufacturerChanged()
        {
            // Rebuilds the set list for the new manufacturer. The first set is chosen only when
            // none is selected yet. An empty list leaves SelectedSet null.
            ProductionSetList = new ObservableCollection<string>(geo_col.GetSetList(SelectedManufacturer));
            if (SelectedSet == null && ProductionSetList.Any())
            {
                SelectedSet = ProductionSetList[0];
            }
        }

        private void RefreshType()
        {
            // Strip coverage is shown only for the M_PARAWEB set.
            ShowStripCoverage = SelectedSet == CommonTypesDefinitions.M_PARAWEB;
            TypeList = new ObservableCollection<string>(geo_col.GetTypeList(SelectedManufacturer, SelectedSet));
            // As with sets, the first type is chosen only when none is selected. Choosing it runs
            // the type setter, which recomputes common_type.
            if (SelectedGeosyntheticType == null && TypeList.Any())
            {
                SelectedGeosyntheticType = TypeList[0];
            }
        }

        /// <summary>
        /// Fills every out value for the current common_type. The weather factor is always the
        /// default. When the manufacturer is one with custom factors and the set is M_PARAWEB, it
        /// also updates StripCoverage.
        /// </summary>
        public void GetRefreshedFactors(ref string tensile, ref double creep, ref double installation, ref double deterioration,
            ref double chem, ref double extrap, ref double fos, ref double weather, ref string warning, ref bool has_custom_factors)
        {
            tensile = geo_col.GetTensileStrength(common_type);
            creep = geo_col.GetCreep(common_type);
            installation = geo_col.GetInstallation(common_type);
            deterioration = geo_col.GetDeterioration(common_type);
            chem = geo_col.GetChemistry(common_type);
            extrap = geo_col.GetExtrapolation(common_type);
            weather = CommonTypesDefinitions.DEFAULT_WEATHER_FACTOR;
            has_custom_factors = CommonTypesDefinitions.GeosyntheticCustomFactorManufacturers.Contains(SelectedManufacturer);
            if (has_custom_factors)
            {
                if (SelectedSet == CommonTypesDefinitions.M_PARAWEB)
                {
                    StripCoverage = geo_col.GetStripCoverage(common_type);
                }
            }
            warning = "";
            // Tensar warnings are keyed by set name, and all other warnings by manufacturer name.
            if (SelectedManufacturer == CommonTypesDefinitions.TENSAR && SelectedSet != null)
            {
                CommonTypesDefinitions.GeosyntheticWarnings.TryGetValue(SelectedSet, out warning);
            }
            else
            {
                CommonTypesDefinitions.GeosyntheticWarnings.TryGetValue(SelectedManufacturer, out warning);
            }
            // The library's factor of safety is used only for the ACE and WAVIN manufacturers or
            // the TENSAR_RE set. Every other product gets DEFAULT_FACTOR.
            fos = SelectedManufacturer == CommonTypesDefinitions.ACE || SelectedManufacturer == CommonTypesDefinitions.WAVIN || SelectedSet == CommonTypesDefinitions.TENSAR_RE ?
                geo_col.GetFactorOfSafety(common_type) :
                CommonTypesDefinitions.DEFAULT_FACTOR;
        }

        private void RefreshStripCoverage()
        {
            // For any set other than M_PARAWEB, StripCoverage keeps its previous value.
            if (SelectedSet == CommonTypesDefinitions.M_PARAWEB)
            {
                StripCoverage = geo_col.GetStripCoverage(common_type);
            }
        }

        private void RefreshReference()
        {
            Reference = geo_col.GetReference(common_type);
            ReferenceHyperlink = geo_col.GetReferenceHyperlink(common_type);
        }

        /// <summary>
        /// Empty hook, called after every type change, for derived view models to reload their own
        /// properties.
        /// </summary>
        protected virtual void RefreshMainProperties()
        {
        }

        /// <summary>
        /// Needs both a manufacturer and a set. The image key is their plain concatenation, for
        /// example "A" and "B" give "AB". A key missing from the dictionary falls back to the
        /// default image.
        /// </summary>
        private void RefreshImage()
        {
            if (SelectedManufacturer != null && SelectedSet != null)
            {
                Image new_image = new Image();
                BitmapImage new_bitMapImage = new BitmapImage();
                string searchName = SelectedManufacturer + SelectedSet;
                if (imageDictionary.TryGetValue(searchName, out string imagePath))
                {
                    new_bitMapImage = new BitmapImage(new Uri($"pack://application:,,," + image_path + imagePath));
                }
                else
                {
                    new_bitMapImage = new BitmapImage(new Uri($"pack://application:,,," + image_path + $"1150x400_default_image.png"));
                }
                ProductImage = new_bitMapImage;
            }
        }

        private void CheckForSpecialTypeImage()
        {
            // Only Strata products with a set, and all NAUE products, get a type-specific image.
            // This overrides the image chosen by RefreshImage.
            if ((SelectedSet != null && SelectedManufacturer.Equals("Strata")) || SelectedManufacturer.Equals(CommonTypesDefinitions.NAUE))
            {
                Image new_image = new Image();
                BitmapImage new_bitMapImage = new BitmapImage();
                if (SelectedManufacturer.Equals("Strata"))
                {
                    // For Strata, only StrataGrid types SG150, SG200 and SG350 get the fixed
                    // StrataGrid1 image.
                    if (SelectedSet.Equals("StrataGrid") &&
                        (SelectedGeosyntheticType.Equals("SG150") ||
                        SelectedGeosyntheticType.Equals("SG200") ||
                        SelectedGeosyntheticType.Equals("SG350")))
                    {
                        new_bitMapImage = new BitmapImage(new Uri($"pack://application:,,,/Slide3/Icons/geotextiles/StrataGrid1.png"));
                    }
                }
                else if (SelectedManufacturer.Equals(CommonTypesDefinitions.NAUE))
                {
                    // For NAUE, the key also includes the type, so each type can have its own
                    // image.
                    string searchName = SelectedManufacturer + SelectedSet + SelectedGeosyntheticType;
                    if (imageDictionary.TryGetValue(searchName, out string imagePath))
                    {
                        new_bitMapImage = new BitmapImage(new Uri($"pack://application:,,," + image_path + imagePath));
                    }
                }
                if (new_bitMapImage == null)
                {
                    new_bitMapImage = new BitmapImage(new Uri($"pack://application:,,,/Slide3/Icons/geotextiles/StrataGrid2.png"));
                }

                ProductImage = new_bitMapImage;
            }
        }

        /// <summary>
        /// The fields are set to empty strings, not null, so the null checks in ManufacturerChanged
        /// and RefreshType will not pick first list entries afterward.
        /// </summary>
        public override void ClearProperties()
        {
            SelectedManufacturer = "";
            SelectedGeosyntheticType = "";
            SelectedSet = "";
        }

    }
}
