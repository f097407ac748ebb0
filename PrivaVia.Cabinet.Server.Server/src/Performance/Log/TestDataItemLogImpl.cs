/*
 * Implements ITestDataItemLog on top of log4net's LogImpl. The item overload unpacks a
 * TestDataItem into the field overload. That overload emits one Info event that carries the
 * measurement as named event properties.
 */
using PrivaVia.Cabinet.Server.Server.Performance;
using PrivaVia.Cabinet.Server.Server.Performance.Log;
using log4net;
using log4net.Core;
using System;

namespace PrivaVia.Cabinet.Server.Server.Performance.Log
{
    public class TestDataItemLogImpl : LogImpl, ITestDataItemLog, ILog
   {

      /// <summary>
      /// Passed as the event's declaring type so that log4net can skip this wrapper's frames when
      /// it works out the caller location.
      /// </summary>
      private static readonly Type ThisDeclaringType = typeof(TestDataItemLogImpl);

      public TestDataItemLogImpl(ILogger logger)
          : base(logger)
      {
      }

      public void Info(TestDataItem item)
      {
         Info(item.TestCaseName, item.TestDataType, item.WebMethodName, item.TimeStamp, item.Value);
      }

      public void Info(string testCaseName, TestDataType testDataType, string webMethodName, DateTime timeStamp, long value)
      {
         // Checked first so that no event is built when Info is off for this logger.
         if (this.IsInfoEnabled)
         {
            LoggingEvent ev = new LoggingEvent(ThisDeclaringType, Logger.Repository, Logger.Name,
                Level.Info, "TestDataItem logging", null);
            ev.Properties["TestCaseName"] = testCaseName;
            ev.Properties["TestDataType"] = testDataType;
            ev.Properties["WebMethodName"] = webMethodName;
            ev.Properties["Value"] = value;

            Logger.Log(ev);
         }
      }
   }
}
