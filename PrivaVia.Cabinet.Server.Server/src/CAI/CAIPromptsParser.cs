/*
 * Keeps standard AI prompts in step with encrypted .prompt files in the configured folder and its
 * subfolders. With the assistant license and a usable folder, Start sets up a FileSystemWatcher
 * and then parses every existing file. Watcher events and that first pass all run through
 * ExecuteInTransactionWithLock, one at a time on a single lock. Parse decrypts and deserializes a
 * file and merges its prompts into a per-context cache keyed by external id. It hands the merged
 * set to CAIPromptService.UpdateStandardPrompts and updates its dictionaries only after that
 * succeeds. GetPrompt reads the cache under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CAI.Models;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public class CAIPromptsParser : ICAIPromptsParser
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CAIPromptsParser));
        /// <summary>
        /// Guards the three dictionaries. Watcher events arrive on other threads, so GetPrompt and
        /// every change take this lock.
        /// </summary>
        private readonly object locker = new object();

        // Keep track of all imported file paths and MD5 hashes to avoid parsing files without changes
        private Dictionary<string, string> ParsedFiles { get; } = new Dictionary<string, string>();

        // Keep track of the AIParsedPrompts for each file
        private Dictionary<string, CAIParsedPrompts> ParsedPrompts { get; } = new Dictionary<string, CAIParsedPrompts>();

        // Cache for each context and externalId, used to avoid parsing and importing prompts multiple times
        private Dictionary<AIContextType, Dictionary<string, CAIParsedPrompt>> PromptCache { get; } = new Dictionary<AIContextType, Dictionary<string, CAIParsedPrompt>>();

        private static ICAIAuthenticationService CAIAuthenticationService => ObjectContainer.PrivaViaInstance.Resolve<ICAIAuthenticationService>();

        /// <summary>
        /// Recomputed from the app settings on every read.
        /// </summary>
        private static string PromptsFolderPath => FileUtils.MapPathToBaseDir(CAIAppSettings.CAIPromptsFolder, null);

        private FileSystemWatcher Watcher { get; set; }

        public void Start()
        {
            // Don't watch for prompts if we have no assitant license
            if (!CAIAuthenticationService.HasAssistantLicense)
            {
                return;
            }

            Logger.Info("CAIPromptsParser started watching at " + PromptsFolderPath);

            if (!EnsurePromptsFolder())
            {
                return;
            }

            // Created and Changed both go to Watcher_Changed. Repeated events for a file whose
            // content is unchanged stop at the MD5 check in Parse.
            Watcher = new FileSystemWatcher
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName,
                Filter = "*.prompt",
                Path = PromptsFolderPath,
                EnableRaisingEvents = true,
                IncludeSubdirectories = true,
            };

            Watcher.Created += Watcher_Changed;
            Watcher.Changed += Watcher_Changed;
            Watcher.Deleted += Watcher_Deleted;
            Watcher.Renamed += Watcher_Renamed;

            // The first pass runs after the watcher is live, so events for files changed during it
            // wait on the lock.
            ParseAll();
        }

        public void Stop()
        {
            if (Watcher == null) return;

            Watcher.Changed -= Watcher_Changed;
            Watcher.Dispose();
        }

        /// <summary>
        /// Returns null, with a warning, when the context or the external id is not cached.
        /// </summary>
        public string GetPrompt(AIContextType contextType, string externalId)
        {
            lock (locker)
            {
                if (PromptCache.TryGetValue(contextType, out var cachedPromptsForContext) && cachedPromptsForContext.TryGetValue(externalId, out var prompt))
                {
                    return prompt.Prompt;
                }

                Logger.Warn($"No prompt found for combination of type '{contextType}' and externalId '{externalId}'");
                return null;
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Watcher events import with notify set to true, so UpdateStandardPrompts raises the
            // domain event. ParseAll passes false.
            ExecuteInTransactionWithLock(() => Parse(e.FullPath, true));
        }

        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            ExecuteInTransactionWithLock(() => Delete(e.FullPath));
        }

        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            // A rename is handled as a delete of the old path followed by a parse of the new one,
            // both inside one transaction.
            ExecuteInTransactionWithLock(() =>
            {
                Delete(e.OldFullPath);
                Parse(e.FullPath, true);
            });
        }

        private void ParseAll()
        {
            // All files are parsed inside a single transaction and lock.
            var promptFiles = Directory.GetFiles(PromptsFolderPath, "*.prompt", SearchOption.AllDirectories);

            ExecuteInTransactionWithLock(() =>
            {
                foreach (var f in promptFiles)
                {
                    Parse(f, false);
                }
            });
        }

        private void Parse(string filePath, bool notify)
        {
            string md5;
            try
            {
                if (IsSameFile(filePath, out md5)) return;
            }
            catch (Exception ex)
            {
                // A file still held open by its writer is skipped; the writer's later change event parses it.
                Logger.Warn("Could not read prompt file at '" + filePath + "'", ex);
                return;
            }
            var parsedModel = ParseFile(filePath);
            if (parsedModel == null) return;

            // The new cache is built on the side and replaces PromptCache only after the database
            // write, so a failed import leaves the old cache for this context in place.
            var newCache = new Dictionary<string, CAIParsedPrompt>();
            var targetContext = parsedModel.ContextType;

            // Get previously cached prompts for the context type
            if (PromptCache.TryGetValue(targetContext, out var prompts))
            {
                // Starts from the context's current prompts, which include those from other files
                // of the same context.
                AddPromptsToCache(prompts.Values.ToList(), newCache);
            }

            // Get previously parsed prompts for the file and subtract them to avoid overwriting duplicates from other files
            if (ParsedPrompts.TryGetValue(filePath, out var previousPrompts))
            {
                if (previousPrompts.ContextType == targetContext)
                {
                    RemovePromptsFromCache(previousPrompts.Prompts, newCache);
                }
                else
                {
                    // When the file moved to another context, its old prompts are removed straight
                    // from the old context's cache.
                    RemovePromptsFromCache(previousPrompts.Prompts, PromptCache[previousPrompts.ContextType]);
                }
            }

            // AddPromptsToCache keeps the first entry for each external id. If file X already
            // supplied prompt P and file Y also lists P, Y's copy is skipped with a warning.
            AddPromptsToCache(parsedModel.Prompts, newCache);

            // The whole merged set for the context is passed, because UpdateStandardPrompts
            // deletes stored standard prompts that are missing from its list.
            if (!TryAddPromptsToDatabase(newCache, targetContext, notify, filePath)) return;

            // The hash is stored only on success, so a later event for the same file parses it
            // again even if the content is unchanged.
            ParsedFiles[filePath] = md5;
            ParsedPrompts[filePath] = parsedModel;
            PromptCache[targetContext] = newCache;
        }

        private void Delete(string filePath)
        {
            // A file that was never imported successfully is ignored.
            if (!ParsedPrompts.TryGetValue(filePath, out var parsedPrompts)) return;

            try
            {
                new CAIPromptService().DeleteStandardPrompts(parsedPrompts.Prompts);
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not delete standard prompts at '" + filePath + "'", ex);
                // If the database delete fails, the in-memory state for the file is left
                // unchanged.
                return;
            }

            ParsedFiles.Remove(filePath);
            ParsedPrompts.Remove(filePath);
            RemovePromptsFromCache(parsedPrompts.Prompts, PromptCache[parsedPrompts.ContextType]);
        }

        private static CAIParsedPrompts ParseFile(string filePath)
        {
            try
            {
                // Any decryption or JSON failure is logged and returns null, which Parse treats as
                // nothing to import.
                var content = new CAIDecryptionHandler(filePath).Decrypt();
                return JsonConvert.DeserializeObject<CAIParsedPrompts>(content);
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not parse prompt file at '" + filePath + "'", ex);
                return null;
            }
        }

        private bool IsSameFile(string filePath, out string md5)
        {
            // The file is hashed on every call, so it must be readable. A failure here is caught
            // in Parse.
            md5 = MD5.CalculateFileHash(filePath);
            Logger.Info($"Watcher requested to parse prompt file '{filePath}' with md5 '{md5}'");

            // True only when this path was imported before with the same hash.
            return ParsedFiles.TryGetValue(filePath, out var current) && current.Equals(md5);
        }

        /// <summary>
        /// Returns false only when checking or creating the folder throws, and Start then sets up
        /// no watcher.
        /// </summary>
        private static bool EnsurePromptsFolder()
        {
            try
            {
                if (Directory.Exists(PromptsFolderPath)) return true;
                Directory.CreateDirectory(PromptsFolderPath);
            }
            catch (Exception ex)
            {
                Logger.Warn("The prompts folder does not exist or cannot be created at '" + PromptsFolderPath + "'", ex);
                return false;
            }

            return true;
        }

        private static void AddPromptsToCache(List<CAIParsedPrompt> prompts, Dictionary<string, CAIParsedPrompt> cache)
        {
            foreach (var p in prompts)
            {
                if (cache.ContainsKey(p.ExternalId))
                {
                    Logger.Warn("Skipped import of prompt with external id '" + p.ExternalId + "' due to it already being imported from another file");
                    continue;
                }

                cache.Add(p.ExternalId, p);
            }
        }

        private static bool TryAddPromptsToDatabase(Dictionary<string, CAIParsedPrompt> newCache, AIContextType targetContext, bool notify, string filePath)
        {
            try
            {
                // If database contains any standard prompts, ignore imports to devel system on restart of CabinetService
                var ignoreUpdateOnDevelSystem = !notify && new CAIPromptHandler().GetAllStandard(targetContext).Any();

                if (ignoreUpdateOnDevelSystem)
                {
                    Logger.Info($"Ignoring update to standard prompts for {targetContext} in devel system on startup of CabinetService to avoid overwriting existing prompts");
                    // Returning true lets Parse record the file and cache as imported even though
                    // the database was not written.
                    return true;
                }

                new CAIPromptService().UpdateStandardPrompts(targetContext, newCache.Values.ToList(), notify);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Could not import standard prompts for context '{targetContext}' at '{filePath}'", ex);
                return false;
            }
        }

        private static void RemovePromptsFromCache(List<CAIParsedPrompt> prompts, Dictionary<string, CAIParsedPrompt> cache)
        {
            foreach (var p in prompts)
            {
                cache.Remove(p.ExternalId);
            }
        }

        /// <summary>
        /// The lock is held for the whole transaction, and the action runs inside a
        /// CurrentUserImpersonator for the system user.
        /// </summary>
        private void ExecuteInTransactionWithLock(Action action)
        {
            lock (locker)
            {
                new DBHandler().ExecuteInTransaction(() =>
                {
                    var employee = EmployeeHandler.GetSystemUser();
                    using (new CurrentUserImpersonator(employee))
                    {
                        action();
                    }
                });
            }
        }
    }
}
