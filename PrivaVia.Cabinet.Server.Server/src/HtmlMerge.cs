/*
 * Renders StringTemplate group files (.stg) from a template directory into strings, filling one
 * named attribute with a caller-supplied Hashtable. Loaded groups are cached per directory and per
 * group name, and a FileSystemWatcher on each directory clears that directory's cache on any
 * change, so the next request reloads the group from disk. Every lookup and render takes a lock on
 * the shared group object. When a merge-field dump path is configured, Merge also writes the merge
 * data to a file whose name is built from that path, the group and the template.
 */
using System;
using CuttingEdge.Conditions;
using PrivaVia.Utility;
using System.Collections;
using Antlr4.StringTemplate;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class HtmlMerge
    {
        /// <summary>
        /// One entry per template directory: its loaded groups keyed by group name, plus the
        /// watcher that empties them.
        /// </summary>
        private class TemplateDirCache
        {
            public ConcurrentDictionary<string, TemplateGroupFile> GroupCache;
            public FileSystemWatcher Watcher;
        }

        /// <summary>
        /// Keyed by the directory's full path, which is also the path given to that directory's
        /// watcher, so the event handlers can find their entry.
        /// </summary>
        private static ConcurrentDictionary<string, TemplateDirCache> templateDirsCache = new ConcurrentDictionary<string, TemplateDirCache>();

        private static TemplateGroup GetTemplateGroup(string groupName, string templateDirectory)
        {
            TemplateGroupFile group;

            // Rejects any group name with a ".." path segment: "a/../b" throws, while "a..b" is
            // accepted.
            if (groupName.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Contains("..")) throw new ArgumentException("groupName");

            templateDirectory = FileUtils.MapPathToBaseDir(templateDirectory);
            
            var templateDirInfo = new DirectoryInfo(templateDirectory);

            string filename = Path.Combine(templateDirInfo.FullName, groupName + ".stg");

            // The watcher is created only the first time a directory is seen, and later calls
            // reuse the stored entry.
            var dirInfo = templateDirsCache.GetOrAdd(templateDirInfo.FullName, (dirPath) =>
            {
                FileSystemWatcher fsWatcher;
                try
                {
                    fsWatcher = new FileSystemWatcher(dirPath);
                }
                catch (ArgumentException ae)    // e.g. illegal path chars
                {
                    // FileSystemWatcher also throws ArgumentException when the directory does not
                    // exist, so a missing directory is reported the same way, naming the .stg file
                    // that was wanted.
                    throw new FileNotFoundException("The path to the template directory seems to be wrong", filename, ae);
                }
                fsWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                fsWatcher.Changed += new FileSystemEventHandler(TemplateDirChange);
                fsWatcher.Deleted += new FileSystemEventHandler(TemplateDirChange);
                fsWatcher.Created += new FileSystemEventHandler(TemplateDirChange);
                fsWatcher.Renamed += new RenamedEventHandler(TemplateDirChangeRename);
                // Subdirectories are watched because a group name may contain separators and point
                // to a file below the template directory.
                fsWatcher.IncludeSubdirectories = true;
                fsWatcher.EnableRaisingEvents = true;

                return new TemplateDirCache
                {
                    Watcher = fsWatcher,
                    GroupCache = new ConcurrentDictionary<string, TemplateGroupFile>()
                };
            });

            // A group is parsed only on first request or after its directory cache was cleared.
            // Callers that already hold the old group keep using it.
            return dirInfo.GroupCache.GetOrAdd(groupName, (_) =>
            {
                // The '$' delimiters mean placeholders in the .stg files are written as $name$.
                group = new TemplateGroupFile(filename, System.Text.Encoding.UTF8, '$', '$');

                group.RegisterRenderer(typeof(DateTime), new StringTemplateDateRenderer());

                var intRenderer = new StringTemplateIntRenderer();

                // One renderer instance is registered for each of the eight integer types and
                // their nullable forms.
                foreach (var type in new[] { typeof(sbyte), typeof(Int16), typeof(Int32), typeof(Int64), typeof(byte), typeof(UInt16), typeof(UInt32), typeof(UInt64),
                                             typeof(sbyte?), typeof(Int16?), typeof(Int32?), typeof(Int64?), typeof(byte?), typeof(UInt16?), typeof(UInt32?), typeof(UInt64?)})
                {
                    group.RegisterRenderer(type, intRenderer);
                }

                group.RegisterRenderer(typeof(String), new StringRenderer());

                return group;
            });
        }

        /// <summary>
        /// Any rename under the watched tree drops every cached group of that directory, not just
        /// the renamed file's group.
        /// </summary>
        private static void TemplateDirChangeRename(object sender, RenamedEventArgs e)
        {
            TemplateDirCache dirCache;
            if (templateDirsCache.TryGetValue(((FileSystemWatcher)sender).Path, out dirCache))
                dirCache.GroupCache.Clear();
        }

        /// <summary>
        /// Handles change, create and delete events the same way as renames.
        /// </summary>
        private static void TemplateDirChange(object sender, FileSystemEventArgs e)
        {
            TemplateDirCache dirCache;
            if (templateDirsCache.TryGetValue(((FileSystemWatcher)sender).Path, out dirCache))
                dirCache.GroupCache.Clear();
        }

        public static bool TemplateNameIsDefined(string groupName, string templateName, string templateDirectory)
        {
            Condition.Requires(groupName, "groupName").IsNotNull();
            Condition.Requires(templateName, "templateName").IsNotNullOrEmpty();
            Condition.Requires(templateDirectory, "templateDirectory").IsNotNullOrEmpty();

            TemplateGroup group = GetTemplateGroup(groupName, templateDirectory);
            // Locks on the same cached object as Merge, so lookups and renders on one group never
            // run at the same time.
            lock (group) //Templates are not thread-safe
            {
                return group.LookupTemplate(templateName) != null;
            }
        }

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(HtmlToPdfConverter));



        
        public static string Merge(string dataName, Hashtable mergeData, string groupName, string templateName, string templateDirectory)
        {
            Condition.Requires(mergeData, "mergeData").IsNotNull();
            Condition.Requires(groupName, "groupName").IsNotNull();
            Condition.Requires(templateName, "templateName").IsNotNullOrEmpty();
            Condition.Requires(templateDirectory, "templateDirectory").IsNotNullOrEmpty();

            TemplateGroup group = GetTemplateGroup(groupName, templateDirectory);
            string result;

            lock (group) //Templates are not thread-safe
            {
                Template template = group.GetInstanceOf(templateName);
                if (template == null)
                    throw new InvalidOperationException(string.Format("Missing template '{0}' in template group file '{1}'.", templateName, group.FileName));

                var attributes = template.GetAttributes();
                // Writes into the caller's Hashtable, replacing any existing "today" entry. The
                // value also appears in the merge-field dump.
                mergeData["today"] = DateTime.Today;
                template.Add(dataName, mergeData);
                result = template.Render();
            }

            // The dump runs after the lock is released, and only when a path is configured.
            string mf = MergeFieldAppSettings.FilePath;
            if (mf != null)
                DumpMergeFields(mf, mergeData, groupName, templateName);

            return result;
        }

        private static void DumpMergeFields(string mergeFieldFilePath, Hashtable mergeData, string groupName, string templateName)
        {
            
            // Any failure while dumping is logged and swallowed, so the merge result is still
            // returned.
            try
            {
                string fileName = GetMergeFieldDumpFilename(mergeFieldFilePath, groupName, templateName);
                fileName = FileUtils.MapPathToBaseDir(fileName);
                MergeFieldDumper.DumpMergeFields(fileName, mergeData);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

        }

        /// <summary>
        /// Example: path "C:\dumps\fields.txt", group "letters\invoice", template "main" gives
        /// "C:\dumps\fields_letters_invoice_main.txt".
        /// </summary>
        public static string GetMergeFieldDumpFilename(string mergeFieldFilePath, string groupName, string templateName)
        {
            var mergeFieldDir =  Path.GetDirectoryName(mergeFieldFilePath);
            string extension = Path.GetExtension(mergeFieldFilePath) ?? ".txt";
            var name = Path.GetFileNameWithoutExtension(mergeFieldFilePath) ?? "fields";

            // Separators are replaced so that a group in a subdirectory still yields a single file
            // name in the dump directory.
            groupName = groupName.Replace(Path.DirectorySeparatorChar, '_');
            groupName = groupName.Replace(Path.AltDirectorySeparatorChar, '_');

            var mergeFieldfile = string.Format("{0}_{1}_{2}{3}", name, groupName, templateName, extension);
            var mergeFieldFilename = Path.Combine(mergeFieldDir, mergeFieldfile);

            return mergeFieldFilename;
        }




    }
}
