using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetGroups.
    /// </summary>
    [DataContract]
    public class GetGroupsParameters
    {
        /// <summary>
        /// Denotes whether the groups cache should be refreshed before getting groups from it.
        /// </summary>
        [DataMember]
        public bool ForceRefresh { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; } = RequestInitiator.Automated;

        /// <summary>
        /// Specifies the parent window handle for any GUI elements the request spawns.
        /// Use <see cref="IntPtr.Zero" /> for no parent window.
        /// </summary>
        [DataMember]
        public IntPtr ParentWindow { get; set; } = IntPtr.Zero;
    }
}
