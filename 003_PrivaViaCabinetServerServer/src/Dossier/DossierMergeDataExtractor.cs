using PrivaVia.Product.F2.Common;
using PrivaVia.F2.Library.File;
using PrivaVia.Library;
using Mail;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Common.Messages.Message.Notification;
using PrivaVia.Communication.Common.Message.Message;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common.DossierSelection;
using PrivaVia.Product.F2.Common.Common;
using PrivaVia.Castle;
using PrivaVia.Cabinet.DataSource.Provider.Generic;
using PrivaVia.Cabinet.Server.F2.Database;
using PrivaVia.Cabinet.Server.F2.Systempath;
using PrivaVia.Cabinet.Server.Server.F2.PageConfiguration;
using PrivaVia.Cabinet.Server.Server.F2.AutoCaseCreation;
using PrivaVia.Cabinet.Server.Server.F2.WordConversion;
using PrivaVia.F2;
using PrivaVia.Cabinet.Server.Server.F2.Dossiers;
using PrivaVia.Cabinet.Server.Server.F2.TaskManager;
using PrivaVia.Library.F2.TaskManagement;
using PrivaVia.Cabinet.Server.Server.F2.Login;
using PrivaVia.Library.UserInfo;
using PrivaVia.Library.Account;
using PrivaVia.Library.F2.ReferenceIdFieldHandler;
using PrivaVia.Library.Foundation.Net;
using Macaroons.Net;
using PrivaVia.Cabinet.Server.Server.F2.Multithreading;
using PrivaVia.Library.Open;
using PrivaVia.Library.Core;
using PrivaVia.Library.F2.Basic;
using PrivaVia.Library.F2.Recordtype.Merge;
using PrivaVia.Library.Strings;
using PrivaVia.Library.Services;
using PrivaVia.Library.F2.Session;
using PrivaVia.Library.F2.Recordtype;
using PrivaVia.Library.F2.ProjectManager.Complex.IntegrationLogic.AzureAndGdpr;
using PrivaVia.Library.F2.Recordtype.MergeUsage;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Cabinet.Server.Server.F2.QueueManager;
using PrivaVia.Library.ServicesPlus.ProcessingResults;
using PrivaVia.Common.Messages;
using PrivaVia.Library.F2.DataSls;
using PrivaVia.DataAccess.SessionManagement;
using PrivaVia.Library.Api.Common;
using PrivaVia.Library.F2.ProjectManager.Complex;
using PrivaVia.Library.F2.ProjectManager.Complex.DataHandlingObjects;
using PrivaVia.Library.F2.ProjectManager.Complex.Help;
using PrivaVia.Library.F2.ProjectManager.Complex.IntegrationLogic;
using PrivaVia.Library.F2.ProjectManager.QueryHandlers;
using PrivaVia.Library.F2.ProjectManager.Complex.BaseDataHandlers;
using PrivaVia.Product.F2.Common.Dk4.Config;
using PrivaVia.Cabinet.Server.Server.F2.Case;
using PrivaVia.Library.Core.Profile;
using PrivaVia.Library.F2.DossierLocationSequence;
using PrivaVia.Library.Services.CloudFileStorageService;
using PrivaVia.Product.F2.Common.GetDocumentService;
using PrivaVia.Library.Api.ConvertPDF;
using PrivaVia.Product.F2.Common.Regardinguser;
using PrivaVia.Library.F2.AutoCaseCreation;
using PrivaVia.ITPManager.DataObject.Application;
using PrivaVia.Cabinet.Server.F2.Attributes;
using PrivaVia.CMail;
using PrivaVia.Court;
using PrivaVia.Library.F2.Login;
using PrivaVia.Library.Core.Model.AppManager;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Library.F2.RecordEdit.DtoEntities.EsdhParty;
using PrivaVia.Cabinet.DataSource.Provider.Paragraph;
using PrivaVia.Cabinet.Server.F2.WrapMessage;
using PrivaVia.Library.F2.Document.Model;
using PrivaVia.DataAccess.Framework;
using PrivaVia.CaseHandling.BPM;
using PrivaVia.Library.F2.ActiveX.UserContext;
using PrivaVia.Cabinet.Server.Server.F2.Register.StylingApprove;
using PrivaVia.Cabinet.Server.Server.F2.UserData;
using PrivaVia.DataObject;
using PrivaVia.Library.F2.Document;
using PrivaVia.Cabinet.Server.Server.Notifications;
using PrivaVia.Library.Api.MessageSender;
using PrivaVia.Library.Api.Message;
using PrivaVia.AdministrationTool.Library.Edit.ItpRegistry;
using PrivaVia.Library.SystemPath;
using PrivaVia.Cabinet.Server.F2.UserSocket;
using PrivaVia.Library.F2.MessageQueueAdapter;
using PrivaVia.Library.F2.AzureAndShareFileMigrationUtilties;
using PrivaVia.Library.F2.Recordtype.ClassifyTemplate;
using PrivaVia.Rebus.HandlerImplementations.BusinessDocEvent;
using PrivaVia.Cabinet.Server.Service.UserContext;
using PrivaVia.DataObject.GenericNodeCommand.Document;
using PrivaVia.Product.F2.Common.TimeRegistration;
using PrivaVia.Library.F2.TimeRegistration;
using PrivaVia.Product.F2.Common.CaseWorking.PageConfiguration;
using PrivaVia.Cabinet.Server.Server.F2.Open.ExtraSearch;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.CaseWorking.Search;
using PrivaVia.Cabinet.Server.Server.F2.Note;
using PrivaVia.Product.CaseWorking.Repository;
using PrivaVia.Product.F2.Common.Recordtype.ClassifyTemplate;
using PrivaVia.Product.F2.Common.Recordtype.CharacteristicsFollowup;
using PrivaVia.Product.F2.Common.Recordtype.Consistency;
using PrivaVia.Library.Log;
using PrivaVia.F2.Common;




namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    /// <summary>
    /// Builds the merge-data hashtable for letter templates: dossier fields and keywords, parties
    /// grouped by role, the dossier's own mail, the parent case, and each document.
    /// </summary>
    public class DossierMergeDataExtractor : BaseMergeDataExtractor
    {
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

        /// <summary>
        /// Later merges can overwrite keys from earlier ones: dossier mail, then case data, then
        /// the "documents" key. The ignoreCase value is passed on to each merge.
        /// </summary>
        public Hashtable ExtractMergeData(F2Dossier dossier, bool htmlEscapeMergefields = false, bool includeApprovalprocessDocument = false,
            bool includeDocumentsMergeData = true, bool includeDossierDocumentMergeData = true, bool seeAllDocuments = false,
            bool convertAllValuesToString = true, bool ignoreCase = false, bool includeCaseMergeData = true, PrivaVia.Product.F2.Common.TaskManagement.RecordScopeSpecifier recordScopeSpecifier = null,
            bool includeSearchTemplateData = false, PrivaVia.Product.F2.Common.TaskManagement.Fields.InfoFieldsDefinition preloadedInfoFields = null)
        {
            // The default ignoreCase differs here. This method passes its own value, default
            // false, while calling ExtractBaseDossierMergeData directly defaults to true.
            var mergeData = ExtractBaseDossierMergeData(dossier, MergeFieldConstants.Dossier, "", htmlEscapeMergefields, convertAllValuesToString, ignoreCase);

            // Every role list below is filtered from this single query. Parties with no type are
            // left out of all of them.
            var allParties = EsdhPartyHandler.GetRelatedParties(dossier.NodeId, CurrentUserInfo, false);

            var involedParties = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.InvolvedParty).ToList();
            var caseWorkerParties = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CaseWorker).ToList();
            var supplUnitParties = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.SupplUnits).ToList();
            var sender = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.SenderOutInBox).ToList();
            var replyTo = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.ReplyTo).ToList();
            var receivers = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.Receivers).ToList();
            var ccReceivers = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CcReceivers).ToList();
            var bccReceivers = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.BccReceivers).ToList();
            var responsibles = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.Responsible).ToList();
            var caseResponsibles = allParties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CaseResponsible).ToList();
            // Uses case responsibles when there are any, otherwise falls back to the responsibles.
            // Both end up under the Responsible key.
            var caseResponsiblesOrCaseWorkers = (caseResponsibles != null && caseResponsibles.Count > 0 ? caseResponsibles : responsibles);


            // Involved parties go through the dossier-specific party extractor. The other roles
            // use the generic helper.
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
                // The seeAllDocuments value controls whether the dossier document is looked up
                // beyond what the current user may see.
                var dossierDocument = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, CurrentUserInfo, seeAllDocuments);
                if (dossierDocument != null)
                {
                    // Mail fields are prefixed with the dossier prefix plus "mail_", so they stay
                    // apart from the plain dossier fields.
                    var dossierSimpleMail = MailHandler.GetSimpleMail(dossierDocument.NodeId, -1, CurrentUserInfo);
                    if (dossierSimpleMail != null)
                        mergeData = mergeData.Merge(dossierSimpleMail.ConvertObjectToHashtable(true, false, true, MergeFieldConstants.Dossier + "mail_", "",
                        true, EnumerationOrdinalToLiteral, htmlEscapeMergefields: htmlEscapeMergefields), ignoreCase);
                }

            }

            // The case is read only when the dossier has a case number, but it is looked up by
            // parentId. A missing case is logged and skipped, not treated as an error.
            if (includeCaseMergeData && !string.IsNullOrEmpty(dossier.F2CaseNumber))
            {
                var cas = new Case.CaseHandler().Read(dossier.parentId);
                if (cas != null)
                {
                    var caseMergeData = CaseMergeDataExtractor.ExtractCaseMergeDataNew(cas, htmlEscapeMergefields: htmlEscapeMergefields, recordScopeSpecifier: recordScopeSpecifier, 
                        includeSearchTemplateData: includeSearchTemplateData, preloadedInfofields : preloadedInfoFields);
                    mergeData = mergeData.Merge(caseMergeData, ignoreCase);
                }
                else
                {
                    Logger.DebugFormat("Could not read case: {0} omitting case merge data", dossier.F2CaseNumber);
                }
            }
            if (includeDocumentsMergeData)
            {
                // The approval-process document is included only on request.
                var childDocuments = new PrivaVia.Cabinet.Server.Server.F2.F2DossierHandler().GetDocumentsForF2Dossier(dossier.NodeId, includeApprovalprocessDocument);
                var documentsMergeData = new List<Hashtable>();

                foreach (var doc in childDocuments)
                {
                    documentsMergeData.Add(DocumentMergeDataExtractor.ExtractMergeData(doc, htmlEscapeMergefields));
                }
                // Stored as a list of per-document hashtables under the single "documents" key.
                // The list is empty when the dossier has no documents.
                mergeData["documents"] = documentsMergeData;
            }

            DumpFields(mergeData);

            return mergeData;
        }

        public Hashtable ExtractBaseDossierMergeData(F2Dossier dossier, string mergePrefix, string mergeSuffix,
            bool htmlEscapeMergefields = false, bool convertAllValuesToString = true, bool ignoreCase = true)
        {
            // Field keys come out as prefix + name + suffix.
            var mergeData = dossier.ConvertObjectToHashtable(true, false, true, mergePrefix, mergeSuffix, convertAllValuesToString, EnumerationOrdinalToLiteral, htmlEscapeMergefields, ignoreCase: ignoreCase);
            mergeData.AddTableToHashTable(ExtractKeyWordsMergeData(dossier.NodeId, mergePrefix, htmlEscapeMergefields));

            // The key is built from the prefix only. For example, prefix "dossier_" gives
            // "dossier_letterdate", even when a suffix is passed.
            AddLetterDateToMergeData(mergeData, dossier, mergePrefix + "letterdate");

            return mergeData;
        }

        private void AddLetterDateToMergeData(IDictionary mergeData, F2Dossier theDossier, string key)
        {
            // Falls back in order: dossier date, then mail received date, then mail send date. If
            // all three are null, the value stored is null.
            var letterDate = theDossier.DossierDate ?? (theDossier.MailReceivedDate ?? theDossier.MailSendDate);
            mergeData[key] = letterDate;
        }
        #endregion
    }
}
