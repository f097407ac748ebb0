using System.Threading;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// A value action for an expression that has no property of its own (e.g. a layout element's
    /// ReadOnly expression); the parser declares a variable under the generated PropertyName.
    /// </summary>
    public class AnonymousSetValueAction : SetValueAction
    {
        private static int _counter;

        public AnonymousSetValueAction(IExtensionIdentifierInfo identifierInfo, string expr,
            PrivaVia.F2.UIRules.Utility.Types.ExpressionType type, string valueOnError, string recordName, string purpose, string elementName)
            : base(identifierInfo, purpose + "_" + elementName + "_" + Interlocked.Increment(ref _counter), expr, null, valueOnError, recordName, false, null)
        {
        }
    }
}
