/*
 * Stores and reads AI prompt event log records through a generic data handler that is bound to
 * this EventLogBaseHandler instance.
 */
using PrivaVia.Cabinet.Server.Server.CAI.Models;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using System.Collections.Generic;


namespace PrivaVia.Cabinet.Server.Server.CAI;
public class CAIPromptEventLogHandler : EventLogBaseHandler
{
    private GenericHandler<CAIPromptEventLog> Handler { get; }

    public CAIPromptEventLogHandler()
    {
        // The handler is given this instance, so its storage operations go through this event-log
        // handler's base class.
        Handler = new GenericHandler<CAIPromptEventLog>(this);
    }

    public void Create(CAIPromptEventLog eventLog)
    {
        Handler.Create(eventLog);
    }

    public List<CAIPromptEventLog> ReadAll()
    {
        return Handler.ReadAll();
    }
}
