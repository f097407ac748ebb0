/*
 * Domain event naming the user who logged in. The constructor sets User, and afterwards only
 * subclasses can change it.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Server.DomainEvents
{
    /// <summary>
    /// User logged in
    /// </summary>
    public class UserLoggedInDomainEvent : IDomainEvent
    {
        public UserInfo User { get; protected set; }
        
        public UserLoggedInDomainEvent(UserInfo usr)
        {
            User = usr;
        }
    }
}
