namespace PrivaVia.Log
{
   /// <summary>
   /// The product's logger: a log4net logger, got from <see cref="LogManager"/>.
   /// </summary>
   public interface ILog : log4net.ILog
   {
   }
}
