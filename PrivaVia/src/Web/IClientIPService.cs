/*
 * Returns the client's IP address as a string.
 */
namespace PrivaVia.Web
{
   public interface IClientIPService
   {
      string GetClientIP();
   }
}
