using System;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server.Impersonation
{
    /// <summary>
    /// Contains information about a domain event that is triggered when new context for a user is chosen.
    /// </summary>
    public class MembershipSwithchedContextInSessionDomainEvent : EsdhDomainEvent
    {
        /// <summary>
        /// The base event receives the new user info; the old info and the new session id are kept
        /// for handlers.
        /// </summary>
        public MembershipSwithchedContextInSessionDomainEvent(EsdhUserInfo oldEsdhUserInfo, EsdhUserInfo newEsdhUserInfo, Guid newSessionGuid) : base(newEsdhUserInfo)
        {
            OldEsdhUserInfo = oldEsdhUserInfo;
            NewSessionGuid = newSessionGuid;
        }

        public Guid NewSessionGuid { get; set; }
        public EsdhUserInfo OldEsdhUserInfo { get; set; }
    }
}
