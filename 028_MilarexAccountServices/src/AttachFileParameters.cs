/*
 * Serializable request naming a support case and a file to attach, passed to
 * IMilarexAccountSupport.AttachFile.
 */
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    [DataContract]
    public class AttachFileParameters
    {
        [DataMember]
        public string CaseId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }

        /// <summary>
        /// RequestInitiator is not set here, so it stays at its zero value, User, unless the caller
        /// sets it after construction.
        /// </summary>
        public AttachFileParameters(string caseId, string fileName)
        {
            CaseId = caseId;
            FileName = fileName;
        }
    }
}
