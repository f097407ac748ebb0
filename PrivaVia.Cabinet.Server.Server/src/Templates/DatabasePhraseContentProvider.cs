/*
 * Serves phrase document bytes by name from a cache whose lock is static, so every instance shares
 * it. A load pulls every phrase definition from the phrase administration service and keys it by
 * name, ignoring case. The document content of each phrase is fetched only when that phrase is
 * first requested. BeforeReplacingPhrases compares a row count and latest update time from the
 * database with the snapshot taken at the last load. If they differ, it flags the cache, so the
 * next GetPhraseDefinitionContent rebuilds it. The flag starts true, so the first read on an
 * instance always loads.
 */
using System;
using System.Collections.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.Database;
using PrivaVia.OpenXml.Merge;
using System.Linq;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    public class DatabasePhraseContentProvider : IPhraseContentProvider
    {
        static ILog logger = LogManager.GetLogger(typeof(DatabasePhraseContentProvider));

        /// <summary>
        /// Snapshot of the table's row count and latest LastUpdated. As a struct, its Equals
        /// compares both fields by value, which the change check relies on.
        /// </summary>
        private struct PhraseDefinitionsInfo
        {
            public int Count { get; }
            public DateTime? MaxLastModified { get; }

            public PhraseDefinitionsInfo(int count, DateTime? maxLastModified)
            {
                this.Count = count; this.MaxLastModified = maxLastModified;
            }
        }

        class PhraseInfo
        {
            public PhraseDefinitionDTO Definition { get;  }
            /// <summary>
            /// Null until the phrase is first requested, then holds the fetched document bytes
            /// until the next reload.
            /// </summary>
            public byte[] Content { get; set; }

            public PhraseInfo(PhraseDefinitionDTO definition, byte[] content)
            {
                Definition = definition; Content = content;
            }
        }

        public static DatabasePhraseContentProvider Instance => contentProvider.Value;
        static Lazy<DatabasePhraseContentProvider> contentProvider = new Lazy<DatabasePhraseContentProvider>(() => new DatabasePhraseContentProvider());
        static readonly object phraseLock = new object();

        /// <summary>
        /// COUNT(*) is never -1, so this starting value differs from any real snapshot.
        /// </summary>
        PhraseDefinitionsInfo phraseDefinitionsInfo = new PhraseDefinitionsInfo(-1, null);

        private bool clearCacheBeforeNextRead = true;
        /// <summary>
        /// Keys ignore case, so "Header" and "HEADER" share one entry. When definitions clash this
        /// way, the later one overwrites the earlier.
        /// </summary>
        private readonly Dictionary<string, PhraseInfo> phraseInformation = new Dictionary<string, PhraseInfo>(StringComparer.InvariantCultureIgnoreCase);

        private void LoadPhrases()
        {
            logger.Debug("Loading info on all phrases");
            PhraseAdministrationService phraseAdministrationService = new PhraseAdministrationService();
            PhraseDefinitionListDTO definitions = phraseAdministrationService.GetPhraseDefinitions();
            // Records the snapshot that later PhraseDefinitionsHaveChanged calls compare against.
            phraseDefinitionsInfo = GetPhraseDefinitionsInfo();
            // Clearing also drops all cached content, so each phrase is fetched again on demand
            // after a reload.
            phraseInformation.Clear();
            foreach (var d in definitions.Elements)
            {
                phraseInformation[d.Name] = new PhraseInfo(d, null);
            }
            logger.Debug("Phrase info loaded");
        }

        public byte[] GetPhraseDefinitionContent(String phraseName)
        {
            lock (phraseLock)
            {
                // The reload runs inside the lock, so a concurrent reader waits instead of reading
                // a dictionary that is half rebuilt.
                if (clearCacheBeforeNextRead)
                {
                    LoadPhrases();
                    clearCacheBeforeNextRead = false;
                }

                if (phraseInformation.TryGetValue(phraseName, out PhraseInfo ph))
                {
                    // Content is fetched at most once per phrase per load, then reused.
                    if (ph.Content == null)
                        ph.Content = DocHandler.GetDocumentContent(ph.Definition.PhraseDocumentId, new DBHandler());
                    return ph.Content;
                }
                // An unknown phrase name yields null rather than an exception.
                return null;
            }
        }

        // Check if information has changed and try to cache as much information as possible
        public void BeforeReplacingPhrases()
        {
            // The database query runs outside the lock. Only setting the flag takes the lock, so
            // readers are not held up by the query.
            if (PhraseDefinitionsHaveChanged())
            {
                lock (phraseLock)
                {
                    clearCacheBeforeNextRead = true;
                }
            }
        }

        public void AfterReplacingPhrases()
        {
            //not in use
        }

        private bool PhraseDefinitionsHaveChanged()
        {
            // Example: a stored snapshot of (5, T) against a current (6, T) after an insert counts
            // as a change. A delete that leaves the maximum at T still changes the count.
            return !phraseDefinitionsInfo.Equals(GetPhraseDefinitionsInfo());
        }
        private PhraseDefinitionsInfo GetPhraseDefinitionsInfo()
        {
            // The approach is to simply check if the database info has changed since we last loaded it
            // That way this function can be thread ignorant
            // And the other functions have a chance to lock quickly when there's no change
            string query = @"SELECT COUNT(*) Count, MAX(LastUpdated) MaxLastUpdated FROM PhraseDefinition";
            // An empty table gives a null MAX, which becomes a null DateTime?. First() takes the
            // single aggregate row.
            return new DBHandler().Command(query).Read(row => new PhraseDefinitionsInfo((int)row["Count"], row["MaxLastUpdated"] != DBNull.Value ? (DateTime?)row["MaxLastUpdated"] : null)).First();
        }
    }
}
