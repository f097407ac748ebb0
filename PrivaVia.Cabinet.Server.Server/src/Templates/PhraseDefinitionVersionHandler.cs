/*
 * Archives and reads snapshots of phrase definitions. SaveVersion copies a phrase's current fields
 * and document id into a new version row, then copies its group ids into version group rows;
 * PhraseDefinitionHandler calls it before raising the phrase's version number. Reads go through
 * the generic handler, whose hooks parse the comma list of group ids into GroupEnumIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    public class PhraseDefinitionVersionHandler : NotificationReceiver
    {
        #region Static Fields

        private static readonly ILog logger = LogManager.GetLogger(typeof(PhraseDefinitionVersionHandler));
        private static LocalizeFormatDelegate _;

        #endregion

        #region Useful properties

        private EsdhUserInfo currentUser { get; set; }
        private GenericHandler<PhraseDefinitionVersion> handler { get; set; }
        private PhraseDefinitionVersionGroupHandler groupHandler { get; set; }

        #endregion

        #region Constructors

        static PhraseDefinitionVersionHandler()
        {
            _ = FileLocalizer.Default.Localize;
        }

        public PhraseDefinitionVersionHandler()
        {
            // The user is resolved once, at construction, and is passed to every document lookup
            // made by this instance.
            currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            handler = new GenericHandler<PhraseDefinitionVersion>(this);
            groupHandler = new PhraseDefinitionVersionGroupHandler();
        }

        public override void AfterRead(object obj)
        {
            base.AfterRead(obj);

            var phrase = (PhraseDefinitionVersion) obj;

            // '3,7' becomes [3, 7]; a null string, meaning no group rows, leaves GroupEnumIds
            // null.
            phrase.GroupEnumIds = phrase.GroupEnumIdStrings?.Split(',').Select(s => int.Parse(s)).ToList();
        }

        public override void AfterReadList(object objects)
        {
            base.AfterReadList(objects);

            foreach (var phrase in (IEnumerable<PhraseDefinitionVersion>) objects)
            {
                phrase.GroupEnumIds = phrase.GroupEnumIdStrings?.Split(',').Select(s => int.Parse(s)).ToList();
            }
        }

        #endregion

        #region Public functions

        public List<PhraseDefinitionVersion> GetVersions(int phraseId)
        {
            // Newest first, ordered by the Version column descending.
            return handler.Read("PhraseId = @phraseId", new Dictionary<string, object>
            {
                ["phraseId"] = phraseId
            }, maxResults: 0, orderBy: "Version desc");
        }

        public PhraseDefinitionVersion GetVersion(int phraseVersionId)
        {
            return handler.GetNullable<int>(phraseVersionId, false);
        }

        public void DeleteVersion(PhraseDefinitionVersion version)
        {
            // Group rows go first, then the version row is deleted by id.
            groupHandler.DeleteGroupsForPhraseVersion(version.Id);

            handler.DeleteById<int>(version.Id, null, true);
        }

        public void SaveVersion(PhraseDefinition phrase, bool referToPreviousDocumentVersion = false)
        {
            Condition.Requires(phrase).IsNotNull();

            logger.Debug($"Saving version of phrase {phrase.Name}");

            // Fetched with -1 as the version argument; its Version is the base for the
            // previous-version lookup below, and a null result throws.
            var documentInDatabase = DocHandler.GetDocumentInfo(phrase.PhraseDocumentNodeId, -1, currentUser);

            if (documentInDatabase == null)
                throw new ApplicationException($"Unable to find phrase definition document for phrase {phrase.Name} (NodeId {phrase.PhraseDocumentNodeId}");

            long phraseDocumentId;
            if (referToPreviousDocumentVersion)
            {
                // If we are building a new version from a previous one, we want to refer back to the version before the 
                // one we are saving.
                var previousDocumentVersion = (short) (documentInDatabase.Version - 1);

                var phraseDocument =
                    DocHandler.GetDocumentInfo(phrase.PhraseDocumentNodeId, previousDocumentVersion, currentUser);

                if (phraseDocument == null)
                    throw new ApplicationException($"Unable to find previous version of phrase definition document (NodeId = {phrase.PhraseDocumentNodeId}, Version = {previousDocumentVersion})");

                phraseDocumentId = phraseDocument.DocumentId;
            }
            else {
                phraseDocumentId = documentInDatabase.DocumentId;
            }

            // Version, LastUpdated and LastUpdatedBy are copied as they stand, so this must run
            // before the caller increments or restamps the phrase.
            var phraseVersion = new PhraseDefinitionVersion()
            {
                PhraseId = phrase.Id,
                PhraseDocumentId = phraseDocumentId,
                Description = phrase.Description,
                Version = phrase.Version,
                LastUpdated = phrase.LastUpdated,
                LastUpdatedBy = phrase.LastUpdatedBy
            };

            phraseVersion.Id = (int)this.handler.Create(phraseVersion);
            // Needs the new version id; a phrase whose GroupEnumIds is null gets a version with no
            // group rows.
            phraseVersion.GroupEnumIds = this.groupHandler.SaveGroups(phraseVersion.Id, phrase.GroupEnumIds);
        }
        #endregion
    }
}
