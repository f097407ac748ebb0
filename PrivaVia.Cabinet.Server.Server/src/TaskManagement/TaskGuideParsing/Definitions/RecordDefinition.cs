/*
 * Holds the XML-deserialized extension of one record type in a task guide: actions, variants,
 * variables and inline validators, tied to the record type named in Extends. Combined variable and
 * validator views are built on first access and cached in private fields. SetExternalVariables
 * clears the variable caches so they are rebuilt with the new external variables. The check
 * methods first report duplicate names into CheckArgs.Errors, then run each item's own check
 * within the record scope. GetReferencedGlobalIdentifiers gathers the identifiers used by
 * variables and actions and keeps those that are not members of the record type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Comparison;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class RecordDefinition
    {
        [XmlAttribute("Extends")]
        public string Extends { get; set; }

        /// <summary>
        /// Inside the Actions wrapper, the element name decides the concrete type: Action gives
        /// ActionTaskActionDefinition and WebPush gives ActionTaskWebPushDefinition.
        /// </summary>
        [XmlArrayItem(
            "Action",
            Type = typeof(ActionTaskActionDefinition)),
        XmlArrayItem(
            "WebPush",
            Type = typeof(ActionTaskWebPushDefinition)),
        XmlArray(
            "Actions")]
        public List<ActionTaskBaseActionDefinition> Actions { get; set; }

        public void CheckActions(CheckArgs args)
        {
            if (Actions == null)
                return;

            // Actions are compared by Name only, and each duplicated name produces a CheckError
            // naming the record type.
            Actions.NonDistinctElements(EqualityComparers.FromValueSelector<ActionTaskBaseActionDefinition>(action => action.Name))
                .DoForEach(action => args.Errors.Add(new CheckError(
                    $"The record type '{Extends}' has multiple actions named '{action.Name}'. Names must be unique.")));

            // The per-action checks still run after duplicates are reported, inside the scope of
            // the record type looked up from Extends.
            args.CheckInRecordScope(arg => Actions.DoForEach(action => action.Check(arg)), args.FieldDefinitions.GetRecordType(Extends));
        }

        [XmlArrayItem("Variant", Type = typeof(VariantDefinition))]
        [XmlArray("Variants")]
        public List<VariantDefinition> VariantItems { get; set; }
        [XmlArrayItem("Variable", Type = typeof(VariableDefinition))]
        [XmlArray("Variables")]
        public List<VariableDefinition> VariableItems { get; set; }

        /// <summary>
        /// These are filled only by SetExternalVariables, and they come after the XML variables in
        /// the combined views.
        /// </summary>
        protected List<VariableDefinition> ExternalVariableItems = new List<VariableDefinition>();

        private List<VariableDefinition> _namedVariables;
        private List<VariableBaseDefinition> _namedVars;
        private Dictionary<string, VariableBaseDefinition> _distinctNamedVars;

        /// <summary>
        /// Built once from the XML variables followed by the external ones; later changes to
        /// VariableItems are not reflected until the cache is cleared.
        /// </summary>
        [XmlIgnore]
        public List<VariableDefinition> NamedVariables => _namedVariables ?? (_namedVariables = Enumerable.Empty<VariableDefinition>()
                                                                               .ConcatDefaultEmpty(VariableItems)
                                                                               .ConcatDefaultEmpty(ExternalVariableItems)
                                                                               .ToList());
        /// <summary>
        /// The order is variants, then variables, then external variables, and DistinctNamedVars
        /// depends on that order.
        /// </summary>
        [XmlIgnore]
        public List<VariableBaseDefinition> NamedVars => _namedVars ?? (_namedVars = Enumerable.Empty<VariableBaseDefinition>()
                                                            .ConcatDefaultEmpty(VariantItems?.Select(v => (VariableBaseDefinition)v))
                                                            .ConcatDefaultEmpty(VariableItems?.Select(v => (VariableBaseDefinition)v))
                                                            .ConcatDefaultEmpty(ExternalVariableItems?.Select(v => (VariableBaseDefinition)v))
                                                            .ToList());
        /// <summary>
        /// Distinct keeps the first item for each name, so a variant hides a variable of the same
        /// name and a variable hides an external one; the dictionary therefore never meets a
        /// duplicate key.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, VariableBaseDefinition> DistinctNamedVars => _distinctNamedVars ?? (_distinctNamedVars = NamedVars
                                                            .Distinct(EqualityComparers.FromValueSelector<VariableBaseDefinition>(v => v.Name))
                                                            .ToDictionary(v => v.Name));

        [XmlIgnore]
        public IEnumerable<VariableDefinition> AnonymousVariables => PrivateAnonymousVariables;

        /// <summary>
        /// AnonymousVarComparer decides equality, so adding an equivalent anonymous variable a
        /// second time has no effect.
        /// </summary>
        private HashSet<VariableDefinition> PrivateAnonymousVariables { get; } =
            new HashSet<VariableDefinition>(VariableBaseDefinition.AnonymousVarComparer);

        public void AddAnonymousVariable(VariableDefinition variable)
        {
            PrivateAnonymousVariables.Add(variable);
        }

        /// <summary>
        /// Not read from XML; code fills this list.
        /// </summary>
        [XmlIgnore]
        public List<InlineValidatorDefinition> AnonymousValidators { get; set; } = new List<InlineValidatorDefinition>();

        [XmlArrayItem("InlineValidator", Type = typeof(InlineValidatorDefinition))]
        [XmlArray("Validators")]
        public List<InlineValidatorDefinition> ValidatorItems { get; set; }
        private List<InlineValidatorDefinition> _namedValidators;

        [XmlIgnore]
        public List<InlineValidatorDefinition> NamedValidators => _namedValidators ?? (_namedValidators = Enumerable.Empty<InlineValidatorDefinition>()
                                                                               .ConcatDefaultEmpty(ValidatorItems?.Select(v => v))
                                                                               .ToList());

        public void CheckValidators(CheckArgs args)
        {
            // Only named validators are checked for duplicate names; anonymous ones have none to
            // compare.
            NamedValidators.NonDistinctElements(EqualityComparers.FromValueSelector<InlineValidatorDefinition>(v => v.Name))
                           .DoForEach(v => args.Errors.Add(new CheckError(
                                $"The record type '{Extends}' has multiple validators named '{v.Name}'. Names must be unique.")));

            // Union merges named and anonymous validators and drops any that compare equal, so
            // each distinct validator is checked once.
            args.CheckInRecordScope(
                arg => NamedValidators.Union(AnonymousValidators)
                                      .DoForEach(v => v.Check(arg)),
                args.FieldDefinitions.GetRecordType(Extends));
        }

        public void GetReferencedGlobalIdentifiers(HashSet<IdentifierReference> fieldNames, ITaskGuideEnvironment env)
        {
            var recordTypeDef = env.AllInfoFields.GetRecordType(Extends);
            // When the record type has no Members, localFields is null and every collected
            // identifier counts as global.
            var localFields = recordTypeDef.Members?.Select(m => m.Name).ToHashSet();

            // The identifiers go into a separate set first, so the local-member filter applies
            // only to this record's references and not to entries already in fieldNames.
            var recordFieldNames = new HashSet<IdentifierReference>();

            NamedVars?.DoForEach(v => v.GetReferencedIdentifiers(recordFieldNames, Extends, env));
            AnonymousVariables?.DoForEach(v => v.GetReferencedIdentifiers(recordFieldNames, Extends, env));
            Actions?.DoForEach(v => v.GetUsedFieldsInExpressions(recordFieldNames, env));

            foreach (var field in recordFieldNames)
            {
                // With record members {A, B} and references {A, C}, only C is added to fieldNames.
                if (localFields == null || !localFields.Contains(field.Name))
                    fieldNames.Add(field);
            }
        }

        /// <summary>
        /// Overrides the global variables which can be used in this record
        /// </summary>
        public void SetExternalVariables(IEnumerable<VariableDefinition> variables)
        {
            // The list is replaced, not appended to, so repeated calls do not pile up earlier
            // external variables.
            ExternalVariableItems.Clear();
            ExternalVariableItems.AddRange(variables);

            // All three variable caches depend on ExternalVariableItems and are rebuilt on next
            // access; the validator cache does not use them.
            _namedVars = null;
            _distinctNamedVars = null;
            _namedVariables = null;
        }
    }
}
