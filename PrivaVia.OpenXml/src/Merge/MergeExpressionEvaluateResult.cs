/*
 * Immutable outcome of evaluating one merge expression, made only through four factory methods
 * that fix which fields are set. Ok carries a value, with null turned into an empty string. Error
 * and Unknown carry an error text. Postponed carries only the field name. The private constructor
 * prevents any other combination.
 */
using PrivaVia.Utility;

namespace PrivaVia.OpenXml.Merge;

internal class MergeExpressionEvaluateResult
{
    public enum ResultType
    {
        Ok,
        Error,
        Unknown,
        Postponed
    }
    static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public ResultType Result { get; }
    public string ExpressionValue { get; }
    public string Error { get; }
    public string FieldName { get; }

    public static MergeExpressionEvaluateResult BuildOkResult( string expressionValue, string fieldName)
    {
        return new MergeExpressionEvaluateResult(ResultType.Ok, expressionValue ?? string.Empty, null, fieldName);
    }

    public static MergeExpressionEvaluateResult BuildErrorResult( string error, string fieldName = null)
    {
        return new MergeExpressionEvaluateResult(ResultType.Error, null, error, fieldName);
    }

    /// <summary>
    /// The error text is passed through the localizer with the field name as its argument.
    /// </summary>
    public static MergeExpressionEvaluateResult BuildUnknownResult(string fieldName)
    {
        var error = _("Unknown field '{0}'.", fieldName);
        return new MergeExpressionEvaluateResult(ResultType.Unknown, null, error, fieldName);
    }

    public static MergeExpressionEvaluateResult BuildPostponedResult(string fieldName)
    {
        return new MergeExpressionEvaluateResult(ResultType.Postponed, null, null, fieldName);
    }

    private MergeExpressionEvaluateResult(ResultType result, string expressionText, string error, string fieldName)
    {
        Result = result;
        ExpressionValue = expressionText;
        Error = error;
        FieldName = fieldName;
    }

}
