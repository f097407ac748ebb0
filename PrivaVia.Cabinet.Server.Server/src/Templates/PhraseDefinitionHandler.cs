/*
 * Creates, reads, updates and deletes phrase definitions for the current user, with optimistic
 * concurrency on the LastUpdated timestamp. Each change first passes CheckLastUpdated, then
 * SetLastUpdated stamps database time and the user id before the row is written. Group ids go
 * through PhraseDefinitionGroupHandler after the phrase row has an id. SaveVersion archives the
 * current state through PhraseDefinitionVersionHandler before it raises the version number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using CuttingEdge.Conditions;
using log4net;
using DBHandler = PrivaVia.Database.DBHandler;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    class PhraseDefinitionHandler : NotificationReceiver
    {
        #region Static Fields

        private static readonly ILog logger = LogManager.GetLogger(typeof (PhraseDefinitionHandler));
        /// <summary>
        /// Assigned FileLocalizer.Default.Localize in the static constructor; every user-facing
        /// exception message here is formatted through it.
        /// </summary>
        private static LocalizeFormatDelegate _;

        #endregion

        #region Useful properties

        private EsdhUserInfo currentUser { get; set; }
        private GenericHandler<PhraseDefinition> handler { get; set; }
        private PhraseDefinitionGroupHandler groupHandler { get; set; }

        #endregion

        #region Constructors

        static PhraseDefinitionHandler()
        {
            _ = FileLocalizer.Default.Localize;
        }

        public PhraseDefinitionHandler()
        {
            // The user is resolved once, at construction, so an instance works on behalf of
            // whoever was current when it was created.
            currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // The generic handler receives this instance as its NotificationReceiver; the
            // AfterRead overrides below turn the derived GroupEnumIdStrings into GroupEnumIds.
            handler = new GenericHandler<PhraseDefinition>(this);
            groupHandler = new PhraseDefinitionGroupHandler();
        }

        #endregion

        #region Public functions

        public override void AfterRead(object obj)
        {
            base.AfterRead(obj);

            var phrase = (PhraseDefinition)obj;

            // '3,7' becomes [3, 7]; a null string, meaning no groups, leaves GroupEnumIds null.
            phrase.GroupEnumIds = phrase.GroupEnumIdStrings?.Split(',').Select(s => int.Parse(s)).ToList();
        }

        public override void AfterReadList(object objects)
        {
            base.AfterReadList(objects);

            foreach (var phrase in (IEnumerable<PhraseDefinition>)objects)
            {
                phrase.GroupEnumIds = phrase.GroupEnumIdStrings?.Split(',').Select(s => int.Parse(s)).ToList();
            }
        }

        public PhraseDefinition Get(int phraseId, bool useLock = false)
        {
            // Returns null when no row has this id; useLock is passed through to the generic
            // handler.
            var phraseDefinition = handler.GetNullable<int>(phraseId, useLock);
            return phraseDefinition;
        }

        public PhraseDefinition GetByName(string phraseName)
        {
            var where = "Name = @param1";
            var phrases = handler.Read(where, phraseName);

            // Names are expected to be unique: no match returns null, and more than one match
            // throws instead of choosing one.
            if (phrases.Count > 1)
                throw new ApplicationException("Found more than one PhraseDefinition with Name=" + phraseName);

            return phrases.FirstOrDefault();
        }

        public PhraseDefinition GetByDocumentNodeId(long documentNodeId)
        {
            // The column name comes from nameof, so renaming the property keeps this filter in
            // step with the mapping.
            var where = $"[{nameof(PhraseDefinition.PhraseDocumentNodeId)}] = @param1";
            var phrases = handler.Read(where, documentNodeId);

            if (phrases.Count > 1)
                throw new ApplicationException($"Found more than one PhraseDefinition with {nameof(PhraseDefinition.PhraseDocumentNodeId)} = {documentNodeId}");

            return phrases.FirstOrDefault();
        }

        public List<PhraseDefinition> GetDefinitions()
        {
            return handler.ReadAll(nameof(PhraseDefinition.Name));
        }

        public PhraseDefinition Create(string name, string description, int[] groupEnumIds, long phraseDocumentNodeId)
        {
            // Rejects blank names and node ids of zero or less before anything is logged or
            // written.
            Condition.Requires(name).IsNotNullOrWhiteSpace();
            Condition.Requires(phraseDocumentNodeId).IsGreaterThan(0L);

            logger.Debug($"Creating phrase definition '{name}'");

            var phrase = new PhraseDefinition()
            {
                Name = name.Truncate(255),
                PhraseDocumentNodeId = phraseDocumentNodeId,
                Description = description,
                Version = 1
            };

            SetLastUpdated(phrase);
            
            // Groups are saved only after this, because their rows need the new phrase id.
            phrase.Id = (int)handler.Create(phrase);
            phrase.GroupEnumIds = groupHandler.SaveGroups(phrase.Id, groupEnumIds);

            return phrase;
        }

        public void SaveVersion(PhraseDefinition phrase, DateTime previousLastUpdate, bool referToPreviousDocumentVersion = false)
        {
            Condition.Requires(phrase).IsNotNull();

            logger.Debug("Saving version of phrase " + phrase.Name);

            // Fails before anything is archived if the caller's timestamp is older than the stored
            // one.
            CheckLastUpdated(phrase, previousLastUpdate);

            var versionHandler = new PhraseDefinitionVersionHandler();

            // The archived row copies Version, LastUpdated and LastUpdatedBy before they change
            // below: a phrase at version 3 yields an archive row with version 3 and then becomes
            // version 4.
            versionHandler.SaveVersion(phrase, referToPreviousDocumentVersion);

            phrase.Version++;

            SetLastUpdated(phrase);

            handler.Update(phrase);
        }

        public void UpdateMetadata(int phraseId, string description, int[] groupEnumIds, DateTime previousVersionLastUpdated)
        {
            logger.Debug($"Updating metadata for phrase with id {phraseId}");

            // Read with the lock flag set, then checked against the caller's timestamp; a missing
            // phrase throws a ValidationException.
            var phrase = handler.Get<int>(phraseId, true);

            if (phrase == null)
                throw new ValidationException(_("Unable to find phrase (Id={0})", phraseId));

            CheckLastUpdated(phrase, previousVersionLastUpdated);

            // Metadata edits stamp a new time and user but leave Version unchanged.
            SetLastUpdated(phrase);
            
            phrase.Description = description;
            // Group rows are replaced immediately, before the phrase row itself is updated.
            phrase.GroupEnumIds = groupHandler.SaveGroups(phrase.Id, groupEnumIds);

            handler.Update(phrase);
        }

        /// <summary>
        /// Only refreshes the timestamp and editor after the concurrency check; no other field is
        /// changed by this method.
        /// </summary>
        public void SetLastUpdated(PhraseDefinition phrase, DateTime previousLastUpdated)
        {
            CheckLastUpdated(phrase, previousLastUpdated);

            SetLastUpdated(phrase);

            handler.Update(phrase);
        }

        public void DeletePhrase(int phraseId, DateTime previousLastUpdate)
        {
            logger.Info($"Deleting phrase with id {phraseId}");

            // Read with the lock flag set; a missing phrase throws rather than being ignored.
            var phrase = handler.Get<int>(phraseId, true);
            
            if (phrase == null)
                throw new ValidationException(_("Unable to find phrase (Id={0})", phraseId));

            CheckLastUpdated(phrase, previousLastUpdate);

            // Group rows and the document are removed before the phrase row itself.
            groupHandler.DeleteGroupsForPhrase(phraseId);

            DocHandler.DeleteDocument(phrase.PhraseDocumentNodeId, currentUser);
            
            handler.Delete(phrase);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Both times lose their milliseconds before comparing: stored 10:00:05.700 and caller
        /// 10:00:05.200 both become 10:00:05 and pass, while a caller time of 10:00:04 throws.
        /// </summary>
        public void CheckLastUpdated(PhraseDefinition phrase, DateTime previousLastUpdated)
        {
            previousLastUpdated = previousLastUpdated.TruncateMilliseconds();

            var lastUpdated = phrase.LastUpdated.TruncateMilliseconds();

            if (previousLastUpdated < lastUpdated)
            {
                // The message names the other editor only when the user-name lookup found one.
                if (string.IsNullOrWhiteSpace(phrase.LastUpdatedByUserName))
                {
                    throw new NonCriticalServerException(
                        _("This phrase has been changed. Your changes cannot be saved - please reload the phrase definitions and try again."));
                }

                throw new NonCriticalServerException(
                    _("This phrase has been changed by {0}. Your changes cannot be saved - please reload the phrase definitions and try again.",
                        phrase.LastUpdatedByUserName));
            }
        }

        private void SetLastUpdated(PhraseDefinition phrase)
        {
            // Uses the database clock rather than the server clock, truncated to whole seconds
            // like the comparison in CheckLastUpdated, so a value sent back by a client passes
            // that check.
            phrase.LastUpdated = new DBHandler().GetDatabaseTime().TruncateMilliseconds();
            phrase.LastUpdatedBy = UserHandler.GetUserId(currentUser);
        }

        #endregion
    }
}
