/*
 * Colour highlighting for a layout element: Condition decides when it applies and Color gives the
 * colour, both as expressions checked against the current record scopes.
 */
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Shows an element in Color while Condition holds.
    /// </summary>
    public class EmphasizedDefinition
    {
        public ExpressionDefinition Condition { get; set; }

        public ExpressionDefinition Color { get; set; }

        public void Check(CheckLayoutArgs args, string whereIsThis)
        {
            var context = $"Emphasized in {whereIsThis} ({args.ContextDescription})";
            // Each expression first runs its own Check, then the text it yields is type-checked.
            // The condition is checked as bool, skipped for the literals "true" and "false", and
            // the colour is checked as string.
            Condition?.Check(context, args.Errors);
            var condition = Condition?.GetExpression();
            if (condition != null && condition != "true" && condition != "false")
                args.CheckVar(new CheckVarArgs(condition, true, "bool", context, args.RecordScopes, args.Errors));
            Color?.Check(context, args.Errors);
            if (Color?.GetExpression() != null)
                args.CheckVar(new CheckVarArgs(Color.GetExpression(), false, "string", context, args.RecordScopes, args.Errors));
        }
    }
}
