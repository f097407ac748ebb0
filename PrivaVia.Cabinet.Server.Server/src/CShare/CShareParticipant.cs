/*
 * Stores share participants under a caller-supplied string key, each tied to a publication, a node
 * party and an optional end time, and wraps their table reads and writes. Create refuses a key
 * that already exists. Get by default returns a participant only while its node party is active
 * and inside its activeFrom/activeTo window, checked against the database server's clock by
 * getdate().
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CShare
{
    [Relation("CShareParticipant")]
    public class CShareParticipant
    {
        [Mapping(Field = Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public string Key { get; private set; }
        public long PublicationId { get; private set; }
        public long NodePartyId { get; private set; }
        public System.DateTime? ActiveTo { get; private set; }

        public CShareParticipant() { }

        public CShareParticipant(string key, long publicationId, long nodePartyId, System.DateTime? activeTo)
        {
            Key = key;
            PublicationId = publicationId;
            NodePartyId = nodePartyId;
            ActiveTo = activeTo;
        }

        public void SetActiveTo(System.DateTime activeTo)
        {
            ActiveTo = activeTo;
        }
    }

    internal sealed class CShareParticipantHandler
    {
        private static readonly LocalizeFormatDelegate LocalizeFormat = FileLocalizer.Default.Localize;

        private GenericHandler<CShareParticipant> Handler { get; } = new GenericHandler<CShareParticipant>();

        public void Create(CShareParticipant participant)
        {
            // Looks up without the party filter, so a key held by a participant whose party is
            // inactive or outside its window still blocks a second insert with the same key.
            var existing = Get(participant.Key, checkParty: false);
            if (existing == null)
                Handler.Create(participant);
            else
                throw new PrivaVia.ErrorHandling.ValidationException(LocalizeFormat("A cShareParticipant with that key already exists."));
        }

        public CShareParticipant Get(string key, bool checkParty = true)
        {
            string where = "[key] = @param1";
            // Adds an exists subquery so that a row whose node party is inactive, not yet started
            // or already ended is treated as absent; a null activeFrom or activeTo counts as an
            // open bound.
            if (checkParty)
            {
                where += @"
and exists (
  select 1 from NodeParty
  where 
    NodeParty.id = CShareParticipant.nodePartyId
    and NodeParty.active = 1
    and (NodeParty.activeFrom is null or NodeParty.activeFrom <= getdate())
    and (NodeParty.activeTo is null or NodeParty.activeTo >= getdate())
)";
            }

            return Handler.Read(where, key).FirstOrDefault();
        }

        public List<CShareParticipant> GetByPublicationId(long publicationId) => Handler.Read("publicationId = @param1", publicationId);

        public void Update(CShareParticipant participant) => Handler.Update(participant);
    }
}
