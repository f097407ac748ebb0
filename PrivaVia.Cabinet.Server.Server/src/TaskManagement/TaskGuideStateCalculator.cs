/*
 * Builds a read-only snapshot of a case's task guide. Calculate loads the case, its guide instance
 * and field definitions, and gets a calculation environment from TaskManagementService. It turns
 * each environment entry into a Field with a writable flag, going down into lists and rows through
 * ConvertItem, ConvertList and ConvertToRow. It also evaluates each process's and task's Visible
 * expression against the same environment. IdentifierDeclarations is set by Calculate and read by
 * ConvertItem and CalculatePredicate, so that state has to be in place before either of them runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;
using PrivaVia.Log;
using Expression = System.Linq.Expressions.Expression;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideStateCalculator
    {
        /// <summary>
        /// Receives warnings when an expression fails to evaluate, both during access checks and in
        /// visibility predicates.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuideStateCalculator));
        /// <summary>
        /// Method and class repositories are built once per instance and passed to both parsing and
        /// evaluation in CalculatePredicate.
        /// </summary>
        protected readonly IMethodRepository Methods;
        protected readonly IClassTypeRepository Classes;

        /// <summary>
        /// Stays null until Calculate copies it from the environment, so CalculateProcesses on a
        /// fresh instance has no declarations to parse with.
        /// </summary>
        protected IIdentifierDeclarations IdentifierDeclarations;

        public TaskGuideStateCalculator()
        {
            Methods = PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions.TaskManagementStandardMethods.BuildRepository();
            Classes = StandardClassTypes.BuildRepository();
        }

        /// <summary>
        /// Result for one process: the evaluated visibility plus the results for its tasks, matched
        /// to the guide by ItemKey.
        /// </summary>
        public class Process
        {
            public string ItemKey { get; set; }
            public bool Visible { get; set; }
            public List<Task> Tasks { get; set; }
        }

        /// <summary>
        /// Inside this class the name Task means this nested type, not System.Threading.Tasks.Task.
        /// </summary>
        public class Task
        {
            public string ItemKey { get; set; }
            public bool Visible { get; set; }
            /// <summary>
            /// Copied from TaskDTO.IsComplete as it is; unlike Visible, it is not evaluated here.
            /// </summary>
            public bool Complete { get; set; }
        }

        public class Field
        {
            public string Name { get; set; }
            public object Value { get; set; }
            // Read-only or writable
            public bool IsWritable { get; set; }

            public Field(string name, object value, bool isWritable)
            {
                this.Name = name;
                this.Value = value;
                this.IsWritable = isWritable;
            }
        }

        /// <summary>
        /// Keyed by field name; the indexer overwrites, so a repeated name keeps the last field
        /// instead of throwing.
        /// </summary>
        public class Record : Dictionary<string, Field>
        {
            public Record(IEnumerable<Field> fields)
            {
                foreach (var f in fields)
                    this[f.Name] = f;
            }
        }

        public class Row : Record
        {
            public Row(IEnumerable<Field> fields) : base(fields)
            {
            }
        }

        /// <summary>
        /// Non-generic, so List&lt;Process&gt; and List&lt;Task&gt; in this class still resolve to
        /// the generic list by arity.
        /// </summary>
        public class List : System.Collections.Generic.List<Row>
        {
            public List(IEnumerable<Row> collection) : base(collection)
            {
            }
        }

        public class TaskGuideState
        {
            public string TaskGuideKey { get; set; }
            public Record Fields { get; set; }
            public List<Process> Processes { get; set; }
        }

        /// <summary>
        /// Calculates the state of the task guide of a case: its fields and the state of its processes and tasks
        /// </summary>
        public TaskGuideState Calculate(long caseNodeId)
        {
            var taskManagementService = new TaskManagementService();
            var taskGuideHandler = new TaskGuideHandler();
            // The case returned by this read-access check is what the calculation environment is
            // built from.
            var f2Case = new CaseService().VerifyAccessToCase(caseNodeId, CaseService.AccessTypeEnum.Read, false, true);
            var instance = new TaskGuideInstanceHandler().GetFromCaseNodeId(caseNodeId, true);
            // The stored guide is found through the instance's TaskGuideId, and its
            // InfoFieldsXml_Id selects the field definitions.
            var taskGuide = taskGuideHandler.Get(instance.TaskGuideId, false);
            var fieldDefinitions = new TaskGuideFieldsService().GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);
            // The guide DTO supplies the process and task structure and the key of the returned
            // state.
            var guide = taskManagementService.GetTaskGuide(new GetTaskGuideArgs { CaseNodeId = caseNodeId });

            // The result supplies the identifier declarations, the field data used by the
            // validator and the variable values that every later step reads.
            var env = taskManagementService.GetAllVarValuesWithEnvironment(
                f2Case,
                instance.Id,
                taskGuide,
                (ExtensionRecord)null,
                (Dictionary<string, object>)null,
                false, false, false, true, false,
                fieldDefinitions,
                false,
                (IReadOnlyList<VarDTO>)null,
                (ExtensionRecordDTO)null);

            // Must be stored before ConvertItem and CalculatePredicate run, because both read it.
            IdentifierDeclarations = env.IdentifierDeclarations;

            var validator = new TaskGuideFieldAccessValidator(env.FieldsDataDTO, env.IdentifierDeclarations, env.GlobalCalculationEnvironment);
            // Shared by the whole conversion; it holds only the lists on the current recursion
            // path and lets ConvertList cut a list that contains itself.
            var includedLists = new HashSet<object>();

            // Top-level entries have no parent list, no row id and no forced writability; skipped
            // names come back as null and are dropped here.
            var fields = new Record(env.GlobalCalculationEnvironment
                .Select(f => ConvertItem(f.Key, f.Value, includedLists, env.GlobalCalculationEnvironment, null, null, validator, null))
                .Where(f => f != null));

            var processes = CalculateProcesses(guide, env.GlobalCalculationEnvironment);

            return new TaskGuideState
            {
                TaskGuideKey = guide.TaskGuideKey,
                Processes = processes,
                Fields = fields,
            };
        }

        // Recursively convert any IList or ExtensionRecord/ExtensionRow in the value to Lists and Rows
        private Field ConvertItem(string name, object value, HashSet<object> includedLists, Dictionary<string, object> calculationEnvironment, string parentFieldName, Guid? rowId, TaskGuideFieldAccessValidator validator,
            bool? specificWritable)
        {
            // These entries are left out of the state; returning null makes every caller filter
            // them away.
            if (name == "Parent" || name == "#RecordId" || name == "F2Case")
                return null;

            // Fields start writable, and each branch below can clear that.
            var writable = true;

            RecordType recordType = null;
            // Inside a list, the list property's declared item record type is looked up so that
            // variables declared on rows can be recognised.
            if (parentFieldName != null && IdentifierDeclarations.IsProperty(parentFieldName))
            {
                var prop = IdentifierDeclarations.GetProperty(parentFieldName);
                if (prop.Type is ListType listType)
                    recordType = listType.ItemType as RecordType;
            }

            // A forced value from an enclosing list wins. The branches below set it to false, so
            // it reaches every nested field: a top-level variable holding a list makes all its
            // rows' fields read-only without validating them.
            if (specificWritable != null)
            {
                writable = specificWritable.Value;
            }
            else if (parentFieldName == null && IdentifierDeclarations.IsVariable(name))
            {
                writable = false;
                specificWritable = false;
            }
            else if (TaskGuideConstants.AllBuiltinNames.Contains(name))
            {
                writable = false;
                specificWritable = false;
            }
            else if (parentFieldName != null && recordType != null && recordType.IsVariable(name))
            {
                writable = false;
                specificWritable = false;
            }
            else
            {
                // Determine if field can be edited or not
                try
                {
                    // A field inside a row is checked with the row id and the parent list's name;
                    // a top-level field is checked on its own.
                    if (parentFieldName != null)
                    {
                        var args = new ExtensionRecordService.RowValidationArgs(
                            rowId,
                            new ExtensionRecordService.FieldValidationArgs(parentFieldName),
                            new List<ExtensionRecordService.FieldValidationArgs>
                            {
                                new ExtensionRecordService.FieldValidationArgs(name)
                            });

                        validator.VerifyRowAccess(args);
                    }
                    else
                    {
                        validator.VerifyAccess(new ExtensionRecordService.FieldValidationArgs(name));
                    }
                }
                catch (ValidationException)
                {
                    // A failed check only clears this field; specificWritable stays null, so
                    // nested fields are still validated one by one.
                    writable = false;
                }
                catch (EvaluationException ex)
                {
                    // An expression failing during the access check is logged and also makes the
                    // field read-only.
                    Logger.Warn(ex);
                    writable = false;
                }
            }

            // If value is null - do not continue because unbound properties that are not explicitly set to null may be null as well
            if (value == null)
                return new Field(name, null, writable);

            // Any IList, arrays included, becomes a list of rows; other values are kept unchanged.
            if (value is IList listValue)
                return ConvertList(name, listValue, writable, includedLists, calculationEnvironment, validator, specificWritable);

            if (value is System.Collections.Generic.List<ExtensionRow> extRowList)
                return ConvertList(name, extRowList, writable, includedLists, calculationEnvironment, validator, specificWritable);

            return new Field(name, value, writable);
        }

        /// <summary>
        /// A list already on the current path gives a null value, which stops infinite recursion.
        /// Because the list is removed again afterwards, the same list met twice as siblings is
        /// converted both times. Membership uses each list's own equality, which for List&lt;T&gt;
        /// and arrays is reference identity.
        /// </summary>
        private Field ConvertList(string name, IList listValue, bool writable, HashSet<object> includedLists, Dictionary<string, object> calculationEnvironment, TaskGuideFieldAccessValidator validator, bool? specificWritable)
        {
            // Check whether the list is "recursive". If it is don't include it in the state
            if (includedLists.Contains(listValue))
                return new Field(name, null, writable);

            includedLists.Add(listValue);
            // The List constructor enumerates the lazy Select at once, so the whole nested
            // conversion happens while the list is marked in includedLists. Entries that
            // ConvertToRow cannot convert stay in the list as null rows.
            var rows = new List(listValue.Cast<object>()
                .Select(row => ConvertToRow(name, row, includedLists, calculationEnvironment, validator, specificWritable)));
            // The mark is removed after conversion so the set holds only ancestors, not every list
            // seen.
            includedLists.Remove(listValue);

            return new Field(name, rows, writable);

        }

        /// <summary>
        /// The list's name becomes the parent field name for each row field, which makes
        /// ConvertItem use row-level access checks.
        /// </summary>
        private Row ConvertToRow(string listName, object row, HashSet<object> includedLists, Dictionary<string, object> calculationEnvironment, TaskGuideFieldAccessValidator validator, bool? specificWritable)
        {
            if (row is IDictionary<string, object> dynamicRow)
            {
                // The row id is used only when "#RecordId" holds a Guid; otherwise fields are
                // checked with a null row id. The "#RecordId" entry itself is then skipped by
                // ConvertItem.
                if (dynamicRow.TryGetValue("#RecordId", out var rowIdField) && rowIdField is Guid rowId)
                {
                    return new Row(dynamicRow
                        .Select(field => ConvertItem(field.Key, field.Value, includedLists, calculationEnvironment, listName, rowId,
                            validator, specificWritable)).Where(field => field != null));
                }

                return new Row(dynamicRow
                    .Select(field => ConvertItem(field.Key, field.Value, includedLists, calculationEnvironment, listName, null,
                        validator, specificWritable)).Where(field => field != null));
            }

            // ExtensionRow
            if (row is ExtensionRow extRow)
            {
                // Extension rows carry their own Id, which is passed as the row id for access
                // checks.
                return new Row(extRow
                    .GetFields()
                    .Select(field => ConvertItem(
                                field.Name,
                                field.Value,
                                includedLists,
                                calculationEnvironment,
                                listName, extRow.Id,
                                validator, specificWritable
                            )
                    ).Where(field => field != null))
                    ;
            }

            // Row types other than dictionaries and extension rows give null.
            return null;
        }

        /// <summary>
        /// Calculates the (visible and complete) state of processes and tasks in a task guide
        /// </summary>
        protected List<Process> CalculateProcesses(TaskGuideDTO guide, Dictionary<string, object> calculationEnvironment)
        {
            // Every process is evaluated against the same environment, in guide order.
            return guide.Process.Processes.Select(p => CalculateProcess(p, calculationEnvironment)).ToList();
        }

        private Process CalculateProcess(ProcessDTO p, Dictionary<string, object> calculationEnvironment)
        {
            // A null or empty expression means visible.
            var visible = CalculatePredicate(p.Visible, calculationEnvironment);

            return new Process
            {
                ItemKey = p.ItemKey,
                Visible = visible,
                Tasks = CalculateTasks(p.Tasks, calculationEnvironment),
            };
        }

        private List<Task> CalculateTasks(TaskDTO[] tasks, Dictionary<string, object> calculationEnvironment)
        {
            return tasks.Select(t => CalculateTask(t, calculationEnvironment)).ToList();
        }

        private Task CalculateTask(TaskDTO t, Dictionary<string, object> calculationEnvironment)
        {
            // Task visibility is evaluated on its own and does not depend on whether its process
            // is visible.
            var visible = CalculatePredicate(t.Visible, calculationEnvironment);

            return new Task
            {
                ItemKey = t.ItemKey,
                Visible = visible,
                Complete = t.IsComplete,
            };
        }

        /// <summary>
        /// The expression is parsed again on each call. No expression gives true, and an evaluation
        /// failure is logged and gives false. Only EvaluationException is caught, so other
        /// exceptions reach Calculate.
        /// </summary>
        private bool CalculatePredicate(string exprString, Dictionary<string, object> calculationEnvironment)
        {
            if (string.IsNullOrEmpty(exprString))
                return true;

            try
            {
                var expr = ExpressionParser.ParseAndConvert(
                        exprString,
                        TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings,
                        IdentifierDeclarations,
                        Methods,
                        Classes)
                    .EvaluatePredicate(calculationEnvironment, Methods, Classes);

                return expr;
            }
            catch (EvaluationException ex)
            {
                Logger.Warn(ex);
                return false;
            }
        }
    }
}
