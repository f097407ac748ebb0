/*
 * Outcome of a list update: a success flag and a message string, both left unset on construction.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class UpdateListResult
    {
        public UpdateListResult() { }

        public bool Ok { get; set; }
        public string Message { get; set; }
    }
    
}
