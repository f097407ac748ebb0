/*
 * A user-interaction warning about secretariat synchronization reports that can carry the node id
 * of the related dossier in its Data dictionary.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
    [Serializable]
    public class ApprovalSecretariatSyncReportException : UserInteractionException
    {
        private const string SyncReportDossierNodeIdKey = "SyncReportDossierNodeId";
        public long? SyncReportDossierNodeId
        {
            get => Data[SyncReportDossierNodeIdKey] as long?;
            set => Data[SyncReportDossierNodeIdKey] = value;
        }

        /// <summary>
        /// Chains to the parameterless constructor for the localized default message, then records
        /// the id; the localizer used is the protected one declared on UserInteractionException.
        /// </summary>
        public ApprovalSecretariatSyncReportException(long syncReportDossierNodeId) : this()
        {
            SyncReportDossierNodeId = syncReportDossierNodeId;
        }

        public ApprovalSecretariatSyncReportException() : this(@_("The user must react to a warning about synchronization reports for a secretariat")) { }
        public ApprovalSecretariatSyncReportException(string message) : base(message) { }

        public ApprovalSecretariatSyncReportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
