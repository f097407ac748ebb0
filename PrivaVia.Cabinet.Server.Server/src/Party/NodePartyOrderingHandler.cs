using PrivaVia.Database.Generic;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    /// <summary>
    /// Handler for the ordering relation of <see cref="NodeParty"/>
    /// </summary>
    public class NodePartyOrderingHandler
    {
        protected GenericHandler<NodePartyOrdering> Handler { get; set; }
        /// <summary>
        /// Logging of debug, warning and errors from this class.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger(typeof(NodePartyOrderingHandler));

        /// <summary>
        /// Default constructor
        /// </summary>
        public NodePartyOrderingHandler()
        {
            Handler = new GenericHandler<NodePartyOrdering>();
        }

        /// <summary>
        /// Saves a new relation between the <see cref="NodeParty"/> and it's <see cref="NodePartyOrdering"/>, if such an entity already exists, update the sequencenumber
        /// </summary>
        /// <param name="nodeParty_Id">The id of the <see cref="NodeParty"/></param>
        /// <param name="sequenceNumber">The sequenceNumber for it's <see cref="NodePartyOrdering"/></param>
        public void Save(long nodeParty_Id, int sequenceNumber)
        {
            this.Save(new NodePartyOrdering(nodeParty_Id, sequenceNumber));
        }

        /// <summary>
        /// Creates or updates a  <see cref="NodePartyOrdering"/> entity
        /// </summary>
        /// <param name="ordering"></param>
        public void Save(NodePartyOrdering ordering)
        {
            // Upsert: create when absent, update only when the number changed, so saving an
            // unchanged value costs no write.
            var orderingFromDB = Handler.GetNullable(ordering.NodeParty_Id);

            if(orderingFromDB == null)
                Handler.Create(ordering);
            else if(ordering.SequenceNumber != orderingFromDB.SequenceNumber)
                Handler.Update(ordering);
        }

        /// <summary>
        /// Gets all <see cref="NodePartyOrdering"/> from a list of <see cref="NodeParty"/> Ids
        /// </summary>
        /// <param name="nodePartyIds">The node party ids</param>
        /// <returns>All <see cref="NodePartyOrdering"/> from the node party ids</returns>
        public List<NodePartyOrdering> GetFromNodePartyIds(List<long> nodePartyIds)
        {
            // Results are sorted by SequenceNumber; ids without an ordering row are simply
            // missing.
            return Handler.ReadFromIds(nodePartyIds, nameof(NodePartyOrdering.NodeParty_Id), orderBy: nameof(NodePartyOrdering.SequenceNumber));
        }

        /// <summary>
        /// Gets the max sequencenumber from a list of <see cref="NodeParty"/>
        /// </summary>
        /// <param name="nodePartyIds">The node party ids</param>
        /// <returns>The max sequencenumber</returns>
        public int GetMaxSequenceNumber(List<long> nodePartyIds)
        {
            // An empty id list or no ordering rows gives 0, so the next number to use is max + 1,
            // starting at 1.
            var orderedBy = GetFromNodePartyIds(nodePartyIds).Select(o => o.SequenceNumber);

            return orderedBy is not null && orderedBy.Count() != 0 ? orderedBy.Max() : 0;
        }
    }
}
