/*
 * Reads participant rows for a case node through the generic handler, and the two-argument
 * overload turns their doc ids into a single party search run as the given user, keeping one party
 * per DocId. The one-argument overload also supplies the doc ids to notify when a changed case
 * event is published.
 */
using PrivaVia.Cabinet.Server.Server.F2Manager;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Manager;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    /// <summary>
    /// Lists meeting participants per case node and resolves them to parties.
    /// </summary>
    public class F2ManagerMeetingHandler
    {
        private GenericHandler<F2ManagerMeetingParticipant> Handler { get; set; }
        private EsdhUserInfo CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        public F2ManagerMeetingHandler()
        {
            Handler = new GenericHandler<F2ManagerMeetingParticipant>();
        }

        /// <summary>
        /// Rows are selected by case node id alone, so every participant row of that case is
        /// returned.
        /// </summary>
        public List<F2ManagerMeetingParticipant> GetParticipantsForMeeting(long caseNodeId)
        {
            return Handler.Read("CaseNodeId = @caseNodeId", new { caseNodeId });
        }

        /// <summary>
        /// Returns an empty list without searching when there are no entries, and keeps the first
        /// party per DocId.
        /// </summary>
        public List<EsdhParty> GetParticipantsForMeeting(long caseNodeId, EsdhUserInfo uinf)
        {
            List<F2ManagerMeetingParticipant> entries = GetParticipantsForMeeting(caseNodeId);
            List<EsdhParty> parties = new List<EsdhParty>();
            if (entries.Count > 0)
            {
                // All participant doc ids go into one search, and repeated ids in this list are
                // passed on as they are.
                var pSearchArgs = new EsdhPartySearchArguments
                {
                    ResultTypes = EsdhPartySearchArguments.ResultObjectType.All,
                    PartyDocIds = entries.Select(entry => entry.ParticipantDocId).ToList()
                };
                List<EsdhParty> participants = EsdhPartyHandler.Search(pSearchArgs, null, uinf);
                foreach (var party in participants)
                {
                    // Checks each party against those already kept, so returned DocIds 12, 12 and
                    // 7 yield two parties.
                    if (parties.FirstOrDefault(p => p.DocId == party.DocId) == null)
                        parties.Add(party);
                }

            }
            return parties;
        }

       
    }
}
