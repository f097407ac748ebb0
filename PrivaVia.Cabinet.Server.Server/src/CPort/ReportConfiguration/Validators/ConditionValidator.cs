/*
 * Base for condition validators. It indexes the foundation's columns and custom operators by id,
 * along with the standard operator set, and supplies predicate helpers that subclasses combine.
 * Failed checks add localized messages to a per-instance error list. Standard operators take
 * precedence over custom ones when an id is resolved, and argument counts are checked against each
 * operator's ArgumentNumber.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Validators;

using global::CPort.Domain.Enums;
using global::CPort.Domain.Foundation;
using global::CPort.Domain.Report;
using global::CPort.Domain.Report.Conditions;
using Linq;
using Utility;

internal abstract class ConditionValidator
{
    /// <summary>
    /// Localizes format strings through the default file localizer; subclasses also pass column and
    /// operator ids through it for display.
    /// </summary>
    protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    
    protected Dictionary<string, ReportFoundationColumn> Columns { get; }
    
    protected Dictionary<string, CustomReportOperator> CustomOperators { get; }
    
    /// <summary>
    /// Both standard-operator collections are built per instance from the same list, and
    /// ToDictionary throws if two standard operators share an Id.
    /// </summary>
    protected HashSet<string> StandardOperatorNames { get; } = StandardReportColumnOperator.AllOperators
        .Select(Operator => Operator.Id).ToHashSet();
    
    protected Dictionary<string, ReportColumnOperator> StandardOperators { get; } =
        StandardReportColumnOperator.AllOperators.ToDictionary(op => op.Id);

    /// <summary>
    /// Shared by every condition one instance validates, so messages accumulate across conditions
    /// and across repeated calls on the same instance.
    /// </summary>
    protected List<string> ConditionValidationErrors { get; } = new();

    /// <summary>
    /// ToDictionary throws if the foundation has duplicate column ids or duplicate custom operator
    /// ids.
    /// </summary>
    public ConditionValidator(IFoundation foundation)
    {
        Columns = foundation.Columns.ToDictionary(column => column.Id);
        CustomOperators = foundation.CustomOperators.ToDictionary(Operator => Operator.Id);
    }

    protected static bool ConditionHasColumn(ReportColumnConditionDTO condition) => !condition.ColumnId.IsNullOrEmpty();

    protected static bool ConditionHasOperator(ReportColumnConditionDTO condition) => !condition.OperatorId.IsNullOrEmpty();

    protected bool ConditionColumnExists(ReportColumnConditionDTO condition) => Columns.ContainsKey(condition.ColumnId);

    public abstract List<string> ValidateConditions();

    protected bool ConditionOperatorExists(ReportColumnConditionDTO condition)
    {
        return StandardOperatorNames.Contains(condition.OperatorId) || CustomOperators.ContainsKey(condition.OperatorId);
    }

    /// <summary>
    /// False for standard operators and for unknown ids. True only when the id names a custom
    /// operator whose ApplicableForColumns does not contain the condition's column.
    /// </summary>
    protected bool ConditionUsesCustomOperatorForNonApplicapleColumn(ReportColumnConditionDTO condition)
    {
        var isUsingCustomOperator = CustomOperators.TryGetValue(condition.OperatorId, out var customOperator);
        return isUsingCustomOperator && !customOperator!.ApplicableForColumns.Contains(condition.ColumnId);
    }

    /// <summary>
    /// Maps ArgumentNumber to the allowed argument count: None needs 0, One needs 1, Two needs 2,
    /// Any needs at least 1. For example, a Two operator given 3 arguments fails. Any other enum
    /// value throws NotImplementedException naming the operator and column. The operator must
    /// resolve through GetConditionOperator.
    /// </summary>
    protected bool ConditionHasAppropriateInputs(ReportColumnConditionDTO condition)
    {
        var conditionOperator = GetConditionOperator(condition);
        var numberOfInputs = condition.ColumnArguments.Count;

        switch (conditionOperator.ArgumentNumber)
        {
            case RequiredArguments.None:
                return numberOfInputs.Equals(0);
            case RequiredArguments.One:
                return numberOfInputs.Equals(1);
            case RequiredArguments.Two:
                return numberOfInputs.Equals(2);
            case RequiredArguments.Any:
                return numberOfInputs > 0;
            default:
                throw new NotImplementedException($"The {nameof(RequiredArguments)} type '{conditionOperator.ArgumentNumber}' " +
                                                  $"does not have a validation case for operator '{conditionOperator.Id}' and column '{condition.ColumnId}'");
        }
    }

    /// <summary>
    /// Standard ids are checked first, so a custom operator that shares a standard id is never
    /// returned. An id found in neither collection throws KeyNotFoundException.
    /// </summary>
    protected ReportColumnOperator GetConditionOperator(ReportColumnConditionDTO condition) => StandardOperatorNames.Contains(condition.OperatorId)
        ? StandardOperators[condition.OperatorId]
        : CustomOperators[condition.OperatorId];

    /// <summary>
    /// True when at least one argument fails the type check for the condition's column; that column
    /// must exist in Columns.
    /// </summary>
    protected bool ConditionValueHasIncorrectType(ReportColumnConditionDTO condition) =>
        condition.ColumnArguments.WhereNot(arg => ValueHasCorrectType(Columns[condition.ColumnId].ColumnType, arg.Value)).Any();

    /// <summary>
    /// Number accepts only what int.TryParse accepts, so "3.5" or a value beyond the int range
    /// fails. Bool accepts only integers equal to 0 or 1, so "1" passes and "true" does not. Text,
    /// DateTime and any other type always pass.
    /// </summary>
    protected static bool ValueHasCorrectType(ReportColumnDataType columnType, string value)
    {
        switch (columnType)
        {
            case ReportColumnDataType.Number:
                return int.TryParse(value, out var _);
            case ReportColumnDataType.Bool:
                var success = int.TryParse(value, out var parsedValue);
                return success && (parsedValue.Equals(0) || parsedValue.Equals(1));
            case ReportColumnDataType.Text:
            default:
                return true;
        }
    }

    /// <summary>
    /// Gives the localized type name used in messages; Text and any unlisted type fall back to the
    /// string label.
    /// </summary>
    protected string TranslateColumnType(string columnId)
    {
        var type = Columns[columnId].ColumnType;
           
        switch (type)
        {
            case ReportColumnDataType.Number:
                return _("Integer#type");
            case ReportColumnDataType.Bool:
                return _("Boolean#type");
            case ReportColumnDataType.DateTime:
                return _("Datetime#type");
            case ReportColumnDataType.Text:
            default:
                return _("String#type");
        }
    }

    /// <summary>
    /// Checks the argument count against ArgumentNumber like ConditionHasAppropriateInputs, but an
    /// unlisted ArgumentNumber yields false instead of throwing.
    /// </summary>
    protected bool ConditionHasCorrectNumberOfInputs(ReportColumnConditionDTO condition)
    {
        var inputType = GetConditionOperator(condition).ArgumentNumber;

        switch (inputType)
        {
            case RequiredArguments.None:
                return !condition.ColumnArguments.Any();
            case RequiredArguments.One:
                return condition.ColumnArguments.One();
            case RequiredArguments.Two:
                return condition.ColumnArguments.Count == 2;
            case RequiredArguments.Any:
                return condition.ColumnArguments.Any();
            default:
                return false;
        }
    }
}
