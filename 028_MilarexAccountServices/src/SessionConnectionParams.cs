using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for establishing session connection to the Milarex Account server.
    /// </summary>
    [DataContract]
    public class SessionConnectionParams
    {
        /// <summary>
        /// The Milarex Account username.
        /// Not used when session tokens are used for authentication.
        /// </summary>
        [DataMember]
        public string MilarexAccountUserName { get; set; }

        /// <summary>
        /// The authentication key for basic authentication with the Milarex Account server.
        /// </summary>
        [Obsolete("Basic authentication is no longer supported, use an API token instead.")]
        [DataMember]
        public string MilarexAccountAuthKey { get; set; }

        /// <summary>
        /// The API token for token authentication with the Milarex Account server.
        /// </summary>
        [DataMember]
        public string ApiToken { get; set; }

        /// <summary>
        /// Whether or not to allow sharing the broker session between applications.
        /// </summary>
        [DataMember]
        public bool AllowSessionSharing { get; set; } = true;

        /// <summary>
        /// Denotes whether to create a new session regardless of whether or not a session with the 
        /// provided parameters already exists.
        /// </summary>
        [DataMember]
        public bool ForceNewSession { get; set; }

        /// <summary>
        /// Attempt to reopen a specific session. Cannot be used in combination with ForceNewSession.
        /// If the session id isn't found or the properties don't match, it will fall back to default
        /// behaviour.
        /// </summary>
        [DataMember]
        public int? RequestedSessionID { get; set; }

        /// <summary>
        /// If true, the session broker should connect to the client server anonymously.
        /// </summary>
        [DataMember]
        public bool AnonymousSession { get; set; }

        /// <summary>
        /// Tries to refresh a session token on connect if we have an expired one.
        /// </summary>
        [DataMember]
        public bool AttemptTokenRefreshOnConnect { get; set; }

        /// <summary>
        /// Whether to validate the session on connect.
        /// </summary>
        [DataMember]
        public bool ValidateSessionOnConnect { get; set; }

        /// <summary>
        /// Specifies the parent window handle for any GUI elements the request spawns.
        /// Use <see cref="IntPtr.Zero" /> for no parent window.
        /// </summary>
        [DataMember]
        public IntPtr ParentWindow { get; set; }

        /// <summary>
        /// Specifies the session offline delayed close time. The default value is -1 tick to denote no support for delayed close.
        /// </summary>
        [DataMember]
        public TimeSpan SessionDelayedCloseTime { get; set; } = -TimeSpan.FromTicks(1);

        /// <summary>
        /// Specify an explicit culture's code to use in GUI elements spawned by account services.
        /// Use null to use the culture of the current thread.
        /// </summary>
        [DataMember]
        public string CultureCode { get; set; }

        /// <summary>
        /// Specifies if the register/sign-in process should start on register page instead of
        /// signing into an existent account.
        /// </summary>
        [DataMember]
        public bool StartOnRegisterAccountPage { get; set; }

        /// <summary>
        /// Specifies whether an interactive login may be shown.
        /// </summary>
        [DataMember]
        public bool AllowInteractiveLogin { get; set; } = true;
    }
}
