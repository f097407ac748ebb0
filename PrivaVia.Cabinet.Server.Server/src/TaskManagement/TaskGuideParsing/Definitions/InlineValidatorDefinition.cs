/*
 * Describes a validator with an expression and an error message, either read from XML or built
 * from an InlineValidationDefinition. Validators read from XML have no AnonymousId and get full
 * checks of name, expression and message. Converted ones carry a new Guid and a null Name and skip
 * Check, because the inline validation that created them already checked its expression and
 * message.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class InlineValidatorDefinition
    {
        #region Public Properties

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Expr { get; set; }

        [XmlAttribute]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// When the inline validations are converted to anonymous validations
        /// it can be convenient to always have the same id, eg when a display var needs to reference it
        /// </summary>
        [XmlIgnore]
        public Guid? AnonymousId { get; set; }

        [XmlIgnore]
        public string ParentFileName { get; set; }

        #endregion

        #region Functions

        public void Check(CheckArgs args)
        {
            // Don't need to check anonymous validators
            if (AnonymousId.HasValue) return;

            CheckName(args);
            CheckExpr(args);
            CheckErrorMessage(args);
        }

        private void CheckName(CheckArgs args)
        {
            // Checking continues after an empty name, so the localization and identifier checks
            // below may add more errors for the same name. Messages use the type name without
            // "Definition", for example "InlineValidator".
            if (string.IsNullOrEmpty(Name))
                args.Errors.Add(new CheckError("Name attribute in " + GetType().Name.Replace("Definition", "") + " element must not be empty"));
            args.CheckLocalization(Name, " in Name in " + GetType().Name.Replace("Definition", ""));

            if (!IdentifierValidation.IdentifierIsValid(Name))
            {
                args.Errors.Add(new CheckError($"Validator '{Name}' in {GetType().Name.Replace("Definition", "")} has an invalid name"));
            }
        }

        private void CheckExpr(CheckArgs args)
        {
            ValidationDefinitionHelper.CheckValidationExpr(args, Expr, "InlineValidator");
        }

        private void CheckErrorMessage(CheckArgs args)
        {
            ValidationDefinitionHelper.CheckValidationMessage(args, ErrorMessage, "InlineValidator");
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. This one leaves AnonymousId null, which
        /// marks the validator as read from XML so Check runs in full.
        /// </summary>
        public InlineValidatorDefinition()
        {
            AnonymousId = null;
        }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(
            GetDisplayVarReferencesArgs args)
        {
            // Yields exactly one pair built from Expr, whatever its value.
            yield return args.CreateDisplayPair(Expr);
        }

        public InlineValidatorDefinition(InlineValidationDefinition validation)
        {
            Name = null;
            // A fresh Guid is made for each conversion. The creating InlineValidationDefinition
            // keeps this value so it can reference the validator later.
            AnonymousId = Guid.NewGuid();
            Expr = validation.Expr;
            ErrorMessage = validation.ErrorMessage;
        }
    }

    #endregion
}
