using System;
using log4net.Core;
using log4net.Repository;
using log4net;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Log.PerformanceLog
{
    /// <summary>
    /// Interface class defining a ILog implementation for Performance Logging
    /// </summary>
    public interface IPerformanceLog : ILog
    {
        /// <summary>
        /// Logs a Performance event
        /// </summary>
        /// <param name="uinf">The UserInfo</param>
        /// <param name="logType">The log type, can be services, screen or query, static class in PrivaVia.Product.F2.Common defines it</param>
        /// <param name="milliseconds">Elapsed time in milliseconds for the operation</param>
        /// <param name="message">Message to log about the event</param>
        void Info(UserInfo uinf, string logType, Int64 milliseconds, object message);
    }
}
