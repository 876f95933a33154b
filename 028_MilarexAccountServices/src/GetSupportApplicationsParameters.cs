using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetSupportApplications.
    /// </summary>
    [DataContract]
    public class GetSupportApplicationsParameters
    {
        /// <summary>
        /// Denotes if the applications that the user can raise tickets of should only
        /// include application with a support service end-point.
        /// </summary>
        [DataMember]
        public bool RequestSupportOnly { get; set; } = true;

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }

        /// <summary>
        /// Specifies the parent window handle for any GUI elements the request spawns.
        /// Use <see cref="IntPtr.Zero" /> for no parent window.
        /// </summary>
        [DataMember]
        public IntPtr ParentWindow { get; set; } = IntPtr.Zero;
    }
}
