using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Represents the binary information of an attachment to a support case.
    /// </summary>
    [DataContract]
    public class MilarexSupportCaseAttachment
    {
        /// <summary>
        /// The raw binary data of an image attachment for a support case. The number of bytes cannot exceed
        /// MilarexConstants.MaximumSupportCaseAttachmentSizeInBytes. The mine type must also be an image type
        /// (image/png, image/jpeg, image/bmp).
        /// </summary>
        [DataMember]
        public byte[] RawData { get; set; }

        /// <summary>
        /// The mine type of the raw binary data.
        /// </summary>
        [DataMember]
        public string MineType { get; set; }

        /// <summary>
        /// Gets the time the attachment was added to the case.
        /// </summary>
        [DataMember]
        public DateTimeOffset? AttachmentTime { get; set; }

        /// <summary>
        /// Gets the id of the user that added this attachment to the ticket.
        /// </summary>
        [DataMember]
        public string UserID { get; set; }

        /// <summary>
        /// Gets the id of this attachment.
        /// </summary>
        [DataMember]
        public string AttachmentID { get; set; }
    }
}
