using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides license specific information to the caller for the Milarex Account calls.
    /// </summary>
    [DataContract]
    public class ProductLicense
    {
        /// <summary>
        /// The name of the product.
        /// </summary>
        [DataMember] 
        public string ProductName { get; set; }

        /// <summary>
        /// A list of licenses for the product.
        /// </summary>
        [DataMember]
        public List<MilarexAccountProductLicenseInfo> Licenses { get; set; }
    }
}
