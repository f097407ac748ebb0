using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// One ItemVisible rule: a boolean condition over a comma-separated list of items. Null values
    /// mark the else rule.
    /// </summary>
    public class SetItemVisibleAction : Action
    {
        public const string XmlName = "ItemVisible";

        /// <summary>
        /// XML name of the element for this type of action.<br />
        /// Example: Hide
        /// </summary>
        public override string ElementName
        {
            get { return XmlName; }
        }

        /// <summary>
        /// The expected expression result type. 
        /// Will be type checked during parsing and validation.
        /// </summary>
        public override ExpressionType ExpectedExpressionType
        {
            get { return ExpressionType.BoolType; }
        }

        /// <summary>
        /// Friendly description used when validation fails to explain the context of the error, i.e. generally
        /// what kind of action the descriptor is.<br />
        /// Example: The hide condition expression for a Datafield containing 'Button1'
        /// </summary>
        public override string ValidationErrorContext
        {
            get { return "The item visibility expression for '" + PropertyName + "'"; }
        }

        public string Values { get; set; }
        public string[] ValuesArray { get; set; }

        public SetItemVisibleAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string values,
            string expr, string recordName)
            : base(identifierInfo, propertyName, expr, recordName)
        {
            Values = values;
            if (values != null)
            {
                // Empty entries are dropped and each entry is trimmed. Example: "A, ,B" gives
                // [A,B] after trimming, though " " survives the split as an entry and is trimmed
                // to "".
                string[] values_arr = values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                ValuesArray = values_arr.Select(i => i.Trim()).ToArray();
            }
        }

        /// <summary>
        /// Get the action the descriptor represents according to the defined specification.
        /// </summary>
        /// <returns>A string with the javascript code needed to represent the action</returns>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            // This action cannot be applied directly. It should be combined with other similar actions
            return null;
        }
    }
}
