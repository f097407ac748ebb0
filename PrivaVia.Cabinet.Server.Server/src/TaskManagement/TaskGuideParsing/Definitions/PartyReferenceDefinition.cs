using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Holds a reference to a party, given by one or more identifying fields
    /// </summary>
    public class PartyReferenceDefinition
    {
        /// <summary>
        /// Definition of a single PartyNo.
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition PartyNo { get; set; }

        /// <summary>
        /// Definition of a single Email.
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition Email { get; set; }

        /// <summary>
        /// Definition of a single Login
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition Login { get; set; }

        /// <summary>
        /// Definition of a single CPR/CVR (but NOT P)
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition CVRCPR { get; set; }

        /// <summary>
        /// Definition of a single CVRP
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition CVRP { get; set; }

        /// <summary>
        /// Definition of a single Phone
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition Phone { get; set; }

        /// <summary>
        /// Definition of a single UserId
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition UserId { get; set; }

        /// <summary>
        /// Definition of a single OrganizationNo
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition OrganizationNo { get; set; }
        
        /// <summary>
        /// Definition of a single CasePartyItemKey
        /// </summary>
        [XmlElement]
        public PartyReferenceFieldDefinition CasePartyItemKey { get; set; }
        

        /// <summary>
        /// Does per-xml-element validation.
        /// </summary>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        /// <param name="whereItIs">Source from which it is checked, used for error reporting</param>
        public void Check(CheckArgs args, string whereItIs)
        {
            // Every identifying field is optional and is checked only when present.
            PartyNo?.Check(args, $"PartyNo in {whereItIs}");
            Email?.Check(args, $"Email in {whereItIs}");
            Login?.Check(args, $"Login in {whereItIs}");
            // The error label spells CPRCVR although the property is CVRCPR.
            CVRCPR?.Check(args, $"CPRCVR in {whereItIs}");
            CVRP?.Check(args, $"CVRP in {whereItIs}");
            Phone?.Check(args, $"Phone in {whereItIs}");
            UserId?.Check(args, $"UserId in {whereItIs}");
            OrganizationNo?.Check(args, $"OrganizationNo in {whereItIs}");
            CasePartyItemKey?.Check(args, $"CasePartyItemKey in {whereItIs}");

            // CasePartyItemKey and OrganizationNo cannot be combined in one reference.
            if (CasePartyItemKey != null && OrganizationNo != null)
            {
                // The error shows each field's expression when there is one, or else its text.
                args.Errors.Add(new CheckError($"Party references with CasePartyItemKey ({CasePartyItemKey.GetSingleValue()}) cannot also use OrganizationNo ({OrganizationNo.GetSingleValue()})."));
            }
        }

        /// <summary>
        /// Gets fields referenced by the expressions of the party reference fields
        /// </summary>
        /// <param name="env">TaskGuide environment to find records and fields at read-time.</param>
        /// <param name="dataSource">The data source the task is being executed against.</param>
        /// <param name="varUtil">Util for working with variables.</param>
        /// <param name="fields">The reference dump</param>
        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil, HashSet<FieldReference> fields)
        {
            // Fields whose expression is null or empty are left out, so static values add no field
            // references.
            var expressions = new[] { OrganizationNo, PartyNo, Email, Login, CVRCPR, CVRP, Phone, UserId, CasePartyItemKey }
                .Where(p => p != null && !string.IsNullOrEmpty(p.Expr))
                .Select(p => p.Expr);
            // All expressions are passed in one call, with true as the last argument.
            GetReferencedFieldsHelper.GetReferencedFields(expressions, env, dataSource, varUtil, fields, true);
        }
    }
    /// <summary>
    /// Definition of a single party reference field. Either has an expression or a number.
    /// </summary>
    public class PartyReferenceFieldDefinition
    {
        /// <summary>
        /// Text inside the element
        /// </summary>
        [XmlText]
        public string InnerText { get => Expr; set => Expr = value; }
        
        /// <summary>
        /// Expression to be evaluated
        /// </summary>
        [XmlElement("Expr")]
        public string Expr { get; set; }

        /// <summary>
        /// Obsolete text.
        /// </summary>
        [XmlElement("Text")]
        public string Text { get; set; }

        /// <summary>
        /// Does per-xml-element validation.
        /// </summary>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        /// <param name="whereItIs">Source from which it is checked, used for error reporting</param>
        public void Check(CheckArgs args, string whereItIs)
        {
            // An empty or missing expression is not validated, so fields given only by Text pass
            // without checks.
            if (!string.IsNullOrEmpty(Expr))
            {
                try
                {
                    // fejl hvis feltet eller variablen ikke findes
                    HashSet<IdentifierReference> identifiers = new HashSet<IdentifierReference>();
                    // Collecting identifiers can throw on a malformed expression; the catch below
                    // turns that into a check error instead of stopping validation.
                    args.VarUtil.GetIdentifiersFromExpression(Expr, identifiers, args.CaseReferences);

                    foreach (IdentifierReference identifier in identifiers)
                    {
                        // Every identifier must name a known field, or an error is reported for
                        // it.
                        if (!args.FieldDefinitions.FieldLookup.ContainsKey(identifier.Name))
                            args.Errors.Add(new CheckError($"Unknown identifier '{identifier}' in expression in {whereItIs}"));
                    }
                }
                catch (System.Exception exception)
                {
                    // Only the exception message is kept in the error text.
                    args.Errors.Add(new CheckError("Error while parsing expression in " + whereItIs + ". Message: " + exception.Message));
                }
            }
        }

        /// <summary>
        /// Returns the type of evaluation based on whether the field is defined using an expression or static value.
        /// </summary>
        public TaskGuidePartyReferenceEvaluationEnum GetEvaluationType()
        {
            // Any non-null Expr, even an empty one, counts as an expression evaluation; it is a
            // value evaluation only when Expr is null.
            return Expr != null ? TaskGuidePartyReferenceEvaluationEnum.Expression : TaskGuidePartyReferenceEvaluationEnum.Value;
        }

        /// <summary>
        /// Gets the value inside the Text or Expr element expression
        /// </summary>
        public string GetSingleValue()
        {
            // Expr wins over the obsolete Text when both are given.
            return Expr ?? Text;
        }
    }
    /// <summary>
    /// Definition of a group of PartyReferences.
    /// </summary>
    public class PartyReferenceSetDefinition
    {
        /// <summary>
        /// Definition from a PartyReference Element in xml
        /// </summary>
        [XmlElement("Party")]
        public List<PartyReferenceDefinition> PartyReferences { get; set; }

        /// <summary>
        /// Does per-xml-element validation.
        /// </summary>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        /// <param name="whereItIs">Source from which it is checked, used for error reporting</param>
        public void Check(CheckArgs args, string whereItIs)
        {
            // PartyReferences is read without a null test, so the list must exist.
            foreach (PartyReferenceDefinition partyReference in PartyReferences)
            {
                partyReference.Check(args, whereItIs);
            }
        }

        /// <summary>
        /// Gets fields referenced by the party references
        /// </summary>
        /// <param name="env">TaskGuide environment to find records and fields at read-time.</param>
        /// <param name="dataSource">The DataSource for the Task containing this GenericReference</param>
        /// <param name="varUtil">Util for working with variables</param>
        /// <param name="fields">The reference dump</param>
        public void GetReferencedFields(ITaskGuideEnvironment env,
            DataSourceDefinition dataSource, VarUtil varUtil, HashSet<FieldReference> fields)
        {
            // Each reference adds its fields into the shared set.
            foreach (PartyReferenceDefinition partyReference in PartyReferences)
            {
                partyReference.GetReferencedFields(env, dataSource, varUtil, fields);
            }
        }
    }
}
