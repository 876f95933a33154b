using System;
using System.Collections.Generic;
using System.Linq;
using Milarex.AccountServices;

namespace Milarex.Vulcan
{
    /// <summary>
    /// Represent a licence authorised by Milarex Accounts
    /// </summary>
    public class AuthorisedLicence
    {
        /// <summary>
        /// Time span until the licence expires.
        /// </summary>
        private TimeSpan m_TimeToExpiration;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AuthorisedLicence()
        {
            // FeatureStrings stays null with this constructor, and ExpiryTime stays at
            // DateTime.MinValue until TimeToExpiration is set.
            Features = new List<int>();
        }

        /// <summary>
        /// Converts a <see cref="List{T}"/> of like-formatted license feature codes to a <see cref="HashSet{T}"/> of individual features. Licenses are in the format 100789/100808/101414/...
        /// and will be split to individual features.
        /// </summary>
        /// <param name="featureStrings">The list of input feature codes that is to be converted to a <see cref="HashSet{T}"/> of individual features.</param>
        public AuthorisedLicence(List<string> featureStrings)
        {
            // The caller's list is kept by reference, so later changes to it show in
            // FeatureStrings but not in Features. Features is computed once, here.
            FeatureStrings = featureStrings;
            Features = ConvertFeatureStringToFeatures(FeatureStrings).ToList();
        }

        /// <summary>
        /// Sets the <see cref="EntitlementName"/> for this <see cref="AuthorisedLicence"/>.
        /// </summary>
        /// <param name="name">Entitlement name</param>
        /// <returns>Current instance of <see cref="AuthorisedLicence"/>.</returns>
        public AuthorisedLicence SetName(string name)
        {
            // Returning this lets the name be set after an object initializer, because the name
            // has only a private setter.
            EntitlementName = name;
            return this;
        }

        /// <summary>
        /// Get the entitlement name.
        /// </summary>
        public string EntitlementName { get; private set; }

        /// <summary>
        /// Feature string codes
        /// </summary>
        public List<string> FeatureStrings { get; private set; }

        /// <summary>
        /// Get or set the list of features that are considered authorised with this <see cref="AuthorisedLicence"/> object.
        /// </summary>
        public List<int> Features { get; set; }

