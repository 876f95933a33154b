/*
 * Disposable, read-only view of one support case: its identifiers, status, subject, category and
 * description, an optional creation time, and read-only lists of messages and attachments.
 */
using System;
using System.Collections.Generic;

namespace Milarex.AccountServices
{
    public interface IMilarexSupportCase : IDisposable
    {
        string CaseID { get; }

        string Subject { get; }

        string UserID { get; }

        string Status { get; }

        string SalesForceCaseNumber { get; }

        /// <summary>
        /// The creation time is nullable, so it can be absent.
        /// </summary>
        DateTimeOffset? CreatedTime { get; }

        string WorkbenchAppName { get; }

        string Category { get; }

        string Description { get; }

        IReadOnlyList<MilarexSupportCaseMessage> Messages { get; }

        IReadOnlyList<MilarexSupportCaseAttachment> Attachments { get; }
    }
}
