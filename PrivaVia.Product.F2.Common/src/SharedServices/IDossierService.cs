using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Product.F2.Common.UserInteraction;
using F2Dossier = PrivaVia.Product.F2.Common.F2Dossier;

namespace PrivaVia.Product.F2.Common.SharedServices
{
    /// <summary>
    /// Server operations on dossiers; most changing calls take UserInteractionArgs so the service
    /// can ask the user questions midway.
    /// </summary>
    public interface IDossierService
    {
        /// <summary>
        /// Returns a result object, unlike NewSendDossier which returns nothing.
        /// </summary>
        SendDossierResult SendDossier(SendWithCheckArgs args);

        // The method NewSendDossier replaces the SendDossier method. Once we have stabilized the new workflow
        // for sending dossiers, we can drop SendDossier and rename all instances of NewSendDossier to SendDossier.
        void NewSendDossier(SendWithCheckArgs args);

        void CreateDossierDocument(CreateDossierDocumentArgs args);

        PutDossiersInBinResult PutDossiersInBin(PutDossiersInBinArgs args);

        RestoreDossiersFromBinResult RestoreDossiersFromBin(RestoreDossiersFromBinArgs args);

        void ForceDeleteDossiersForEveryone(ForceDeleteDossiersForEveryoneArgs args);

        /// <summary>
        /// Takes a single node id; the plural form below handles many dossiers at once.
        /// </summary>
        bool HasInternalPartiesOtherThanCurrentUser(long dossierNodeId);

        HaveInternalPartiesOtherThanCurrentUserResult HaveInternalPartiesOtherThanCurrentUser(HaveInternalPartiesOtherThanCurrentUserArgs args);

        IsDossierSharedResult IsDossierShared(IsDossierSharedArgs args);

        AreDossiersSharedResult AreDossiersShared(AreDossiersSharedArgs args);

        CreateNewDossierFromUploadedMailResult CreateNewDossierFromUploadedMail(CreateNewDossierFromUploadedMailArgs args);

        GetEmailReferenceResult GetEmailReference(GetEmailReferenceArgs args);

        SetNewDeliveryTypeResult SetNewDeliveryType(SetNewDeliveryTypeArgs args);

        /// <summary>
        /// Returns the stored versions for one document of the dossier.
        /// </summary>
        F2Dossier.VersionEntry[] GetDossierVersions(long nodeId, long documentNumber);

        /// <summary>
        /// Get all ESDHCase nodeIds for dossiers currently in the session related user's responsible folder (i.e. not in outbox, bin, archive etc.).
        /// The method supports dossiers, that are imported from ESDH systems, but may not process dossiers not created in the session related system. 
        /// </summary>
        RelatedDossierInfo[] GetRelatedDossierInfo(GetRelatedDossierInfoArgs args);

        GetExternalDossierLinkResult GetExternalDossierLink(GetExternalDossierLinkArgs args);

        /// <summary>
        /// Returns a long, likely an id for the added keywords.
        /// </summary>
        long AddDossierKeywords(AddDossierKeywordsArgs args);

        void UpdateDossierKeywords(AddDossierKeywordsArgs args);

        GetDossiersLastUpdatedResult GetDossiersLastUpdated(GetDossiersLastUpdatedArgs args);

        /// <summary>
        /// The UserInteractionArgs parameter lets the call raise prompts that the client answers.
        /// </summary>
        void SetDossierResponsible(SetDossierResponsibleArgs args, UserInteractionArgs userInteractionArgs);

        void ChangeAccessTypeForDossier(ChangeAccessTypeForDossierArgs args, UserInteractionArgs userInteractionArgs);

        void ChangeDocumentAccessTypeForDossier(ChangeDocumentAccessTypeForDossierArgs args, UserInteractionArgs userInteractionArgs);


        /// <summary>
        /// Returns the new dossier copy placed in the case.
        /// </summary>
        F2Dossier CopyDossierToCase(CopyDossierToCaseArgs args, UserInteractionArgs userInteractionArgs);

        void ArchiveDossier(ArchiveDossierArgs args, UserInteractionArgs userInteractionArgs);

        void UnArchiveDossier(UnarchiveDossierArgs args, UserInteractionArgs userInteractionArgs);

        void ReopenDossier(ReopenDossierArgs args, UserInteractionArgs userInteractionArgs);

        void CloseDossier(CloseDossierArgs args, UserInteractionArgs userInteractionArgs);

        void AddSupplementaryPartiesToDossier(AddSupplementaryPartiesToDossierArgs args, UserInteractionArgs userInteractionArgs);

        /// <summary>
        /// The parameter is named dossier but holds link args.
        /// </summary>
        void LinkCaseToSingleDossier(LinkCaseToSingleDossierArgs dossier, UserInteractionArgs userInteractionArgs);

        void UnlinkCaseFromDossier(UnlinkCaseFromDossierArgs args, UserInteractionArgs userInteractionArgs);

        void CloseRelatedDossierWithoutResult(CloseRelatedDossierArgs args, UserInteractionArgs userInteractionArgs);

        void RenameDossier(RenameDossierArgs args, UserInteractionArgs userInteractionArgs);

        #region ExportDossiersToFolder

        /// <summary>
        /// Copies a selection of dossiers from their responsible folder to a selected folder. This is a convenience method for the special
        /// case where the dossiers have undergone a duplication process, thereby having an authority side effect.
        /// </summary>
        long ExportDossiersToFolder(ExportDossiersFolderArgs args);

        /// <summary>
        /// Copies a selection of dossiers from their responsible folder to a selected folder. This is a convenience method for the special
        /// case where the dossiers have undergone a duplication process, thereby having an authority side effect.
        /// </summary>
        void ExportDossiersToFolderSync(ExportDossiersFolderArgs args);

        /// <summary>
        /// The null result is allowed, so callers must handle it.
        /// </summary>
        long? InsertDossiersInFolder(Folder folder, IEnumerable<F2Dossier> dossiers);

        /// <summary>
        /// Takes node ids rather than dossier objects, unlike InsertDossiersInFolder.
        /// </summary>
        long? RemoveDossiersFromFolder(Folder folder, IList<long> dossierNodeIds);

        #endregion

        /// <summary>
        /// maxResults caps the list length.
        /// </summary>
        List<F2CaseSearchDossierListEntry> GetF2ClientCaseSearchDossierList(long esdhCaseNodeId, F2DossierSearchArguments searchArguments, int maxResults);

        /// <summary>
        /// Marks one dossier read or unread for the signed-in user only.
        /// </summary>
        void MarkDossierAsReadOrUnreadForCurrentUser(long dossierId, UnreadStatus unread);

        /// <summary>
        /// Batch form of the call above, returning a long.
        /// </summary>
        long MarkDossiersAsReadOrUnreadForCurrentUser(MarkDossiersAsReadArgs args);
    }
}
