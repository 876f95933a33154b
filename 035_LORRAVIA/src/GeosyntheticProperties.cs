using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LORRAVIA
{
    /* Class that stores a datframe of all geosynthetic products provided by each manufacturer
     * The DataFrame structure allows to dynamically change products to be used
     * */
    public class GeosyntheticPropertiesCollection: IGenericManufacturerCollection
    {
        private List<GeosyntheticPropertiesLibraryTemplate> properties;


        public bool InitializeLibrary()
        {
            properties = new List<GeosyntheticPropertiesLibraryTemplate>();
            string currentAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string geoPropertiesPath = Path.Combine(currentAssemblyFolder, "Data\\Geosynthetic Properties.csv");

            try
            {
                // The header row is skipped. Rows with fewer than 32 fields are left out of the
                // list.
                properties = File.ReadAllLines(geoPropertiesPath)
                                            .Skip(1)
                                            .Select(v => GeosyntheticPropertiesLibraryTemplate.fromCsv(v))
                                            .Where(p => p != null)
                                            .ToList();
            }
            catch (IOException)
            {
                // Only IOException is caught. A Double.Parse failure in a row escapes to the
                // caller.
                MessageBox.Show("Please try again and make sure the CSV files are not open.");
                return false;
            }
            return true;
        }
        // Returns the GUID of the geosubthetic with that specifics characteristics
        // If it doesn't exist it returns the first element of that category.
        // Conections is negative as default to not allow all the Non PARAWEB geosynthetic that don't have coonections to be filtered
        public string GetGUID(string manufacturer, string production_set, string type, double connections = -1)
        {
            // Connections is compared only for the PARAWEB production set. For other sets it is
            // ignored. The comparison is an exact double equality.
            string check = properties.Find(r => r.Manufacturer == manufacturer && r.ProductionSet == production_set && r.Type == type
                && (production_set != CommonTypesDefinitions.M_PARAWEB || (production_set == CommonTypesDefinitions.M_PARAWEB && r.Connections == connections)))?.GUID;
            if (string.IsNullOrEmpty(check))
            {
                // The fallback picks the first type of the first set of the first enabled
                // manufacturer. First() throws on any empty list.
                manufacturer = GetManufacturerList().First();
                production_set = GetSetList(manufacturer).First();
                type = GetTypeList(manufacturer, production_set).First();
                // The fallback returns the first row of that type, whatever its connections.
                return properties.Find(r => r.Manufacturer == manufacturer && r.ProductionSet == production_set && r.Type == type).GUID;
            }
            return check;
        }

        public bool GetGUIDExists(string manufacturer, string production_set, string type, double connections)
        {
            // This uses the same matching rule as GetGUID but returns false instead of falling
            // back.
            string check = properties.Find(r => r.Manufacturer == manufacturer && r.ProductionSet == production_set && r.Type == type
                && (production_set != CommonTypesDefinitions.M_PARAWEB || (production_set == CommonTypesDefinitions.M_PARAWEB && r.Connections == connections)))?.GUID;
            if (string.IsNullOrEmpty(check))
            {
                return false;
            }
            return true;
        }
        /* Function that returns True if the guid exists in the databse.
         * This is used during the loading of older RFC projects.
         * These project might try to use older products that don't exist since the version of the libary is older
         */
        public override bool CheckExists(string guid)
        {
            GeosyntheticPropertiesLibraryTemplate result = (properties.Where(p => p.GUID == guid)).FirstOrDefault();
            if (result == null) { return false; }
            return true;
        }
        // Returns a list of all different manufacturers
        public override List<string> GetManufacturerList()
        {
            List<string> temp = new List<string>();
            // Create a temp object
            EnabledManufacturersCollection.InitializeLibrary();
            // The enabled list is reinitialised on every call, so it reflects the current setting
            // each time.
            EnabledManufacturersCollection enabled = new EnabledManufacturersCollection();
            // Get the list of the enabled mamnufacturers to filter some of the Default Products
            List<string> enabledManufacturers = enabled.GetEnabledManufacturers();
            // Select only the enabled manufacturers. Otherwise the list will have all the default manufacturers
            for (int i = 0; i < properties.Count; i++)
            {
                // When ShowAllCommonTypes is set, every manufacturer is listed and the enabled
                // filter is bypassed.
                if (!((RFCApp)Application.Current).ShowAllCommonTypes)
                {
                    for (int j = 0; j < enabledManufacturers.Count; j++)
                    {
                        if (enabledManufacturers[j] == properties[i].Manufacturer) { temp.Add(properties[i].Manufacturer); }
                    }
                }
                else
                {
                    temp.Add(properties[i].Manufacturer);
                }
            }
            // Distinct keeps CSV row order, so First() in GetGUID picks the earliest listed
            // enabled manufacturer.
            return temp.Distinct().ToList();
        }
        // Get Manufacturer from a GUID
        public string GetManufacturer(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.Manufacturer;
            return result;
        }
        // Get a list of all the set of product produced by a manufacturer
        public List<string> GetSetList(string manufacturer)
        {
            List<string> temp = new List<string>();
            // Sets are distinct in the order they first appear for this manufacturer.
            return properties.Where(p => p.Manufacturer == manufacturer).Select(prop => prop.ProductionSet).ToList().Distinct().ToList();
        }
        // Get Production Set from a GUID
        public string GetProductionSet(string guid)
        {
            return properties.Find(r => r.GUID == guid)?.ProductionSet;
        }
        // Get a list of all types
        public List<string> GetTypeList(string manufacturer, string production_set)
        {
            List<string> temp = new List<string>();
            return properties.Where(p => p.Manufacturer == manufacturer && p.ProductionSet == production_set).Select(prop => prop.Type).ToList().Distinct().ToList();
        }
        // Get Type from a GUID
        public string GetType(string guid)
        {
            return properties.Find(r => r.GUID == guid)?.Type;
        }
        // Get Tensile Strength from a GUID
        public string GetTensileStrength(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.TensileStrength;
            return result;
        }
        // Get Tensile Strength Residual from a GUID
        public string GetTensileStrengthResidual(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.TensileStrengthResidual;
            return result;
        }
        // Get Tensile Modulus from a GUID
        public string GetTensileModulus(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.TensileModulus;
            return result;
        }
        // Get Creep from a GUID
        public double GetCreep(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Creep;
            // An unknown GUID yields DEFAULT_FACTOR. A known row whose field was the empty marker
            // yields 0.
            if (result != null) { return (double)result;
            }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }            
        }
        // Get Installation from a GUID
        public double GetInstallation(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Installation;
            if (result != null) { return (double)result; }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }
        }
        // Get Deterioration from a GUID
        public double GetDeterioration(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Deterioration;
            if (result != null) { return (double)result;
            }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }
        }
        // Get Factor of Safety from a GUID
        public double GetFactorOfSafety(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.FactorOfSafety;
            if (result != null) { return (double)result;
            }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }
        }
        // Get Chemistry from a GUID
        public double GetChemistry(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Chem;
            if (result != null) { return (double)result;
            }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }
        }
        // Get Extrapolation from a GUID
        public double GetExtrapolation(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Extrap;
            if (result != null) { return (double)result;
            }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }
        }
        // Get Connections from a GUID
        public double GetConnections(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Connections;
            // An unknown GUID gives DEFAULT_CONNECTIONS. A row with an empty or marker connections
            // field gives 0.
            if (result != null) { return (double)result; }
            else { return CommonTypesDefinitions.DEFAULT_CONNECTIONS; }
        }
        // Get Strip Coverage from a GUID
        public double GetStripCoverage(string guid)
        {
            double? result = properties.Find(r => r.GUID == guid)?.Strip;
            if (result != null) { return (double)result;
            }
            else { return CommonTypesDefinitions.DEFAULT_FACTOR; }
        }

        // Get Reference from a GUID
        public override string GetReference(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.Reference;
            return result;
        }

        // Get the ReferenceHyperlink from a GUID
        public override string GetReferenceHyperlink(string guid)
        {            
            return properties.Find(r => r.GUID == guid)?.ReferenceHyperlink;
        }



    }

    // Secondary class that stores all parameters of a certain geosynthetic product
    // It is used in the Dataframe class above
    public class GeosyntheticPropertiesLibraryTemplate : GenericPropertiesLibraryTemplate
    {
        public string ProductionSet;
        public string Type;
        public double Creep;
        public double Installation;
        public double Deterioration;
        public double FactorOfSafety;
        public double Connections;
        public double Chem;
        public double Extrap;
        public double Strip;
        public string TensileStrength;
        public string TensileModulus;
        public string TensileStrengthResidual;

        public GeosyntheticPropertiesLibraryTemplate(string guid, string manufacturer, string productionSet, string type,
            string tensileStrength, //MD TSIS
            string tensileStrengthRes, // Residual Tensile Strength
            string tensileModulus, // Tensile Elastic Modulus
            string creep, string installation, string deterioration, string chemistry, string extrapolation, string connections, string strip_coverage,
            string factor_of_safety,
            string reference, string reference_hyperlink = "") : base(guid, manufacturer, reference)
        {

            ProductionSet = productionSet;
            Type = type;
            TensileStrength = tensileStrength;
            TensileModulus = tensileModulus;
            TensileStrengthResidual = tensileStrengthRes;
            // Creep, installation, deterioration and factor of safety must be numeric.
            // Double.Parse throws on the empty marker and uses the current culture.
            Creep = Double.Parse(creep);
            Installation = Double.Parse(installation);
            Deterioration = Double.Parse(deterioration);
            FactorOfSafety = Double.Parse(factor_of_safety);
            // Chemistry, extrapolation and strip fall back to 0 for the empty marker. Connections
            // also accepts an empty string.
            Chem = (chemistry == CommonTypesDefinitions.EMPTY_VALUE ? 0 : Double.Parse(chemistry));
            Extrap = (extrapolation == CommonTypesDefinitions.EMPTY_VALUE ? 0 : Double.Parse(extrapolation));
            Connections = (connections == CommonTypesDefinitions.EMPTY_VALUE || connections == string.Empty) ? 0 : Double.Parse(connections);
            Strip = (strip_coverage == CommonTypesDefinitions.EMPTY_VALUE) ? 0 : Double.Parse(strip_coverage);
            ReferenceHyperlink = reference_hyperlink;

        }

        public static GeosyntheticPropertiesLibraryTemplate fromCsv(string line)
        {
            var values = line.Split(CommonTypesDefinitions.SEMICOLON_SPLIT);
            // Fields are mapped by position: 17 strength, 18 residual, 23 modulus, 5 creep, 12
            // installation, 7 deterioration, 8 chemistry, 9 extrapolation, 14 connections, 15
            // strip, 13 safety, 31 reference, 32 link.
            if (values.Length >= 32)
            {
                // The hyperlink column is optional. A 32-field row yields an empty hyperlink, not
                // null.
                return new GeosyntheticPropertiesLibraryTemplate(
                    values[0],
                    values[1],
                    values[2],
                    values[3],
                    values[17],
                    values[18],
                    values[23],
                    values[5],
                    values[12],
                    values[7],
                    values[8],
                    values[9],
                    values[14],
                    values[15],
                    values[13],
                    values[31],
                    values.Length >= 33 ? values[32] : string.Empty);

            }
            return null;
        }
    }
}
