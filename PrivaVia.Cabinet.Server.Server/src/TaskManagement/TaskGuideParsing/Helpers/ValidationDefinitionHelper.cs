/*
 * Validates the validation rules of a task guide. Each rule checks itself, its expression must be
 * a non-empty boolean expression, and its message must be non-empty and is checked for
 * localization. Every problem is added to args.Errors.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;

public static class ValidationDefinitionHelper
{
	public static void CheckValidationContext(CheckArgs args, List<ValidationBaseDefinition> validationList)
	{
		foreach (ValidationBaseDefinition validation in validationList)
			validation.Check(args);
	}

	public static void CheckValidationExpr(CheckArgs args, string expression, string elementContext)
	{
		var errors = new List<string>();
		if (string.IsNullOrWhiteSpace(expression))
		{
			errors.Add($"Expr attribute in {elementContext} element must not be empty");
		} else
        {
			// The expression is checked as a bool expression against the guide's record types,
			// variables, dynamic identifiers and field definitions. The scope list is empty
			// without a named record scope; otherwise it holds that one name.
			args.VarUtil.CheckTaskManagementExpression(expression, CheckVarArgs.StandardVarNamer, "bool", elementContext + ".Expr", args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, args.RecordScope?.Name == null ? new List<string>() : new List<string>(){args.RecordScope.Name}, errors);
		}
        args.Errors.AddRange(errors.Select(msg => new CheckError(msg)));
    }

	public static void CheckValidationMessage(CheckArgs args, string message, string elementContext)
	{
		if (string.IsNullOrEmpty(message))
			args.Errors.Add(new CheckError($"Message attribute in {elementContext} element must not be empty"));
		// Localization is checked even after an empty message has been reported.
		args.CheckLocalization(message, $" in Message in {elementContext}");
	}
}
