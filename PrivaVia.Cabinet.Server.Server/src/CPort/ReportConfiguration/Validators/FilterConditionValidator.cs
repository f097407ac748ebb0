/*
 * Validates a report's filter conditions. Each failed check adds a localized message, numbered by
 * the condition's 1-based position, to the inherited list, and the list is returned without
 * throwing. Checks that look up a column or operator run only when that id is present and known,
 * so a missing or unknown id produces messages rather than exceptions.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Validators;
using global::CPort.Domain.Foundation;
using global::CPort.Domain.Report.Conditions;
using Linq;
using global::PrivaVia.Log;
using Utility;

internal class FilterConditionValidator : ConditionValidator
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(FilterConditionValidator));
    
    private List<ReportColumnConditionDTO> FilterConditons { get; }
    
    public FilterConditionValidator(List<ReportColumnConditionDTO> filterConditons, IFoundation foundation) : base(foundation)
    {
        FilterConditons = filterConditons;
    }

    public override List<string> ValidateConditions()
    {
        Logger.Info("Validating Filter conditions");

        // IndexOf returns the first matching position, so a condition that appears twice in the
        // list reports the first position both times.
        foreach (var condition in FilterConditons)
            ValidateFilterCondition(condition, FilterConditons.IndexOf(condition) + 1);

        return ConditionValidationErrors;
    }
    
    private void ValidateFilterCondition(ReportColumnConditionDTO filterCondition, int index)
    {
        // A missing column and a missing operator are reported independently, so one condition can
        // yield both messages.
        if (!ConditionHasColumn(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} has no column selected", index));

        if (!ConditionHasOperator(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} is missing an operator", index));

        // Existence is checked only when an id is present, so an empty id gets only the "missing"
        // message.
        if (ConditionHasColumn(filterCondition) && !ConditionColumnExists(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} uses column {1}, but no such column exists in foundation", index, _(filterCondition.ColumnId)));

        if (ConditionHasOperator(filterCondition) && !ConditionOperatorExists(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} uses operator {1}, but no such operator exists in foundation", index,
                _(filterCondition.OperatorId)));

        // Runs only while the shared list is still empty, meaning no error has been recorded for
        // this or any earlier condition. Once any condition fails, later conditions skip this
        // check. The guard also ensures the operator is known before it is resolved.
        if (ConditionValidationErrors.IsNullOrEmpty() && !ConditionHasAppropriateInputs(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} is missing one or more values", index));

        // The checks from here on run even after earlier failures, each only when the column or
        // operator it needs is present and known.
        if (ConditionHasOperator(filterCondition) && ConditionUsesCustomOperatorForNonApplicapleColumn(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} uses Operator {1}, which is not applicable for column {2}", index,
                _(filterCondition.OperatorId), _(filterCondition.ColumnId)));

        // Requires the column to exist because the type check indexes Columns by the condition's
        // ColumnId.
        if (ConditionHasColumn(filterCondition) && ConditionColumnExists(filterCondition) && ConditionValueHasIncorrectType(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} expected a value of type {1}", index, TranslateColumnType(filterCondition.ColumnId)));

        // This rule nearly matches the check above, so a condition with no earlier errors can get
        // both messages. For example, a One operator with no arguments reports both "missing one
        // or more values" and the mismatch.
        if (ConditionHasOperator(filterCondition) && ConditionOperatorExists(filterCondition) && !ConditionHasCorrectNumberOfInputs(filterCondition))
            ConditionValidationErrors.Add(_("Filter condition {0} has a mismatch in the number of actual and expected inputs", index));
    }
}