        /// <summary>
        /// Gets or sets the time span after which the <see cref="AuthorisedLicence"/> will expire.
        /// </summary>
        /// <remarks>
        /// Setting this value also sets <see cref="ExpiryTime"/> relative to the current time.
        /// </remarks>
        public TimeSpan TimeToExpiration
        {
            get { return m_TimeToExpiration;  }
            set
            {
                m_TimeToExpiration = value;
                // The expiry is fixed from local time at the moment of assignment, not from when
                // the data was fetched. For example, setting 30 minutes at 10:00 gives an expiry
                // of 10:30. Assigning the same span again later moves the expiry forward.
                ExpiryTime = DateTime.Now.Add(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the license is a base package license.
        /// </summary>
        public bool IsBase { get; set; }

        /// <summary>
        /// Gets the <see cref="DateTime"/> when this authorised license will expire.
        /// If current time is past this timestamp, the license is considered no longer authorised.
        /// </summary>
        public DateTime ExpiryTime { get; private set; }

        /// <summary>
        /// Converts a <see cref="List{T}"/> of like-formatted license feature codes to a <see cref="HashSet{T}"/> of individual features. Licenses are in the format 100789/100808/101414/...
        /// and will be split to individual features.
        /// </summary>
        /// <param name="inputList">The list of input feature codes that is to be converted to a <see cref="HashSet{T}"/> of individual features.</param>
        /// <returns>A hash set of unique valid feature codes.</returns>
        public static HashSet<int> ConvertFeatureStringToFeatures(List<string> inputList)
        {
            var result = new HashSet<int>();
            // A null list, or a null entry in it, throws. An empty list gives an empty set.
            foreach (var entitlementFeats in inputList)
            {
                // Feature strings are delimited by a forward slash. Split them up.
                // Then iterate through the list of licensed features splitting them up.
                foreach (var featureCodes in entitlementFeats.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    // Tokens that are not integers, or that overflow Int32, are skipped silently.
                    // For "100789/abc/100808" the result is the two numeric codes. Surrounding
                    // whitespace is accepted by TryParse.
                    if (int.TryParse(featureCodes, out int code))
                    {
                        // Duplicates across all input strings collapse to one code. Set order is
                        // not guaranteed, so the order of the resulting list carries no meaning.
                        result.Add(code);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Takes a MilarexAccountProductLicenseInfo object and converts it to an list of AuthorisedLicence objects.
        /// </summary>
        /// <param name="productList">The MilarexAccountProductLicenseInfo that is to be converted.</param>
        /// <param name="expiryTime">Expiration time for the retrieved data.</param>
        /// <returns>List of authorised licenses.</returns>
        public static List<AuthorisedLicence> GetAuthorisedLicences(List<MilarexAccountProductLicenseInfo> productList, TimeSpan expiryTime)
        {
            var allLicences = new List<AuthorisedLicence>();
            foreach (var product in productList)
            {
                // Unlike the JSON path, nothing is validated or caught here. A null product or
                // null FeatureCodes throws, and products with no valid codes are still returned.
                var featureCodes = new AuthorisedLicence(product.FeatureCodes.ToList())
                    {
                        TimeToExpiration = expiryTime,
                        IsBase = product.IsBasePackage,

                    }
                    .SetName(product.DisplayName);
                allLicences.Add(featureCodes);
            }
            return allLicences;
        }

        /// <summary>
        /// Takes a JSON object response from the broker and converts it to an list of AuthorisedLicence objects.
        /// </summary>
        /// <param name="featureJson">JSON object returned from the broker, expected to be a products response which should contain an array of products.</param>
        /// <param name="expiryTime">Expiration time for the retrieved data.</param>
        /// <returns>List of authorised licenses.</returns>
        public static List<AuthorisedLicence> GetAuthorisedLicencesFromJson(string featureJson, TimeSpan expiryTime)
        {
            var allLicences = new List<AuthorisedLicence>();

            // Any exception in parsing ends the loop but keeps the licences already added. A
            // string shorter than four characters, a record without a comma after the name, or a
            // record without '[' and ']' in order all throw here.
            try
            {
                // Strip the outer brackets that contain all of the object data.
                featureJson = featureJson.Substring(2, featureJson.Length - 4);

                // All records are separated by this delimiter.
                string[] splitAllData = featureJson.Split(new string[] { @"},{" }, StringSplitOptions.None);

                // The segmented string that has been split on the delimiter.
                foreach (var segStr in splitAllData)
                {
                    // Remove the quotes from the product data.
                    var productData = segStr.Replace("\"", "");

                    // Splitting arrays are useful for segmenting the data we require.
                    string[] arraySplit = productData.Split(',');

                    // Remove the prefix from the string that labels what the data represents.
                    string displayName = arraySplit[0].Substring(arraySplit[0].IndexOf(":") + 1);
                    // Extract the isBasePackage boolean value and convert it to boolean from string.
                    string basePackage = arraySplit[1].Substring(arraySplit[1].IndexOf(":") + 1);

                    // Get the starting point to find the beginning of the array.
                    int startPoint = (productData.IndexOf('[') + 1);

                    // Get the array length of the licensed feature codes by finding the index of the end of the feature code array ']'.
                    int arrayLength = productData.IndexOf(']') - startPoint;

                    // Retrieve the array of licensed feature codes. Figured out starting on what index and the length of the array.
                    string[] licenseArray = productData.Substring(startPoint, arrayLength).Split(',');

                    // Convert the string array to a list to be saved in our metadata structure.
                    var licensedItems = licenseArray.ToList();

                    // The licence is built before it is checked. A record that fails the check
                    // below is dropped, so the licence built from it is never returned.
                    var featureCodes = new AuthorisedLicence(licensedItems)
                        {
                            TimeToExpiration = expiryTime,
                            IsBase = basePackage == "true" ? true : false,

                        }
                        .SetName(displayName);

                    // Ensure that the retrieved data is not empty or invalid before attempting to utilize this data.
                    if (!string.IsNullOrEmpty(displayName) &&
                        (basePackage == "true" || basePackage == "false") &&
                        featureCodes.Features.Count > 0)
                    {
                        // Only records with a non-empty name, a literal true or false base flag,
                        // and at least one parsed feature code are kept. The flag check is
                        // case-sensitive, so "True" rejects the record.
                        allLicences.Add(featureCodes);
                    }
                }
            }
            catch
            {
                // A malformed response yields the licences processed so far.
            }
            // The result may be empty or partial. It is never null, even when the JSON is
            // malformed.
            return allLicences;
        }
    }
}
