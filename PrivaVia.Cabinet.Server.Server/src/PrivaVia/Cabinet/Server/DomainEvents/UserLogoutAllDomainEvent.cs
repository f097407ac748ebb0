using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.DomainEvents
{
    /// <summary>
    /// Raised when a user is logged out of all applications, before the user's sessions and
    /// devices are removed.
    /// </summary>
    public class UserLogoutAllDomainEvent : EsdhDomainEvent
    {
        public int UserDocId { get; }

        public UserLogoutAllDomainEvent(EsdhUserInfo uinf, int userDocId) : base(uinf)
        {
            UserDocId = userDocId;
        }
    }
}
