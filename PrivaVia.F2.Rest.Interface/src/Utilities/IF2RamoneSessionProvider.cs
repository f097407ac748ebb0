/*
 * Creates Ramone sessions; username, password and organizationPartyNo are all optional and default
 * to null.
 */
using Ramone;

namespace PrivaVia.F2.Rest.Interface.Utilities
{
    public interface IF2RamoneSessionProvider
    {
        ISession NewSession(string username = null, string password = null, int? organizationPartyNo = null);
    }
}
