/*
 * Defines the request arguments for the dossier-based suggestion kinds. A shared abstract base
 * carries the dossier node and title, the party doc ids and the current user's doc id. Each
 * subclass adds the items already chosen for its kind and returns a fixed TypeString naming the
 * request kind. The generic parameter ties each argument type to its response DTO at compile time
 * and is not otherwise used in the base.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public abstract class DossierSuggestionArgs<TResponse>
    {
        /// <summary>
        /// Each subclass returns a constant string, so the value tells which kind of suggestion is
        /// asked for without inspecting the runtime type.
        /// </summary>
        public abstract string TypeString { get; }

        public long DossierNodeId { get; set; }

        public string DossierTitle { get; set; }

        public List<int> PartyDocIds { get; set; }

        public int CurrentUserDocId { get; set; }
    }

    public class DossierCaseSuggestionArgs : DossierSuggestionArgs<CaseSuggestionsDTO>
    {
        public List<long> CurrentCases { get; set; }
        public override string TypeString => "caseSuggestions";
    }

    public class DossierPartySuggestionArgs : DossierSuggestionArgs<PartySuggestionsDTO>
    {
        public List<int> CurrentParties { get; set; }
        public override string TypeString => "partySuggestions";
    }

    public class DossierReceiverSuggestionArgs : DossierSuggestionArgs<ReceiverSuggestionsDTO>
    {
        public List<int> CurrentReceivers { get; set; }
        public override string TypeString => "receiverSuggestions";
    }

    public class ChatParticipantSuggestionArgs : DossierSuggestionArgs<ChatParticipantSuggestionsDTO>
    {
        public List<int> CurrentChatParticipants { get; set; }
        public override string TypeString => "chatParticipantSuggestions";
    }
}
