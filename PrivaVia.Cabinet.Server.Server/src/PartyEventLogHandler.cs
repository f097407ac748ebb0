/*
 * Writes party events to the event log. A party event type is mapped to an event log type, and a
 * PartyEventLog entry is stored through a generic handler that is built with this instance.
 * BeforeCreate only defers to the base class.
 */
namespace PrivaVia.Cabinet.Server.Server
{
  using System;
  using PrivaVia.Database.Generic;
  using PrivaVia.Product.F2.Common;
  using PrivaVia.Product.F2.Common.EventLog;
  using PrivaVia.Product.F2.Common.Party;

  using PrivaVia.Utility;

  public class PartyEventLogHandler : EventLogBaseHandler
  {
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private GenericHandler<PartyEventLog> handler;

    public enum PartyEventType
    {
      GetParty,
      GetPartyInfo,
      FetchPartyFromCPR,
      DeactivateParty,
      CreateParty,
      DeleteParty,
      ShowFamilyRelations
    }

    public override void BeforeCreate(object obj)
    {
      base.BeforeCreate(obj);
    }

    public PartyEventLogHandler()
    {
      this.handler = new GenericHandler<PartyEventLog>(this);
    }

    public void CreateLogEntry(Guid? transactionId, int docId, PartyEventType eventType, string description, string cpr_cvr_number)
    {
      EventLogDTO.EventLogTypes eventLogType;

      // GetParty and GetPartyInfo share one log type. DeactivateParty, CreateParty and DeleteParty
      // fall to the default case and throw, so no entry is written for them and the caller gets
      // the exception.
      switch (eventType)
      {
        case PartyEventType.GetParty:
        case PartyEventType.GetPartyInfo:
          eventLogType = EventLogDTO.EventLogTypes.PartyGet;
          break;
        case PartyEventType.FetchPartyFromCPR:
          eventLogType = EventLogDTO.EventLogTypes.CPRSearchResult;
          break;
        case PartyEventType.ShowFamilyRelations:
          eventLogType = EventLogDTO.EventLogTypes.ShowFamilyRelations;
          break;
        default:
          throw new NotImplementedException($"Eventlog of party event {eventType} not supported");
      }

      var entry = new PartyEventLog(transactionId, eventLogType, description, docId, cpr_cvr_number);
      this.handler.Create(entry);
    }
  }
}
