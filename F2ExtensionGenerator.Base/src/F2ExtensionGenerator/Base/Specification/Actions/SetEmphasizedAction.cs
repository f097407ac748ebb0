using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// Generates script that sets a colour on a field while its boolean condition holds. The
    /// condition and the optional colour expression are parsed separately, and both must be parsed
    /// before GetAction is called.
    /// </summary>
    public class SetEmphasizedAction : Action
    {
        private String Id;
        private string _color;
        private Expr _colorExpression;

        // Cache whether or not we have a visibility expression.
        private bool PropertyHasVisibilityExpression;

        public string ParentName { get; set; }

        /// <summary>
        /// XML name of the element for this type of action.<br />
        /// Example: Emphasized
        /// </summary>
        public override string ElementName
        {
            get { return "Emphasized"; }
        }

        /// <summary>
        /// Color to use when in emphasized mode.
        /// </summary>
        public string Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    // Changing the colour text invalidates the parsed expression, so
                    // ColorExpression throws until ParseExpression runs again.
                    _colorExpression = null; // clear cached parsed expression
                }
            }
        }

        public Expr ColorExpression
        {
            get
            {
                // Throws instead of parsing lazily: parsing needs the parent record scope, which
                // only ParseExpression receives.
                if (_colorExpression == null)
                    throw new NotImplementedException(
                        "The color expression for Emphasized should have been compiled explicitly at an earlier time! " +
                        "RecordType: " + RecordName + ". Expression: " + Color + ". PropertyName: " + PropertyName + ".");
                return _colorExpression;
            }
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
            get { return "The emphasized condition expression for a Datafield containing '" + PropertyName + "'"; }
        }

        /// <summary>
        /// Friendly description used when validation fails to explain the context of the error, i.e. generally
        /// what kind of action the descriptor is.<br />
        /// Example: The hide condition expression for a Datafield containing 'Button1'
        /// </summary>
        private string ColorValidationErrorContext
        {
            get { return "The emphasized color expression for a Datafield containing '" + PropertyName + "'"; }
        }

        /// <summary>
        /// Constructs a new parsed SetEmphasizedAction. The expression will be parsed, but the type check will not
        /// be done until ParseExpression is called.
        /// </summary>
        /// <param name="identifierInfo"></param>
        /// <param name="propertyName">The name of the property to emphasize</param>
        /// <param name="expr">Expr is the condition under which the property is emphasized</param>
        /// <param name="color">Optional color expression used when emphasized</param>
        /// <param name="guid">Id passed on to the emphasize action</param>
        /// <param name="parentName">The record scope name (aka the DataSet card number)</param>
        /// <param name="recordName">Record scope, e.g. HelpText</param>
        public SetEmphasizedAction(IExtensionIdentifierInfo identifierInfo, string propertyName, string expr, string color,
            string guid, string parentName, string recordName) : base(identifierInfo, propertyName, expr, recordName)
        {
            ParentName = parentName;
            Color = color;
            Id = guid;
            // A FirstOrDefault lookup by name, so with duplicate names only the first matching
            // property counts. An unknown name leaves the flag false.
            Properties.Property b = identifierInfo.IdentifierScope.AllProperties.FirstOrDefault(pr => pr.Property.Name == PropertyName)?.Property;
            // The flag is computed once at construction, so SetVisibleAction items added to the
            // property later are not seen.
            PropertyHasVisibilityExpression = b?.Actions.FirstOrDefault(a => a is SetVisibleAction)?.Expr != null;
        }

        /// <summary>
        /// Get the action the descriptor represents according to the defined specification.
        /// </summary>
        /// <returns>A string with the javascript code needed to represent the action</returns>
        public override string GetAction(IExtensionIdentifierInfo identifierInfo, ListProperty parentProperty)
        {
            // Check to see if this action is targetted at this property
            if (parentProperty != null && parentProperty.Name != ParentName) return null;

            string expr = GetExpressionAsJavaScript(identifierInfo, parentProperty != null);

            if (PropertyHasVisibilityExpression)
            {
                // only apply when this value is visible
                expr = "CurrentSubmitModel.getVisible('" + PropertyName + "') && " + expr;
            }

            // An empty or null colour becomes the empty script string "". ColorExpression is not
            // touched in that case, since it would throw because nothing was parsed.
            string color = String.IsNullOrEmpty(Color)
                ? "\"\""
                : GetExpressionAsJavaScript(ColorExpression, identifierInfo, parentProperty != null); // color

            if (parentProperty != null )
            {
                return "$.each(" + GetRecordArgsString(parentProperty.Name) + ", function(index, recordArgs) { var tmp = " + expr +
                    "; var color = " + color + "; Actions.SetEmphasized('" + PropertyName + "', '" + Id + "', tmp, color, recordArgs) });";
            }
            else
            {
                return "var tmp = " + expr +
                       "; var color = " + color + "; Actions.SetEmphasized('" + PropertyName + "', '" + Id + "', tmp, color);";
            }
        }

        public override void ParseExpression(ListProperty parentProperty)
        {
            base.ParseExpression(parentProperty);

            // The colour must type-check as a string. With no colour, _colorExpression stays null.
            if (!String.IsNullOrEmpty(Color))
                _colorExpression =
                    ExtensionValidator.VerifyExpressionType(ExpressionType.StringType,
                        ParseExpression(Color, parentProperty, ColorValidationErrorContext),
                        ColorValidationErrorContext, IdentifierInfo.IdentifierScope);
        }

        /// <summary>
        /// Returns the list of identifiers that an expression uses. Returns the empty list if no identifiers
        /// were used or if no expression was present.
        /// </summary>
        /// <returns></returns>
        public override List<Identifier> GetExpressionDependencyIdentifiers()
        {
            var base_list = base.GetExpressionDependencyIdentifiers();
            if (!String.IsNullOrEmpty(Color))
                base_list = base_list.Union(GetExpressionDependencyIdentifiers(ColorExpression)).ToList();

            //Add property visibility expression
            if (PropertyHasVisibilityExpression)
                base_list.Add(new Identifier(PropertyName, null));

            return base_list;
        }
    }
}
