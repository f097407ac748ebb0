using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using PrivaVia.Log;
using PrivaVia.OfficeOnline.Wopi.Models;
using PrivaVia.OfficeOnline.Wopi.Utility;
using PrivaVia.Utility.StringExtensions;
using Wopi.Application.Repositories;

namespace PrivaVia.OfficeOnline.Wopi.Repositories
{
    /// <summary>
    /// Fetches and caches the discovery document; a refresh only replaces the cached document once
    /// the new one has fully deserialized, so readers never see a partial one.
    /// </summary>
    public class DiscoveryRepository
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DiscoveryRepository));
        private readonly Func<string> wopiDiscoveryUrlProvider;

        /// <summary>
        /// When true, the extension lookup built by LookupExtension survives discovery refreshes;
        /// when false, each refresh clears it so the next lookup rebuilds it.
        /// </summary>
        private bool ExtensionDictIsCached { get; }
        private WopiDiscovery WopiDiscoveryDocument = null;
        private Dictionary<string, DiscoveryUrls> extensionDict = null;

        /// <summary>
        /// 0 = if it is not updating proof keys
        /// 1 = if there is an ongoing update
        /// </summary>
        private int updatingDiscovery = 0;

        private readonly object firstLoadLock = new object();

        /// <summary>
        /// The URL is read through the provider on every refresh, so a changed setting takes effect
        /// on the next update without recreating the repository.
        /// </summary>
        public DiscoveryRepository(Func<string> wopiDiscoveryUrlProvider, bool extensionDictIsCached = false)
        {
            this.wopiDiscoveryUrlProvider = wopiDiscoveryUrlProvider;
            ExtensionDictIsCached = extensionDictIsCached;
        }

        /// <summary>
        /// Returns the proof-keys from the WopiDiscoveryDocument. If the document is null, it is loaded first.
        /// </summary>
        /// <returns></returns>
        public ProofKeysModel GetProofKeys()
        {
            //Load from web only the first time
            if (WopiDiscoveryDocument == null)
            {
                // Waits for any update already in progress before loading, so a concurrent first
                // load does not leave the document null here.
                EnsureDiscoveryDocument();
            }
            // A document that deserialized as null (root element of another type) also fails here,
            // because the "as" cast yields null instead of throwing.
            var proofKeyModel = WopiDiscoveryDocument.proofkey;
            return new ProofKeysModel()
            {
                Key = new KeyInfo(proofKeyModel.value, proofKeyModel.modulus, proofKeyModel.exponent),
                OldKey = new KeyInfo(proofKeyModel.oldvalue, proofKeyModel.oldmodulus, proofKeyModel.oldexponent)
            };
        }

        /// <summary>
        /// Deserialize the xml document given by discoveryXmlFilePath from a file.
        /// </summary>
        /// <param name="discoveryXmlFilePath"></param>
        /// <returns></returns>
        private WopiDiscovery LoadFromFile(string discoveryXmlFilePath)
        {
            // FileMode.Open throws if the file does not exist; nothing is created.
            using (var fs = new FileStream(discoveryXmlFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                return DeserializeHelper(fs);
            }
        }

        /// <summary>
        /// Deserialize the xml document from the given discovery api in dbAppSetting "WopiDiscoveryUrl"
        /// </summary>
        /// <returns></returns>
        private WopiDiscovery LoadFromRest()
        {
            var wopiDiscoveryUrl = wopiDiscoveryUrlProvider();
            // Fails early on a null or empty setting, before any network call is made.
            if (wopiDiscoveryUrl.IsNullOrEmpty())
                throw new Exception(
                    "Missing dbappsetting for WopiDiscoveryUrl. It should point the the discovery document on the Wopi Client (Office Online)");

            WebRequest discoveryRequest = WebRequest.Create(wopiDiscoveryUrl);
            // Non-success status codes make GetResponse throw a WebException, which
            // UpdateWopiDiscoveryDocument logs and rethrows.
            var response = (HttpWebResponse) discoveryRequest.GetResponse();
            using (var responseStream = response.GetResponseStream())
            {
                return DeserializeHelper(responseStream);
            }
        }

        /// <summary>
        /// Handles deserialization of Wopi Discovery Document
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private WopiDiscovery DeserializeHelper(Stream stream)
        {
            logger.Info($"Fetched discovery document");
            var serializer = new XmlSerializer(typeof(WopiDiscovery));
            // "as" turns a wrong root type into null rather than an exception; callers dereference
            // the result without checking.
            return serializer.Deserialize(stream) as WopiDiscovery;
        }

        /// <summary>
        /// Only one thread loads at a time. Concurrent callers return at once without waiting, and
        /// they keep whatever document is cached, even none.
        /// </summary>
        public void UpdateWopiDiscoveryDocument()
        {
            //Check if it already is updating
            if (Interlocked.CompareExchange(ref updatingDiscovery, 1, 0) == 0)
            {
                logger.Info($"Discovery xml out of date. Updating...");
                try
                {
                    var discoveryDocument = LoadFromRest();
                    // The new document replaces the old one only after a successful load; on
                    // failure the previous document stays in use.
                    Interlocked.Exchange(ref WopiDiscoveryDocument, discoveryDocument);
                    //If extensionDictionary is not locked, reset it
                    if (!ExtensionDictIsCached)
                        extensionDict = null;
                    // The flag must go back to 0 on both paths, or every later update would be
                    // skipped for good.
                    Interlocked.Exchange(ref updatingDiscovery, 0);
                }
                catch (Exception e)
                {
                    logger.Error($"Updating Proof keys failed: ", e);
                    Interlocked.Exchange(ref updatingDiscovery, 0);
                    // Rethrown after the flag is reset, so a failed load can be retried on the
                    // next call.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns DiscoveryUrls instance for the given file extension.
        /// </summary>
        /// <param name="extension">with no leading dots, like txt or pdf</param>
        /// <returns></returns>
        public DiscoveryUrls LookupExtension(string extension)
        {
            //Refresh cached dictionary
            if (extensionDict == null)
                extensionDict = GetDiscoveryUrls();
            // The key lookup is case-sensitive, so "DOCX" and "docx" are distinct; an unknown
            // extension gives null rather than throwing.
            DiscoveryUrls urls;
            if (extensionDict.TryGetValue(extension, out urls))
                return urls;
            return null;
        }

        /// <summary>
        /// Returns all file extensions that can be edited using the Wopi Client
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> EditExtensions() =>
            GetDiscoveryUrls().Where(keyValuePair => !keyValuePair.Value.EditUrl.IsNullOrWhiteSpace()).Select(
                keyValuePair => keyValuePair.Key);

        /// <summary>
        /// Returns the extensions that have an embedview action. Like EditExtensions, it rebuilds
        /// the whole map on each call instead of using the cached one.
        /// </summary>
        public IEnumerable<string> PreviewExtensions() =>
            GetDiscoveryUrls().Where(keyValuePair => !keyValuePair.Value.EmbedViewUrl.IsNullOrWhiteSpace()).Select(
                keyValuePair => keyValuePair.Key);

        private void EnsureDiscoveryDocument()
        {
            lock (firstLoadLock)
            {
                var spinner = new SpinWait();
                while (WopiDiscoveryDocument == null && Volatile.Read(ref updatingDiscovery) == 1)
                    spinner.SpinOnce();
                if (WopiDiscoveryDocument == null)
                    UpdateWopiDiscoveryDocument();
            }
        }

        private Dictionary<string, DiscoveryUrls> GetDiscoveryUrls()
        {
            if (WopiDiscoveryDocument == null)
                EnsureDiscoveryDocument();
            var dict = new Dictionary<string, DiscoveryUrls>();

            // When several apps list the same extension, the later app overwrites the earlier
            // entry, so the last one wins.
            foreach (var netzoneApp in WopiDiscoveryDocument.netzone.app)
            {
                // Actions without an ext attribute are dropped. The rest are grouped so one
                // extension gathers its edit, view and embedview actions.
                var extensionActions =
                    netzoneApp.action.GroupBy(a => a.ext).Where(g => g.Key != null)
                        .ToDictionary(g => g.Key, g => g.ToList());
                foreach (var extension in extensionActions.Keys)
                {
                    var actions = extensionActions[extension];
                    // An action name that is missing leaves its URL null; when a name repeats, the
                    // first matching action is used.
                    dict[extension] = new DiscoveryUrls()
                    {
                        FaviconUrl = netzoneApp.favIconUrl,
                        EditUrl = actions.FirstOrDefault(a => a.name == "edit")?.urlsrc,
                        ViewUrl = actions.FirstOrDefault(a => a.name == "view")?.urlsrc,
                        EmbedViewUrl =
                            actions.FirstOrDefault(a => a.name == "embedview")?.urlsrc,
                    };
                }
            }

            return dict;
        }
    }
}
