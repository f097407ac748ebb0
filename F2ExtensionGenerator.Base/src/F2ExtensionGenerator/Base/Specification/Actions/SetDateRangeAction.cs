/*
 * Emits client code that evaluates a date expression and sets it as the minimum or maximum of a
 * property's date range. Inside a list, the code repeats per record.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    public class SetDateRangeAction : Action
    {
        public enum MinOrMax
        {
            Min, Max
        }

        public MinOrMax Type { get; set; }

        public SetDateRangeAction(IExtensionIdentifierInfo identifierInfo, string expression, MinOrMax type, string propertyName, string recordName)
            : base(identifierInfo, propertyName, expression, recordName)
        {
            Type = type;
        }

        /// <summary>
        /// The enum name is spliced in, giving "Range.Min" or "Range.Max".
        /// </summary>
        public override string ElementName => $"Range.{Type}";

        public override ExpressionType ExpectedExpressionType => ExpressionType.DateType;

        public override string ValidationErrorContext => $"The '{Type}' attribute of the 'Range' element, for the property '{PropertyName}'.";

        /// <summary>
        /// The enum name also chooses the runtime function, so Max emits Actions.SetDateMax('Prop',
        /// tmp). In a list, the call runs in $.each over the records and passes recordArgs.
        /// </summary>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            var action = GetExpressionAsJavaScript(identifierInfo, parentProperty != null);
            if (parentProperty != null)
                return $"$.each({GetRecordArgsString(parentProperty.Name)}, function(index, recordArgs) {{ var tmp = {action}; Actions.SetDate{Type}('{PropertyName}', tmp, recordArgs) }});";
            return $"var tmp = {action}; Actions.SetDate{Type}('{PropertyName}', tmp);";
        }
    }
}
