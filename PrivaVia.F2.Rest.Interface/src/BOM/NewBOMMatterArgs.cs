/*
 * Input for a BOM matter: a status string and one log entry text.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.BOM
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewBOMMatterArgs
    {
        public string Status { get; set; }
        public string LogEntry { get; set; }
    }
}
