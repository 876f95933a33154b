using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides the broker with license specific information.
    /// </summary>
    [DataContract]
    public class MilarexAccountLicenseEntitlementInfo
    {
        /// <summary>
        /// If set to <code>true</code>, the Milarex Account broker will only accept single instances of the product
        /// license type to load at any given time.
        /// </summary>
        [DataMember]
        public bool IsBasePackage { get; set; }

        /// <summary>
        /// <para>
        /// Set of application IDs which are compatible with this <see cref="MilarexAccountLicenseEntitlementInfo"/> .
        /// </para>
        /// <para>
        /// This field may be <code>null</code> if empty.
        /// </para>
        /// </summary>
        [DataMember]
        public HashSet<string> ApplicationIds { get; set; }

        /// <summary>
        /// <para>
        /// A set of sets of feature codes that this license requires at a minimum.
        /// </para>
        /// <para>
        /// There can be multiple root FeatureCodes needed for a license, which is why the outer set is needed: { { F1 } }.
        /// If the license has two required product entitlements requiring different features respectively, for example from the C# SDK:
        /// <code>requestModel.ProductLicenses = new List{ProductLicense} { 
        /// new ProductLicense {ProductName = "ExampleProduct", Sku = "EXAMPLE-FIRST", 
        /// 	Features = { "ProductFirst" } },
        /// new ProductLicense {ProductName = "ExampleProduct", Sku = "EXAMPLE-SECOND", 
        /// 	Features = { "ProductSecond" } } };
        /// </code>
        /// then the following would be sent to the server for resolution:
        /// <code>{ { "ProductFirst" }, { "ProductSecond" }</code>
        /// </para>
        /// <para>
        /// Similarly, there can be multiple minimum features required for a given root product: { {F1, F2} }
        /// If a user selects to borrow a Product T license completely, and the product makes use of features X and Z at a minimum for example,
        /// then the SDK will inform the server that the required feature set should look like this: { { "X", "Z" } }.
        /// </para>
        /// <para>
        /// The interplay between these two examples is also fully possible: { { ProductFirst }, { ProductSecond }, { FeatF, FeatH } }
        /// </para>
        /// <para>
        /// This means that if the connected machine has a license that does not include all features specified in a given set, this license cannot be selected.
        /// This also means a license must contain all root features.
        /// </para>
        /// </summary>
        [DataMember]
        public HashSet<HashSet<string>> RequiresFeatureCodes { get; set; }

        /// <summary>
        /// Unique group identifier.
        /// </summary>
        [DataMember]
        public string GroupId { get; set; }

        /// <summary>
        /// The type of license.
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// List of features contained in this license.
        /// </summary>
        [DataMember]
        public HashSet<string> FeatureCodes { get; set; }

        /// <summary>
        /// Display name of the license.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Product license identifier.
        /// </summary>
        [DataMember]
        public string EntitlementDefinitionId { get; set; }

        /// <summary>
        /// The expiry date for the license session.
        /// </summary>
        [DataMember]
        public DateTimeOffset SessionExpiration { get; set; }

        /// <summary>
        /// The host name of the computer using the license.
        /// </summary>
        [DataMember]
        public string SessionHostName { get; set; }

        /// <summary>
        /// The user email of the person using the license.
        /// </summary>
        [DataMember]
        public string SessionUserEmail { get; set; }

        /// <summary>
        /// The type of license being used.
        /// </summary>
        [DataMember]
        public string SessionLicenseCategory { get; set; }

        /// <summary>
        /// Entitlement identifier.
        /// </summary>
        [DataMember]
        public string EntitlementId { get; set; }

        /// <summary>
        /// The ownership of the license (Annual, Perpetual, etc.).
        /// </summary>
        [DataMember]
        public string Ownership { get; set; }

        /// <summary>
        /// The end date of the license.
        /// </summary>
        [DataMember]
        public DateTimeOffset? ExpirationTime { get; set; }

        /// <summary>
        /// The maintenance date for the license.
        /// </summary>
        [DataMember]
        public DateTimeOffset? MaintenanceDate { get; set; }

        /// <summary>
        /// The check out start time.
        /// </summary>
        [DataMember]
        public DateTimeOffset? CheckoutStartTime { get; set; }
    }
}
