/*
 * Wraps a list of changed participant entries, each tied to its chat's dossier node. The
 * constructor keeps the caller's list reference as given.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class ChangedChatParticipantsDTO
	{		
		public List<ChangedChatParticipantDTO> ChangedChatParticipants { get; set; }

		[Obsolete("For serialization only")]
		public ChangedChatParticipantsDTO()
		{
		}

		public ChangedChatParticipantsDTO(List<ChangedChatParticipantDTO> changedChatParticipants)
		{	
			ChangedChatParticipants = changedChatParticipants;
		}
	}
}
