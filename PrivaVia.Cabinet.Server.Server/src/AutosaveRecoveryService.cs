/*
 * Lists the current user's autosaved working documents, narrows them to those tied to a dossier or
 * approval, and compares their unsaved content with the stored document. Every read goes through
 * one working-document handler created with the service, and that handler does the per-user
 * filtering. The current user is resolved from the container each time it is accessed. An
 * unsaved-change lookup first fetches the working document, then reads its HTML content from the
 * handler and the saved content of its linked document.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Autosave;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server;

public class AutosaveRecoveryService
{
    private AutosaveRecoveryWorkingDocumentHandler WorkingDocumentHandler { get; } = new AutosaveRecoveryWorkingDocumentHandler();
    /// <summary>
    /// Resolved anew on every read, so each call gets the user of the current context.
    /// </summary>
    private EsdhUserInfo CurrentUserInfo => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AutosaveRecoveryService));

    public AutosaveRecoveryWorkingDocumentsDTO GetDossierDocumentsDTO()
    {
        var dossierDocuments = GetDossierDocuments();
        return new AutosaveRecoveryWorkingDocumentsDTO(dossierDocuments);
    }

    public List<AutosaveRecoveryWorkingDocument> GetDossierDocuments()
    {
        var allWorkingDocuments = WorkingDocumentHandler.GetAutosaveRecoveryWorkingDocuments();
        return allWorkingDocuments
            .Where(wd => wd.IsDossierOrApprovalDocument().Can)
            .ToList();
    }

    public AutosaveRecoveryWorkingDocumentsDTO GetWorkingDocuments()
    {
        var workingDocuments = WorkingDocumentHandler.GetAutosaveRecoveryWorkingDocuments();
        return new AutosaveRecoveryWorkingDocumentsDTO(workingDocuments);
    }

    /// <summary>
    /// The working document is first turned into a new document version, and a dossier is then
    /// created from that version. The dossier is read back by its node id, so dossier creation is
    /// expected to return an id.
    /// </summary>
    public F2Dossier SaveWorkingDocumentAsNewDossier(SaveWorkingDocumentAsNewDossierArgs args)
    {
        // Convert the working documents to new documents
        var newDocumentVersion = WorkingDocumentHandler.ChangeToNewDocument(args.WorkingDocumentId);

        // Create dossiers for documents that are not in a dossier
        long? dossierNodeId = WorkingDocumentHandler.CreateDossierFromWorkingDocument(newDocumentVersion, useDossierDocument: true);

        return new Server.F2.F2DossierHandler().Read(dossierNodeId.Value);
    }

    public UnsavedChangesDTO GetUnsavedChanges(GetUnsavedChangesArgs args)
    {
        var wd = WorkingDocumentHandler.GetAutosaveRecoveryWorkingDocument(args.WorkingDocumentId);
        if (wd == null)
        {
            Logger.Warn($"Could not find working document with id={args.WorkingDocumentId}");
            return null;
        }

        // A failed check is logged with its message and yields null, the same result as a missing
        // document or one owned by another user.
        var canResult = wd.IsDossierOrApprovalDocument();
        if (canResult.Cannot)
        {
            Logger.Warn(canResult.Message);
            return null;
        }

        var unsavedChanges = GetUnsavedChanges(wd);
        return unsavedChanges;
    }

    /// <summary>
    /// Filters the dossier-linked documents in memory; a dossier with no matches gives an empty
    /// list, never null.
    /// </summary>
    public List<UnsavedChangesDTO> GetUnsavedChanges(long dossierNodeId)
    {
        var dossierWorkingDocuments = GetDossierDocuments();
        List<UnsavedChangesDTO> unsavedChanges = new List<UnsavedChangesDTO>();
        foreach (var wd in dossierWorkingDocuments)
        {
            if (wd.DossierNodeId != dossierNodeId)
            {
                continue;
            }

            var unsavedChange = GetUnsavedChanges(wd);
            unsavedChanges.Add(unsavedChange);
        }

        return unsavedChanges;
    }

    /// <summary>
    /// Requires DocumentNodeId to be set; the last argument false is passed unchanged to the
    /// content read.
    /// </summary>
    private UnsavedChangesDTO GetUnsavedChanges(AutosaveRecoveryWorkingDocument wd)
    {
        var unsavedContent = WorkingDocumentHandler.GetHtmlWorkingDocumentContent(wd.Id);
        var savedContent = DocHandler.GetDocumentContentLogged(wd.DocumentNodeId.Value, CurrentUserInfo, false);
        return new UnsavedChangesDTO(wd, unsavedContent, savedContent);
    }
}
