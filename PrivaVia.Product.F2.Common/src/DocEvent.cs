/*
 * One row of the DocEvent table. It records that a mailbox event of a given type happened for a
 * document id at a given time.
 */
namespace PrivaVia.Product.F2.Common
{
  using PrivaVia.Database;
  using PrivaVia.Database.Generic;
  using System;

  [Relation("DocEvent")]
  public class DocEvent : GenericBase
  {
    /// <summary>
    /// Explicit numbers, starting at 0, are what gets stored for each event type.
    /// </summary>
    public enum EventTypeType
    {
      MailBoxLastCheckedByMailImport = 0,
      MailBoxAddedToQueue = 1,
      MailBoxRemovedFromQueue = 2,
      MailBoxCheckStarted = 3
    }

    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }

    public int DocId { get; set; }

    public EventTypeType EventType { get; set; }

    public DateTime EventTime { get; set; }
  }
}
