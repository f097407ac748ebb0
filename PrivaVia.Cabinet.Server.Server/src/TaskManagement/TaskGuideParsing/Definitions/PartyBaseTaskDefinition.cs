using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Definition for Task used for registering CaseParties.
    /// </summary>
    public class PartyBaseTaskDefinition : TaskDefinition
    {
        /// <summary>
        /// Definition for the Name field.
        /// </summary>
        public FieldRefDefinition Name { get; set; }

        /// <summary>
        /// Definition for the Email field.
        /// </summary>
        public FieldRefDefinition Email { get; set; }

        /// <summary>
        /// Definition for the CPR field.
        /// </summary>
        public FieldRefDefinition CPR { get => CPRCVR; set => CPRCVR = value; }

        /// <summary>
        /// Definition for the CPRCVR field.
        /// </summary>
        public FieldRefDefinition CPRCVR { get; set; }

        /// <summary>
        /// Definition for the CVR field.
        /// </summary>
        public FieldRefDefinition CVRP { get; set; }

        /// <summary>
        /// Definitions for the CaseParty Address Fields.
        /// </summary>
        public PartyBaseAddressDefinition Address { get; set; }

        /// <summary>
        /// Definition of the MobilePhone field.
        /// </summary>
        public FieldRefDefinition MobilePhone { get; set; }

        /// <summary>
        /// Definition of the Phone field.
        /// </summary>
        public FieldRefDefinition Phone { get; set; }

        /// <summary>
        /// Definition of the LocalNumber field.
        /// </summary>
        public FieldRefDefinition LocalNumber { get; set; }

        /// <summary>
        /// Definitions of the Telefax field.
        /// </summary>
        public FieldRefDefinition Telefax { get; set; }

        /// <summary>
        /// Definition of the button to execute creation of the CaseParty
        /// </summary>
        public DualOrSingleStateButtonDefinition ExecuteButton { get; set; }

        /// <summary>
        /// Definition of nonstandard fields on the created entity.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Fields")]
        [System.Xml.Serialization.XmlArrayItem("Field", typeof(ExtraPartyFieldDefinition))]
        public List<ExtraPartyFieldDefinition> ExtraFields { get; set; }

        /// <summary>
        /// Definition of where the created entity is going to be saved.
        /// </summary>
        public PartyDefinition CreatedPartyLocation { get; set; }

        /// <summary>
        /// Gets fields referenced by the party fields of this task
        /// </summary>
        public override void GetReferencedFields(
            ITaskGuideEnvironment env,
            HashSet<FieldReference> fields)
        {
            // The base task's own fields are collected first; each party field adds its references
            // into the same set, so a field used twice is stored once.
            base.GetReferencedFields(env, fields);

            // Every party field is optional, so each is skipped when absent from the XML.
            Name?.GetReferencedFields(env, DataSource, fields);
            Email?.GetReferencedFields(env, DataSource, fields);
            // CPR and CPRCVR share this one backing value, so reading CPRCVR covers both spellings
            // in the XML.
            CPRCVR?.GetReferencedFields(env, DataSource, fields);
            CVRP?.GetReferencedFields(env, DataSource, fields);
            Phone?.GetReferencedFields(env, DataSource, fields);
            MobilePhone?.GetReferencedFields(env, DataSource, fields);
            LocalNumber?.GetReferencedFields(env, DataSource, fields);
            Telefax?.GetReferencedFields(env, DataSource, fields);
            Address?.GetReferencedFields(env, DataSource, fields);
        }

        /// <summary>
        /// Does per-xml-element validation.
        /// </summary>
        /// <param name="args">CheckArgs</param>
        public override void Check(CheckArgs args)
        {
            base.Check(args);

            // Each field is checked as a string expression; an absent field is passed through as
            // null and left to FieldRefDefinition.Check to handle.
            CheckField(Name, nameof(Name), args);
            CheckField(Email, nameof(Email), args);
            // The CPRCVR value is reported under the name CPR, which is the name shown in error
            // messages.
            CheckField(CPRCVR, nameof(CPR), args);
            CheckField(MobilePhone, nameof(MobilePhone), args);
            CheckField(Phone, nameof(Phone), args);
            CheckField(LocalNumber, nameof(LocalNumber), args);
            CheckField(Telefax, nameof(Telefax), args);
            
            // The address fields are checked only when an Address element is present.
            if (Address != null)
            {
                CheckField(Address.Address1, nameof(Address.Address1), args);
                CheckField(Address.Address2, nameof(Address.Address2), args);
                CheckField(Address.PostalCode, nameof(Address.PostalCode), args);
                CheckField(Address.City, nameof(Address.City), args);
                CheckField(Address.CountryCode, nameof(Address.CountryCode), args);
            }

            // A party field name may appear only once among the extra fields; the first occurrence
            // is kept and every later one adds its own error, so three copies give two errors.
            List<string> foundFields = new List<string>();
            // ExtraFields may be absent from the XML, in which case there is nothing to loop over.
            foreach (var extraField in ExtraFields ?? Enumerable.Empty<ExtraPartyFieldDefinition>())
            {
                if (foundFields.Contains(extraField.PartyField))
                {
                    args.Errors.Add(new CheckError($"The Field '{extraField.PartyField}' in Task '{Title}' is duplicated. Only one of each is allowed."));
                }
                else
                {
                    foundFields.Add(extraField.PartyField);
                }
            }
            
            // The created party location needs no PartyNo and forbids OrganizationNo here.
            CreatedPartyLocation?.Check(args, $"CreatedPartyLocation in CaseParty task '{Title}'", false, false);

            if (ExecuteButton != null)
            {
                // The execute button is checked in the global scope rather than the task's scope.
                args.CheckInGlobalScope(ExecuteButton.Check);
            }
        }

        /// <summary>
        /// Checks the referenced field for correctness and adds Errors via the CheckArgs.Errors object.
        /// </summary>
        /// <param name="fieldRef">The Field Reference to be checked</param>
        /// <param name="propertyName">The name of the Definition from xml</param>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        void CheckField(FieldRefDefinition fieldRef, string propertyName, CheckArgs args)
        {
            // Party fields are always checked as string expressions with both flags set, whatever
            // the property.
            FieldRefDefinition.Check(fieldRef, args, $"CaseParty property '{propertyName}' in task '{Title}'", ExpressionType.StringType, true, true);
        }

        /// <summary>
        /// Gets variable references defined in definitions containing GenericExpression fields,
        /// along with the current DataSource's RecordType and additional Surrounding RecordTypes.
        /// </summary>
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // When a data source record type exists, it is pushed as the innermost scope before
            // any field is asked for its variable references.
            if (DataSource?.RecordType != null)
                args = args.PushRecordScope(DataSource.RecordType);

            // ConcatDefaultEmpty is applied to null results from absent fields, so each missing
            // field adds nothing to the sequence.
            return base.GetDisplayVarReferences(args)
                .ConcatDefaultEmpty(Name?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(Email?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(CPRCVR?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(CVRP?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(Phone?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(MobilePhone?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(LocalNumber?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(Telefax?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(Address?.GetDisplayVarReferences(args));
        }
    }
}
