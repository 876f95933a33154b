using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Represents a message inside a support case.
    /// </summary>
    [DataContract]
    public class MilarexSupportCaseMessage
    {
        /// <summary>
        /// The time that this message was created. May be null as some systems are not consistently setting this.
        /// </summary>
        [DataMember]
        public DateTimeOffset? CreatedTime { get; set; }

        /// <summary>
        /// The text of the message.
        /// </summary>
        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// The userID of the user that created the message.
        /// </summary>
        [DataMember]
        public string UserID { get; set; }

        /// <summary>
        /// The unique id of the message.
        /// </summary>
        [DataMember]
        public string MessageID { get; set; }
    }
}
