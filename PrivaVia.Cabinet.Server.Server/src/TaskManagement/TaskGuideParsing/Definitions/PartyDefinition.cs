using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Definition of a Party, given by a PartyNo and/or an OrganizationNo,
    /// either as elements or as obsolete attributes.
    /// </summary>
    public class PartyDefinition
    {
        /// <summary>
        /// Definition of a single PartyNo.
        /// </summary>
        [XmlElement("PartyNo")]
        public FieldRefDefinition PartyNo { get; set; }

        /// <summary>
        /// Definition of a single OrganizationNo.
        /// </summary>
        [XmlElement("OrganizationNo")]
        public FieldRefDefinition OrganizationNo { get; set; }

        /// <summary>
        /// This property should only be used for serializing. It is an obsolete insertion of PartyNo alongside the new XML tag for PartyNo.
        /// </summary>
        [XmlAttribute("PartyNo")]
        public int ObsoletePartyNo { get; set; }
        /// <summary>
        /// Determines whether this field is populated by deserializer
        /// </summary>
        [XmlIgnore]
        public bool ObsoletePartyNoSpecified { get; set; }
        /// <summary>
        /// This property should only be used for serializing. It is an obsolete insertion of OrganizationNo alongside the new XML tag for OrganizationNo.
        /// </summary>
        [XmlAttribute("OrganizationNo")]
        public int ObsoleteOrganizationNo { get; set; }
        /// <summary>
        /// Determines whether this field is populated by deserializer
        /// </summary>
        [XmlIgnore]
        public bool ObsoleteOrganizationNoSpecified { get; set; }

        /// <summary>
        /// Checks the PartyNo and OrganizationNo definitions and their combination.
        /// </summary>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        /// <param name="hereItIs">Source from which it is checked, used for error reporting</param>
        /// <param name="skipMandatoryPartyNoCheck">Determines whether PartyNo should be checked for specificed instead of being required to be specificed.</param>
        /// <param name="organizationNoAllowed">Determines whether OrganizationNo can be specificed.</param>
        public void Check(CheckArgs args, string hereItIs, bool skipMandatoryPartyNoCheck = false, bool organizationNoAllowed = true)
        {
            // PartyNo and OrganizationNo are both checked as integer expressions.
            FieldRefDefinition.Check(PartyNo, args, $"PartyNo in {hereItIs}", ExpressionType.IntegerType, true, true);
            if (organizationNoAllowed)
            {
                FieldRefDefinition.Check(OrganizationNo, args, $"OrganizationNo in {hereItIs}", ExpressionType.IntegerType, true, true);
            }
            else
            {
                // When OrganizationNo is forbidden, either the element or the obsolete attribute
                // counts as using it.
                if (OrganizationNo != null || ObsoleteOrganizationNoSpecified)
                    args.Errors.Add(new CheckError($"Not allowed to use OrganizationNo in {hereItIs} in guide '{args.GuideKey}'."));
            }

            // The obsolete PartyNo attribute satisfies the required-PartyNo rule just as the
            // element does.
            if (!skipMandatoryPartyNoCheck && PartyNo == null && !ObsoletePartyNoSpecified)
            {
                args.Errors.Add(new CheckError($"Missing PartyNo element, in {hereItIs} in guide '{args.GuideKey}'."));
            }

            // Element and obsolete attribute are mutually exclusive for PartyNo.
            if (PartyNo != null && ObsoletePartyNoSpecified)
                args.Errors.Add(new CheckError($"Cannot use PartyNo element and attribute at the same time, in {hereItIs} in guide '{args.GuideKey}'."));

            // This rule is tested only when OrganizationNo is allowed, because the forbidden case
            // has already reported an error above.
            if (organizationNoAllowed && OrganizationNo != null && ObsoleteOrganizationNoSpecified)
                args.Errors.Add(new CheckError($"Cannot use OrganizationNo element and attribute at the same time, in {hereItIs} in guide '{args.GuideKey}'."));
        }

        /// <summary>
        /// Gets the encoded representation of a party number
        /// </summary>
        private string GetEncodedNo(FieldRefDefinition number, bool obsoleteNumberSpecified, int obsoleteNumber)
        {
            // The element wins over the obsolete attribute when both exist.
            var encoded = number?.GetEncodedFieldNameOrValue();
            // The Specified flag decides whether the attribute counts, so an attribute value of 0
            // is still used when present.
            if (encoded == null && obsoleteNumberSpecified)
            {
                // An attribute PartyNo="12" encodes as the string "12".
                encoded = obsoleteNumber.ToString();
            }

            // This returns null when neither the element nor the attribute is given.
            return encoded;
        }

        /// <summary>
        /// Get the encoded representation of the party no
        /// </summary>
        public string GetEncodedPartyNo()
        {
            return GetEncodedNo(PartyNo, ObsoletePartyNoSpecified, ObsoletePartyNo);
        }

        /// <summary>
        /// Gets the encoded representation of the organization no
        /// </summary>
        public string GetEncodedOrganizationNo()
        {
            return GetEncodedNo(OrganizationNo, ObsoleteOrganizationNoSpecified, ObsoleteOrganizationNo);
        }
        
        /// <summary>
        /// Gets fields referenced by the PartyNo and OrganizationNo
        /// </summary>
        /// <param name="env">TaskGuide environment to find records and fields at read-time.</param>
        /// <param name="dataSource">The DataSource for the Task containing this GenericReference</param>
        /// <param name="fields">The reference dump</param>
        public void GetReferencedFields(ITaskGuideEnvironment env,
            DataSourceDefinition dataSource, HashSet<FieldReference> fields)
        {
            PartyNo?.GetReferencedFields(env, dataSource, fields);
            OrganizationNo?.GetReferencedFields(env, dataSource, fields);
        }
        
        /// <summary>
        /// Gets variable references defined in definitions containing GenericExpression fields,
        /// along with the current DataSource's RecordType and additional Surrounding RecordTypes.
        /// </summary>
        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // When PartyNo is null the whole result is null, so OrganizationNo references are then
            // not returned either.
            return PartyNo?.GetDisplayVarReferences(args).ConcatDefaultEmpty(OrganizationNo?.GetDisplayVarReferences(args));
        }
    }
}
