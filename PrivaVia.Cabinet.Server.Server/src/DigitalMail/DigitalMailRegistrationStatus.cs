/*
 * Persisted registration status of one Cxr for one system and content type, mapped to the
 * DigitalMailRegistrationStatus relation. The handler treats the Cxr, SystemId and ContentTypeId
 * triple as the row's key.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DigitalMail;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
  [Relation("DigitalMailRegistrationStatus")]
  public class DigitalMailRegistrationStatus
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    public string Cxr { get; protected set; }
    public int SystemId { get; set; }
    public string ContentTypeId { get; protected set; }
    public bool IsRegistered { get; set; }
    public DateTime LastUpdated { get; set; }

    public DigitalMailRegistrationStatus()
    { }

    public DigitalMailRegistrationStatus(string cxr, int systemId, string contentTypeId, bool isRegistered, DateTime lastUpdated)
    {
      Cxr = cxr;
      SystemId = systemId;
      ContentTypeId = contentTypeId;
      IsRegistered = isRegistered;
      LastUpdated = lastUpdated;
    }

    /// <summary>
    /// Only Cxr, IsRegistered and LastUpdated reach the DTO; SystemId and ContentTypeId are not
    /// carried over.
    /// </summary>
    public DigitalMailIsRegisteredDTO ToDTO()
    {
      return new DigitalMailIsRegisteredDTO()
      {
        Cxr = Cxr,
        IsRegistered = IsRegistered,
        LastUpdated = LastUpdated
      };
    }
  }
}
