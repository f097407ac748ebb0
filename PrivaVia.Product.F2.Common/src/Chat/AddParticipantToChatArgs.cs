/*
 * Abstract base for every add-participant request, holding the target chat id and the
 * parties-without-access arguments. The XmlInclude list lets XmlSerializer write and read each of
 * the seven derived types through a base-typed reference.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Chat
{
	/// <summary>
	/// A new subclass needs its own XmlInclude here, or XmlSerializer rejects it when it is
	/// serialized as this base type.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(AddUserToChatArgs))]
	[XmlInclude(typeof(AddUnitToChatArgs))]
	[XmlInclude(typeof(AddDistributionListToChatArgs))]
	[XmlInclude(typeof(AddSenderAndRecipientsToChatArgs))]
	[XmlInclude(typeof(AddResponsibleAndAdditionalCaseworkersToChatArgs))]
	[XmlInclude(typeof(AddApproversWhoHaveApprovedToChatArgs))]
	[XmlInclude(typeof(AddMySecretariatToChatArgs))]
	public abstract class AddParticipantToChatArgs
	{
		public long ChatId { get; set; }
		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

		[Obsolete("For serialization only!")]
		protected AddParticipantToChatArgs()
		{
		}

		/// <summary>
		/// Subclasses pass their optional, possibly null access argument through unchanged.
		/// </summary>
		protected AddParticipantToChatArgs(long chatId, PartiesWithoutAccessArgs partiesWithoutAccessArgs)
		{
			ChatId = chatId;
			PartiesWithoutAccessArgs = partiesWithoutAccessArgs;
		}
	}
}
