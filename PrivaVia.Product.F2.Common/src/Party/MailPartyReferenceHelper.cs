/*
 * Builds lists of MailPartyReference from lists of EsdhParty, one reference per non-null party, in
 * input order. The plain variant gives each reference a null specific party. The other variant
 * first indexes the specific parties by their MatchesNodeParty value through
 * ConstructSpecificDictionary. It then pairs each receiver whose Id is found in that index with
 * the matching specific party. Receivers with no match get null.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Party
{
    /// <summary>
    /// A helper class for MailPartyReferences
    /// </summary>
    public class MailPartyReferenceHelper
    {
        /// <summary>
        /// Convert list of parties to list of refs
        /// </summary>
        public static List<MailPartyReference> GetRefsFromEsdhParties(List<EsdhParty> list)
        {
            // Null entries are dropped, so the result can be shorter than the input; the list
            // itself must not be null.
            List<MailPartyReference> refs = new List<MailPartyReference>();
            foreach (var item in list)
            {
                if (item != null)
                    refs.Add(new MailPartyReference(item, null));
            }
            return refs;
        }

        /// <summary>
        /// Convert list of parties to list of refs with SpecificParty filled out
        /// </summary>
        public static List<MailPartyReference> GetRefsFromEsdhPartiesWithSpecificParties(List<EsdhParty> receivers, List<EsdhParty> specificReceivers)
        {
            var refs = new List<MailPartyReference>();
            var specDictionary = ConstructSpecificDictionary(specificReceivers);
            foreach (var item in receivers)
            {
                if (item != null)
                {
                    EsdhParty specificParty = null;
                    // A receiver with no Id cannot be matched and keeps a null specific party.
                    // Example: a receiver with Id 7 is paired with the specific party whose
                    // MatchesNodeParty is 7.
                    if (item.Id.HasValue && specDictionary.ContainsKey(item.Id.Value))
                        specificParty = specDictionary[item.Id.Value];

                    refs.Add(new MailPartyReference(item, specificParty));
                }
            }
            return refs;
        }

        private static Dictionary<long, EsdhParty> ConstructSpecificDictionary(List<EsdhParty> specificParties)
        {
            var specDictionary = new Dictionary<long, EsdhParty>();
            // A null list yields an empty dictionary, so every receiver then gets a null specific
            // party.
            if (specificParties == null)
                return specDictionary;
            foreach (var item in specificParties)
            {
                // Specific parties without MatchesNodeParty are ignored; if two share the same
                // value, the indexer assignment keeps the later one.
                if (item != null && item.MatchesNodeParty.HasValue)
                    specDictionary[item.MatchesNodeParty.Value] = item;
            }
            return specDictionary;
        }
    }
}
