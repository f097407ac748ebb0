/*
 * Maps the MeetingParty table, which links a node party to a meeting, and offers reads and inserts
 * on it through a generic database handler.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    [Relation("MeetingParty")]
    public class MeetingParty
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long NodePartyId { get; set; }
        public long MeetingId { get; set; }

        /// <summary>
        /// Not stored in the table: it is computed on read by SQL that looks up the node id of the
        /// linked NodeParty.
        /// </summary>
        [Mapping(Field.Derived, Sql = "Select NodeId from NodeParty where id=NodePartyId")]
        public long CaseNodeId { get; set; }
    }

    public class MeetingPartyHandler
    {
        private GenericHandler<MeetingParty> Handler { get; set; }
        /// <summary>
        /// Field initializers run before the constructor, so the current user is resolved from the
        /// container once, when the handler is created.
        /// </summary>
        private EsdhUserInfo CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

        public MeetingPartyHandler()
        {
            Handler = new GenericHandler<MeetingParty>();
        }

        public MeetingParty Get(long id) => Handler.Get(id, false);

        public List<MeetingParty> GetFromMeetingId(long meetingId)
        {
            // Uses an anonymous object for the named @meetingId parameter, unlike the positional
            // @param1 style used elsewhere.
            return Handler.Read("MeetingId = @meetingId", new {meetingId = meetingId});
        }

        public long Create(MeetingParty mp)
        {
            // Create returns the generated key, which is cast to long for the caller.
            var Id = (long) Handler.Create(mp);
            return Id;
        } 
    }
}
