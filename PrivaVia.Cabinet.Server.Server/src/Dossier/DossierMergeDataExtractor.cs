/*
 * Builds the merge-field table for a dossier. It starts from the dossier's own properties,
 * keywords and letter date, then adds party lists grouped by party type. Flag arguments can add
 * the mail fields of its dossier document, the parent case's merge data and one table per child
 * document. ExtractMergeData drives the whole path: it calls ExtractBaseDossierMergeData first,
 * which sets the letter date last. The case and document sub-extractors are created once per
 * instance and reused on every call.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Mail;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Castle;
using PrivaVia.Utility;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.CMail;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;




namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class DossierMergeDataExtractor : BaseMergeDataExtractor
    {
        /// <summary>
        /// Resolved from the object container on every access rather than held in a field.
        /// </summary>
        IMailHandler MailHandler { get { return ObjectContainer.Instance.Resolve<IMailHandler>(); } }

        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DossierMergeDataExtractor));

        private CaseMergeDataExtractor CaseMergeDataExtractor;

        private DocumentMergeDataExtractor DocumentMergeDataExtractor;

        public DossierMergeDataExtractor()
        {
            CaseMergeDataExtractor = new CaseMergeDataExtractor();
            DocumentMergeDataExtractor = new DocumentMergeDataExtractor();
        }

        #region ExtractMergeData

        public Hashtable ExtractMergeData(F2Dossier dossier, bool htmlEscapeMergefields = false, bool includeApprovalprocessDocument = false,
            bool includeDocumentsMergeData = true, bool includeDossierDocumentMergeData = true, bool seeAllDocuments = false,
            bool convertAllValuesToString = true, bool ignoreCase = false, bool includeCaseMergeData = true, PrivaVia.Product.F2.Common.TaskManagement.RecordScopeSpecifier recordScopeSpecifier = null,
            bool includeSearchTemplateData = false, PrivaVia.Product.F2.Common.TaskManagement.Fields.InfoFieldsDefinition preloadedInfoFields = null)
        {
            // Starts the table with the dossier fields under the dossier prefix and an empty
            // suffix; ignoreCase defaults to false here, unlike the default of true on
            // ExtractBaseDossierMergeData itself.
            var mergeData = ExtractBaseDossierMergeData(dossier, MergeFieldConstants.Dossier, "", htmlEscapeMergefields, convertAllValuesToString, ignoreCase);

            var allParties = EsdhPartyHandler.GetRelatedParties(dossier.NodeId, CurrentUserInfo, false);

            // Each list below filters the same party set by one type, so a party whose Type has no
            // value matches none of them and adds nothing to the merge data.
            var involedParties = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.InvolvedParty).ToList();
            var caseWorkerParties = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CaseWorker).ToList();
            var supplUnitParties = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.AdditionalUnit).ToList();
            var sender = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.Sender).ToList();
            var replyTo = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.ReplyTo).ToList();
            var receivers = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.Receiver).ToList();
            var ccReceivers = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CopyTo).ToList();
            var bccReceivers = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.BCCReceiver).ToList();
            var responsibles = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.ResponsibleUnit).ToList();
            var caseResponsibles = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CaseResponsible).ToList();
            // The responsible field prefers case responsibles and falls back to responsible units
            // only when there are none; ToList never yields null, so only the count decides.
            // Example: no case responsibles and one responsible unit gives that unit.
            var caseResponsiblesOrCaseWorkers = (caseResponsibles != null && caseResponsibles.Count > 0 ? caseResponsibles : responsibles);


            // Involved parties go through the party extractor's dossier-specific method, while
            // every other group below uses AddPartiesToMergeData; all of them pass
            // htmlEscapeMergefields through.
            PartyMergeDataExtractor.AddDossierPartyToMergeData(mergeData, involedParties, MergeFieldConstants.DossierParties.InvolvedParty, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, caseWorkerParties, MergeFieldConstants.DossierParties.SupplCaseWorkers, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, supplUnitParties, MergeFieldConstants.DossierParties.SupplUnits, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, sender, MergeFieldConstants.DossierParties.Sender, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, replyTo, MergeFieldConstants.DossierParties.ReplyTo, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, receivers, MergeFieldConstants.DossierParties.Receivers, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, ccReceivers, MergeFieldConstants.DossierParties.CcReceivers, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, bccReceivers, MergeFieldConstants.DossierParties.BccReceivers, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(mergeData, caseResponsiblesOrCaseWorkers, MergeFieldConstants.DossierParties.Responsible, true, true, htmlEscapeMergefields);

            if (includeDossierDocumentMergeData)
            {
                // A missing dossier document, or one whose simple mail comes back null, skips the
                // mail fields without error; seeAllDocuments is handed to the lookup.
                var dossierDocument = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, CurrentUserInfo, seeAllDocuments);
                if (dossierDocument != null)
                {
                    var dossierSimpleMail = MailHandler.GetSimpleMail(dossierDocument.NodeId, -1, CurrentUserInfo);
                    // Mail fields are keyed with the dossier prefix plus "mail_", which keeps them
                    // apart from the dossier's own properties of the same name.
                    if (dossierSimpleMail != null)
                        mergeData = mergeData.Merge(HashtableUtil.ConvertObjectToHashtable(dossierSimpleMail, true, false, true, MergeFieldConstants.Dossier + "mail_", "",
                        true, EnumerationOrdinalToLiteral, htmlEscapeMergefields: htmlEscapeMergefields), ignoreCase);
                }

            }

            // The case number only gates this step; the case itself is read by the dossier's
            // parent id. A failed read is logged at debug level and the rest of the merge data is
            // still returned.
            if (includeCaseMergeData && !string.IsNullOrEmpty(dossier.F2CaseNumber))
            {
                var cas = new Case.CaseHandler().Read(dossier.parentId, false);
                if (cas != null)
                {
                    var caseMergeData = CaseMergeDataExtractor.ExtractCaseMergeDataNew(cas, htmlEscapeMergefields: htmlEscapeMergefields, recordScopeSpecifier: recordScopeSpecifier, 
                        includeSearchTemplateData: includeSearchTemplateData, preloadedInfoFields: preloadedInfoFields);
                    mergeData = mergeData.Merge(caseMergeData, ignoreCase);
                }
                else
                {
                    Logger.DebugFormat("Could not read case: {0} omitting case merge data", dossier.F2CaseNumber);
                }
            }
            if (includeDocumentsMergeData)
            {
                // Document data goes under the fixed, unprefixed key "documents" as a list with
                // one table per child document, in the order the handler returns them; an empty
                // child list still sets the key to an empty list.
                var childDocuments = new PrivaVia.Cabinet.Server.Server.F2.F2DossierHandler().GetDocumentsForF2Dossier(dossier.NodeId, includeApprovalprocessDocument);
                var documentsMergeData = new List<Hashtable>();

                foreach (var doc in childDocuments)
                {
                    documentsMergeData.Add(DocumentMergeDataExtractor.ExtractMergeData(doc, htmlEscapeMergefields));
                }
                mergeData["documents"] = documentsMergeData;
            }

            // Called after every optional part has been added, so it receives the final table.
            DumpFields(mergeData);

            return mergeData;
        }

        /// <summary>
        /// Converts the dossier's properties into a table with the given prefix and suffix, adds
        /// its keyword fields under the same prefix, and stores the letter date under prefix plus
        /// "letterdate".
        /// </summary>
        public Hashtable ExtractBaseDossierMergeData(F2Dossier dossier, string mergePrefix, string mergeSuffix,
            bool htmlEscapeMergefields = false, bool convertAllValuesToString = true, bool ignoreCase = true)
        {
            var mergeData = HashtableUtil.ConvertObjectToHashtable(dossier, true, false, true, mergePrefix, mergeSuffix, convertAllValuesToString, EnumerationOrdinalToLiteral, htmlEscapeMergefields, ignoreCase: ignoreCase);
            HashtableUtil.AddTableToHashTable(mergeData, ExtractKeyWordsMergeData(dossier.NodeId, mergePrefix, htmlEscapeMergefields));

            AddLetterDateToMergeData(mergeData, dossier, mergePrefix + "letterdate");

            return mergeData;
        }

        private void AddLetterDateToMergeData(IDictionary mergeData, F2Dossier theDossier, string key)
        {
            // Takes the first non-null date in the order dossier date, mail received date, mail
            // send date. Example: no dossier date but a received date gives the received date. If
            // all three are null, the key is still written, with a null value.
            var letterDate = theDossier.DossierDate ?? (theDossier.MailReceivedDate ?? theDossier.MailSendDate);
            mergeData[key] = letterDate;
        }
        #endregion
    }
}
