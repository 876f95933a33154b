using Milarex.Libraries.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Connected account session that exposes each service area; dispose of it when it is no longer
    /// needed.
    /// </summary>
    public interface IMilarexAccountSession : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Identifier of this account session.
        /// </summary>
        int SessionID { get; }

        bool ServerAvailable { get; }

        bool IsUsingDefaultServer { get; }

        string MilarexAccountUserName { get; }

        /// <summary>
        /// Name of the last signed-in user, kept separately from MilarexAccountUserName.
        /// </summary>
        string LastMilarexAccountUserName { get; }

        bool IsFaulted { get; }

        DateTimeOffset ServerTime { get; }

        List<MilarexAccountGroupInfo> GroupMemberships { get; }

        string ProxyInformation { get; }

        IMilarexAccountLicensing Licensing { get; }

        IMilarexAccountSupport Support { get; }

        IMilarexAccountDownloadService DownloadService { get; }

        IMilarexAccountWebLinks WebLinks { get; }

        IMilarexAccountWorkbenchSessionManager WorkbenchSessionManager { get; }

        IMilarexGenericServices GenericServices { get; }

        Task Disconnect();

        /// <summary>
        /// Asks for the session to be closed when Disconnect runs.
        /// </summary>
        void RequestCloseSessionOnDisconnect();

        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile; use GetGroups.
        /// </summary>
        [Obsolete("Use GetGroups", true)]
        Task<bool> RefreshGroupMemberships();

        Task<List<MilarexAccountGroupInfo>> GetGroups(GetGroupsParameters parameters);

        /// <summary>
        /// Passes the client's culture code to the session.
        /// </summary>
        Task UpdateCultureCode(string cultureCode);

        /// <summary>
        /// Updates the session's native parent window.
        /// </summary>
        Task UpdateParentWindow(IntPtr parentWindow);

        /// <summary>
        /// Attaches a workbench session to this account session.
        /// </summary>
        /// <param name="workbenchSession">Reference to a client side object that represents a workbench session.</param>
        void AttachWorkbenchSession(IMilarexAccountWorkbenchSession workbenchSession);
    }
}
