using System;

namespace PrivaVia.Cabinet.Server.Server.NgDP.Interfaces
{
    /// <summary>
    /// Stores NgDP items received from outside.
    /// </summary>
    public interface INgDPReceivedItemHandler
    {
        /// <summary>
        /// Create NgDPReceivedItem, in the database
        /// </summary>
        /// <param name="receivedItem">item to be created</param>
        /// <returns></returns>
        long Create(NgDPReceivedItem receivedItem);

        /// <summary>
        /// Looked up by dossier node id.
        /// </summary>
        NgDPReceivedItem Get(long dossierNodeId);

        /// <summary>
        /// Checks by message UUID so the same message is not stored twice.
        /// </summary>
        bool Exists(Guid messageUuid);
    }
}
