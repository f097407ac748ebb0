/*
 * Validates module definition files, which hold named validators and a list of other modules they
 * use, and caches which modules last passed. Validate is the entry point: it consults the shared
 * KnownToBeValid cache, runs ValidateInternal and then records the outcome in that cache.
 * ValidateInternal checks for duplicate validator names within the file, checks the Usings list,
 * and checks for name clashes across the transitive closure of used modules. It then checks the
 * validators themselves and the types of the variables gathered in CheckArgs. CollectModuleDefs
 * builds that closure depth-first, and MergeDefinitions folds it into one synthetic
 * ModuleDefinition.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Utility;
using Task = System.Threading.Tasks.Task;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating
{
    /// <summary>
    /// All logic is static, so the KnownToBeValid cache is shared by every call to the validator.
    /// </summary>
    public class ModuleValidator : BaseValidator
    {
        public ModuleValidator()
        {
        }

        /// <summary>
        /// Problems are added to errors rather than thrown. When throwOnException is set, an
        /// exception from ValidateInternal propagates after the cache entry is dropped. When
        /// recentlyModified is null, the cache is bypassed and the module is always validated.
        /// </summary>
        public static void Validate(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefs,
            InfoFieldsDefinition allInfoFields,
            List<string> formKeys,
            string moduleDefName,
            List<CheckError> errors,
            HashSet<string> recentlyModified = null,
            bool throwOnException = false)
        {
            if (!IsToBeValidated(moduleDefs, moduleDefName, errors, recentlyModified))
                return;

            // Only errors added during this call decide validity, so errors already in a shared
            // list from other modules don't mark this one invalid.
            var initErrorCount = errors.Count;

            try
            {
                Logger.DebugFormat("Validate Module definitions '{0}'.", moduleDefName);
                ValidateInternal(
                    moduleDefs,
                    allInfoFields,
                    formKeys,
                    moduleDefName,
                    errors,
                    recentlyModified,
                    throwOnException);
            }
            catch (Exception ex)
            {
                // Dropping the entry means a module whose validation threw is validated again next
                // time rather than skipped.
                KnownToBeValid.TryRemove(moduleDefName, out _);

                if (throwOnException)
                    throw;

                errors.Add(new CheckError($"Validation of module definition '{moduleDefName}' failed: {ex.Message}"));
                return;
            }

            // The module is cached as valid only when no error was added; for example, a count of
            // 3 before and 3 after adds the key.
            if (initErrorCount < errors.Count)
                KnownToBeValid.TryRemove(moduleDefName, out _);
            else
                KnownToBeValid.TryAdd(moduleDefName, true);
        }

        private static void ValidateInternal(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefs,
            InfoFieldsDefinition allInfoFields,
            List<string> formKeys,
            string moduleDefName,
            List<CheckError> errors,
            HashSet<string> recentlyModified = null,
            bool throwOnException = false)
        {
            // The indexer throws for an unknown name; Validate catches that and reports it as a
            // failed validation unless throwOnException is set.
            ModuleDefinition moduleDef = moduleDefs[moduleDefName];
            CheckForDuplicatesInFile(moduleDefName, moduleDef.NamedValidators.Select(nv => nv.Name), "validator", errors);
            CheckUsings(moduleDefs, moduleDef.Usings, moduleDefName, errors);
            // The merged definition spans this module and everything it reaches through Usings,
            // with ModuleKey set to this module's name so ValidateMerged treats it as its own
            // group.
            var mergedModuleDef = GetMergedModuleDef(moduleDefs, moduleDefName, errors);
            ValidateMerged(moduleDefs, moduleDef.Usings, mergedModuleDef, errors);

            var vu = VarUtil.StandardVarUtil();
            var checkArgs = new CheckArgs(vu, new List<TaskDefinition>(), allInfoFields, false, moduleDefName,
                "Module", errors);

            var stringErrors = new List<string>();
            var parseLayoutArgs = new ParseLayoutArgs()
            {
                InfoFields = allInfoFields,
                GuideVars = new GuideVarReferences
                {
                    Scopes = new Dictionary<string, ScopeDeclaration>()
                },
                AddWritableToReadOnly = TaskManagementAppSettings.AddWritableToReadOnly,
                IsReadOnlyContext = false,
                ListScopes = new Stack<InfoFieldDefinition>(),
                LayoutReadonly = new List<string>(),
                Errors = stringErrors,
                ContextDescription = "Module"
            };
            // Only this file's own validators are checked here; the merged set is added to
            // checkArgs afterwards, so it is present when the anonymous validators are checked
            // below but not during these checks.
            moduleDef.NamedValidators.DoForEach(v => v.Check(checkArgs));

            checkArgs.NamedValidators.AddRange(mergedModuleDef.NamedValidators);

            stringErrors.DoForEach(error => errors.Add(new CheckError(error)));

            checkArgs.AnonymousValidators.DoForEach(v => v.Check(checkArgs));

            IIdentifierDeclarations identifierTypes = new IdentifierDeclarations(
                TaskManagementReferenceTypes.CaseOnly, null);

            // Identifiers are declared in a fixed order: predefined ones first, then the
            // environment built from allInfoFields, then the globals found in variable
            // expressions, all before variable types are validated against them.
            PredefinedEnvironmentFactory.DeclareIdentifiers(identifierTypes);
            TaskGuideEnvironment.InitializeEnvironment(allInfoFields,
                identifierTypes, null); // not in a module context, so null parameter for additional identifiers

            var identifiers = new HashSet<IdentifierReference>();
            // Every identifier referenced by any variable's expression goes into one set; the
            // Distinct on names below means a name used by several variables is declared once.
            checkArgs.Variables.DoForEach(v => vu.GetIdentifiersFromExpression(v.GetExpressionString(), identifiers, checkArgs.CaseReferences));
            foreach (var name in identifiers.Select(id => id.Name).Distinct())
            {
                GuideValidator.DeclareGlobalIdentifier(allInfoFields, name, identifierTypes, null, null);
            }

            // The reference types are built from formKeys and passed to each variable's type
            // check.
            var referenceTypes = new TaskManagementReferenceTypes(formKeys);
            checkArgs.Variables.DoForEach(variable =>
                GuideValidator.ValidateVarTypes(variable, true, identifierTypes, null, moduleDefName, vu,
                    referenceTypes, errors));
        }

        public static void ValidateMerged(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions,
            IEnumerable<string> moduleDefNames,
            ModuleDefinition moduleDef,
            List<CheckError> errors)
        {
            // Each direct using becomes one group holding its transitive closure. Because the
            // groups share one exclusion set, a module reached through an earlier using is left
            // out of later groups. The module's own key is then added as a final single-entry
            // group.
            List<List<string>> moduleReferencesGroups = CollectModuleDefsGrouped(moduleDefinitions, moduleDefNames).ToList();
            if (moduleDef.ModuleKey is { })
                moduleReferencesGroups.Add(new List<string>{moduleDef.ModuleKey});
            // Within each group the validator entries are grouped by name, so a name repeated
            // inside one group yields a single grouping; only names that occur in more than one
            // group can be reported below.
            var validatorsGroupedByName = moduleReferencesGroups.SelectMany(sr => sr
                .SelectMany(moduleFile => moduleDefinitions[moduleFile].NamedValidators
                    .Select(t => (t.Name, t.ParentFileName)))
                    .GroupBy(t => t.Name));

            CheckForDuplicatesAcrossModuleFiles(
                validatorsGroupedByName,
                "validator",
                errors);
        }

        private static void CheckForDuplicatesInFile(
            string fileName,
            IEnumerable<string> names,
            string type,
            List<CheckError> errors)
        {
            // Each name that occurs more than once yields exactly one error, however many repeats
            // it has.
            var duplicatedValidatorNames = names
                .GroupBy(t => t)
                .Where(g => g.Count() > 1);
            foreach (var duplicateName in duplicatedValidatorNames)
            {
                errors.Add(new CheckError(
                    $"The {type} '{duplicateName.Key}' is defined multipe times in the file '{fileName}'."));
            }
        }

        private static void CheckForDuplicatesAcrossModuleFiles(
            IEnumerable<IGrouping<string, (string name, string moduleFile)>> moduleReferencesGroups,
            string type, List<CheckError> errors)
        {
            // Example: A uses B and both files define validator X. Groups [B] and [A] each produce
            // an X grouping, so the count is 2; the parent files differ, so one error lists both
            // files.
            var grp = moduleReferencesGroups
                .GroupBy(t=> t.Key)
                .Where(g => g.Count() > 1);

            foreach (var g in grp)
            {
                var moduleFiles = g.SelectMany(t => t.Select(t2 => t2.moduleFile)).Distinct();
                // A name found in several groups is reported only if its parent file names differ.
                if (moduleFiles.Count() > 1)
                {
                    errors.Add(new CheckError(
                        $"The {type} '{g.Key}' is defined multipe times in the module file(s): '{String.Join("', '", moduleFiles)}'."));
                }
            }
        }

        private static void CheckUsings(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions,
            IEnumerable<string> usings,
            string errorContext,
            List<CheckError> errors)
        {
            // If Usings is null, all three checks are skipped. Otherwise unknown references,
            // repeated entries and empty entries are each reported separately.
            usings?
                .WhereNot<string>(moduleDefinitions.ContainsKey)
                .DoForEach<string>((x) => errors.Add(new CheckError("Reference to '{0}' in module definition {1} not found", x, errorContext)));

            usings?
                .NonDistinctElements()
                .DoForEach((x)=> errors.Add(new CheckError("Duplicate 'Using' {0} in module definition {1}", x, errorContext)));

            usings?.Where(x=> x.IsNullOrEmpty())
                .DoForEach((x) => errors.Add(new CheckError("Empty 'Using' in module definition {0}", errorContext)));
        }

        public static ModuleDefinition GetMergedModuleDef(IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions,
            string fileName, List<CheckError> errors)
        {
            // The closure is listed with dependencies before dependents, and this order fixes the
            // order of NamedValidators in the merged definition.
            var collectModuleDefs = CollectModuleDefs(moduleDefinitions, fileName);
            var mergedModuleDef = MergeDefinitions(moduleDefinitions, collectModuleDefs, fileName);
            return mergedModuleDef;
        }

        private static bool IsToBeValidated(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions,
            string moduleDefKey,
            List<CheckError> errors,
            HashSet<string> recentlyModified)
        {
            // Without a recentlyModified set there is nothing to compare against, so the module is
            // always validated.
            if (recentlyModified is null)
                return true;

            if (!KnownToBeValid.ContainsKey(moduleDefKey))
                return true;

            // A cached module is still revalidated when it, or any module in its closure, is in
            // recentlyModified; for example, if A uses B and B was edited, A is checked again.
            var modulesWithSubmodules = CollectModuleDefs(moduleDefinitions, moduleDefKey);
            if (modulesWithSubmodules.Any(v => recentlyModified.Contains(v))
                || !modulesWithSubmodules.All(moduleDefinitions.ContainsKey))
                return true;

            return false;
        }

        public static IEnumerable<List<string>> CollectModuleDefsGrouped(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions, IEnumerable<string> toCollect,
            HashSet<string> toExclude = null)
        {
            // The iterator is lazy and the shared toExclude set grows as it is enumerated, so
            // group contents depend on enumerating in order; ValidateMerged materializes it with
            // ToList.
            toExclude = toExclude ?? new HashSet<string>();
            foreach (var moduleKey in toCollect)
                yield return CollectModuleDefs(moduleDefinitions, moduleKey, toExclude);
        }

        public static List<string> CollectModuleDefs(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions, string toCollect,
            HashSet<string> toExclude = null)
        {
            toExclude = toExclude ?? new HashSet<string>();
            // Already visited or unknown keys contribute nothing, which both stops cycles and
            // drops missing references.
            if (toExclude.Contains(toCollect) || !moduleDefinitions.ContainsKey(toCollect))
                return new List<string>();
            // Marking the key before recursing is what breaks cycles. Trace: A uses B, and B uses
            // C and A. A is marked first; B yields C and then skips A, giving [C, B]; the final
            // result is [C, B, A].
            toExclude.Add(toCollect);

            var useKeys = moduleDefinitions[toCollect]?.Usings?.SelectMany(v =>
                CollectModuleDefs(moduleDefinitions, v, toExclude));
            return useKeys.DefaultEmpty().Append(toCollect).ToList();
        }

        public static ModuleDefinition MergeDefinitions(
            IReadOnlyDictionary<string, ModuleDefinition> moduleDefinitions, IEnumerable<string> toMerge,
            string moduleKey = null)
        {
            // Keys absent from moduleDefinitions are skipped when gathering validators but are
            // still kept in Usings. Usings therefore holds the whole merge list rather than the
            // original direct usings.
            var modules = toMerge.Where(moduleDefinitions.ContainsKey).Select(v => moduleDefinitions[v]);
            return new ModuleDefinition
            {
                NamedValidators = modules.SelectMany(v => v.NamedValidators).ToList(),
                Usings = toMerge.ToList(),
                ModuleKey = moduleKey
            };
        }

        private static PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(ModuleValidator));
        /// <summary>
        /// A key being present means the module passed its last full validation; the bool value is
        /// never read. Lookups ignore case, so names that differ only in case share one entry.
        /// </summary>
        protected static ConcurrentDictionary<string, bool> KnownToBeValid = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    }
}
