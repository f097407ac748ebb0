/*
 * Response listing the responsible and additional caseworkers as chat parties. The parameterless
 * constructor is marked obsolete for serializers, and the other one keeps the caller's list
 * reference as given.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class GetResponsibleAndAdditionalCaseWorkersAsChatPartiesResult
	{
		public List<ChatParty> ResponsibleAndAdditionalCaseWorkers { get; set; }

		[Obsolete("For serialization only!")]
		public GetResponsibleAndAdditionalCaseWorkersAsChatPartiesResult()
		{ }

		public GetResponsibleAndAdditionalCaseWorkersAsChatPartiesResult(List<ChatParty> responsibleAndAdditionalCaseWorkers)
			=> ResponsibleAndAdditionalCaseWorkers = responsibleAndAdditionalCaseWorkers;
	}
}
