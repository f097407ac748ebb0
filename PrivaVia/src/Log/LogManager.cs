using System;
using System.Reflection;
using log4net.Core;

namespace PrivaVia.Log
{
   /// <summary>
   /// Hands out <see cref="ILog"/> loggers, each a wrapper of the log4net logger of the same name.
   /// </summary>
   public static class LogManager
   {
      /// <summary>
      /// One wrapper is kept per log4net logger, so repeated calls return the same logger.
      /// </summary>
      private static readonly WrapperMap WrapperMap = new WrapperMap(logger => new LogImplementation(logger));

      public static ILog GetLogger(Type type)
      {
         return (ILog)WrapperMap.GetWrapper(LoggerManager.GetLogger(type.Assembly, type));
      }

      public static ILog GetLogger(string name)
      {
         return (ILog)WrapperMap.GetWrapper(LoggerManager.GetLogger(Assembly.GetCallingAssembly(), name));
      }

      private class LogImplementation : LogImpl, ILog
      {
         public LogImplementation(ILogger logger) : base(logger)
         {
         }
      }
   }
}
