/*
 * Pairs an XML and a JSON payload and decides which one is current: the JSON whenever it is
 * non-empty, otherwise the XML.
 */
namespace PrivaVia.Cabinet.Server.Server.Extensions;

public class ExtensionRecordContent
{
    public ExtensionRecordContentFormat Format
    {
        get
        {
            if (string.IsNullOrEmpty(Json))
                return ExtensionRecordContentFormat.Xml;
            return ExtensionRecordContentFormat.Json;
        }
    }

    /// <summary>
    /// Example: Xml "&lt;a/&gt;" with Json "" gives Format Xml and Data "&lt;a/&gt;". The
    /// one-argument constructor leaves Xml null.
    /// </summary>
    public string Data => Format == ExtensionRecordContentFormat.Json ? Json : Xml;
    public string Xml { get; protected set; }
    public string Json { get; protected set; }

    public ExtensionRecordContent(string json)
    {
        Json = json;
    }

    public ExtensionRecordContent(string xml, string json)
    {
        Xml = xml;
        Json = json;
    }
}
