using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Collection of information about a Milarex Account group.
    /// </summary>
    [DataContract]
    public class MilarexAccountGroupInfo
    {
        /// <summary>
        /// The maximum borrow time of the licenses for the group.
        /// </summary>
        [DataMember]
        public int MaxBorrowedTime { get; set; }

        /// <summary>
        /// The maximum borrow time of restricted licenses for the group.
        /// </summary>
        [DataMember]
        public int MaxRestrictedBorrowTime { get; set; }

        /// <summary>
        /// The maximum failsafe timeout of license for the group.
        /// </summary>
        [DataMember]
        public int MaxFailsafeTime { get; set; }

        /// <summary>
        /// The maximum failsafe timeout of restricted licenses for the group.
        /// </summary>
        [DataMember]
        public int MaxRestrictedFailsafeTime { get; set; }

        /// <summary>
        /// True if the license is a demo license. False otherwise.
        /// </summary>
        [DataMember]
        public bool Demo { get; set; }

        /// <summary>
        /// Globally unique Guid for the group, retrieved from the server.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Name of the group.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// User ID of the user that requested the information.
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Indicates that only one person can be running at a time.
        /// </summary>
        [DataMember]
        public bool SingleUser { get; set; }
    }
}
