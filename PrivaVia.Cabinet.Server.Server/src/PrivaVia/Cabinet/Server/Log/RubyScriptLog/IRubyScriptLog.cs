using log4net.Core;
using log4net.Repository;
using log4net;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server;
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Log.RubyScriptLog
{
    /// <summary>
    /// Interface class defining a ILog implementation for Ruby Script executions logging
    /// </summary>
    public interface IRubyScriptLog : ILog
    {
        /// <summary>
        /// Logs an Info event
        /// </summary>
        /// <param name="message">Message to log about the event</param>
        void Info(string fileName, object message);
        /// <summary>
        /// Logs an Error event
        /// </summary>
        /// <param name="message">Message to log about the event</param>
        void Error(string fileName, object message);
    }
}
