/*
 * Checks the scripts of a task guide and throws a ValidationException at the first problem found.
 * ValidateInternal looks only at the scripts file: script names must be unique, and each script
 * may have at most one source. ValidateExternal checks scripts against the guide's tasks: every
 * Execute step must name an existing task ItemKey, and each script is type-checked against an
 * F2Script environment built from the guide's declarations and the task types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Linq;
using PrivaVia.Values;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating
{
    public class ScriptsValidation
    {
        /// <summary>
        /// A missing scripts object or list means there is nothing to check. Duplicate names are
        /// checked before any per-script source check.
        /// </summary>
        public static void ValidateInternal(TaskScriptsDefinition scripts)
        {
            if (scripts == null || scripts.Scripts == null)
                return;
            CheckDuplicateScriptNames(scripts);
            foreach (ScriptDefinition script in scripts.Scripts.DefaultEmpty())
            {
                CheckAtMostOneScriptSource(script);
            }
        }

        /// <summary>
        /// env is dereferenced without a null check, so callers must supply it.
        /// </summary>
        public static void ValidateExternal(
            TaskScriptsDefinition scripts,
            ITaskGuideEnvironment env,
            IEnumerable<TaskDefinition> tasks)
        {
            if (scripts == null || scripts.Scripts == null)
                return;

            // Tasks with null or empty ItemKey are left out, so Execute steps can never target
            // them. ToDictionary throws ArgumentException if two tasks share a key.
            var itemKeysFromTasks = tasks.DefaultEmpty()
                .Where(t => !String.IsNullOrEmpty(t.ItemKey))
                .ToDictionary(t => t.ItemKey);
            // Built once and shared by every script in the loop.
            var f2ScriptEnv = F2ScriptTypeEnvironment.ForF2TaskGuideScript(
                env.AllIdentifierDeclarations,
                env.AllIdentifierDeclarations.TypeConverterDefinition,
                Value.Strict((F2ScriptListType)null));
            foreach (ScriptDefinition script in scripts.Scripts)
            {
                // The missing-key check runs before type checking, so a bad ItemKey is reported in
                // preference to a type error.
                CheckItemKeysExist(script, itemKeysFromTasks.Keys, scripts.FileName);
                TypeCheckF2TaskGuideScript(script, f2ScriptEnv, itemKeysFromTasks);
            }
        }
        private static void CheckDuplicateScriptNames(TaskScriptsDefinition scripts)
        {
            var scriptNames = new HashSet<string>();
            foreach (ScriptDefinition script in scripts.Scripts)
            {
                // HashSet.Add returns false for a repeat, using case-sensitive ordinal comparison.
                if (!scriptNames.Add(script.Name))
                {
                    string msg = $"More than one Script with same Name '{script.Name}' in the scripts XML file '{scripts.FileName}'";
                    throw new ValidationException(msg);
                }
            }
        }

        private static void CheckItemKeysExist(
            ScriptDefinition script,
            IReadOnlyCollection<string> itemKeys,
            string fileName)
        {
            // A script without steps passes.
            if (script == null || script.Steps == null)
                return;
            foreach (ExecuteDefinition execute in script.Steps.OfType<ExecuteDefinition>())
            {
                // Only Execute steps are checked, and the key must match exactly.
                if (!itemKeys.Contains(execute.ItemKey))
                {
                    string msg =
                        $"The Script with Name '{script.Name}' in the scripts XML file '{fileName}' contains an Execute step with ItemKey '{execute.ItemKey}' which is not defined in the task guide.";
                    throw new ValidationException(msg);
                }
            }
        }

        private static void CheckAtMostOneScriptSource(ScriptDefinition script)
        {
            // Blank or whitespace-only values do not count, and a script with no source at all
            // passes.
            var sourceValues = new[] { script.SourceFilename, script.Source, script.F2ScriptSource };
            int sourcesCount = sourceValues.Where(s => !String.IsNullOrWhiteSpace(s)).Count();
            if (sourcesCount > 1)
                throw new ValidationException($"The script \'{script.Name}\' has more than one script source.");
        }
        private static void TypeCheckF2TaskGuideScript
        (
            ScriptDefinition script,
            F2ScriptTypeEnvironment f2ScriptEnv,
            IEnumerable<KeyValuePair<string, TaskDefinition>> tasks
        )
        {
            // Any failure is rewrapped with the script name, and the original exception is kept as
            // the inner exception.
            try
            {
                script.AddConvertedF2ScriptIfMissing(f2ScriptEnv,
                    tasks.Select(t => (t.Key, TaskDefToType(t.Value))));

            }
            catch (Exception e)
            {
                throw new ValidationException($"Validation of F2ScriptSource for the script \'{script.Name}\' failed: {e.Message}", e);
            }
        }
        /// <summary>
        /// The first matching definition type wins. Action and web push tasks also carry their
        /// ItemKey and action names, the latter taken from the keys of Actions. Any other task maps
        /// to the base type.
        /// </summary>
        private static F2ScriptTaskType TaskDefToType(TaskDefinition task)
        {
            if (task is MatterTaskDefinition)
                return new F2ScriptMatterTaskType();
            if (task is CaseInfoTaskDefinition)
                return new F2ScriptCaseInfoType();
            if (task is CasePartyTaskDefinition)
                return new F2ScriptCasePartyType();
            if (task is SelfServiceTaskDefinition)
                return new F2ScriptSelfServiceTaskType();
            if (task is ActionTaskDefinition actionTaskDef)
            {
                var actions = actionTaskDef.ActionTaskActions.DefaultEmpty().Select(a => a.Name);
                return new F2ScriptActionTaskType(actionTaskDef.ItemKey, actions);
            }
            if (task is WebPushTaskDefinition spawnTaskDef)
            {
                var actions = spawnTaskDef.Actions.DefaultEmpty().Select(a => a.Key);
                return new F2ScriptActionTaskType(spawnTaskDef.ItemKey, actions);
            }
            return new F2ScriptTaskType();
        }
    }
}
