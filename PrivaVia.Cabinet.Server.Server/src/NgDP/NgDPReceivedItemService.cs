/*
 * Returns the memo XML stored for a received dossier, or null when no received item is recorded
 * for it.
 */
using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class NgDPReceivedItemService
    {
        NgDPReceivedItemHandler Handler { get; } = new NgDPReceivedItemHandler();

        public string GetMemoXml(long dossierNodeId)
        {
            var receivedItem = Handler.Get(dossierNodeId);
            return receivedItem?.MemoXml;
        }
    }
}
