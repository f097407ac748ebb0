/*
 * Stores per-dossier delivery settings as one database row tied to a dossier node, and works out
 * which delivery type applies. DeliveryOptions holds the values and builds DTOs, while its
 * GetNullable and Save calls go through DeliveryOptionsHandler, which finds the row by node id and
 * then inserts or updates it. When no delivery type is stored, one is derived from the selected
 * layout, the plain-mail flag and whether receivers exist. That derived value is what Save writes
 * and what ToDTO sends out.
 */
using System.Linq;

using PrivaVia.Database.Generic;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;

using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
  [Relation("DossierBehaviorOptions")]
  public class DeliveryOptions
  {
    /// <summary>
    /// A new handler is built on every access, so no state is kept between calls.
    /// </summary>
    private static DeliveryOptionsHandler Handler => new();

    /// <summary>
    /// Style of the Layout
    /// </summary>
    public enum DossierLayoutStyle
    {
      Normal,
      OutputManager,
      DigitalMail,
      BOM
    }

    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    [Mapping(Field = Field.Simple, ColumnName = "Dossier_NodeId")]
    public long DossierNodeId { get; protected set; }

    public bool CleanupWhenSending { get; protected set; }

    public bool ConfirmCleanupWhenSending { get; protected set; }

    public bool PlainMail { get; protected set;}

    public DossierLayoutStyle SelectedLayout { get; set; }

    /// <summary>
    /// Null means no type is stored, and GetNonNullDeliveryType then derives one.
    /// </summary>
    public DeliveryTypes? DeliveryType { get; protected set;}

    public DeliveryOptions() { }

    public DeliveryOptions(long dossierNodeId, bool cleanupWhenSending, bool confirmCleanupWhenSending, DeliveryTypes deliveryType)
    {
      DossierNodeId = dossierNodeId;
      CleanupWhenSending = cleanupWhenSending;
      ConfirmCleanupWhenSending = confirmCleanupWhenSending;
      DeliveryType = deliveryType;
    }

    /// <summary>
    /// Only the four DTO values are copied, so SelectedLayout stays Normal, PlainMail stays false
    /// and Id is left unset.
    /// </summary>
    public DeliveryOptions(DeliveryOptionsDTO dto) => Update(dto);

    public void Update(bool cleanupWhenSending, bool confirmCleanupWhenSending, DeliveryTypes deliveryType)
    {
      CleanupWhenSending = cleanupWhenSending;
      ConfirmCleanupWhenSending = confirmCleanupWhenSending;
      DeliveryType = deliveryType;
    }

    /// <summary>
    /// Unlike the three-argument overload, this one also overwrites DossierNodeId.
    /// </summary>
    public void Update(DeliveryOptionsDTO dto)
    {
      DossierNodeId = dto.DossierNodeId;
      CleanupWhenSending = dto.CleanupWhenSending;
      ConfirmCleanupWhenSending = dto.ConfirmCleanupWhenSending;
      DeliveryType = dto.DeliveryType;
    }

    public DeliveryOptionsDTO ToDTO(bool hasReceivers)
    {
      return new DeliveryOptionsDTO
      {
        DossierNodeId = this.DossierNodeId,
        CleanupWhenSending = this.CleanupWhenSending,
        ConfirmCleanupWhenSending = this.ConfirmCleanupWhenSending,
        DeliveryType = GetNonNullDeliveryType(hasReceivers)
      };
    }

    /// <summary>
    /// A stored type always wins, and layouts other than Normal map to the delivery type of the
    /// same name. For example, with no stored type, Normal layout and PlainMail false, hasReceivers
    /// true gives Email and false gives None.
    /// </summary>
    public DeliveryTypes GetNonNullDeliveryType(bool hasReceivers)
    {
      if (DeliveryType != null) return (DeliveryTypes)DeliveryType;
      switch (SelectedLayout)
      {
      case DossierLayoutStyle.DigitalMail:
        return DeliveryTypes.DigitalMail;
      case DossierLayoutStyle.OutputManager:
        return DeliveryTypes.OutputManager;
      case DossierLayoutStyle.BOM:
        return DeliveryTypes.BOM;
      }
      // Plain mail or at least one receiver means mail delivery; otherwise no delivery (a local copy only).
      if (PlainMail || hasReceivers) return DeliveryTypes.Email;

      return DeliveryTypes.None;
    }

    /// <summary>
    /// Returns null when the node has no stored row.
    /// </summary>
    public static DeliveryOptions GetNullable(long dossierNodeId) => Handler.GetNullable(dossierNodeId);

    /// <summary>
    /// Changes this instance and returns it, so calls can be chained.
    /// </summary>
    public DeliveryOptions With(long dossierNodeId)
    {
      DossierNodeId = dossierNodeId;
      return this;
    }

    public DeliveryOptions With(DeliveryTypes deliveryType)
    {
      DeliveryType = deliveryType;
      return this;
    }

    /// <summary>
    /// Writes by DossierNodeId, not Id, and stores the derived type, so later reads get a non-null
    /// DeliveryType. SelectedLayout and PlainMail are not passed on.
    /// </summary>
    public void Save(bool hasRecipient)
    {
      Handler.Save(this.DossierNodeId,
        this.CleanupWhenSending,
        this.ConfirmCleanupWhenSending,
        GetNonNullDeliveryType(hasRecipient));
    }
  }

  public class DeliveryOptionsHandler
  {
    private GenericHandler<DeliveryOptions> Handler { get; } = new GenericHandler<DeliveryOptions>();

    public DeliveryOptionsHandler() { }

    public DeliveryOptions GetNullable(long dossierNodeId)
    {
      // Takes the first row the read returns, or null when there is none.
      return (Handler.Read("Dossier_NodeId = @dossierNodeId", new { dossierNodeId }, 0, orderBy: null)).FirstOrDefault();
    }

    public void Save(long dossierNodeId, bool cleanupWhenSending, bool confirmCleanupWhenSending, DeliveryTypes deliveryType)
    {
      // Reading first means a node that already has a row is updated instead of getting a second
      // row.
      var behavior = GetNullable(dossierNodeId);
      if (behavior == null)
      {
        Handler.Create(new DeliveryOptions(dossierNodeId, cleanupWhenSending, confirmCleanupWhenSending, deliveryType));
      }
      else
      {
        // Only the cleanup flags and the type change; Id and DossierNodeId stay as read.
        behavior.Update(cleanupWhenSending, confirmCleanupWhenSending, deliveryType);
        Handler.Update(behavior);
      }
    }
  }
}
