/*
 * Base for message handlers that gives each one a logger named after its runtime type, so
 * subclasses log under their own name.
 */
using Rebus.Handlers;
using Rebus.Messages;
using Rebus.Pipeline;
using Rebus.Transport;
using Rebus.Logging;
using log4net;

namespace PrivaVia.Rebus
{
    public class MessageHandlerBase
    {
        protected PrivaVia.Log.ILog Logger {get;set;}

        public MessageHandlerBase()
        {
            Logger = PrivaVia.Log.LogManager.GetLogger(GetType());
        }
    }    
}
