/*
 * Holds an in-memory, process-wide cache of remote feature sets, keyed by F2 REST base URL.
 * RegisterFeatureSet replaces the whole entry for a URL, and the entry records its creation time.
 * Dictionary access happens under a lock on the dictionary. Entries are returned outside the lock
 * because their setters are private and are assigned only in the constructor. GetFeatureSet drops
 * entries older than a day unless the caller accepts stale data.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public class FeatureSetEntry
    {
        public string AuthorityName { get; private set; }
        public string F2RestBaseUrl { get; private set; }
        public int FeatureSetVersion { get; private set; }
        public bool AcceptsRequisitions { get; private set; }
        public FeatureSetEntry(string authorityName, string f2RestBaseUrl, int version, bool acceptsRequisitions)
        {
            // Set at construction, so registering a URL again resets its freshness.
            this.LastUpdated = DateTime.Now;
            this.AuthorityName = authorityName;
            this.F2RestBaseUrl = f2RestBaseUrl;
            this.FeatureSetVersion = version;
            this.AcceptsRequisitions = acceptsRequisitions;
        }

        private DateTime LastUpdated { get; set; }
        /// <summary>
        /// An entry is fresh for 24 hours after registration; one registered 25 hours ago reports
        /// false.
        /// </summary>
        public bool DataIsFresh { get { return LastUpdated > DateTime.Now.AddDays(-1); } }
    }

    public class FeatureSetManager
    {
        /// <summary>
        /// Public static field that the requisitions service reads through.
        /// </summary>
        public static FeatureSetManager Instance = new FeatureSetManager();

        private Dictionary<string, FeatureSetEntry> Entries { get; set; }

        public FeatureSetManager()
        {
            this.Entries = new Dictionary<string, FeatureSetEntry>();
        }

        public void RegisterFeatureSet(string authorityName, string f2RestBaseUrl, int version, bool acceptsRequisitions)
        {
            FeatureSetEntry entry = new FeatureSetEntry(authorityName, f2RestBaseUrl, version, acceptsRequisitions);
            // The last registration for a URL wins.
            lock (this.Entries) { Entries[f2RestBaseUrl] = entry; }
        }

        public bool HasFeatureSet(string f2RestBaseUrl)
        {
            lock (this.Entries) { return this.Entries.ContainsKey(f2RestBaseUrl); }
        }

        /// <summary>
        /// Returns null when no entry exists, or when the entry is stale and stale data is not
        /// accepted.
        /// </summary>
        public FeatureSetEntry GetFeatureSet(string f2RestBaseUrl, bool acceptStaleFeatureSet)
        {
            FeatureSetEntry entry;
            bool found;
            lock (this.Entries) { found = Entries.TryGetValue(f2RestBaseUrl, out entry); }
            if(found == false)
            {
                return null;
            }

            if(entry.DataIsFresh || acceptStaleFeatureSet)
            {
                return entry;
            }

            return null;
        }


    }
}
