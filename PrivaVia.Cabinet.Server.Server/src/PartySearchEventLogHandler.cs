/*
 * Stores one PartySearchEventLog entry per call, built from a transaction id and the party search
 * arguments, through a generic handler that is built with this instance. BeforeCreate only defers
 * to the base class.
 */
namespace PrivaVia.Cabinet.Server.Server
{
  using System;
  using PrivaVia.Database.Generic;
  using PrivaVia.Product.F2.Common;
  using PrivaVia.Product.F2.Common.EventLog;
  using PrivaVia.Product.F2.Common.Party;
  using PrivaVia.Utility;

  public class PartySearchEventLogHandler : EventLogBaseHandler
  {
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    private GenericHandler<PartySearchEventLog> handler;

    public override void BeforeCreate(object obj)
    {
      base.BeforeCreate(obj);
    }

    public PartySearchEventLogHandler()
    {
      this.handler = new GenericHandler<PartySearchEventLog>(this);
    }

    public void CreateLogEntry(Guid? transactionId, EsdhPartySearchArguments searchArgs)
    {
      // The search arguments are passed on as given; nothing is checked here before the entry is
      // built and stored.
      var entry = new PartySearchEventLog(transactionId, searchArgs);
      this.handler.Create(entry);
    }
  }
}
