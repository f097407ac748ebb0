/*
 * Command message carrying a dossier node, the acting user's details and dispatch options. The two
 * factory methods pass every value through the private constructor and fix two things together:
 * whether the metadata-remover step is skipped and whether a default attachment format is sent.
 * The public parameterless constructor sets nothing, so a serializer can fill the properties
 * through their setters.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using System;

namespace PrivaVia.F2.DossierDispatch.RebusMessages
{
    public class StartDossierDispatchCommand
    {
        public long DossierNodeId { get; set; }
        public int ActingUserStaffId { get; set; }
        public int ActingUserOrganizationId { get; set; }
        public DateTime? ActingUserUrgentSession { get; set; }
        /// <summary>
        /// Set to false by WithMetadataRemover and to true by WithoutMetadataRemover.
        /// </summary>
        public bool SkipMetadataRemoverStep { get; set; }
        public DocumentAttachmentFormat? DefaultAttachmentFormat { get; set; }

        /// <summary>
        /// Calling this from code raises an obsolete warning, and it leaves the ids at zero, the
        /// session and format null, and the skip flag false.
        /// </summary>
        [Obsolete("To be used by Rebus only")]
        public StartDossierDispatchCommand()
        {

        }

        private StartDossierDispatchCommand(
            long dossierNodeId,
            int actingUserStaffId,
            int actingUserOrganizationId,
            DateTime? actingUserUrgentSession,
            bool skipMetadataRemoverStep,
            DocumentAttachmentFormat? defaultAttachmentFormat)
        {
            DossierNodeId = dossierNodeId;
            ActingUserStaffId = actingUserStaffId;
            ActingUserOrganizationId = actingUserOrganizationId;
            ActingUserUrgentSession = actingUserUrgentSession;
            SkipMetadataRemoverStep = skipMetadataRemoverStep;
            DefaultAttachmentFormat = defaultAttachmentFormat;
        }

        /// <summary>
        /// The format parameter is not nullable, so a command built here always carries a default
        /// attachment format.
        /// </summary>
        public static StartDossierDispatchCommand WithMetadataRemover(
            long dossierNodeId,
            int actingUserStaffId,
            int actingUserOrganizationId,
            DateTime? actingUserUrgentSession,
            DocumentAttachmentFormat defaultAttachmentFormat)
        {
            return new StartDossierDispatchCommand(
                dossierNodeId,
                actingUserStaffId,
                actingUserOrganizationId,
                actingUserUrgentSession,
                false,
                defaultAttachmentFormat);
        }

        /// <summary>
        /// Passes null for the format, so a command that skips the remover carries no default
        /// attachment format.
        /// </summary>
        public static StartDossierDispatchCommand WithoutMetadataRemover(
            long dossierNodeId,
            int actingUserStaffId,
            int actingUserOrganizationId,
            DateTime? actingUserUrgentSession)
        {
            return new StartDossierDispatchCommand(
                dossierNodeId,
                actingUserStaffId,
                actingUserOrganizationId,
                actingUserUrgentSession,
                true,
                null);
        }
    }
}
