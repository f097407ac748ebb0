/*
 * Reads and writes case template event log entries through a generic handler that is built with
 * this handler as its argument. Entries are found by template id, optionally by event type, or by
 * event time. When a template goes away, its logs are kept, and RemoveCaseTemplateIdFromLogs
 * clears their template id.
 */
using PrivaVia.APM;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.Log;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CaseTemplatesEventLogHandler : EventLogBaseHandler
{
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private GenericHandler<CaseTemplatesEventLog> Handler { get; }
    private ILog Logger { get; } = LogManager.GetLogger(typeof(CaseTemplatesEventLogHandler));

    public CaseTemplatesEventLogHandler()
    {
        Handler = new GenericHandler<CaseTemplatesEventLog>(this);
    }

    public List<CaseTemplatesEventLog> GetEventLogs(int caseTemplateId)
    {
        return Handler.Read("CaseTemplateId = @param1", caseTemplateId);
    }
    
    public List<CaseTemplatesEventLog> GetAllEventLogs()
    {
        using var _ = APMGlobal.ExecuteInAPMSpan("GetEventLogs", "CaseTemplatesEventLogHandler");

        return Handler.ReadAll();
    }

    /// <summary>
    /// Returns null both when no creation event exists and when more than one does. The two cases
    /// differ only in the debug message logged.
    /// </summary>
    public CaseTemplatesEventLog? GetCreateLog(int caseTemplateId)
    {
        var eventLog = Handler.Read("CaseTemplateId = @param1 AND EventType = @param2", caseTemplateId, EventLogDTO.EventLogTypes.CaseTemplateCreated);

        if(eventLog.Count == 0)
            Logger.Debug($"Could not find the created event for case template with id {caseTemplateId}");
        else if (eventLog.Count > 1)
        {
            Logger.Debug($"Found more than one created events for case template with id {caseTemplateId}");
            return null;
        }

        return eventLog.FirstOrDefault(); 
    }

    /// <summary>
    /// Any event type counts, including creation. Logs at times t1 (created) and t2 (updated) sort
    /// ascending, so LastOrDefault returns t2. No logs gives null.
    /// </summary>
    public CaseTemplatesEventLog? GetLastUpdatedLog(int caseTemplateId)
    {
        var eventLogs = Handler.Read("CaseTemplateId = @param1", caseTemplateId);
        
        if(eventLogs.Count == 0)
            Logger.Debug($"Could not find the last updated event for case template with id {caseTemplateId}");
        
        return eventLogs.OrderBy(l => l.EventTime).LastOrDefault();
    }

    public void CreateLogEntry(CaseTemplatesEventLog eventLog)
    {
        Handler.Create(eventLog);
    }

    /// <summary>
    /// Each matching log is updated one at a time after its template id is set to null.
    /// </summary>
    public void RemoveCaseTemplateIdFromLogs(int caseTemplateId)
    {
        var logs = Handler.Read("CaseTemplateId = @param1", caseTemplateId);
        foreach (var log in logs)
        {
            log.CaseTemplateId = null;
            Handler.Update(log);
        }
    }

    /// <summary>
    /// Reads with an empty filter, a limit argument of 1 and order "EventTime DESC". LastOrDefault
    /// then returns the row read, or null when there is none.
    /// </summary>
    public CaseTemplatesEventLog? GetLastModifiedLog()
    {
        var eventLogs = Handler.Read("", (object)null, 1, "EventTime DESC");
        return eventLogs.LastOrDefault();
    }
}
