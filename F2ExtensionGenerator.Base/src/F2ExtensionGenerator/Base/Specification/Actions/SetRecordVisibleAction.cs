using System;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// Shows or hides each repeated record of a list by a condition, then refreshes the displayed
    /// record counters.
    /// </summary>
    public class SetRecordVisibleAction : Action
    {
        /// <summary>
        /// XML name of the element for this type of action.<br />
        /// Example: RecordVisible
        /// </summary>
        public override string ElementName
        {
            get { return "RecordVisible"; }
        }

        /// <summary>
        /// The expected expression result type. 
        /// Will be type checked during parsing and validation.
        /// </summary>
        public override ExpressionType ExpectedExpressionType
        {
            get { return ExpressionType.UnknownType; }
        }

        /// <summary>
        /// Friendly description used when validation fails to explain the context of the error, i.e. generally
        /// what kind of action the descriptor is.<br />
        /// Example: The hide condition expression for a Datafield containing 'Button1'
        /// </summary>
        public override String ValidationErrorContext
        {
            get { return "RecordVisible for property '" + PropertyName + "' with record '" + RecordName + "'"; }
        }

        /// <summary>
        /// Constructs a new parsed SetRecordVisibleAction. The PropertyName is PropertyX, 
        /// where X is the property record number.
        /// The expression will be parsed, but the type check will not
        /// be done until ParseExpression is called.
        /// </summary>
        /// <param name="identifierInfo"></param>
        /// <param name="propertyName">The name of the record property</param>
        /// <param name="expr">The visibility expression of the record</param>
        public SetRecordVisibleAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr,
            string recordName)
            : base(identifierInfo, propertyName, expr, recordName)
        {
        }

        /// <summary>
        /// Get the action the descriptor represents according to the defined specification.
        /// </summary>
        /// <returns>A string with the javascript code needed to represent the action</returns>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            // Always evaluated in record context, because the rule applies per record of
            // PropertyName whatever the parent is.
            string expr = GetExpressionAsJavaScript(identifierInfo, true);

            // Counter is 1-based (index+1) so the expression can refer to the record's position.
            // The counters update once after the loop.
            return "$.each(" + GetRecordArgsString() + ", function(index, recordArgs) { var Counter = index+1; var tmp = " + expr + "; Actions.SetRecordVisible('" + PropertyName + "', tmp, recordArgs); }); recordData.UpdateDisplayTitleCounters('" + PropertyName + "');";
        }

        private string GetRecordArgsString()
        {
            // Here PropertyName is the list itself, unlike the base overload, which takes a parent
            // name.
            return "Actions.GetRecordArgs({parentName: '" + PropertyName + "'})";
        }
    }
}
