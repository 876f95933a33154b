using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LORRAVIA
{
    /* Class that stores a datframe of all EndAnchored products provided by each manufacturer
     * The DataFrame structure allows to dynamically change products to be used
     * */
    public class EndAnchoredPropertiesCollection : IGenericManufacturerCollection
    {
        private List<EndAnchoredPropertiesLibraryTemplate> properties;


        public bool InitializeLibrary()
        {
            properties = new List<EndAnchoredPropertiesLibraryTemplate>();
            string currentAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string anchoredpropertiesPath = Path.Combine(currentAssemblyFolder, "Data\\End Anchored Properties.csv");

            try
            {
                // The first line is the header row. Rows with fewer than 34 fields are
                // left out of the list.
                properties = File.ReadAllLines(anchoredpropertiesPath)
                                            .Skip(1)
                                            .Select(v => EndAnchoredPropertiesLibraryTemplate.fromCsv(v))
                                            .Where(p => p != null)
                                            .ToList();
            }
            catch (IOException)
            {
                // Only IOException is caught, so a parse failure in a row escapes to the caller.
                // On failure the list stays empty rather than null.
                MessageBox.Show("Please try again and make sure the CSV files are not open.");
                return false;
            }
            return true;
        }
        // Returns the GUID of the anchored with that specifics characteristics
        // If it doesn't exist it returns the first element of that category.
        public string GetGUID(string manufacturer, string type, string designation)
        {
            // All three fields must match exactly. Matching is case sensitive and ordinal.
            string check = properties.Find(r => r.Manufacturer == manufacturer && r.Type == type && r.Designation == designation)?.GUID;
            if (string.IsNullOrEmpty(check))
            {
                // Fall back to the first designation of the first type of the first enabled
                // manufacturer. First() throws if any of these lists is empty.
                manufacturer = GetManufacturerList().First();
                type = GetTypeList(manufacturer).First();
                designation = GetDesignationList(manufacturer, type).First();
                // The recursive call ends because the fallback triple is taken from rows that
                // exist. It only loops if the first match has an empty GUID.
                return GetGUID(manufacturer, type, designation);
            }
            return check;
        }

        public bool GetGUIDExists(string manufacturer, string type, string designation)
        {
            // A row with an empty GUID counts as missing, just as it does in GetGUID.
            string check = properties.Find(r => r.Manufacturer == manufacturer && r.Type == type && r.Designation == designation)?.GUID;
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
            // Compares only the GUID. Duplicate GUIDs are allowed, and the first match wins.
            EndAnchoredPropertiesLibraryTemplate temp = properties.Where(p => p.GUID == guid).FirstOrDefault();
            if (temp == null) { return false; }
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
            // Distinct keeps first-seen order, so the list follows CSV row order. This is what
            // makes First() in GetGUID deterministic.
            return temp.Distinct().ToList();
        }
        // Get Manufacturer from a GUID
        public string GetManufacturer(string guid)
        {
            return properties.Find(r => r.GUID == guid)?.Manufacturer;
        }
        // Get a list of all the types of product produced by a manufacturer
        public List<string> GetTypeList(string manufacturer)
        {
            List<string> temp = new List<string>();
            // Types are distinct in the order they first appear for this manufacturer.
            return properties.Where(p => p.Manufacturer == manufacturer).Select(prop => prop.Type).ToList().Distinct().ToList();
        }
        // Get Type from a GUID
        public string GetType(string guid)
        {
            return properties.Find(r => r.GUID == guid)?.Type;
        }
        // Get a list of all designations
        public List<string> GetDesignationList(string manufacturer, string type)
        {
            List<string> temp = new List<string>();
            // Designations are distinct in the order they first appear for this manufacturer and
            // type.
            return properties.Where(p => p.Manufacturer == manufacturer && p.Type == type).Select(prop => prop.Designation).ToList().Distinct().ToList();
        }
        // Get Designation from a GUID
        public string GetDesignation(string guid)
        {
            return properties.Find(r => r.GUID == guid)?.Designation;
        }
        // Get Anchor Capacity from a GUID
        public string GetAnchorCapacity(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.AnchorCapacity;
            return result;
        }
        // Get Inner Diameter from a GUID
        public string GetInnerDiameter(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.InnerDiameter;
            return result;
        }
        // Get Outer Diameter from a GUID
        public string GetOuterDiameter(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.OuterDiameter;
            return result;
        }
        // Get Bolt Modulus from a GUID
        public string GetBoltModulus(string guid)
        {
            string result = properties.Find(r => r.GUID == guid)?.BoltModulus;
            return result;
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

    public class EndAnchoredPropertiesLibraryTemplate : GenericPropertiesLibraryTemplate
    {
        public string Type;
        public string Designation;
        public string InnerDiameter;
        public string OuterDiameter;
        public string AnchorCapacity;
        public string BoltModulus;

        public EndAnchoredPropertiesLibraryTemplate(string guid, string manufacturer, string type, string designation, string inner, string outer, string anchor, string modulus, string reference) : base(guid, manufacturer, reference)
        {
            Type = type;
            Designation = designation;
            InnerDiameter = inner;
            OuterDiameter = outer;
            AnchorCapacity = anchor;
            // A numeric modulus is scaled by one million. For example, 200 becomes 200000000. The
            // empty marker is kept as it is.
            if(modulus != CommonTypesDefinitions.EMPTY_VALUE)
            {
                double dblModulus = Convert.ToDouble(modulus);
                dblModulus *= 1e6;
                BoltModulus = dblModulus.ToString();
            } else
            {
                BoltModulus = modulus;
            }
            
            // Splits text of the form "<ref> Available: <url>. [Accessed: …" into the reference
            // and its link.
            string[] splited = reference.Split(new string[] { "Available: ", ". [Accessed:" }, StringSplitOptions.None);

            Reference = splited[0];
            // With no "Available: " marker, the whole text stays as the reference and the
            // hyperlink stays null.
            if(splited.Length >= 2) { ReferenceHyperlink = splited[1]; }

        }

        public static EndAnchoredPropertiesLibraryTemplate fromCsv(string line)
        {
            var values = line.Split(CommonTypesDefinitions.SEMICOLON_SPLIT);
            // Fields are mapped by position: 0 is GUID, 1 manufacturer, 2 type, 3 designation, 6
            // inner, 5 outer, 16 anchor, 18 modulus, 33 reference. Inner and outer are taken in
            // reverse column order.
            if (values.Length >= 34)
            {
                return new EndAnchoredPropertiesLibraryTemplate(
                    values[0],
                    values[1],
                    values[2],
                    values[3],
                    values[6],
                    values[5],
                    values[16],
                    values[18],
                    values[33]);
            }
            // Short rows return null instead of throwing.
            return null;
        }
    }
}
