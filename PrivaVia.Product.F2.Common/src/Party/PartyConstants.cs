/*
 * Builds the editor key for a party document from its doc id.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public static class PartyConstants
    {
        public static string CreatePartyDocumentEditorKey(int partyDocId)
        {
            // For example, doc id 42 gives "PartyInfo-42".
            return $"PartyInfo-{partyDocId}";
        }
    }
}
