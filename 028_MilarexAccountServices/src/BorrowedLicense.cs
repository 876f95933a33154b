using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// A borrowed license type that does not override object.Equals(object,object).
    /// </summary>
    /// <remarks>
    /// This type would ideally be called BorrowedLicenseSession however due to a legacy binding 
    /// issue this is not posssible. Instead we keep that name reserved and just use the name that the class
    /// actually represents.
    /// </remarks>
    [DataContract]
    public class BorrowedLicense
    {
        /// <summary>
        /// The license source from which this license was borrowed.
        /// </summary>
        [DataMember]
        public LicenseSource LicenseSource { get; set; }

        /// <summary>
        /// The list of products this license represents.
        /// </summary>
        [DataMember]
        public List<ProductLicense> ProductLicenses { get; set; }

        /// <summary>
        /// Expiration of this license's loan from the source.
        /// </summary>
        [DataMember]
        public DateTimeOffset Expiration { get; set; }

        /// <summary>
        /// The username of the account that was last used before this license was loaned.
        /// </summary>
        [DataMember]
        public string MilarexAccountUserName { get; set; }

        /// <summary>
        /// The ID of this session. This should correspond to a row in the LicenseSessions table on the server.
        /// This will be zero until the license session has been registered with the server.
        /// </summary>
        [DataMember]
        public string LicenseSessionID { get; set; }
    }
}
