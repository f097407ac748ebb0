/*
 * Server-side operations that set whether a dossier, document, requisition or endorsement is
 * included on a case's public disclosure, or replace the comment on a document, requisition or
 * endorsement. Each operation follows one path: validate args, check the license and write access
 * to the case, log, load the disclosure by case node id, check the client's LastUpdated, then find
 * the target only within that disclosure's dossiers and the chosen dossier's child rows. A change
 * is saved on the child row first, and then the disclosure is stamped and saved. When the target
 * already has the requested state, nothing is written. Each operation ends by rebuilding the full
 * disclosure DTO for the case, so the client receives the LastUpdated value its next call must
 * carry.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public partial class PublicDisclosureService
    {
        /// <summary>
        /// Marks one dossier of the case's disclosure as included. Only the dossier row's flag
        /// changes; the flags of its documents, requisitions and endorsements stay as they are.
        /// </summary>
        public FullPublicDisclosureDTO IncludeDossierOnPublicDisclosure(IncludeDossierOnPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            // The log entry is written before the LastUpdated check and the dossier lookup, so it
            // is recorded even when the request is rejected further down.
            LogDB.WritePublicDisclosureDossierIncluded(CurrentUserInfo, args.CaseNodeId, args.DossierNodeId);
            // The timestamp and user id are taken once, up front, and are used only if a change is
            // stored, to stamp the disclosure.
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            // The disclosure's Id then scopes every lookup below, tying the target rows to this
            // case.
            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            // Checks the disclosure against the LastUpdated value the client last received; the
            // second message holds a {0} placeholder for who altered it. Every change in this file
            // moves the stamp, so these messages cover a request made against an older state.
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot include on the public disclosure as it has been altered by another user",
                "You cannot include on the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            // The dossier is searched only among this disclosure's dossiers, so a dossier node id
            // from another case finds nothing. If a node id appeared twice, FirstOrDefault would
            // take the first match.
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            // A missing dossier and one the user cannot reach both end in this same message, so
            // the response does not reveal which of the two applies.
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            // A dossier that is already included is left alone: nothing is saved and LastUpdated
            // keeps its value. The call still returns the full disclosure.
            if (!dossier.IsIncluded)
            {
                // Update takes the inclusion flag and the comment together, so the current comment
                // is passed back to keep it unchanged.
                dossier.Update(true, dossier.Comment);
                PublicDisclosureDossierHandler.Save(dossier);
                // The child row is saved before the disclosure is stamped and saved, and the new
                // stamp is what the returned DTO carries.
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Replaces the comment on one document within one dossier of the case's disclosure; the
        /// document's inclusion flag is kept.
        /// </summary>
        public FullPublicDisclosureDTO AddCommentToPublicDisclosureDocument(AddCommentToPublicDisclosureDocumentArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            // The comment text itself is written to the log, together with the case node id.
            LogDB.WriteCommentToPublicDisclosureDocumentAdded(CurrentUserInfo, args.CaseNodeId, args.Comment);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            // A comment change goes through the same LastUpdated check as the include and exclude
            // operations.
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot add a comment as the public disclosure has been altered by another user",
                "You cannot add a comment as the public disclosure has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            // Documents are fetched by the matched dossier's Id, not its node id, and then matched
            // on OriginalDocument_NodeId, so the document must belong to that dossier.
            var documents = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(new List<long> { dossier.Id });
            var document = documents.FirstOrDefault(doc => doc.OriginalDocument_NodeId == args.DocumentNodeId);
            if (document == null)
                throw new AccessDeniedException(_("You do not have access to the document or it does not exist"), false, true);

            // Plain string inequality decides whether to save. An identical comment writes
            // nothing, while null and empty count as different: changing null to "" still saves
            // and moves LastUpdated.
            if (document.Comment != args.Comment)
            {
                document.Update(document.IsIncluded, args.Comment);
                PublicDisclosureDocumentHandler.Save(document);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Same flow as the document comment, but the target is a requisition matched on
        /// OriginalRequisition_Id inside the chosen dossier.
        /// </summary>
        public FullPublicDisclosureDTO AddCommentToPublicDisclosureRequisition(AddCommentToPublicDisclosureRequisitionArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WriteCommentToPublicDisclosureRequisitionAdded(CurrentUserInfo, args.CaseNodeId, args.Comment);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot add a comment as the public disclosure has been altered by another user",
                "You cannot add a comment as the public disclosure has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            // The id list holds only the matched dossier's Id, so only that dossier's requisitions
            // are searched.
            var requisitions = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(new List<long> { dossier.Id });
            var requisition = requisitions.FirstOrDefault(req => req.OriginalRequisition_Id == args.RequisitionId);
            if (requisition == null)
                throw new AccessDeniedException(_("You do not have access to the requisition or it does not exist"), false, true);

            // Saves only when the text differs. For example, a current comment "ok" and an
            // args.Comment of "ok" leave both the requisition and the disclosure stamp untouched.
            if (requisition.Comment != args.Comment)
            {
                requisition.Update(requisition.IsIncluded, args.Comment);
                PublicDisclosureRequisitionHandler.Save(requisition);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Endorsement counterpart of the requisition comment operation; the endorsement is matched
        /// on OriginalEndorsement_Id within the matched dossier.
        /// </summary>
        public FullPublicDisclosureDTO AddCommentToPublicDisclosureEndorsement(AddCommentToPublicDisclosureEndorsementArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WriteCommentToPublicDisclosureEndorsementAdded(CurrentUserInfo, args.CaseNodeId, args.Comment);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot add a comment as the public disclosure has been altered by another user",
                "You cannot add a comment as the public disclosure has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var endorsements = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(new List<long> { dossier.Id });
            var endorsement = endorsements.FirstOrDefault(req => req.OriginalEndorsement_Id == args.EndorsementId);
            if (endorsement == null)
                throw new AccessDeniedException(_("You do not have access to the endorsement or it does not exist"), false, true);

            // As with the other comments, a changed text saves the endorsement first and then
            // stamps and saves the disclosure, in that order.
            if (endorsement.Comment != args.Comment)
            {
                endorsement.Update(endorsement.IsIncluded, args.Comment);
                PublicDisclosureEndorsementHandler.Save(endorsement);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Clears the inclusion flag of one document in one dossier; its comment is kept.
        /// </summary>
        public FullPublicDisclosureDTO ExcludeDocumentFromPublicDisclosure(ExcludeDocumentFromPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            // Unlike the comment operations, this log call receives only the user and the case
            // node id, not the document being excluded.
            LogDB.WritePublicDisclosureDocumentExcluded(CurrentUserInfo, args.CaseNodeId);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot exclude from the public disclosure as it has been altered by another user",
                "You cannot exclude from the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var documents = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(new List<long> { dossier.Id });
            var document = documents.FirstOrDefault(doc => doc.OriginalDocument_NodeId == args.DocumentNodeId);
            if (document == null)
                throw new AccessDeniedException(_("You do not have access to the document or it does not exist"), false, true);

            // Only an included document is changed. Two identical exclude calls in a row leave the
            // stamp at the value set by the first. The LastUpdated check runs before this test, so
            // the second call is checked against the stamp the first one set.
            if (document.IsIncluded)
            {
                // The existing comment is passed back so that excluding never clears it.
                document.Update(false, document.Comment);
                PublicDisclosureDocumentHandler.Save(document);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Clears the inclusion flag of one requisition, found by OriginalRequisition_Id within the
        /// matched dossier.
        /// </summary>
        public FullPublicDisclosureDTO ExcludeRequisitionFromPublicDisclosure(ExcludeRequisitionFromPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WritePublicDisclosureRequisitionExcluded(CurrentUserInfo, args.CaseNodeId);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot exclude from the public disclosure as it has been altered by another user",
                "You cannot exclude from the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var requisitions = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(new List<long> { dossier.Id });
            var requisition = requisitions.FirstOrDefault(req => req.OriginalRequisition_Id == args.RequisitionId);
            if (requisition == null)
                throw new AccessDeniedException(_("You do not have access to the requisition or it does not exist"), false, true);

            // Nothing is saved when the requisition is already excluded; otherwise the flag is
            // cleared and the comment carried over.
            if (requisition.IsIncluded)
            {
                requisition.Update(false, requisition.Comment);
                PublicDisclosureRequisitionHandler.Save(requisition);
                // The disclosure is stamped only after the requisition row is saved, so a failure
                // in that save leaves LastUpdated as it was.
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Clears the inclusion flag of one endorsement, found by OriginalEndorsement_Id within the
        /// matched dossier.
        /// </summary>
        public FullPublicDisclosureDTO ExcludeEndorsementFromPublicDisclosure(ExcludeEndorsementFromPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WritePublicDisclosureEndorsementExcluded(CurrentUserInfo, args.CaseNodeId);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot exclude from the public disclosure as it has been altered by another user",
                "You cannot exclude from the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var endorsements = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(new List<long> { dossier.Id });
            var endorsement = endorsements.FirstOrDefault(req => req.OriginalEndorsement_Id == args.EndorsementId);
            if (endorsement == null)
                throw new AccessDeniedException(_("You do not have access to the endorsement or it does not exist"), false, true);

            // Already-excluded endorsements produce no write, so LastUpdated moves only on a real
            // change from included to excluded.
            if (endorsement.IsIncluded)
            {
                endorsement.Update(false, endorsement.Comment);
                PublicDisclosureEndorsementHandler.Save(endorsement);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Sets a document's inclusion flag back to true, the reverse of the document exclude
        /// operation, with the same lookups and checks.
        /// </summary>
        public FullPublicDisclosureDTO IncludeDocumentOnPublicDisclosure(IncludeDocumentOnPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WritePublicDisclosureDocumentIncluded(CurrentUserInfo, args.CaseNodeId);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot include on the public disclosure as it has been altered by another user",
                "You cannot include on the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var documents = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(new List<long> { dossier.Id });
            var document = documents.FirstOrDefault(doc => doc.OriginalDocument_NodeId == args.DocumentNodeId);
            if (document == null)
                throw new AccessDeniedException(_("You do not have access to the document or it does not exist"), false, true);

            // Saves only on a real change from excluded to included; an included document is
            // returned unchanged.
            if (!document.IsIncluded)
            {
                document.Update(true, document.Comment);
                PublicDisclosureDocumentHandler.Save(document);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Reverse of the requisition exclude operation: sets the requisition's flag to true while
        /// keeping its comment.
        /// </summary>
        public FullPublicDisclosureDTO IncludeRequisitionOnPublicDisclosure(IncludeRequisitionOnPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WritePublicDisclosureRequisitionIncluded(CurrentUserInfo, args.CaseNodeId);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot include on the public disclosure as it has been altered by another user",
                "You cannot include on the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var requisitions = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(new List<long> { dossier.Id });
            var requisition = requisitions.FirstOrDefault(req => req.OriginalRequisition_Id == args.RequisitionId);
            if (requisition == null)
                throw new AccessDeniedException(_("You do not have access to the requisition or it does not exist"), false, true);

            // If the requisition is already included, no row is saved and the disclosure stamp is
            // not moved.
            if (!requisition.IsIncluded)
            {
                requisition.Update(true, requisition.Comment);
                PublicDisclosureRequisitionHandler.Save(requisition);
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }

        /// <summary>
        /// Returns the disclosure entity for a case node id straight from the handler. Unlike the
        /// other public methods here, no license, write-access or log step runs before the lookup.
        /// </summary>
        public PublicDisclosure GetPublicDisclosureFromCaseNodeId(long caseNodeId) => PublicDisclosureHandler.GetFromCaseNodeId(caseNodeId);

        /// <summary>
        /// Reverse of the endorsement exclude operation: sets the endorsement's flag to true while
        /// keeping its comment.
        /// </summary>
        public FullPublicDisclosureDTO IncludeEndorsementOnPublicDisclosure(IncludeEndorsementOnPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            LogDB.WritePublicDisclosureEndorsementIncluded(CurrentUserInfo, args.CaseNodeId);
            var now = DateTimeUtility.GetPrivaViaNow();
            var userId = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(pd, args.LastUpdated,
                "You cannot include on the public disclosure as it has been altered by another user",
                "You cannot include on the public disclosure as it has been altered by {0}");

            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            var endorsements = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(new List<long> { dossier.Id });
            // The lambda parameter is named req, but it ranges over endorsements of the matched
            // dossier only.
            var endorsement = endorsements.FirstOrDefault(req => req.OriginalEndorsement_Id == args.EndorsementId);
            if (endorsement == null)
                throw new AccessDeniedException(_("You do not have access to the endorsement or it does not exist"), false, true);

            // Only an excluded endorsement is changed; otherwise the method goes straight to
            // rebuilding the full disclosure.
            if (!endorsement.IsIncluded)
            {
                endorsement.Update(true, endorsement.Comment);
                PublicDisclosureEndorsementHandler.Save(endorsement);
                // The disclosure is stamped with the user and time captured at the start of the
                // call, after the endorsement row is stored.
                pd.TouchLastUpdated(now, userId);
                PublicDisclosureHandler.Save(pd);
            }

            //Return the publicDisclosure, with updated lastUpdatedCounter
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs
            {
                CaseNodeId = args.CaseNodeId,
            });
        }
    }
}
