/*
 * Forwards each log4net event to the controlling process as a length-prefixed serialized object on
 * RemoteEnd, after fixing location, message, thread, exception and properties.
 */
using System;
using log4net.Appender;
using log4net.Core;
using System.IO;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Slave
{
    class HostLoggingAppender : AppenderSkeleton
    {
        public Stream RemoteEnd;

        protected override void Append(LoggingEvent loggingEvent)
        {
            loggingEvent.Fix = FixFlags.LocationInfo | FixFlags.Message | FixFlags.ThreadName | FixFlags.Exception | FixFlags.Properties;
            CommHelper.SerializeWithLength(RemoteEnd, loggingEvent);
        }
    }
}
