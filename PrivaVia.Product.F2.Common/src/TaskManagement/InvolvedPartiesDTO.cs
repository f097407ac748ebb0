/*
 * Holds a case's parties and a party type lookup, and renders them as localized plain text with
 * one field per line. ToString() joins all parties with a blank line before each. ToString(int)
 * renders a single party with no leading blank line. ConcatParty is public, so callers can append
 * a party to their own StringBuilder. Null or empty fields, and party types with no matching
 * title, produce no line.
 */
using PrivaVia.Functional;
using PrivaVia.Utility;
using System;
using System.Linq;
using System.Text;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class InvolvedPartiesDTO
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        public EsdhParty[] Parties { get; set; }
        public DateTime PartiesLastUpdated { get; set; }
        public EnumTypeItem[] PartyTypes { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Parties != null)
            {
                foreach (var party in Parties)
                {
                    ConcatParty(party, sb, 1);
                }
            }
            return sb.ToString();
        }

        public string ToString(int index)
        {
            var sb = new StringBuilder();
            // An index at or past Parties.Length, or null Parties, gives an empty string.
            if (Parties != null && Parties.Length > index)
                ConcatParty(Parties[index], sb, 0);
            return sb.ToString();
        }
        private string PartyTypeTitle(int partyTypeId)
        {
            // An unknown id gives a null title, which Concat then skips, so no party type line is
            // written.
            var enumType = PartyTypes.FirstOrDefault(pt => pt.Id == partyTypeId);
            return enumType?.Title;
        }

        private void Concat(string text, StringBuilder output, string prefix = "")
        {
            if (String.IsNullOrEmpty(text))
                return;
            output.AppendLine(prefix + text);
        }
        private void ConcatPartyType(int? partyTypeId, StringBuilder output, string prefix = "")
        {
            if (!partyTypeId.HasValue)
                return;
            Concat(PartyTypeTitle(partyTypeId.Value), output, prefix);
        }
        public void ConcatParty(EsdhParty party, StringBuilder output, int delimiterLines = 0)
        {
            // With delimiterLines 1, as ToString() passes, each party starts with one empty line,
            // the first one included.
            for (var i = 0; i < delimiterLines; i++)
                output.AppendLine();

            Concat(party.CVRCPR, output, _("CPR/CVR:") + " ");
            Concat(party.Name, output);
            Concat(party.Address1, output);
            Concat(party.Address2, output);
            Concat(party.PostalCode, output);
            Concat(party.Phone, output, _("Tlf:") + " ");
            ConcatPartyType(party.DossierPartyTypeId, output, _("Party type:") + " ");
        }
    }
}
