/*
 * Base for task-guide script actions. It supplies a shared log4net logger, the localizing
 * formatter _, and the Execute, GetAndLogErrorMsgs and Check contract that subclasses implement.
 * GetPartyFromFieldRefs resolves a party from a party number and an optional organization number.
 * Each may be a literal integer or a field reference that is merged against the case's fields, and
 * the helper also returns display texts for both numbers.
 */
using System.Collections.Generic;
using System.Reflection;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using log4net;
using PrivaVia.Cabinet.Server.Server.Extensions;
using System.Xml.Serialization;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public abstract class ScriptActionDefinitionBase : ScriptAction
    {
        [XmlIgnore]
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(ScriptActionDefinitionBase));

        [XmlIgnore]
        // ReSharper disable InconsistentNaming
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public abstract ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment);
        public abstract List<string> GetAndLogErrorMsgs();
        public abstract void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext);

        protected EsdhParty GetPartyFromFieldRefs(
            string partyNoEncoding,
            out string partyNoDisplayValue,
            string organizationNoEncoding,
            out string organizationNoDisplayValue,
            long caseNodeId,
            ScriptActionEnvironment environment)
        {
            EsdhParty party = null;
            int intPartyNo;
            // A literal number is used as is; otherwise the merged field value is parsed, and a
            // failure leaves -1 to mean unresolved.
            if (!int.TryParse(partyNoEncoding, out intPartyNo))
            {
                string mergedPartyNoValue = FieldRefUtility.GetMergedValue(partyNoEncoding, environment.GetFields(caseNodeId));
                if (!int.TryParse(mergedPartyNoValue, out intPartyNo))
                    intPartyNo = -1;

            }
            partyNoDisplayValue = intPartyNo == -1 ? _("Unknown") : intPartyNo.ToString();

            // Organizational no can be null, and can be a merged value. Use null as default value
            int? intOrganizationNo = null;
            int intParsedOrgNo;
            // A null encoding leaves the organization null, a literal is parsed directly, and
            // anything else is merged from fields; an unparsable merged value also stays null.
            if (organizationNoEncoding != null && int.TryParse(organizationNoEncoding, out intParsedOrgNo))
                intOrganizationNo = intParsedOrgNo;
            else if (organizationNoEncoding != null)
            {
                string mergedOrganizationNoValue = FieldRefUtility.GetMergedValue(organizationNoEncoding, environment.GetFields(caseNodeId));
                if (int.TryParse(mergedOrganizationNoValue, out intParsedOrgNo))
                    intOrganizationNo = intParsedOrgNo;
            }
            // The display shows "Undefined" when no organization was given, "Unknown" when one was
            // given but did not resolve, and otherwise the number, so "12" shows as 12.
            organizationNoDisplayValue = organizationNoEncoding == null
                                             ? _("Undefined")
                                             : !intOrganizationNo.HasValue
                                                   ? _("Unknown")
                                                   : intOrganizationNo.ToString();

            // The party is looked up only for a resolved number; an unresolved party number,
            // including a literal -1, returns null.
            if (intPartyNo != -1)
            {
                PartyReference party1 = PartyReference.FromPartyNumber(intPartyNo, intOrganizationNo, PartyReference.PartyReferenceKind.WithOrganization);
                party = party1.GetEsdhParty();
            }
            return party;
        }
    }
}
