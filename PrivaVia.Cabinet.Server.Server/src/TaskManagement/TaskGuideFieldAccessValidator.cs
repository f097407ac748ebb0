/*
 * Checks a task guide user's edits against the Writable, AddRecordAccess and DeleteRecordAccess
 * rule expressions declared on fields, lists and record types, and throws a ValidationException
 * when a rule evaluates to false. Initialize turns the field declarations into a name-keyed map of
 * FieldDefinition or ListFieldDefinition objects, keeping only fields that carry some rule. It
 * pairs that map with a calculation environment of current values. PromoteRow and DemoteRow push
 * and pop a row's member definitions and a row-level environment on two parallel history lists, so
 * checks made inside a row see that row's rules and values. Rule text is parsed into an expression
 * on first use and cached on its definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using static PrivaVia.Cabinet.Server.Server.Extensions.ExtensionRecordService;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Collections.Dictionary;
using static PrivaVia.Product.F2.Common.TaskManagement.TaskGuideExpressionConversion;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Can be built from a case and task guide instance, which loads the values itself, or from
    /// declarations and an environment that are already loaded; both routes end in Initialize.
    /// </summary>
    public class TaskGuideFieldAccessValidator : FieldAccessValidatorBase
    {
        /// <summary>
        /// Localization delegate used to format the access-denied messages in the nested
        /// definitions.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        //historik för FieldDefinitions och CalculationEnvironment skapas för att kunna validera rowaccess
        //i VerifyDeleteRowAccessExpression (CalculationEnvironmentHistory[CalculationEnvironmentHistory.Count - 2])
        private List<IDictionary<string, FieldDefinition>> FieldDefinitionsHistory = new();
        /// <summary>
        /// Both lists hold the same number of entries: index 0 is the top level set up by
        /// Initialize, each successful PromoteRow adds one entry to each, and DemoteRow removes one
        /// from each.
        /// </summary>
        private List<IReadOnlyDictionary<string, object>> CalculationEnvironmentHistory = new();

        // Current values for field definitions and calculation environment
        private IDictionary<string, FieldDefinition> FieldDefinitions
        {
            // Reading returns the newest entry and throws if the list is empty, as it is before
            // Initialize; assigning appends a new level instead of replacing the current one, so
            // DemoteRow can return to the previous level.
            get => FieldDefinitionsHistory.Last();
            set => FieldDefinitionsHistory.Add(value);
        }

        private IReadOnlyDictionary<string, object> CalculationEnvironment
        {
            get => CalculationEnvironmentHistory.Last();
            set => CalculationEnvironmentHistory.Add(value);
        }

        public TaskGuideFieldAccessValidator(
            TaskManagementService ts,
            long caseNodeId,
            long taskGuideInstanceId,
            TaskGuide guide,
            ExtensionRecord newRecord,
            Dictionary<string, object> initialListScope = null)
        {
            // Read access to the case is verified first, and the values below are loaded for the
            // verified case.
            var verifiedCase = new CaseService().VerifyAccessToCase(caseNodeId, CaseService.AccessTypeEnum.Read);

            var infoFields = new TaskGuideFieldsService()
                .GetInfoFieldsFromCaseNodeId(caseNodeId);

            // Loads the field declarations, identifier declarations and current values without
            // layout, anonymous variables, search template data or extended identifier data, and
            // without taking a lock; Initialize uses only these three parts.
            var calcEnv =
                ts.GetAllVarValuesWithEnvironment(
                    verifiedCase,
                    taskGuideInstanceId,
                    guide,
                    newRecord,
                    initialListScope,
                    excludeVarValues: false,
                    includeLayout: false,
                    includeAnonymousVariables: false,
                    includeSearchTemplateData: false,
                    includeExtendedIdentifierData: false,
                    infoFields: infoFields,
                    useLock: false);

            Initialize(
                calcEnv.FieldsDataDTO,
                calcEnv.IdentifierDeclarations,
                calcEnv.GlobalCalculationEnvironment);
        }

        /// <summary>
        /// Skips the case access check and value loading; the caller supplies the declarations and
        /// the global environment directly.
        /// </summary>
        public TaskGuideFieldAccessValidator(IFieldDefinitions fieldDefinitions, IIdentifierDeclarations identifierDeclarations, Dictionary<string, object> globalCalculationEnvironment)
        {
            Initialize(fieldDefinitions, identifierDeclarations, globalCalculationEnvironment);
        }

        /// <summary>
        /// Returns true at the first field that has a Writable expression, or at the first list
        /// field whose record type has one; member-level rules and add or delete row rules are not
        /// examined here. An empty field set returns false.
        /// </summary>
        public static bool HasAnyWritableFields(InfoFieldsDefinition fieldDefinitions)
        {
            foreach (var f in fieldDefinitions.Fields)
            {
                if (f.Writable?.GetExpression() != null)
                    return true;

                if (fieldDefinitions.IsListField(f.Name))
                {
                    var listType = fieldDefinitions.GetListType(f.Type);
                    // A list field whose type is not a known list type stops the scan with a
                    // ValidationException instead of being skipped.
                    if (listType == null)
                        throw new ValidationException($"Unknown list type '{f.Type}' for field '{f.Name}'.");

                    var recordType = fieldDefinitions.GetRecordType(listType.RecordType);

                    if (recordType.Writable?.GetExpression() != null)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pushes the global environment and an empty definitions map as the first history level,
        /// then fills that map. The standard method and class type repositories are built once and
        /// shared by every definition, which parses and evaluates its rule with them.
        /// </summary>
        protected void Initialize(IFieldDefinitions fieldDefinitions, IIdentifierDeclarations identifierDeclarations, Dictionary<string, object> globalCalculationEnvironment)
        {
            CalculationEnvironment = globalCalculationEnvironment;
            var methods = TaskManagementStandardMethods.BuildRepository();
            var classes = StandardClassTypes.BuildRepository();

            FieldDefinitions = new Dictionary<string, FieldDefinition>();

            foreach (var fd in fieldDefinitions.FieldDeclarations)
            {
                if (identifierDeclarations.IsListType(fd.Type))
                {
                    // Resolves the list type named by the field, then the record type named by
                    // that list; First throws if either name has no match.
                    var rtd = fieldDefinitions.Records.First(r => r.Name == fieldDefinitions.Lists.First(l => l.Name == fd.Type).Type);

                    // The list gets a definition if the list field itself, its record type, or its
                    // add or delete row rule has text, or if any record member is writable;
                    // otherwise it is left out and edits to it are not checked here.
                    var lc1 = !string.IsNullOrEmpty(fd.Writable) || !string.IsNullOrEmpty(rtd.Writable) || !string.IsNullOrEmpty(rtd.AddRecordAccess) || !string.IsNullOrEmpty(rtd.DeleteRecordAccess);
                    var lc2 = rtd.Members.Any(rtm => !string.IsNullOrEmpty(rtm.Writable));

                    if (lc1 || lc2)
                    {
                        // Two child scopes are made: row and delete rules use one where
                        // PromoteList adds Parent with the list field's type, and the add row rule
                        // uses one where Parent is only declared as a property.
                        var recordIdentifierDeclarations = identifierDeclarations.CreateNewScope();
                        recordIdentifierDeclarations.PromoteList(new Property("Parent", identifierDeclarations.GetProperty(fd.Name).Type));

                        var addRecordIdentifierDeclarations = identifierDeclarations.CreateNewScope();
                        addRecordIdentifierDeclarations.DeclareProperty(new Property("Parent", identifierDeclarations.GetProperty(fd.Name).Type));

                        // Only writable members get definitions, keyed by member name, and a
                        // duplicate name makes ToDictionary throw; this map is what PromoteRow
                        // pushes for a row of this list.
                        var recordFieldDefinitions = rtd.Members.Where(m => !string.IsNullOrEmpty(m.Writable)).ToDictionary(m => m.Name, m => new FieldDefinition(m, recordIdentifierDeclarations, methods, classes));
                        FieldDefinitions.Add(fd.Name, new ListFieldDefinition(fd, identifierDeclarations, recordIdentifierDeclarations, addRecordIdentifierDeclarations, methods, classes, rtd.AddRecordAccess, rtd.Writable, rtd.DeleteRecordAccess, recordFieldDefinitions));
                    }
                }
                else
                {
                    // A plain field without Writable text gets no entry, so VerifyAccess lets any
                    // change to it through.
                    if (!string.IsNullOrEmpty(fd.Writable))
                        FieldDefinitions.Add(fd.Name, new FieldDefinition(fd, identifierDeclarations, methods, classes));
                }
            }
        }

        public override void VerifyAccess(FieldValidationArgs args)
        {
            // Fields with no entry at the current level carry no rule and pass; inside a promoted
            // row the lookup uses that row's member definitions and environment.
            if (FieldDefinitions.TryGetValue(args.FieldName, out var fd))
            {
                fd.VerifyAccess(CalculationEnvironment);
            }
        }

        protected override void VerifyDeleteRowAccessExpression(RowValidationArgs args)
        {
            // Reads one level below the top, where the list's own definition sits once its row has
            // been promoted. For example, after Initialize and one PromoteRow the count is 2, so
            // index 0 is the top-level map holding the list. With only one level the index is -1
            // and the access throws. The rule itself is evaluated against the row's environment.
            if (FieldDefinitionsHistory[FieldDefinitionsHistory.Count - 2].TryGetValue(args.Parent.FieldName, out var fd)
                && fd is ListFieldDefinition lfd)
            {
                lfd.VerifyDeleteRecordAccess(CalculationEnvironment);
            }
        }

        protected override void VerifyAddRowAccessExpression(RowValidationArgs args)
        {
            // Unlike the row and delete checks, this looks in the current level, so the list must
            // be among the definitions in effect without a promoted row.
            if (FieldDefinitions.TryGetValue(args.Parent.FieldName, out var fd)
                && fd is ListFieldDefinition lfd)
            {
                lfd.VerifyAddRecordAccess(CalculationEnvironment);
            }
        }

        protected override void VerifyRowAccessExpression(RowValidationArgs args)
        {
            // Uses the same lookup one level down as the delete check; the rule evaluated is the
            // record type's Writable text.
            if (FieldDefinitionsHistory[FieldDefinitionsHistory.Count - 2].TryGetValue(args.Parent.FieldName, out var fd)
                && fd is ListFieldDefinition lfd)
            {
                lfd.VerifyRecordAccess(CalculationEnvironment);
            }
        }

        protected override bool PromoteRow(string listName, Guid? rowId)
        {
            // Returns false without pushing anything when the list has no definition, has no value
            // in the environment, or has no row whose #RecordId equals rowId; a null rowId never
            // matches. DemoteRow should undo only a call that returned true.
            if (!FieldDefinitions.TryGetValue(listName, out var fd))
                return false;
            // A name mapped to a plain FieldDefinition makes this cast throw.
            var lfd = (ListFieldDefinition)fd;

            if (!CalculationEnvironment.TryGetValue(listName, out var listValue))
                return false;

            // The list value must be a List<Dictionary<string, object>>, and each row checked
            // before a match must have a #RecordId key, or the cast or the indexer throws.
            IReadOnlyDictionary<string, object> record = ((List<Dictionary<string, object>>)listValue).FirstOrDefault(r => rowId.HasValue && rowId.Equals(r["#RecordId"]));
            if (record == null)
                return false;

            // Wraps the row together with the current environment and pushes it, then pushes the
            // row's member definitions; pushing both keeps the two histories the same length.
            record = new BinaryStackDictionary<string, object>(record, CalculationEnvironment);
            CalculationEnvironment = record;
            FieldDefinitions = lfd.RecordFieldDefinitions;

            return true;
        }

        /// <summary>
        /// Pops one level from each history and returns to the enclosing list or the top level;
        /// with only the top level left, this empties both lists and later reads throw.
        /// </summary>
        protected override void DemoteRow()
        {
            FieldDefinitionsHistory.RemoveAt(FieldDefinitionsHistory.Count - 1);
            CalculationEnvironmentHistory.RemoveAt(CalculationEnvironmentHistory.Count - 1);
        }

        /// <summary>
        /// Holds one field's declaration, the scope its Writable text is parsed in, and the shared
        /// repositories; the parsed expression is cached in WritableExpr.
        /// </summary>
        private class FieldDefinition
        {
            protected readonly FieldsDataDTO.FieldDeclaration Base;
            protected readonly IIdentifierDeclarations IdentifierDeclarations;
            protected readonly IMethodRepository Methods;
            protected readonly IClassTypeRepository Classes;

            public Expr WritableExpr { get; protected set; }

            public FieldDefinition(FieldsDataDTO.FieldDeclaration f, IIdentifierDeclarations identifierDeclarations, IMethodRepository methods, IClassTypeRepository classes)
            {
                Base = f;
                IdentifierDeclarations = identifierDeclarations;
                Methods = methods;
                Classes = classes;
                WritableExpr = null;
            }

            public virtual void VerifyAccess(IReadOnlyDictionary<string, object> calculationEnvironment)
            {
                // Parsing happens on the first check, not in Initialize, so a malformed rule only
                // fails when that field is first verified.
                if (WritableExpr == null)
                {
                    WritableExpr = ExpressionParser.ParseAndConvert(Base.Writable, TaskGuideExpressionConverterSettings, IdentifierDeclarations, Methods, Classes);
                }
                
                // Evaluates the rule as a predicate over the given values; false means the user
                // may not change this field.
                var result = WritableExpr.EvaluatePredicate(calculationEnvironment, Methods, Classes);
                if (!result)
                {
                    throw new ValidationException(_(@"Write access to field '{0}' denied - user is not allowed to update this field value.", Base.DisplayTitle));
                }
            }
        }

        /// <summary>
        /// Holds a list field's own Writable rule, its record type's rules for changing, adding and
        /// deleting rows, and the member definitions for its rows; each row rule is parsed on first
        /// use and cached.
        /// </summary>
        private class ListFieldDefinition : FieldDefinition
        {
            public IDictionary<string, FieldDefinition> RecordFieldDefinitions;
            private IIdentifierDeclarations RecordIdentifierDeclarations;
            private string AddRecordAccess;
            private Expr AddRecordAccessExpr;
            private string RecordAccess;
            private Expr RecordAccessExpr;
            private string DeleteRecordAccess;
            private Expr DeleteRecordAccessExpr;
            private IIdentifierDeclarations AddRecordIdentifierDeclarations;

            public ListFieldDefinition(
                FieldsDataDTO.FieldDeclaration f,
                IIdentifierDeclarations identifierDeclarations,
                IIdentifierDeclarations recordIdentifierDeclarations,
                IIdentifierDeclarations addRecordIdentifierDeclarations,
                IMethodRepository methods, IClassTypeRepository classes, string addRecordAccess, string recordAccess, string deleteRecordAccess, IDictionary<string, FieldDefinition> recordFieldDefinitions)
                : base(f, identifierDeclarations, methods, classes)
            {
                RecordFieldDefinitions = recordFieldDefinitions;
                RecordIdentifierDeclarations = recordIdentifierDeclarations;
                AddRecordAccess = addRecordAccess;
                RecordAccess = recordAccess;
                DeleteRecordAccess = deleteRecordAccess;
                AddRecordIdentifierDeclarations = addRecordIdentifierDeclarations;
            }

            public override void VerifyAccess(IReadOnlyDictionary<string, object> calculationEnvironment)
            {
                // A list can be present only because of row or member rules, so its own Writable
                // text may be empty, and then no list-level check is made.
                if (!string.IsNullOrEmpty(Base.Writable))
                    base.VerifyAccess(calculationEnvironment);
            }

            public virtual void VerifyAddRecordAccess(IReadOnlyDictionary<string, object> calculationEnvironment)
            {
                // No add row rule means adding is allowed; the change and delete checks below
                // follow the same pattern.
                if (string.IsNullOrEmpty(AddRecordAccess))
                    return;

                if (AddRecordAccessExpr == null)
                {
                    // Parsed in the add scope, where Parent is only declared, unlike the change
                    // and delete rules, which use the row scope.
                    AddRecordAccessExpr = ExpressionParser.ParseAndConvert(AddRecordAccess, TaskGuideExpressionConverterSettings, AddRecordIdentifierDeclarations, Methods, Classes);
                }

                var result = AddRecordAccessExpr.EvaluatePredicate(calculationEnvironment, Methods, Classes);
                if (!result)
                {
                    throw new ValidationException(_("Add row access to list '{0}' denied - user is not allowed to add a row to this list.", Base.DisplayTitle));
                }
            }

            public virtual void VerifyRecordAccess(IReadOnlyDictionary<string, object> calculationEnvironment)
            {
                if (string.IsNullOrEmpty(RecordAccess))
                    return;

                if (RecordAccessExpr == null)
                {
                    RecordAccessExpr = ExpressionParser.ParseAndConvert(RecordAccess, TaskGuideExpressionConverterSettings, RecordIdentifierDeclarations, Methods, Classes);
                }

                var result = RecordAccessExpr.EvaluatePredicate(calculationEnvironment, Methods, Classes);
                if (!result)
                {
                    throw new ValidationException(_("Access to row in list '{0}' denied - user is not allowed to change rows in this list.", Base.DisplayTitle));
                }
            }

            public virtual void VerifyDeleteRecordAccess(IReadOnlyDictionary<string, object> calculationEnvironment)
            {
                if (string.IsNullOrEmpty(DeleteRecordAccess))
                    return;

                if (DeleteRecordAccessExpr == null)
                {
                    DeleteRecordAccessExpr = ExpressionParser.ParseAndConvert(DeleteRecordAccess, TaskGuideExpressionConverterSettings, RecordIdentifierDeclarations, Methods, Classes);
                }

                var result = DeleteRecordAccessExpr.EvaluatePredicate(calculationEnvironment, Methods, Classes);
                if (!result)
                {
                    throw new ValidationException(_("Delete row access to list '{0}' denied - user is not allowed to delete a row in this list.", Base.DisplayTitle));
                }
            }
        }
    }
}
