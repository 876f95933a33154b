using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Represents the parameters accepted by CreateSupportCase.
    /// </summary>
    [DataContract]
    public class CreateSupportCaseParameters
    {
        /// <summary>
        /// The application identifier that is associated with the ticket being created. This should be a value
        /// retrieved from GetSupportApplications.
        /// </summary>
        [DataMember]
        public string ApplicationId { get; set; }

        /// <summary>
        /// The application version which the ticket was created against.
        /// </summary>
        [DataMember]
        public Version ApplicationVersion { get; set; }

        /// <summary>
        /// The subject/title of the ticket being created.
        /// </summary>
        [DataMember]
        public string Subject { get; set; }

        /// <summary>
        /// The description body of the ticket being created.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The email to send information to. This must match the user's account email.
        /// </summary>
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// The case category/category code associated with the ticket being created. This should be a value
        /// retrieved from GetSupportApplications.
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// The locale (culture code) to send information to. This must match the user's account locale.
        /// </summary>
        [DataMember]
        public string Locale { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }
    }
}
