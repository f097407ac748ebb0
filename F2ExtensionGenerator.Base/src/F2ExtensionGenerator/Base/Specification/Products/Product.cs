/*
 * Turns a product's two parsed expressions into generated C# model code: a bool IsOrdered getter,
 * a decimal? Price getter, and the lines that collect ordered product names and look up a price by
 * name. The order and price lines read the members that CreateIsOrderedAndPriceProperty writes, so
 * all of them must go into the same generated class. ParseExpression must have run on both actions
 * first.
 */
using System.Collections.Generic;
using F2ExtensionGenerator.Base.Specification.Actions;
using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

namespace F2ExtensionGenerator.Base.Specification.Products
{
    /// <summary>
    /// A product that can be ordered with a submission: it is ordered while Action (IsOrdered)
    /// holds, at the price of PriceAction. Generates the model members for both.
    /// </summary>
    public class Product : IActionItem
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public BasicAction Action { get; set; }
        public BasicAction PriceAction { get; set; }

        /// <summary>
        /// A missing action is skipped, so callers see zero, one or two actions.
        /// </summary>
        public IEnumerable<Action> Actions
        {
            get
            {
                if (Action != null) yield return Action;
                if (PriceAction != null) yield return PriceAction;
            }
        }

        /// <summary>Products take their actions only through Action and PriceAction.</summary>
        public void AddAction(Action a) { }

        /// <summary>
        /// Name becomes part of two member names: for example, "Fee" gives Fee_IsOrdered and
        /// Fee_Price.
        /// </summary>
        public string CreateIsOrderedAndPriceProperty(IExtensionIdentifierInfo identifierInfo)
        {
            var generator = new CSharpModelExpressionGenerator(identifierInfo, null, null);
            return "    [XmlIgnore]\r\n    [JsonIgnore]\r\n    public bool " + Name + "_IsOrdered { get { return " + generator.GenerateCode(Action.Expression) + "; } }\r\n"
                 + "    [XmlIgnore]\r\n    [JsonIgnore]\r\n    public decimal? " + Name + "_Price { get { return " + generator.GenerateCode(PriceAction.Expression) + "; } }";
        }

        /// <summary>
        /// The enclosing generated method must declare orders.
        /// </summary>
        public string CreateAddProductIfIsOrdered() => "      if (" + Name + "_IsOrdered) orders.Add(\"" + Name + "\");";

        /// <summary>
        /// The enclosing generated method must declare name.
        /// </summary>
        public string CreateGetPrice() => "      if (name == \"" + Name + "\") return " + Name + "_Price;";

        public string BuildProductConstructor() =>
            "new Product { Name = " + Esc(Name) + ", Title = " + Esc(Title) + ", Description = " + Esc(Description) + " }";

        private static string Esc(string s) => PrivaVia.StringUtility.Utility.EscapeForCSharpString(s);
    }
}
