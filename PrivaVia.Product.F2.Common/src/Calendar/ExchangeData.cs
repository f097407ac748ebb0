/*
 * Record stored in the relation ExchangeData, keyed by dossier node id with auto-increment off. It
 * holds mail and appointment entry ids, the meeting start, an update flag and a sequence number.
 */
namespace PrivaVia.Product.F2.Common.Calendar;

using System;
using PrivaVia.Database.Generic;

[Relation("ExchangeData")]
public class ExchangeData
{
  [Mapping(Field.PrimaryKey, ColumnName = "DossierNodeId", PrimaryKeyAutoIncrement = false)]
  public long DossierNodeId { get; set; }
  public string? MailEntryId { get; set; }
  public string? MailDocumentType { get; set; }
  public DateTime? MeetingStartDate { get; set; }
  public string? AppointmentEntryId { get; set; }
  public bool ReadyForUpdate { get; set; }
  public int SequenceNumber { get; set; }
}
