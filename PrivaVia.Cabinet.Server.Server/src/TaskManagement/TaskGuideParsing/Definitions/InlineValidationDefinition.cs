/*
 * Describes a validation written inline as an expression and an error message, and turns it into
 * an anonymous validator that a state validation can point at. Check validates both attributes,
 * then builds an InlineValidatorDefinition from this object, registers it and keeps its generated
 * id. CreateStateValidation hands out that id, so it must be called after Check; before that the
 * id is Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class InlineValidationDefinition : ValidationBaseDefinition
    {
        #region Public Properties

        [XmlAttribute]
        public string Expr { get; set; }

        [XmlAttribute]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Since inline validations are also implemented in a virtual inline validator, we need to know the
        /// id of this inline validator to reference it in a state validation, so we keep track of the id here
        /// </summary>
        [XmlIgnore]
        private Guid AnonymousValidatorId { get; set; }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(
            GetDisplayVarReferencesArgs args)
        {
            var result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
            // A null Expr contributes no pair, so the result may be empty.
            if (Expr != null) 
                result = result.Append(args.CreateDisplayPair(Expr));
            return result;
        }

        #endregion

        #region Functions

        public override void Check(CheckArgs args)
        {
            CheckExpr(args);
            CheckErrorMessage(args);
            // Each call builds a new validator with a new Guid, so calling Check twice registers
            // two validators and keeps only the second id here.
            AddAnonymousValidator(args);
        }

        private void AddAnonymousValidator(CheckArgs args)
        {
            var validator = new InlineValidatorDefinition(this);
            AnonymousValidatorId = validator.AnonymousId.Value;

            // The explicit cast throws if RecordScope is some other type. A null scope gives a
            // null name, and the validator then goes to args.AnonymousValidators instead of the
            // record found or created for the info type name.
            var infoTypeName = ((InfoTypeDefinition)args.RecordScope)?.Name;
            if (infoTypeName != null)
            {
                var recordDef = args.RecordTypes.CreateOrFindRecord(infoTypeName);
                recordDef.AnonymousValidators.Add(validator);
            }
            else
            {
                args.AnonymousValidators.Add(validator);
            }
        }

        private void CheckExpr(CheckArgs args)
        {
            ValidationDefinitionHelper.CheckValidationExpr(args, Expr, "InlineValidation");
        }

        private void CheckErrorMessage(CheckArgs args)
        {
            ValidationDefinitionHelper.CheckValidationMessage(args, ErrorMessage, "InlineValidation");
        }

        public override StateValidation CreateStateValidation(StateValidationContextEnum context)
        {
            return new StateValidation(context, AnonymousValidatorId);
        }

        #endregion
    }
}
