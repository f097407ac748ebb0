/*
 * Contract for a provider that logs on with credentials and an endpoint and returns a session.
 */
namespace PrivaVia.CMail
{
    public interface ICMTransportProvider
    {
        ICMSession LogOn(string userName, string password, string endpoint);
    }
}
