/*
 * Validates a sender party element on top of the base party checks. Check runs the base check
 * first, then requires exactly one way of stating the sender. An error is added when NoSender is
 * not true and neither PartyNo nor its obsolete form is given, and another when NoSender is true
 * and a party number is also given.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SenderPartyDefinition : PartyDefinition
    {
        [XmlAttribute("NoSender")]
        public bool NoSender { get; set; }

        public void Check(CheckArgs args, string hereItIs)
        {
            Check(args, hereItIs, true, true);

            if (!NoSender && (PartyNo == null) && !ObsoletePartyNoSpecified)
                args.Errors.Add(new CheckError("'NoSender' is false or not set, and PartyNo not specified, in {0} in guide '{1}'. You can set a sender, specify that there are no sender or remove the sender element. If you remove the element, the current user will be the sender.", hereItIs, args.GuideKey));

            if (NoSender && (PartyNo != null || ObsoletePartyNoSpecified))
                args.Errors.Add(new CheckError("Both 'PartyNo' is specified, and 'NoSender' is true, in {0} in guide '{1}'.", hereItIs, args.GuideKey));
        }
    }
}
