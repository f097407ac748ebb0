/*
 * Manages agenda items of meetings. It creates them, reads them with their meeting-dossier
 * buckets, updates, finalizes and deletes them, and keeps their numbers in order. Rows are stored
 * through a generic AgendaItem handler, while number changes run as direct SQL through DBHandler.
 * Creating an item first makes its bucket and shadow dossier so both ids are saved with the row,
 * and only then moves meeting dossiers into the bucket. Deleting an item puts its shadow dossier
 * in the bin, deletes its bucket, row and minutes item, then closes the numbering gap. Finalizing
 * decouples selected original documents, marks the item Final and locks its shadow dossier.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Security;
using log4net;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.F2;
using System.ServiceModel;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.MassOperationsStatus;
using PrivaVia.Product.F2.Common.MassOperationsStatus;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Serverside API for manipulation of AgendaItems.
    /// </summary>
    public class AgendaItemHandler : NotificationReceiver
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AgendaItemHandler));

        /// <summary>
        /// Localization delegate named "_" so user-facing strings can be written as _("...") and
        /// translated through FileLocalizer.Default.
        /// </summary>
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Reads and writes AgendaItem rows. It is built with this instance as notification
        /// receiver and a logging provider named after the AgendaItem relation.
        /// </summary>
        private readonly GenericHandler<AgendaItem> _agendaItemHandler;
        /// <summary>
        /// Bucket, minutes and meeting-dossier handlers are created in the constructor; the
        /// meeting, agenda, dossier-service and mass-operation handlers stay null until their
        /// properties first create them.
        /// </summary>
        private MinutesHandler _minutesHandler;
        private MinutesItemHandler _minutesItemHandler;
        private MeetingDossiersBucketHandler _meetingDossiersBucketHandler;
        private MeetingDossierHandler _meetingDossierHandler;
        private AgendaHandler _agendaHandler;
        private MeetingHandler _meetingHandler;
        private MassOperationsStatusHandler _massOperationsStatusHandler;
        private DossierService _dossierService;

        /// <summary>
        /// The current user service instance.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get
            {
                // Resolved from the container on every access rather than cached in a field.
                return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }

        /// <summary>
        /// Gets the current user information.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation
        {
            get
            {
                return CurrentUserService.Context;
            }
        }

        /// <summary>
        /// Gets the current user info.
        /// </summary>
        private EsdhUserInfo CurrentUserInfo
        {
            get
            {
                return CurrentUserInformation.CurrentUserInfo;
            }
        }

        private MeetingHandler MeetingHandler
        {
            // Created on first access and reused for the lifetime of this handler; the same
            // pattern applies to the three properties below.
            get { return _meetingHandler ?? (_meetingHandler = new MeetingHandler()); }
        }

        private AgendaHandler AgendaHandler
        {
            get { return _agendaHandler ?? (_agendaHandler = new AgendaHandler()); }
        }

        private DossierService DossierService
        {
            get
            {
                if (_dossierService == null)
                    _dossierService = new DossierService();
                return _dossierService;
            }
        }
        private MassOperationsStatusHandler MassOperationsStatusHandler
        {
            get
            {
                if (_massOperationsStatusHandler == null)
                    _massOperationsStatusHandler = new MassOperationsStatusHandler();
                return _massOperationsStatusHandler;
            }
        }

        /// <summary>
        /// PDF, dossier and database helpers; all of them are assigned in the constructor.
        /// </summary>
        private AgendaPDFHelper _pdfHelper = null;
        private AgendaDossierHelper _agendaDossierHelper = null;
        private AgendaPDFGenerator _agendaPdfGenerator = null;
        private F2DossierHandler _dossierHandler = null;
        private DBHandler _dbHandler = null;

        public AgendaItemHandler()
        {
            _dbHandler = new DBHandler();
            _pdfHelper = new AgendaPDFHelper();
            _agendaPdfGenerator = new AgendaPDFGenerator();
            _agendaDossierHelper = new AgendaDossierHelper();
            _meetingDossiersBucketHandler = new MeetingDossiersBucketHandler();
            _minutesHandler = new MinutesHandler();
            _minutesItemHandler = new MinutesItemHandler();
            _dossierHandler = new F2DossierHandler();
            _meetingDossierHandler = new MeetingDossierHandler();
            string loggingName = GenericHandler<AgendaItem>.GetRelationName(typeof(AgendaItem));
            // CurrentUserInfo is read once here, so the logging provider stays bound to the user
            // who was current when this handler was constructed.
            _agendaItemHandler = new GenericHandler<AgendaItem>(this, LoggingProviderFactory.Construct(loggingName, CurrentUserInfo));
        }

        /// <summary>
        /// Calculates the next agenda number in the agenda.
        /// This is the max item on the agendaID, + 1.
        /// If this is the first item on the agenda, the number is 1.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private int GetNextAgendaNumber(AgendaItem item)
        {
            // Reads at most one row of the agenda, ordered by number descending, so it gets the
            // highest number. For items numbered 1, 2 and 5 this returns 6; gaps are never reused.
            AgendaItem maxItem = _agendaItemHandler.Read("Agenda_Id = @param1", item.AgendaId, 1, " number desc ").FirstOrDefault();
            if (maxItem != null)
                return maxItem.Number + 1;
            return 1;
        }

        /// <summary>
        /// Adds Dossier containing the given item to the upper level item importing the specified documents to its bucket.
        /// If the access level is Other, or None, the user is given access to the meeting participants' UnitCase.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public AgendaItem Create(long caseNodeId, AgendaItem item, string meetingtitle = null)
        {
            // Zero means no number was given. Any nonzero number is kept as supplied, with no
            // check for an item already holding it.
            if (item.Number == 0)
                item.Number = GetNextAgendaNumber(item);

            // The bucket must exist before the row is written so its id can be stored on the item.
            item.MeetingDossiersBucketId = _meetingDossiersBucketHandler.Create(item.MeetingDossiersBucket).Id;
            // The description hash and timestamp are set here and saved with the row below.
            item.DescriptionMD5 = MD5.CalculateMD5String(item.HtmlDescription);
            item.LastModified = DateTime.Now;

            // When only the spokesperson's document id is known, the matching meeting participant
            // of the case supplies the party id. If no participant matches, the party id stays
            // null.
            if (!item.SpokespersonNodePartyId.HasValue && item.SpokespersonDocId.HasValue)
            {
                var participant = EsdhPartyHandler.GetMeetingParticipantsForCase(caseNodeId, CurrentUserInfo).FirstOrDefault(p => p.DocId == item.SpokespersonDocId);
                if (participant != null)
                    item.SpokespersonNodePartyId = participant.Id;
            }

            // Runs before the insert so the new DossierNodeId is saved in the same row.
            CreateShadowDossier(caseNodeId, item, meetingtitle);

            item.Id = (long)_agendaItemHandler.Create(item);

            // Moving Dossiers into item's MeetingDossierBucket, this operation must come last, 
            // as each helper passes the CaseNodeId down to the next level, terminating all the way down in CreateDossierWithAttachment
            foreach (var md in item.MeetingDossiersBucket.MeetingDossiers)
            {
                _meetingDossiersBucketHandler.MoveMeetingDossierToBucket(md.Id, item.MeetingDossiersBucketId);
                // Stores which attachments of this meeting dossier are selected.
                _meetingDossierHandler.UpdateSelectedDocuments(md);
            }

            return item;
        }

        private void CreateShadowDossier(long caseNodeId, AgendaItem item, string meetingtitle)
        {
            // Placeholder {0} takes the item title and {1} the meeting title. For example,
            // "Budget" and "Board" give "Dossier relating to agenda item 'Budget' for meeting
            // 'Board'". A null meeting title becomes an empty string, which only matters if the
            // configured template uses {1}.
            string title = string.Format(GetShadowDossierTitleTemplate(meetingtitle), item.Title, meetingtitle ?? "");
            item.DossierNodeId = _dossierHandler.CreateBasicDossier(CurrentUserInfo, title, item.HtmlDescription, caseNodeId: caseNodeId);

            var message = "";
            // Sets the meeting planner as additional caseworker or unit on the new dossier, based
            // on the meeting case.
            new MeetingForumHandler().SetPlannerAsAdditionalCaseworkerOrUnitByMeetingCase(caseNodeId, item.DossierNodeId, true, out message);
        }

        private string GetShadowDossierTitleTemplate(string meetingtitle)
        {
            // A configured template replaces both localized defaults, whether or not a meeting
            // title is given.
            string overriddenTitleTemplate = ConfigurationManager.AppSettings["AgendaItemShadowDossierTitleTemplate"];
            if (meetingtitle == null)
                return overriddenTitleTemplate ?? _("Dossier relating to agenda item '{0}'");
            return overriddenTitleTemplate ?? _("Dossier relating to agenda item '{0}' for meeting '{1}'");
        }

        public AgendaItem GetAgendaItem(long agendeItemId)
        {
            var item = new AgendaItem();
            item.Id = agendeItemId;
            // Fills the item's bucket only, not its ShadowDossier, unlike GetAgendaItems.
            item = _agendaItemHandler.Read(item, false, true);
            if (item == null)
                throw new MissingResourceException(string.Format("AgendaItem with ID {0} not found.", agendeItemId));
            item.MeetingDossiersBucket = _meetingDossiersBucketHandler.GetMeetingDossiersBucket(item.MeetingDossiersBucketId);
            return item;
        }

        public List<AgendaItem> GetAgendaItemsByDossier(long dossierNodeId)
        {
            // Each returned item gets its bucket loaded but not its shadow dossier; if Read yields
            // null, null is returned.
            List<AgendaItem> agendaItemsByDossier = _agendaItemHandler.Read("DossierNodeId = @param1", dossierNodeId);

            if (agendaItemsByDossier != null)
            {
                foreach (var item in agendaItemsByDossier)
                    item.MeetingDossiersBucket = _meetingDossiersBucketHandler.GetMeetingDossiersBucket(item.MeetingDossiersBucketId);
            }

            return agendaItemsByDossier;
        }

        public void Update(AgendaItem item)
        {
            var existingItem = _agendaItemHandler.Read("Id = @param1", item.Id).FirstOrDefault();
            if (existingItem == null)
                throw new MissingResourceException(string.Format(_("AgendaItem with ID {0} not found."), item.Id));
            // These values are set on the incoming item; in the Final branch below they are not
            // saved, because existingItem is what gets written.
            item.DescriptionMD5 = MD5.CalculateMD5String(item.HtmlDescription);
            item.LastModified = DateTime.Now;

            // Once an item is Final, only its title can change. All other incoming fields,
            // including Mode and the bucket contents, are ignored.
            if (existingItem.Mode == AgendaItemMode.Final)
            {
                existingItem.Title = item.Title;
                _agendaItemHandler.Update(existingItem);
                return;
            }

            _agendaItemHandler.Update(item);
            foreach (var md in item.MeetingDossiersBucket.MeetingDossiers)
            {
                var existingMd = _meetingDossierHandler.GetMeetingDossier(md.Id);
                // A meeting dossier is moved into this item's bucket if it cannot be found or sits
                // in another bucket.
                if (existingMd == null || existingMd.MeetingDossierBucketId != item.MeetingDossiersBucketId)
                    _meetingDossiersBucketHandler.MoveMeetingDossierToBucket(md.Id, item.MeetingDossiersBucketId);

                _meetingDossierHandler.UpdateSelectedDocuments(md);

                bool has_selected_attachments = md.Attachments.Any(a => a.IsSelected);
                // This check runs after the selection was stored. A meeting dossier with two
                // attachments and neither selected ends up in the meeting's root bucket. The
                // agenda and meeting are looked up again for each such dossier.
                if (!has_selected_attachments) // Move back to meeting-root bucket if no selected attachments
                {
                    var agenda = AgendaHandler.Get(item.AgendaId);
                    var meeting = MeetingHandler.GetMeeting(agenda.MeetingId);
                    _meetingDossiersBucketHandler.MoveMeetingDossierToBucket(md.Id, meeting.MeetingDossiersBucketId);
                }
            }

            // Finalizing happens only when the stored item was not yet Final, because Final items
            // returned early above.
            if (item.Mode == AgendaItemMode.Final)
                FinalizeAgendaItemAndMinutesItem(item);
        }

        public void Update(List<AgendaItem> items)
        {
            // Items are updated one at a time; an exception stops the loop and leaves earlier
            // items updated.
            foreach (var item in items)
                Update(item);
        }

        public void DeleteAllAgendaItems(long agendaId, long newMeetingDossierBucketId)
        {
            var agendaItems = _agendaItemHandler.Read("Agenda_Id = @param1", agendaId);

            // All shadow dossiers are binned in one call before anything is deleted; items with id
            // 0 have no shadow dossier and are left out.
            var result = DossierService.PutDossiersInBin(new PutDossiersInBinArgs
            {
                DossierNodeIds = agendaItems.Select(ai => ai.DossierNodeId).Where(id => id > 0).ToList()
            });

            // The null-conditional treats a missing error list as success. On any error nothing
            // below runs, so no bucket, row or minutes item is deleted.
            if (result.ErrorMessages?.Count > 0)
                throw new ValidationException(string.Join(". ", result.ErrorMessages));

            // Meeting dossiers always move to the given bucket. Unlike Delete, this loop raises no
            // domain event and does no renumbering.
            foreach (var item in agendaItems)
            {
                _meetingDossiersBucketHandler.Delete(item.MeetingDossiersBucketId,
                    newMeetingDossierBucketId, moveContainedMeetingDossiers: true);
                _agendaItemHandler.Delete(item);
                _minutesItemHandler.Delete(item.Id);
            }
        }

        public void Delete(long agendaItemId, bool moveContainedMeetingDossiers)
        {
            var item = _agendaItemHandler.Read("Id = @param1", agendaItemId).FirstOrDefault();
            // Deleting an id that has no row does nothing and raises no error.
            if (item == null)
                return;

            // Zero marks an item without a shadow dossier, so there is nothing to bin.
            if (item.DossierNodeId != 0)
            {
                var result = DossierService.PutDossiersInBin(new PutDossiersInBinArgs
                {
                    DossierNodeIds = new List<long> { item.DossierNodeId}
                });
                if (result.ErrorMessages?.Count > 0)
                    throw new ValidationException(_("An error occurred while trying to move/delete an agenda item:") + " " + string.Join(". ", result.ErrorMessages));
            }
            Agenda agenda = AgendaHandler.Get(item.AgendaId);
            Meeting meeting = MeetingHandler.GetMeeting(agenda.MeetingId);
            // The item's bucket is removed; its meeting dossiers go to the meeting's root bucket
            // only when moveContainedMeetingDossiers is true.
            _meetingDossiersBucketHandler.Delete(item.MeetingDossiersBucketId,
                meeting.MeetingDossiersBucketId, moveContainedMeetingDossiers);

            _agendaItemHandler.Delete(item);

            _minutesItemHandler.Delete(agendaItemId);

            PrivaVia.Utility.DomainEvents.Raise(new AgendaItemDeletedDomainEvent(CurrentUserInfo, item));
            // Closes the gap left by the deleted item. Deleting number 3 from items 1 to 5 lowers
            // 4 and 5 to 3 and 4.
            RenumberAgendaItems(agenda.Id, -1, item.Number + 1);
        }

        public List<AgendaItem> GetAgendaItemsForAgenda(long agendaId)
        {
            var items = GetAgendaItems("Agenda_Id = @param1", agendaId);
            return items;
        }

        public void SetAgendaItemNumber(long agendaItemId, int number)
        {
            // Writes the number directly and shifts no other items, so two items can end up with
            // the same number unless the caller moves the others with RenumberAgendaItems.
            StringBuilder updateSql = new StringBuilder("UPDATE AgendaItem SET Number = @number WHERE Id = @agendaItemId");
            SqlCommand updCmd = _dbHandler.BuildCommand(updateSql.ToString());
            updCmd.Parameters.AddWithValue("@number", number);
            updCmd.Parameters.AddWithValue("@agendaItemId", agendaItemId);
            _dbHandler.ExecuteNonQuery(updCmd);
        }

        private void RenumberAgendaItems(long agendaId, int addNumber, int startNumber, int? endNumber = null)
        {
            // Adds addNumber to every item of the agenda whose number lies in [startNumber,
            // endNumber); with no end the range is open. With +1, start 2 and end 5, items 2, 3
            // and 4 become 3, 4 and 5, and item 5 is untouched.
            StringBuilder updateSql = new StringBuilder("UPDATE AgendaItem SET Number = Number + @addNumber WHERE Agenda_Id = @agendaId and Number >= @startNumber");
            if (endNumber.HasValue)
                updateSql.Append(" AND Number < @endNumber");
            SqlCommand updCmd = _dbHandler.BuildCommand(updateSql.ToString());
            updCmd.Parameters.AddWithValue("@agendaId", agendaId);
            updCmd.Parameters.AddWithValue("@startNumber", startNumber);
            if (endNumber.HasValue)
                updCmd.Parameters.AddWithValue("@endNumber", endNumber.Value);
            updCmd.Parameters.AddWithValue("@addNumber", addNumber);
            _dbHandler.ExecuteNonQuery(updCmd);
        }

        private List<AgendaItem> GetAgendaItems(string where, params object[] parameters)
        {
            // Sorted by number, and each item then costs two more reads: its shadow dossier and
            // its bucket.
            var item = _agendaItemHandler.Read(where, parameters).OrderBy(item => item.Number).ToList();
            foreach (var i in item)
            {
                i.ShadowDossier = _dossierHandler.Read(i.DossierNodeId, false);
                i.MeetingDossiersBucket = _meetingDossiersBucketHandler.GetMeetingDossiersBucket(i.MeetingDossiersBucketId);
            }
            return item;
        }

        /// <summary>
        /// Returns DocumentDTOs from item's MeetingDossiersBucket decoupled and selected, then not decoupled and selected.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public List<DocumentDTO> GetAgendaItemDocumentsOrdered(AgendaItem item)
        {
            List<DocumentDTO> docs = new List<DocumentDTO>();
            var nodeIds = new List<long>();

            // The bucket is read again from storage, so unsaved changes to
            // item.MeetingDossiersBucket are not reflected.
            var bucket = _meetingDossiersBucketHandler.GetMeetingDossiersBucket(item.MeetingDossiersBucketId);
            // Selected decoupled documents come first, ordered by their decoupled index across all
            // meeting dossiers of the bucket; this first pass does not remove duplicates.
            var decoupledAndSelected = bucket.MeetingDossiers.SelectMany(md => md.Attachments).OfType<DocumentDTO>().Where(d => d.DecoupledDisplayIndex.HasValue && d.IsSelected).OrderBy(a => a.DecoupledDisplayIndex);
            foreach (var doc in decoupledAndSelected)
            {
                docs.Add(doc);
                nodeIds.Add(doc.NodeId);
            }

            // Then selected documents that are not decoupled follow, meeting dossier by meeting
            // dossier in the order they were added. A node already taken in either pass is
            // skipped, so a document that appears in two meeting dossiers is listed once.
            var meetingDossiers = bucket.MeetingDossiers.OrderBy(d => d.AddedOn);
            foreach (var md in meetingDossiers)
            {
                foreach (var doc in md.Attachments.OfType<DocumentDTO>())
                {
                    if (!doc.DecoupledDisplayIndex.HasValue && doc.IsSelected && !nodeIds.Contains(doc.NodeId))
                    {
                        docs.Add(doc);
                        nodeIds.Add(doc.NodeId);
                    }
                }
            }
            return docs;
        }

        /// <summary>
        /// Creates a new dossier under the caseFile of each meeting dossier with meeting attachments associated with any of the agenda items in the given agenda.
        /// each dossier will have one pdf attached, a partial minuts pdf that contains all items, that relate to that dossier and the meeting
        /// </summary>
        public void CreatePartialMinutesForItemsUnder(Agenda agenda, long? massOperationId = null)
        {
            // The meeting is read once and shared by all items of the agenda.
            var meeting = new MeetingHandler().GetMeeting(agenda.MeetingId);
            List<AgendaItem> agendaitems = GetAgendaItemsForAgenda(agenda.Id);
            foreach (AgendaItem ai in agendaitems)
            {
                CreatePartialMinutesFor(ai, meeting);
                // The progress counter goes up for every agenda item, including items that produce
                // no partial minutes.
                if (massOperationId != null)
                    MassOperationsStatusHandler.IncrementItemNumberOnMassOperation((Int64)massOperationId);
            }
        }

        /// <summary>
        /// Combines all attachments of a given agenda item, and creates a new pdf to serve as partial minutes 
        /// of the relevant meeting. A new dossier is then created for each caseworker on the case of a 
        /// meeting dossier part of the agenda item, and containing the pdf as an attachment.
        /// </summary>        
        private void CreatePartialMinutesFor(AgendaItem item, Meeting meeting)
        {
            // Relies on the bucket already loaded on the item; GetAgendaItemsForAgenda fills it.
            var uniqueCaseNodeIds = GetUniqueCaseNodeIdsFromDossiersUnder(item);
            // Without any case there is no recipient, so no PDF is generated.
            if (uniqueCaseNodeIds.Count == 0)
                return;

            // The PDF is built once and read into memory, and the temporary file is deleted. The
            // same bytes are then attached to a new dossier on each case.
            string pdfpath = _agendaPdfGenerator.CreatePartialMinutesPDF(item);
            byte[] pdfbyte = _pdfHelper.GetByteContentAndDeleteTempFile(pdfpath);
            var description = string.Format(_("Partial minutes from meeting {0}"), meeting.Title);
            var fileName = string.Format(_("Partial minutes from meeting {0}") + ".pdf", meeting.Title);
            foreach (var caseNodeId in uniqueCaseNodeIds)
            {
                List<long> dossierids;
                long? caseWorkerLoginUnitId;
                // The created dossier ids and caseworker unit returned here are not used.
                _agendaDossierHelper.CreateDossierWithAttachment(new List<byte[]>() { pdfbyte }, caseNodeId, description, new List<string>() { fileName }, false, out dossierids, out caseWorkerLoginUnitId);
            }
        }

        /// <summary>
        /// Get all MeetingDossiers on the given item, and extract all unique case node ids.
        /// </summary>
        /// <param name="item"> The AgendaItem to get the unique case node ids from. </param>
        private List<long> GetUniqueCaseNodeIdsFromDossiersUnder(AgendaItem item)
        {
            // Meeting dossiers without a case are skipped. Distinct means two meeting dossiers on
            // the same case produce only one partial-minutes dossier.
            return item.MeetingDossiersBucket.MeetingDossiers.Where(md => md.Dossier.CaseNodeId != null).Select(md => md.Dossier.CaseNodeId.Value).Distinct().ToList();
        }

        private List<long> GetDossierIdsFromMixedNodeIds(List<long> mixedNodeIds)
        {
            List<long> dosIds = new List<long>();

            // Empty or null input returns an empty list without querying the database.
            if (mixedNodeIds == null || mixedNodeIds.Count == 0)
                return dosIds;

            string idsToCheck = string.Empty;
            foreach (long id in mixedNodeIds)
            {
                idsToCheck = string.Concat(idsToCheck, id.ToString(), ", ");
            }
            // Drops the trailing ", " so the ids [5, 9] become "5, 9" for the IN clause.
            idsToCheck = idsToCheck.Substring(0, idsToCheck.Length - 2);

            // Keeps only ids whose node row has the dossier node type; the result follows the
            // database row order, not the input order.
            string query = string.Format("SELECT id FROM node WHERE id in ({0}) AND NodeType = {1}", idsToCheck, (int)NodeTypes.EsdhDossier);
            DBHandler dbHandler = new DBHandler();
            DataSet ds = dbHandler.SqlQuery(query);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                dosIds.Add((long)row["id"]);
            }
            return dosIds;
        }

        public void FinalizeAgendaItemAndMinutesItem(AgendaItem item)
        {
            FinalizeAgendaItem(item);
            // The minutes item is finalized only if one exists for this agenda item; its absence
            // is not an error.
            var minuts_item = _minutesItemHandler.GetMinutesItemForAgendaItem(item.Id);
            if (minuts_item != null)
                _minutesItemHandler.FinalizeMinutesItem(minuts_item);
        }

        public void FinalizeAgendaItem(long agendaItemId)
        {
            // Reloads the item with its bucket, so a missing id throws MissingResourceException.
            FinalizeAgendaItem(GetAgendaItem(agendaItemId));
        }

        public void FinalizeAgendaItem(AgendaItem agendaitem)
        {
            var mdhandler = new MeetingDossierDocumentHandler();
            foreach (var meetingDossier in agendaitem.MeetingDossiersBucket.MeetingDossiers)
            {
                // Meeting dossiers with a null attachment list are skipped.
                if (meetingDossier.Attachments != null)
                {
                    // Only selected original documents are decoupled, taken in display order so
                    // the decoupled copies are made in that order.
                    var attachmentNodeIds =
                           meetingDossier.Attachments
                                .Where(a => a is DocumentDTO && ((DocumentDTO)a).IsOriginalDocument && ((DocumentDTO)a).IsSelected)
                                .OrderBy(a => a.DisplayIndexKey())
                                .Select(d => d.NodeId).ToList();

                    foreach (long attachmentNodeId in attachmentNodeIds)
                        mdhandler.DecoupleMeetingDossierDocument(agendaitem, meetingDossier.Id, attachmentNodeId, true);
                }
            }

            // The Final mode, finalizer and date are saved in one update after all documents are
            // decoupled.
            agendaitem.Mode = AgendaItemMode.Final;
            agendaitem.FinalizedBy = CurrentUserInformation.CurrentUserId;
            agendaitem.FinalizedDate = DateTime.Now;

            _agendaItemHandler.Update(agendaitem);

            FinalizeShadowDossier(agendaitem);
        }

        private void FinalizeShadowDossier(AgendaItem agendaitem)
        {
            // Items without a shadow dossier are finalized without touching any dossier.
            if (agendaitem.DossierNodeId != 0)
            {
                var dossier = _dossierHandler.Read(agendaitem.DossierNodeId, true);
                // The dossier content is replaced by the item's final description, and its
                // existing title is kept.
                _dossierHandler.UpdateDossierTitleAndContent(dossier, dossier.Title, agendaitem.HtmlDescription, CurrentUserInfo, false, false, false);

                // Read again so that the update below works on the state just saved.
                dossier = _dossierHandler.Read(agendaitem.DossierNodeId, true);

                // Marks the dossier as sent now with type NotSendViaF2 and locks its documents
                // against further change.
                dossier.MailSendDate = DateTime.Now;
                dossier.DossierType = DossierTypes.NotSendViaF2;
                dossier.DocumentsLocked = true;

                _dossierHandler.Update(new F2DossierHandler.UpdateDossierArgs(dossier));
            }
        }
    }
}
