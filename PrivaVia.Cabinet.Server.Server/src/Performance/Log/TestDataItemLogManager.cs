/*
 * Hands out the ITestDataItemLog wrapper for the logger named "TestDataItemLogger" in the calling
 * assembly's log4net repository.
 */
using log4net.Core;
using System.Reflection;

namespace PrivaVia.Cabinet.Server.Server.Performance.Log
{
    public class TestDataItemLogManager
   {
      private static readonly WrapperMap WrapperMap =
          new WrapperMap(logger => new TestDataItemLogImpl(logger));

      private TestDataItemLogManager()
      {
      }

      public static ITestDataItemLog GetLogger()
      {
         ILogger logger = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), "TestDataItemLogger");
         // The cast holds because the map's factory always builds a TestDataItemLogImpl, and the
         // map reuses one wrapper per logger.
         return (ITestDataItemLog)WrapperMap.GetWrapper(logger);
      }
   }
}
