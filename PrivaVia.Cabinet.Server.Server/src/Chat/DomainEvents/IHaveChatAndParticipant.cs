using System;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Interfaces;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents
{
    /// <summary>
    /// A container interface for objects that have both a chat and a chatparticipant
    /// </summary>
    public interface IHaveChatAndParticipant
    {
        /// <summary>
        /// The ID of the domain event
        /// </summary>
        Guid EventId { get; }
        
        /// <summary>
        /// Hash of the client the event was originated from. 
        /// Used to filter out events receiving clients as to not receive events from themselves.
        /// </summary>
        string OriginatingClientHash { get; }
        
        /// <summary>
        /// The Chat of the event
        /// </summary>
        F2Chat Chat { get; }
        
        /// <summary>
        /// The chat participant of the event
        /// </summary>
        F2ChatParticipant ChatParticipant { get; }
    }
}
