using PrivaVia.Product.F2.Common.LogoutAll;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Logs a user out of all applications
    /// </summary>
    public interface ILogoutAllService
    {
        /// <summary>
        /// Logs out of all applications
        /// </summary>
        void LogoutOutOfAllApplications(LogoutAllArgs args);
    }
}
