/*
 * Maps relation type text to a PartyRelationType value.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public class PartyRelationTypeUtility
    {
        public static PartyRelationType GetPartyRelationType(string type)
        {
            // The input is lowercased first, so matching ignores case, and it must not be null.
            // Any text other than the five listed terms yields UNKNOWN.
            switch (type.ToLower())
            {
                case "ægtefælle":
                    return PartyRelationType.SPOUSE;
                case "barn":
                    return PartyRelationType.CHILD;
                case "far":
                    return PartyRelationType.FATHER;
                case "mor":
                    return PartyRelationType.MOTHER;
                case "personen":
                    return PartyRelationType.SELF;
                default:
                    return PartyRelationType.UNKNOWN;
            }
        }
    }
}
