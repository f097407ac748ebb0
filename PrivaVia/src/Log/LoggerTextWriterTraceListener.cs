using System.Diagnostics;

namespace PrivaVia.Log
{
   /// <summary>
   /// A trace listener that writes what it is given to the debug log rather than to a text writer.
   /// </summary>
   public class LoggerTextWriterTraceListener : TextWriterTraceListener
   {
      static readonly ILog logger = LogManager.GetLogger(typeof(LoggerTextWriterTraceListener));

      public override void Write(string message) => logger.Debug(message);

      public override void WriteLine(string message) => logger.Debug(message);
   }
}
