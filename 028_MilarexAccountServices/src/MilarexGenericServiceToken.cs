using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides information on a service authorisation token.
    /// </summary>
    [DataContract]
    public class MilarexGenericServiceToken
    {
        /// <summary>
        /// Defines whether the token can be renewed.
        /// </summary>
        [DataMember]
        public bool CanRenew { get; set; }

        /// <summary>
        /// The creation date and time of the token.
        /// </summary>
        [DataMember]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// The expiration date and time of the token.
        /// </summary>
        [DataMember]
        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// Defines whether the token should persist.
        /// </summary>
        [DataMember]
        public bool StaySignedIn { get; set; }

        /// <summary>
        /// The token string.
        /// </summary>
        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// The token's purpose (scope) and any permissions associated with it.
        /// </summary>
        [DataMember]
        public string Scope { get; set; }

        /// <summary>
        /// The email associated with the token.
        /// </summary>
        [DataMember]
        public string UserEmail { get; set; }
    }
}
