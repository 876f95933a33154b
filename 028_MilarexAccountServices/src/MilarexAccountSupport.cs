/*
 * Defines fixed support category strings and the asynchronous support contract. Through the
 * contract, callers list, fetch and create support cases, attach files and list the applications
 * available for support. It also exposes local and roaming broker state folder paths. Requests go
 * through parameter objects. The older overloads under the deprecated region have their Obsolete
 * attribute set to error, so any call to them fails to build.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Seven category labels held as plain strings; IMilarexSupportCase.Category is also a string,
    /// so nothing in the types limits it to these values.
    /// </summary>
    public static class SupportCategories
    {
        public const string BillingEnquiry = "Billing Enquiry";
        public const string BugReport = "Bug Report";
        public const string CrashReport = "Crash Report";
        public const string FeatureRequest = "Feature Request";
        public const string SupportRequest = "Support Request";
        public const string SalesEnquiry = "Sales Enquiry";
        public const string GeneralEnquiry = "General Enquiry";
    }

    public interface IMilarexAccountSupport : INotifyPropertyChanged
    {
        string BrokerLicenseFolderPath { get; }

        [Obsolete("Use BrokerStateLocalFolderPath.\nThe code may need updating to also consider BrokerStateRoamingFolderPath", true)]
        string BrokerStateFolderPath { get; }

        string BrokerStateLocalFolderPath { get; }

        string BrokerStateRoamingFolderPath { get; }

        Task<List<IMilarexSupportCase>> GetSupportCases(GetSupportCasesParameters parameters);

        Task<IMilarexSupportCase> GetSupportCase(GetSupportCaseParameters parameters);

        Task<IMilarexSupportCase> CreateSupportCase(CreateSupportCaseParameters parameters);

        /// <summary>
        /// Returns only a bool, not the updated case; the parameters carry the case id, the file
        /// name and the request initiator.
        /// </summary>
        Task<bool> AttachFile(AttachFileParameters parameters);

        Task<List<IMilarexAccountApplicationId>> GetSupportApplications(GetSupportApplicationsParameters parameters);


        #region Deprecated

        [Obsolete("Use overload taking GetSupportCasesParameters", true)]
        Task<List<IMilarexSupportCase>> GetSupportCases(bool openCasesOnly = false, DateTimeOffset? casesSinceDateOnly = null);

        [Obsolete("Use overload taking GetSupportCaseParameters", true)]
        Task<IMilarexSupportCase> GetSupportCase(string caseId);

        [Obsolete("Use AttachFile", true)]
        Task<bool> CreateSupportCaseFileMessage(string caseId, string fileName);

        #endregion Deprecated
    }
}
