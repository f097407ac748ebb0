/*
 * Extension data record: a named JSON payload tied to a node by node type and node id, with a
 * last-updated time.
 */
using System;


namespace PrivaVia.Cabinet.Server.Server.Extensions
{
  public interface  IExtensionDataRecord
  {
    long Id { get; set; }
    int NodeType { get; set; }
    long NodeId { get; set; }
    string Name { get; set; }
    string JsonData { get; set; }
    DateTime LastUpdated { get; set; }
  }
}
