/*
 * Argument objects for approval-process calls: creating, cancelling, deleting and reading
 * processes, templates, logs, timestamps and PDFs. Each class bundles only the ids and options one
 * call needs. Most classes target a dossier node id, while others take a process, template or
 * actor id. Three classes set defaults in their constructors.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class CancelApprovalProcessArgs
    {
        public long DossierNodeId { get; set; }
    }

    public class CreateApprovalProcessArgs
    {
        public long DossierNodeId { get; set; }
        public bool IsImmutable { get; set; }
        public long? ApprovalProcessTemplate_Id { get; set; }
        public string Language { get; set; }
        public DateTime? Deadline { get; set; }
        public bool RespectApprovalDeadline { get; set; }
    }

    public class CreateApprovalProcessTemplateArgs : SaveDesignModeChangesToProcessArgs
    {
        public string ExternalId { get; set; }
    }

    public class DeleteApprovalProcessArgs
    {
        public long DossierNodeId { get; set; }
    }

    /// <summary>
    /// Confirmed fulfils IUserConfirmationArgs. The second flag is a separate confirmation the
    /// caller can set.
    /// </summary>
    public class DeleteTemplateArgs : IUserConfirmationArgs
    {
        public long Template_Id { get; set; }
        public bool Confirmed { get; set; }
        public bool StartApprovalWithInactiveConfirmed { get; set; }
    }

    public class GetApprovalActorLastUpdatedArgs
    {
        public long ActorId { get; set; }
    }

    public class GetApprovalProcessArgs
    {
        public long DossierNodeId { get; set; }
        public long? ApprovalProcessId { get; set; }
    }

    public class GetApprovalProcessesArgs
    {
        public int MaxResults { get; set; }

        public GetApprovalProcessesArgs()
        {
            // int.MaxValue means the result count is effectively unlimited unless the caller
            // lowers it.
            MaxResults = int.MaxValue;
        }
    }

    public class GetApprovalProcessesForMeArgs : GetApprovalProcessesArgs
    {
        public bool IncludeRevising { get; set; }
        public bool PopulateReturnees { get; set; }
        public bool AddActionFeedAndInboxWarning { get; set; }
        public bool SortUsingInboxListDate { get; set; }
        public bool IncludeMySeenProcesses { get; set; }
        public DateTime SearchFromDate { get; set; }

        /// <summary>
        /// The base constructor runs first, so MaxResults is also int.MaxValue.
        /// IncludeMySeenProcesses stays false, and SearchFromDate stays DateTime.MinValue unless
        /// the caller sets it.
        /// </summary>
        public GetApprovalProcessesForMeArgs()
        {
            // Defaults: revising processes are included, returnees are not populated, inbox-date
            // sorting is off, and the action feed and inbox warning are on.
            IncludeRevising = true;
            PopulateReturnees = false;
            SortUsingInboxListDate = false;
            AddActionFeedAndInboxWarning = true;
        }
    }

    public class GetApprovalProcessesLastUpdatedArgs
    {
        public List<long> DossierNodeIds { get; set; }
    }

    public class GetApprovalProcessLogEntriesArgs
    {
        public long DossierNodeId { get; set; }
    }

    public class GetApprovalProcessPdfArgs
    {
        public long ApprovalProcessId { get; set; }
    }

    public class GetApprovalProcessPdfForDossierArgs
    {
        public long DossierNodeId { get; set; }
    }

    public class GetApprovalTemplateArgs
    {
        public long ApprovalTemplateId { get; set; }
    }

    public class GetDossierApprovalProcessesArgs
    {
        public List<long> DossierNodeIds { get; set; }

        public GetDossierApprovalProcessesArgs()
        {
            // Starts empty rather than null, so ids can be added directly.
            DossierNodeIds = new List<long>();
        }
    }
}
