/*
 * Content formats for an extension record, with implicit values: Xml is 0, Json is 1.
 */
namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public enum ExtensionRecordContentFormat
    {
      Xml,
      Json
    }
}
