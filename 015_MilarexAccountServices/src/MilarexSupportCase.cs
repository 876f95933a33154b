using System;
using System.Collections.Generic;
using Milarex.Libraries.Logging;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Mutable support case record filled by its creator. MilarexSupportCaseInstance reads it
    /// through on each access.
    /// </summary>
    internal class MilarexSupportCase
    {
        private readonly object _accessMutex = new object();
        private MilarexAccountServiceConnector _serviceConnector;
        private Milarex.Libraries.Logging.ILogger _log;

        /// <summary>
        /// For the constructor.
        /// </summary>
        /// <param name="serviceConnector"></param>
        public MilarexSupportCase(MilarexAccountServiceConnector serviceConnector, Milarex.Libraries.Logging.ILogger log)
        {
            _log = log;
            _serviceConnector = serviceConnector;
        }

        public string CaseID { get; set; }

        public string Subject { get; set; }

        public string UserID { get; set; }

        public string Status { get; set; }

        public string SalesForceCaseNumber { get; set; }

        /// <summary>
        /// Nullable. It stays null until assigned.
        /// </summary>
        public DateTimeOffset? CreatedTime { get; set; }

        /// <summary>
        /// Name of the application the case was submitted with.
        /// </summary>
        public string WorkbenchAppName { get; set; }

        public string Category { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Both lists are null until assigned, and readers through the instance see that null.
        /// </summary>
        public IReadOnlyList<MilarexSupportCaseMessage> Messages { get; set; }

        public IReadOnlyList<MilarexSupportCaseAttachment> Attachments { get; set; }
    }
}
