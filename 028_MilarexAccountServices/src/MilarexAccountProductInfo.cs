using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Milarex Account information about a product.
    /// </summary>
    [DataContract]
    public class MilarexAccountProductInfo
    {
        /// <summary>
        /// Product's display name.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Version this Application was released on
        /// </summary>
        [DataMember]
        public string VersionLabel { get; set; }

        /// <summary>
        /// Release date of the product.
        /// </summary>
        [DataMember]
        public DateTimeOffset ReleaseDate { get; set; }

        /// <summary>
        /// Major/Minor/Portable
        /// </summary>
        [DataMember]
        public string LicenseFormat { get; set; }

        /// <summary>
        /// The unique name of the product.
        /// This is used when requesting a license.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
