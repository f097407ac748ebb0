/*
 * Loads every JSON foundation file under a directory tree into a dictionary keyed by foundation
 * Id. It publishes that dictionary as the cache of the FileWatchParser base, which watches the
 * same directory. Each file is read and deserialized on its own, so a file that fails is logged
 * and skipped while the rest still load. After deserializing, each column's operator list is
 * rebuilt from the defaults for its column type. The list is then extended with the ids of the
 * custom operators that name that column.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Parsers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using PrivaVia.Cabinet.Server.Server.TaskManagement;
    using PrivaVia.Functional;
    using PrivaVia.Linq;
    using PrivaVia.Log;
    using global::CPort.Domain.Foundation;
    using global::CPort.Domain.Report.Conditions;
    using Newtonsoft.Json;

    /// <summary>
    /// Class for parsing foundations and storing the report foundations
    /// </summary>
    /// <typeparam name="T"><see cref="FoundationDefinition"/> Type</typeparam>
    internal abstract class ReportFoundationParser<T> : FileWatchParser<string, T>
        where T : FoundationDefinition
    {
        private static readonly string Filter = "*.json";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportFoundationParser<T>));

        private string FoundationDirectoryPath { get; }

        public ReportFoundationParser(string foundationDirectory)
        {
            // Subfolders are watched as well, matching the recursive file search in Parse.
            Watcher.IncludeSubdirectories = true;
            FileExtension = ".json";
            this.FoundationDirectoryPath = foundationDirectory;
            SetPathAndDefaultValueDir(FoundationDirectoryPath);
            
        }
        
        protected override void Parse()
        {
            // A fresh dictionary is filled and only then assigned to LocalCache, replacing the
            // previous set as a whole.
            var reportFoundations = new Dictionary<string, T>();
            if (!Directory.Exists(FoundationDirectoryPath))
            {
                Logger.Error(@_("No Foundations found in Foundation directory path: {0}", FoundationDirectoryPath));
                // With no directory, the cache becomes empty rather than keeping the earlier
                // foundations.
                LocalCache = reportFoundations;
                return;
            }

            var reportFiles = new DirectoryInfo(FoundationDirectoryPath).GetFiles(Filter, SearchOption.AllDirectories);
            foreach (var reportFile in reportFiles)
            {
                var tryParseFoundation = TryParseFoundation(reportFile);
                if (tryParseFoundation.HasValue)
                {
                    // When two files share an Id, the one enumerated first is kept and later ones
                    // are only logged at Debug level.
                    if (reportFoundations.ContainsKey(tryParseFoundation.Value.Id))
                        Logger.Debug($"A foundation with ID: {tryParseFoundation.Value.Id} has already been loaded");
                    else
                        reportFoundations.Add(tryParseFoundation.Value.Id, tryParseFoundation.Value);
                }
            }

            LocalCache = reportFoundations;
        }

        private static Maybe<T> TryParseFoundation(FileInfo reportFile)
        {
            try
            {
                return LoadReportDefinitionDTOFromDisk(reportFile);
            }
            catch (Exception e)
            {
                // Any exception from reading or deserializing is caught here and turned into an
                // empty Maybe.
                Logger.Warn($"An error occurred when fetching report '{reportFile.FullName}'", e);
                return new Maybe<T>();
            }
        }

        private static T LoadReportDefinitionDTOFromDisk(FileInfo reportFile)
        {
            var fileContents = File.ReadAllText(reportFile.FullName);
            var foundationDefinition = JsonConvert.DeserializeObject<T>(fileContents);
            if (foundationDefinition is null)
            {
                Logger.Debug($"Unable to parse Foundation: {reportFile.FullName}");
                return foundationDefinition;
            }
            
            // Add non editable operators to all columns (including the custom operators columns).
            foreach (var column in foundationDefinition.Columns)
                column.AvailableOperators = StandardReportColumnOperator.GetDefaultOperators(column.ColumnType);

            // Add operators do the "AvailableOperator" list on columns where the operator is applicable
            foreach (var customOp in foundationDefinition.CustomOperators)
            {
                // This loop must run after the defaults are assigned, because that assignment
                // replaces each column's list. For example, a custom operator listing columns A
                // and C adds its Id to A and C but not to B.
                var applicapleColumns = customOp.ApplicableForColumns.ToHashSet();
                foundationDefinition.Columns
                    .Where(column => applicapleColumns.Contains(column.Id))
                    .DoForEach(column => column.AvailableOperators.Add(customOp.Id));
            }
            
            return foundationDefinition;
        }
    }
}
