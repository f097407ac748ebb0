/*
 * Keeps one row per Cxr, SystemId and ContentTypeId combination. Save looks the triple up through
 * ReadNullable and then inserts or updates, and because Create and Update are private, Save is the
 * only write path.
 */
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
  public class DigitalMailRegistrationStatusHandler
  {
    protected GenericHandler<DigitalMailRegistrationStatus> Handler { get; }

    public DigitalMailRegistrationStatusHandler()
    {
      Handler = new GenericHandler<DigitalMailRegistrationStatus>();
    }

    private long Create(DigitalMailRegistrationStatus registrationStatus) => (long)Handler.Create(registrationStatus);

    public DigitalMailRegistrationStatus ReadNullable(string cxr, int systemId, string contentTypeId)
    {
      // A null contentTypeId needs its own IS NULL clause, since an SQL equality test against NULL
      // never matches and the existing row would not be found.
      return contentTypeId == null
        ? Handler.ReadSingleNullable(
            whereClause: "Cxr = @param1 AND SystemId = @param2 AND ContentTypeId IS NULL",
            parameters: new object[] { cxr, systemId })
        : Handler.ReadSingleNullable(
          whereClause: "Cxr = @param1 AND SystemId = @param2 AND ContentTypeId = @param3",
          parameters: new object[] { cxr, systemId, contentTypeId });
    }

    private void Update(DigitalMailRegistrationStatus registrationStatus) => Handler.Update(registrationStatus);

    public long Save(DigitalMailRegistrationStatus registrationStatus)
    {
      var existingStatus = ReadNullable(registrationStatus.Cxr, registrationStatus.SystemId, registrationStatus.ContentTypeId);

      if (existingStatus == null)
      {
        return Create(registrationStatus);
      }
      else
      {
        // Only the status and timestamp are copied onto the stored row, because the key fields
        // already match; the stored Id is returned.
        existingStatus.IsRegistered = registrationStatus.IsRegistered;
        existingStatus.LastUpdated = registrationStatus.LastUpdated;
        Update(existingStatus);
        return existingStatus.Id;
      }
    }
  }
}
