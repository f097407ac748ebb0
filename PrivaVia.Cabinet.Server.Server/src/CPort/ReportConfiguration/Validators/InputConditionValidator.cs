/*
 * Validates input conditions in two ways. ValidateConditions runs only the structural checks and
 * returns the messages. ValidateInputConditionsAndValues also checks each structurally valid
 * condition's argument count and value types, then throws ConfigurationValidationException
 * carrying every message if there are any. An input condition must also use an operator that takes
 * arguments. Conditions are numbered by their 1-based position.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Validators;

using global::CPort.Domain.Exceptions;
using global::CPort.Domain.Foundation;
using global::CPort.Domain.Report.Conditions;
using Linq;
using global::PrivaVia.Log;
using Utility;

internal class InputConditionValidator : ConditionValidator
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(InputConditionValidator));
    
    private List<ReportColumnConditionDTO> InputConditions { get; }
 
    public InputConditionValidator(List<ReportColumnConditionDTO> inputConditions, IFoundation foundation) : base(foundation)
    {
        InputConditions = inputConditions;
    }
    
    /// <summary>
    /// Checks all conditions before throwing, so one exception lists every failing condition; it
    /// returns normally when no message was added.
    /// </summary>
    public void ValidateInputConditionsAndValues()
    {
        Logger.Info("Validating inputs conditions alongside their user inputs");
        
        foreach (var condition in InputConditions)
            ValidateInputConditionWithValue(condition, InputConditions.IndexOf(condition) + 1);
        
        if (ConditionValidationErrors.Any())
            throw new ConfigurationValidationException(ConditionValidationErrors);
    }

    private void ValidateInputConditionWithValue(ReportColumnConditionDTO condition, int index)
    {
        // Counting from a snapshot means only this condition's new messages decide whether its
        // value checks are skipped; errors from earlier conditions do not block them.
        var errorCountBefore = ConditionValidationErrors.Count;
        ValidateInputCondition(condition, index);

        // The value checks run only when the structural checks passed, since an unknown operator
        // or column would throw here instead of adding an error.
        if (ConditionValidationErrors.Count > errorCountBefore)
            return;

        // The count and type messages are independent, so a condition can receive both.
        if (!ConditionHasAppropriateInputs(condition))
            ConditionValidationErrors.Add(_("Input condition {0} is missing one or more values", index));

        if (ConditionValueHasIncorrectType(condition))
            ConditionValidationErrors.Add(_("Input condition {0} expected a value of type {1}", index, TranslateColumnType(condition.ColumnId)));
    }

    /// <summary>
    /// Never throws. It appends to the same list ValidateInputConditionsAndValues uses, so calling
    /// both on one instance repeats the structural messages.
    /// </summary>
    public override List<string> ValidateConditions()
    {
        Logger.Info("Validating input conditions");
        
        foreach (var condition in InputConditions)
            ValidateInputCondition(condition, InputConditions.IndexOf(condition) + 1);

        return ConditionValidationErrors;
    }
    
    /// <summary>
    /// Each check adds its own message, so one condition can produce several.
    /// </summary>
    private void ValidateInputCondition(ReportColumnConditionDTO inputCondition, int index)
    {
        if (!ConditionHasColumn(inputCondition))
            ConditionValidationErrors.Add(_("Input condition {0} has no column selected", index));

        if (!ConditionHasOperator(inputCondition))
            ConditionValidationErrors.Add(_("Input condition {0} is missing an operator", index));

        if (!ConditionColumnExists(inputCondition))
            ConditionValidationErrors.Add(_("Input condition {0} uses column {1}, but no such column exists in foundation", index, _(inputCondition.ColumnId)));

        if (!ConditionOperatorExists(inputCondition))
            ConditionValidationErrors.Add(_("Input condition {0} uses operator {1}, but no such operator exists in foundation", index,
                _(inputCondition.OperatorId)));

        if (ConditionUsesCustomOperatorForNonApplicapleColumn(inputCondition))
            ConditionValidationErrors.Add(_("Input condition {0} uses Operator {1}, which is not applicable for column {2}", index,
                _(inputCondition.OperatorId), _(inputCondition.ColumnId)));
        
        // Looking up an unknown operator id throws, so this check runs only once the operator
        // is known to exist.
        if (ConditionOperatorExists(inputCondition) && ConditionHasNoOperatorArguments(inputCondition))
            ConditionValidationErrors.Add(_("You cannot use '{0}' as an operator in field no. {1} as it has no field to fill in. You can create it as a filter or use another operator.", 
                _(inputCondition.OperatorId), index));
    }

    /// <summary>
    /// True only for operators whose ArgumentNumber is None, which leave the user no value to fill
    /// in for an input condition.
    /// </summary>
    private bool ConditionHasNoOperatorArguments(ReportColumnConditionDTO condition) => 
        GetConditionOperator(condition).ArgumentNumber == global::CPort.Domain.Enums.RequiredArguments.None;
}
