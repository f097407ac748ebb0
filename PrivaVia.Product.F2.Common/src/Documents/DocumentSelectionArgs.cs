/*
 * Carries a client id, a state string and the selected document node ids. The parameterless
 * constructor leaves all three null, and the other stores its arguments as given.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class DocumentSelectionArgs
    {
        public string ClientID { get; set; }
        public string State { get; set; }
        public List<long> DocumentNodeIds { get; set; }
        public DocumentSelectionArgs()
        {
            
        }
        public DocumentSelectionArgs(string clientId, string state, List<long> documentNodeIds)
        {
            ClientID = clientId;
            State = state;
            DocumentNodeIds = documentNodeIds;
        }
    }
}
