/*
 * Request naming the dossier node whose responsible and additional caseworkers are wanted as chat
 * parties. Callers outside serialization use the one-argument constructor.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetResponsibleAndAdditionalCaseWorkersAsChatPartiesArgs
    {
        public long DossierNodeId { get; set; }

        [Obsolete("For serialization only!")]
        public GetResponsibleAndAdditionalCaseWorkersAsChatPartiesArgs() 
		{ }

        public GetResponsibleAndAdditionalCaseWorkersAsChatPartiesArgs(
			long dossierNodeId) => DossierNodeId = dossierNodeId;        
    }
}
