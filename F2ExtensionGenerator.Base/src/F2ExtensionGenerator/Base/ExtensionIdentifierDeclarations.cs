/*
 * Builds on IdentifierDeclarations so that an EvaluationException thrown while declaring an
 * identifier or type is passed to an ExtensionErrorHandler, and the call returns null instead of
 * propagating. Processing can then go on and collect several errors. Other exception types still
 * propagate. It also offers flattened views of the declared properties and variables, which
 * include the members nested in each list property's record type, each paired with its parent
 * list. Child scopes are built by IdentifierDeclarationsConstructor, which passes on the same
 * error handler, so errors from every scope go to one place.
 */
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using IdentifierDeclarations = PrivaVia.F2.UIRules.Utility.IdentifierDeclarations;
using SpecificationProperty = F2ExtensionGenerator.Base.Specification.Properties.Property;
using SpecificationVariable = F2ExtensionGenerator.Base.Specification.Variables.Variable;
using ListProperty = F2ExtensionGenerator.Base.Specification.Properties.ListProperty;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base
{
    public class ExtensionIdentifierDeclarations : IdentifierDeclarations
    {
        public ExtensionErrorHandler ErrorHandler { get; private set; }

        public ExtensionIdentifierDeclarations(ExtensionErrorHandler errorHandler) : base(null, null)
        {
            ErrorHandler = errorHandler;
        }

        /// <summary>
        /// Creates its own handler, so errors go nowhere shared unless the other constructor is
        /// used.
        /// </summary>
        public ExtensionIdentifierDeclarations() : base(null, null)
        {
            ErrorHandler = new ExtensionErrorHandler(false);
        }

        /// <summary>
        /// A null return means the error has already been reported; callers must check for it
        /// before using the result. The other Declare overrides below follow the same pattern.
        /// </summary>
        public override Property DeclareProperty(Property p)
        {
            try
            {
                return base.DeclareProperty(p);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        public override Variable DeclareVariable(Variable v)
        {
            try
            {
                return base.DeclareVariable(v);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        public override LambdaParameter DeclareLambdaParameter(string name, ExpressionType type)
        {
            try
            {
                return base.DeclareLambdaParameter(name, type);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        public override EnumerationType DeclareEnumerationType(EnumerationType enumeration)
        {
            try
            {
                return base.DeclareEnumerationType(enumeration);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        public override SetType DeclareSetType(SetType set)
        {
            try
            {
                return base.DeclareSetType(set);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        public override RecordType DeclareRecordType(RecordType record)
        {
            try
            {
                return base.DeclareRecordType(record);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        public override ListType DeclareListType(ListType list)
        {
            try
            {
                return base.DeclareListType(list);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Has no return value, so a failure is visible only through ErrorHandler.
        /// </summary>
        public override void PromoteList(Property parent)
        {
            try
            {
                base.PromoteList(parent);
            }
            catch (EvaluationException exception)
            {
                ErrorHandler.handleError(exception.Message);
            }
        }

        /// <summary>
        /// Top-level specification properties come with a null parent. Each list property's
        /// record-type properties come with that list as parent. The query is lazy and rereads
        /// Identifiers on every enumeration. Union compares PropertyResult by reference, since it
        /// does not override Equals, so each newly created pair stays in the result. The cast
        /// throws InvalidCastException if a record property is not a specification Property.
        /// </summary>
        public IEnumerable<PropertyResult> AllProperties
        {
            get
            {
                return
                    (from p in base.Identifiers.Values.OfType<SpecificationProperty>()
                     select new PropertyResult(null, p))
                    .Union(
                    from l in base.Identifiers.Values.OfType<ListProperty>()
                    from Property p in l.MyRecordType.Properties
                    select new PropertyResult(l, (SpecificationProperty)p));
            }
        }

        /// <summary>
        /// Mirrors AllProperties for variables. Top-level ones have a null parent, and list
        /// record-type variables carry their list; the same laziness and cast rules apply.
        /// </summary>
        public IEnumerable<VariableResult> AllVariables
        {
            get
            { return
                    (from v in base.Identifiers.Values.OfType<SpecificationVariable>()
                     select new VariableResult(null, v))
                    .Union(
                    from l in base.Identifiers.Values.OfType<ListProperty>()
                    from Variable v in l.MyRecordType.Variables
                    select new VariableResult(l, (SpecificationVariable)v));
            }
        }

        /// <summary>
        /// The cast needs the base to produce the new scope through
        /// IdentifierDeclarationsConstructor below; otherwise it throws InvalidCastException.
        /// </summary>
        public ExtensionIdentifierDeclarations CreateNewScope()
        {
            return (ExtensionIdentifierDeclarations)CreateNewScopeInternal();
        }

        /// <summary>
        /// Passes this instance's handler on, so nested scopes report to the same
        /// ExtensionErrorHandler.
        /// </summary>
        protected override IdentifierDeclarations IdentifierDeclarationsConstructor()
        {
            return new ExtensionIdentifierDeclarations(ErrorHandler);
        }
    }
}
