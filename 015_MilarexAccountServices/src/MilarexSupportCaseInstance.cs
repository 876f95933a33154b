/*
 * Exposes a MilarexSupportCase record through IMilarexSupportCase as read-only properties that
 * read the record on each access, so changes made to the record after wrapping show through.
 * Disposing it runs only the base class's empty hooks.
 */
using System;
using System.Collections.Generic;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;

namespace Milarex.AccountServices
{
    internal class MilarexSupportCaseInstance : BrokerDisposableBase, IMilarexSupportCase
    {
        private MilarexSupportCase _case;

        public MilarexSupportCaseInstance(MilarexSupportCase supportCase)
        {
            _case = supportCase;
        }

        public string CaseID => _case.CaseID;
        private readonly object _accessMutex = new object();

        public string Subject => _case.Subject;

        public string UserID => _case.UserID;

        public string Status => _case.Status;

        public string SalesForceCaseNumber => _case.SalesForceCaseNumber;

        /// <summary>
        /// When the case was submitted.
        /// </summary>
        public DateTimeOffset? CreatedTime => _case.CreatedTime;

        /// <summary>
        /// Name of the application the case was submitted with.
        /// </summary>
        public string WorkbenchAppName => _case.WorkbenchAppName;

        public string Category => _case.Category;

        public string Description => _case.Description;

        /// <summary>
        /// Returns the record's own list reference, null until the record's creator sets it;
        /// Attachments behaves the same.
        /// </summary>
        public IReadOnlyList<MilarexSupportCaseMessage> Messages => _case.Messages;

        public IReadOnlyList<MilarexSupportCaseAttachment> Attachments => _case.Attachments;
    }
}
