using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetAllEntitlements.
    /// </summary>
    [DataContract]
    public class GetAllEntitlementsParameters
    {
        /// <summary>
        /// Denotes whether the account entitlements cache should be refreshed before getting the result.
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
