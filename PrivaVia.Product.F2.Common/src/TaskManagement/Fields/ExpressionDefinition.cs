/*
 * An expression can be written as element text or as an Expr attribute. GetExpression picks one,
 * preferring the inner text, and Check reports any invalid combination into a caller's error list.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ExpressionDefinition
    {
        [XmlText]
        public string InnerText { get; set; }

        [XmlAttribute("Expr")]
        public string Expr { get; set; }

        private string expr;
        /// <summary>
        /// The first call fixes the result in the private field, so setting InnerText or Expr later
        /// does not change what is returned.
        /// </summary>
        public string GetExpression()
        {
            expr ??= InnerText ?? Expr;
            return expr;
        }

        /// <summary>
        /// Each rule adds its own message, so one definition can add several; for example,
        /// whitespace-only text together with a filled Expr attribute adds two.
        /// </summary>
        public void Check(string contextDescription, List<string> errors, bool allowEmptyExpr = false)
        {
            if (InnerText != null && string.IsNullOrWhiteSpace(InnerText))
                errors.Add($"{contextDescription}: Expression inner text contains only white space. It should contain an expression.");
            if (Expr != null && string.IsNullOrWhiteSpace(Expr))
                errors.Add($"{contextDescription}: Expr attribute contains only white space. It should contain an expression.");
            if (InnerText == null && Expr == null && !allowEmptyExpr)
                errors.Add($"{contextDescription}: Expression should either be present as inner text or as Expr attribute.");
            if (InnerText != null && Expr != null)
                errors.Add($"{contextDescription}: Expression cannot be added both as inner text and as Expr attribute.");
        }

        public ExpressionDefinition()
        {
        }

        /// <summary>
        /// Copies only the two sources and leaves the cache unset, so the copy resolves its
        /// expression on its own first call.
        /// </summary>
        public ExpressionDefinition(ExpressionDefinition src)
        {
            InnerText = src.InnerText;
            Expr = src.Expr;
        }

        public ExpressionDefinition(string exprArg)
        {
            Expr = exprArg;
            expr = exprArg;
        }
    }
}
