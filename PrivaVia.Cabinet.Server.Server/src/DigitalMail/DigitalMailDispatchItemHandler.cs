/*
 * Reads and writes DigitalMailDispatchItem rows through a generic table handler, looking them up
 * by dossier node id or by dispatch id.
 */
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
  public class DigitalMailDispatchItemHandler
  {
    protected GenericHandler<DigitalMailDispatchItem> Handler { get; } = new GenericHandler<DigitalMailDispatchItem>();

    public DigitalMailDispatchItemHandler()
    { }

    /// <summary>
    /// Reads without taking a lock, and uses ReadSingle rather than the ReadSingleNullable call of
    /// the two methods below.
    /// </summary>
    public DigitalMailDispatchItem GetFromDossier(long dossierNodeId) => Handler.ReadSingle(
      useLock: false,
      whereClause: "DossierNodeId = @param1",
      parameters: dossierNodeId);

    public DigitalMailDispatchItem GetFromDossierNullable(long dossierNodeId) => Handler.ReadSingleNullable(
      whereClause: "DossierNodeId = @param1",
      parameters: dossierNodeId);

    public DigitalMailDispatchItem GetFromDispatchIdNullable(string dispatchId) => Handler.ReadSingleNullable(
      whereClause: "DispatchId = @param1",
      parameters: dispatchId);

    /// <summary>
    /// Returns the id the generic handler reports for the inserted row, cast to long.
    /// </summary>
    public long Create(DigitalMailDispatchItem item) => (long)Handler.Create(item);
    public void Update(DigitalMailDispatchItem item) => Handler.Update(item);
  }
}
