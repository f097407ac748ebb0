/*
 * Request to add one participant, identified by DocId, to a chat. DocId is its only field beyond
 * the inherited chat id and the optional access arguments.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Chat
{
	public class AddDistributionListToChatArgs : AddParticipantToChatArgs
	{
		public int DocId { get; set; }

		/// <summary>
		/// Serializers need this parameterless constructor, and then fill DocId and the inherited
		/// properties through their setters.
		/// </summary>
		[Obsolete("For serialization only!")]
		public AddDistributionListToChatArgs()
		{
		}

		public AddDistributionListToChatArgs(int docId, long chatId, PartiesWithoutAccessArgs? partiesWithoutAccessArgs = null)
			: base(chatId, partiesWithoutAccessArgs)
		{
			DocId = docId;
		}
	}
}
