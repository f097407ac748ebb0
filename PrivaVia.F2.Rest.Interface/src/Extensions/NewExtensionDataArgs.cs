/*
 * Request body for creating extension data: a process name, with the data as a plain string.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewExtensionDataArgs
    {
        public string ProcessName { get; set; }
        public string Data { get; set; }
    }
}
