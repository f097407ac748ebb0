/*
 * Describes a self-service task from a task guide and validates it, with its data source taken
 * from the List element. GetDisplayVarReferences collects display expressions from days to expire,
 * properties and document fields inside the data source record scope. Check validates those parts
 * plus the list, buttons, field naming prefix and login actor, pushing a check scope at entry and
 * popping it at the end. Two private sequences gather document field names and login actor field
 * names; only the first feeds display references, and both feed used-field collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceTaskDefinition : TaskDefinition
    {
        public SelfServiceExtensionDefinition Extension { get; set; }

        public string FieldNamingPrefix { get; set; }

        public SelfServiceLoginDefinition Login { get; set; }

        public DualStateButtonDefinition ExecuteButton { get; set; }

        public SingleStateButtonDefinition DeleteButton { get; set; }

        public int? RandomKeyLength { get; set; }

        public string DaysToExpire { get; set; }

        [XmlArray(nameof(Documents))]
        [XmlArrayItem("Document")]
        public List<TaskDocumentDefinition> Documents { get; set; }

        [XmlElement(nameof(Properties))]
        public SelfServiceTaskPropertiesDefinition Properties { get; set; }

        [XmlIgnore]
        IEnumerable<string> UsedFields
        {
            get {
                // Data field properties of all documents; null documents and null or empty names
                // are dropped.
                return new List<string>().ConcatDefaultEmpty(Documents?.Select(d => d?.DataFieldProperty)).WhereNot(s => s.IsNullOrEmpty());
            }
        }

        IEnumerable<string> UsedFieldRefs
        {
            get
            {
                // Names of the actor's child fields followed by the actor's own field name, with
                // null or empty names dropped.
                return new List<string>()
                    .ConcatDefaultEmpty(Login?.Actor?.Fields?.Select(f => f?.FieldName))
                    .ConcatDefaultEmpty(Login?.Actor?.FieldName.AsSingleton())
                    .WhereNot(s => s.IsNullOrEmpty());
            }
        }

        public SelfServiceTaskListDefinition List { get; set; }

        /// <summary>
        /// Null when there is no List element; its record type scopes the checks and display
        /// references below.
        /// </summary>
        public override DataSourceDefinition DataSource => List?.DataSourceDeserialized;

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var res = base.GetDisplayVarReferences(args);

            // Pairs created after this point resolve against the data source record; the base
            // references were collected before the push.
            if(DataSource?.RecordType != null)
                args = args.PushRecordScope(DataSource.RecordType);

            if (DaysToExpire != null)
                res = res.Append(args.CreateDisplayPair(DaysToExpire));

            if(Properties != null)
            {
                foreach (var f in Properties.AllProperties)
                {
                    if (f.Expr != null)
                    {
                        res = res.Append(args.CreateDisplayPair(f.Expr));
                    }

                    //Also check the properties that are an expression in the recordproperties if this is a list
                    if (f is SelfServiceTaskListPropertyDefinition listProperty)
                    {
                        // Record property expressions resolve with the list's type name pushed;
                        // args itself stays unchanged for the next properties.
                        var args2 = args.PushListTypeName(f.Type);
                        foreach(var recordProperty in listProperty.RecordProperties)
                        {
                            if(recordProperty.Expr != null)
                            {
                                res = res.Append(args2.CreateDisplayPair(recordProperty.Expr));
                            }
                        }
                    }
                }
            }

            UsedFields.DoForEach(s =>
            {
                res = res.Append(args.CreateDisplayPair(s));
            });

            return res;
        }

        public override void Check(CheckArgs args)
        {
            // Must stay balanced with PopCheckScope at the end; a return added in between would
            // leave the scope pushed for later checks.
            args.PushCheckScope(DataSource?.RecordType);

            base.Check(args);

            List?.Check(args, $" in List in task '{Title}'");
            
            if(ExecuteButton != null)
                args.CheckInGlobalScope(ExecuteButton.Check);
            
            if(DeleteButton != null)
                args.CheckInGlobalScope(DeleteButton.Check);

            this.CheckDaysToExpire(args);

            if (FieldNamingPrefix != null)
                CheckFieldNamingText(FieldNamingPrefix, args);

            // A Login without an Actor is reported once and its fields are skipped; a missing
            // Login raises nothing here.
            if (Login != null && Login.Actor == null)
                args.Errors.Add(new CheckError($"Login has no Actor in SelfService task '{Title}'."));
            else if (Login != null)
            {
                // The actor itself is checked as a string field only when it names a value or
                // field; each child field is checked either way.
                if (Login.Actor.Value != null || Login.Actor.FieldName != null)
                    CheckField(Login.Actor, args);

                foreach (var field in Login.Actor.Fields)
                    CheckField(field, args);

                // Fails when child identity keys repeat or any child key equals the actor's own:
                // keys a, b, a give 2 distinct against 3 fields. Null keys count as equal, so two
                // fields without an IdentityKey also fail.
                if (Login.Actor.Fields.Select(f => f.IdentityKey).Distinct().Count() != Login.Actor.Fields.Count ||
                    Login.Actor.Fields.Any(f => f.IdentityKey == Login.Actor.IdentityKey))
                    args.Errors.Add(new CheckError($"There are two actor fields with same IdentityKey in SelfService task '{Title}'."));
            }

            Documents?.ForEach(d => d.Check(args, Title, DataSource != null));

            if(Documents != null && Documents.Distinct().Count() < Documents.Count)
                args.Errors.Add(new CheckError($"All documents are not distinct in SelfService task '{Title}'."));

            if (Properties != null) {
                // Simple and list properties share one name space, so a Property and a
                // ListProperty with the same name are reported too.
                var duplicateProperties = Properties.AllProperties.GroupBy(f => f.PropertyName).Where(g => g.Count() > 1);
                foreach (var d in duplicateProperties)
                    args.Errors.Add(new CheckError(
                        $"There are more than one field with the name '{d.Key}' in SelfService task '{Title}' in the guide '{args.GuideKey}'"));

                Properties.AllProperties.DoForEach(f => f.Check(args, Title));
            }

            args.PopCheckScope();
        }

        void CheckField(SelfServiceActorFieldDefinition fieldRef, CheckArgs args)
        {
            // The message names the field by its IdentityKey so that errors for several actor
            // fields can be told apart.
            FieldRefDefinition.Check(fieldRef, args, $"FieldName for IdentityKey '{fieldRef?.IdentityKey}' in task '{Title}'", ExpressionType.StringType);
        }

        void CheckFieldNamingText(string text, CheckArgs args)
        {
            // Every character must be a letter, digit or underscore: 'Case_1' passes, 'Case-1'
            // fails, and an empty prefix passes because All is true on no characters.
            if (!text.All(c => char.IsLetterOrDigit(c) || c == '_'))
                args.Errors.Add(new CheckError("Task '{0}' on process '{1}' in guide '{2}' has FieldNamingText with invalid characters.",
                    Title,
                    args.ProcessTitle,
                    args.GuideKey));
        }

        void CheckDaysToExpire(CheckArgs args)
        {
            if (DaysToExpire.IsNullOrWhiteSpace())
                return;

            var errors = new List<string>();
            // Validates the expression as an int display variable within the current record scope,
            // if any; messages are collected locally and then wrapped as CheckErrors.
            args.VarUtil.CheckTaskManagementDisplayVar(DaysToExpire, CheckVarArgs.StandardVarNamer, false, true, "int", $"'{Title}'", args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, args.RecordScope != null ? new List<string> {args.RecordScope.Name} : new List<string>(), errors);
            args.Errors.AddRange(errors.Select(msg => new CheckError(msg)));
        }

        protected override void CheckExecuteOnAttributes(CheckArgs args)
        {
            // The header layout's editability is passed through; a missing HeaderLayout counts as
            // not editable.
            CheckExecuteOnAttributes(args, $"SelfService task with ItemKey '{ItemKey}'",
                                     HeaderLayout != null && HeaderLayout.Editable, true);
        }

        public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            base.GetUsedFieldsInExpressions(fields, env);
            UsedFields.DoForEach(f => fields.Add(new IdentifierReference(f)));
            UsedFieldRefs.DoForEach(f => fields.Add(new IdentifierReference(f)));
        }
    }
}
