using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides the broker with product license specific information.
    /// </summary>
    [DataContract]
    public class MilarexAccountProductLicenseInfo
    {
        /// <summary>
        /// Serialises the provided productInfo.
        /// </summary>
        /// <param name="productInfoList">Milarex Account product information.</param>
        /// <returns>JSON of the serialised information.</returns>
        public static string SerialiseListToJson(List<MilarexAccountProductLicenseInfo> productInfoList)
        {
            // Newtonsoft.Json ignores DataMember here and serialises the public properties. A null
            // list gives the text null.
            return JsonConvert.SerializeObject(productInfoList);
        }

        /// <summary>
        /// Deserialises the provided json information.
        /// </summary>
        /// <param name="productInfoListJson">Milarex Account product information.</param>
        /// <returns>The deserialised information.</returns>
        public static List<MilarexAccountProductLicenseInfo> CreateListFromJson(string productInfoListJson)
        {
            // Null or empty input returns null rather than an empty list, so callers must check
            // before using it. Malformed JSON throws JsonReaderException.
            return JsonConvert.DeserializeObject<List<MilarexAccountProductLicenseInfo>>(productInfoListJson);
        }

        /// <summary>
        /// If set to <code>true</code>, the Milarex Account broker will only accept single instances of the product
        /// license type to load at any given time.
        /// </summary>
        [DataMember]
        public bool IsBasePackage { get; set; }

        /// <summary>
        /// Product License Entitlement identifier.
        /// </summary>
        [DataMember]
        public string EntitlementDefinitionId { get; set; }

        /// <summary>
        /// Entitlement Identifier.
        /// </summary>
        [DataMember]
        public string EntitlementId { get; set; }

        /// <summary>
        /// License name formatted for display.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// A list of license feature codes for the license.
        /// </summary>
        [DataMember]
        public HashSet<string> FeatureCodes { get; set; }
    }
}
