/*
 * Persisted record of one digital mail dispatch of a dossier, mapped to the
 * DigitalMailDispatchItem relation. The full constructor fills every column but the generated Id.
 * Update later overwrites all of them except Id and SystemId, and the reply handler sets
 * ErrorMessage directly through its public setter.
 */
using System;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DigitalMail;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
  [Relation("DigitalMailDispatchItem")]
  public class DigitalMailDispatchItem
  {
    /// <summary>
    /// Generated by the database on insert (auto-increment), so callers only read it.
    /// </summary>
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    public string DispatchId { get; protected set; }
    public long DossierNodeId { get; protected set; }
    public string DialogThreadId { get; set; }
    public DigitalMailDispatchExternalStatus? ExternalStatus { get; set; }
    public DateTime? StatusLatestAcquired { get; set; }
    public string ErrorMessage { get; set; }
    public DateTime? DeliveredToRecipientDate { get; set; }

    /// <summary>
    /// Set only by the full constructor; Update leaves it unchanged.
    /// </summary>
    public int SystemId { get; protected set; }

    /// <summary>
    /// Needed for database persistent.
    /// </summary>
    [Obsolete("For persistence only.")]
    public DigitalMailDispatchItem()
    { }

    public DigitalMailDispatchItem(
      string dispatchId,
      long dossierNodeId,
      int systemId,
      string dialogThreadId = null,
      DigitalMailDispatchExternalStatus? externalStatus = null,
      DateTime? statusLatestAcquired = null,
      string errorMessage = null,
      DateTime? deliveredToRecipientDate = null)
    {
      DispatchId = dispatchId;
      DossierNodeId = dossierNodeId;
      SystemId = systemId;
      DialogThreadId = dialogThreadId;
      ExternalStatus = externalStatus;
      StatusLatestAcquired = statusLatestAcquired;
      ErrorMessage = errorMessage;
      DeliveredToRecipientDate = deliveredToRecipientDate;
    }

    /// <summary>
    /// Replaces every mutable field with the given values, so passing null for a value clears it.
    /// deliveredToRecipientDate defaults to null, so a call without it erases a stored delivery
    /// date.
    /// </summary>
    public void Update(string dispatchId, long dossierNodeId, string dialogThreadId, DigitalMailDispatchExternalStatus? externalStatus, DateTime? statusLatestAcquired, string errorMessage, DateTime? deliveredToRecipientDate = null)
    {
      DispatchId = dispatchId;
      DossierNodeId = dossierNodeId;
      DialogThreadId = dialogThreadId;
      ExternalStatus = externalStatus;
      StatusLatestAcquired = statusLatestAcquired;
      ErrorMessage = errorMessage;
      DeliveredToRecipientDate = deliveredToRecipientDate;
    }
  }
}
