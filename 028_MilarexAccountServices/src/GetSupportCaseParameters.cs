/*
 * Serializable request identifying one support case by id, passed to
 * IMilarexAccountSupport.GetSupportCase.
 */
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    [DataContract]
    public class GetSupportCaseParameters
    {
        [DataMember]
        public string CaseId { get; set; }

        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }

        /// <summary>
        /// RequestInitiator stays at its zero value, User, unless set afterwards.
        /// </summary>
        public GetSupportCaseParameters(string caseId)
        {
            CaseId = caseId;
        }
    }
}
