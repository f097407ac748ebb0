/*
 * Tracks script cases imported into a script in three registries: global imports keyed by their
 * definition, imports per record id, and import definitions grouped by record type name. A
 * record-type import is also stored under its record, so it appears in ImportedCasesForRecord and
 * among the writable cases. AllWritableCases merges the global and record entries whose definition
 * is writable.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ImportedCases
    {
        /// <summary>
        /// Dictionary.Add throws when a definition is added a second time.
        /// </summary>
        private readonly Dictionary<IScriptImportDefinition, ScriptCase> _globalCases = new();

        /// <summary>
        /// One record id can hold several imports, so the indexer and Values yield sequences of
        /// tuples.
        /// </summary>
        private readonly LookupDictionary<Guid, (IScriptImportDefinition importDefinition, ScriptCase importedCase)> _recordCases = new();

        /// <summary>
        /// Keys compare by Name only, so separate RecordType objects with equal names share one
        /// group.
        /// </summary>
        private readonly LookupDictionary<RecordType, IScriptImportDefinition> _recordTypeCases = new(EqualityComparers.FromValueSelector<RecordType>(r => r.Name));

        public IEnumerable<(IScriptImportDefinition importDefinition, ScriptCase importedCase)> GlobalCases => _globalCases.Select(KeyValuePairExtensions.AsValueTuple);

        /// <summary>
        /// Yields one pair per definition, e.g. type "A" with two definitions gives two pairs both
        /// named "A".
        /// </summary>
        public IEnumerable<(string Name, IScriptImportDefinition Definition)> RecordTypeCases =>
            _recordTypeCases.AsLookup()
                .SelectMany(g => g.Select(i => (g.Key.Name, i)));

        public IEnumerable<(IScriptImportDefinition importDefinition, ScriptCase importedCase)> ImportedCasesForRecord(Guid recordId)
        {
            return _recordCases[recordId];
        }

        private IEnumerable<ScriptCase> GlobalWritableCases =>
            GlobalCases.Where(t => t.importDefinition.IsWritable).Select(t => t.importedCase);

        private IEnumerable<ScriptCase> RecordWritableCases =>
            _recordCases.Values.SelectMany(r => r.Where(t => t.importDefinition.IsWritable).Select(t => t.importedCase));

        /// <summary>
        /// Distinct keeps one copy of a case found in both sets or under several records, using
        /// ScriptCase equality.
        /// </summary>
        public IEnumerable<ScriptCase> AllWritableCases =>
            GlobalWritableCases.Concat(RecordWritableCases).Distinct();

        public void AddGlobalImportedCase(IScriptImportDefinition importDefinition, ScriptCase importedCase)
        {
            _globalCases.Add(importDefinition, importedCase);
        }

        public void AddRecordImportedCase(Guid recordId, IScriptImportDefinition importDefinition, ScriptCase importedCase)
        {
            _recordCases.Add(recordId, (importDefinition, importedCase));
        }

        public void AddRecordTypeImportedCase(Guid recordId, RecordType type, IScriptImportDefinition importDefinition, ScriptCase importedCase)
        {
            // The type registry keeps only the definition, so the case itself is reachable through
            // the record entry.
            AddRecordImportedCase(recordId, importDefinition, importedCase);
            _recordTypeCases.Add(type, importDefinition);
        }
    }
}
