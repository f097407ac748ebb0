/*
 * Holds a private copy of the parsed module definitions, keyed by module name, along with the keys
 * parsed in the latest scan, and checks task guide references against that copy. CheckFilesExist
 * and CheckFilesValid add one CheckError for each referenced key that is missing or marked
 * invalid. GenerateMergedUsing collects the definitions reachable from the given using keys and
 * merges them. Validate runs ModuleValidator over every cached module and marks any module that
 * produced new errors as invalid.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing
{
	public class ModuleDefinitionsContainer
	{
		public List<String> RecentlyParsed { get; }

		protected Dictionary<String, ModuleDefinition> Cache;

        public ModuleDefinitionsContainer() { }

		public ModuleDefinitionsContainer(Dictionary<String, ModuleDefinition> moduleDefs, List<String> toBeValidated)
		{
			// The dictionary and list are copied, so a later parse cannot change this snapshot.
			// The ModuleDefinition objects themselves are shared. This copy uses the default
			// case-sensitive comparer.
			Cache = moduleDefs.ToDictionary(_ => _.Key, _ => _.Value);
			RecentlyParsed = toBeValidated.ToList();
		}

		public void CheckFilesExist(IEnumerable<String> moduleKeys, List<CheckError> errors)
		{
			var NotInCacheErrorMsg = "Could not find referenced file '{0}.module.xml' on server. Please contact the system administrator.";

			// Blank keys are skipped instead of being reported. Each occurrence of a missing key
			// adds its own error.
			moduleKeys
				.WhereNot(String.IsNullOrWhiteSpace)
				.WhereNot(Cache.ContainsKey)
				.DoForEach(moduleKey => errors.Add(new CheckError(String.Format(NotInCacheErrorMsg, moduleKey))))
			;
		}

		public void CheckFilesValid(IEnumerable<String> moduleKeys, List<CheckError> errors)
		{
			var NotValidErrorMsg = "Referenced file '{0}.module.xml' is invalid.";

			// Keys missing from the cache are left to CheckFilesExist, so one reference never
			// produces both errors.
			moduleKeys
				.WhereNot(String.IsNullOrWhiteSpace)
				.Where(Cache.ContainsKey)
				.WhereNot(k => Cache[k].Valid)
				.DoForEach(moduleKey => errors.Add(new CheckError(String.Format(NotValidErrorMsg, moduleKey))))
			;
		}

		public ModuleDefinition GenerateMergedUsing(IEnumerable<String> usings, List<CheckError> errors)
		{
			// Distinct drops a module that is reachable from more than one using, so it is merged
			// only once.
			var modules = usings.SelectMany(k => ModuleValidator.CollectModuleDefs(Cache, k)).Distinct();
			var merged = ModuleValidator.MergeDefinitions(Cache, modules);
			ModuleValidator.ValidateMerged(Cache, usings, merged, errors);
			return merged;
		}

		public void Validate(InfoFieldsDefinition allInfoFields, List<String> formKeys, List<CheckError> errors, Boolean throwOnException)
		{
			var invalidKeys = new List<string>();
			foreach (var module in Cache)
			{
				// A module counts as invalid only when validating it raised the error count.
				// Errors already in the list are ignored.
				var errorCount = errors.Count;
				ModuleValidator.Validate(Cache, allInfoFields, formKeys, module.Key, errors, RecentlyParsed.ToHashSet(), false);
				if (errors.Count > errorCount)
				{
					invalidKeys.Add(module.Key);
					if (throwOnException)
					{
						// The message comes from the first error in the whole list, which may
						// predate this call or belong to another module.
						throw new ValidationException(errors.First().Message);
					}
				}
			}

			// Flags are set only after the loop. Every module is therefore validated while the
			// others still keep their earlier Valid state.
			invalidKeys.DoForEach(k => Cache[k].Valid = false);
		}
	}
}
