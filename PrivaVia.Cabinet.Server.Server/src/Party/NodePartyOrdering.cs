using PrivaVia.Database.Generic;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    /// <summary>
    /// Used to order the party with the NodeParty_Id in a List when listing
    /// </summary>
    [Relation("NodePartyOrdering")]
    public class NodePartyOrdering
    {
        /// <summary>
        /// Primary key; referencing <see cref="F2.Common.NodeParty"/>
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public long NodeParty_Id { get; protected set; }

        /// <summary>
        /// Number used to decide the index of the NodeParty in a list for presenting, starts at 1
        /// </summary>
        public int SequenceNumber { get; protected set; }

        /// <summary>
        /// For database interaction, don't use.
        /// </summary>
        public NodePartyOrdering()
        {
        }

        /// <summary>
        /// The key is not auto-incremented, so the NodeParty id must be supplied and exists once
        /// per ordering row.
        /// </summary>
        public NodePartyOrdering(long nodeParty_Id, int sequenceNumber)
        {
            this.NodeParty_Id = nodeParty_Id;
            this.SequenceNumber = sequenceNumber;
        }
    }
}
