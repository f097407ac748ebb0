/*
 * Extension data row: a Guid-keyed, named JSON payload with a Record_Id, a position and a
 * last-updated time.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public interface IExtensionDataRow
    {
      Guid Id { get; set; }
      long Record_Id { get; set; }
      string  Name { get; set; }
      string JsonData { get; set; }
         DateTime LastUpdated{ get; set; }
         int Position { get; set; }
    }
}
