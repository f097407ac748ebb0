/*
 * Extends ILog with an Info overload that takes a string of JSON lines for client performance
 * logging.
 */
using log4net.Core;
using log4net;
using System.Collections.Concurrent;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Log.PerformanceLog
{
    public interface IPerformanceClientLog : ILog
    {
        void Info(string jsonLines);
    }
}
