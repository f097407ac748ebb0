/*
 * Request body for creating a named record. The parameterless constructor leaves Record null for
 * the serializer to fill; the named constructor starts an empty RecordArgs.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewRecordArgs
    {
        public RecordArgs Record { get; set; }
        public string Name { get; set; }

        public NewRecordArgs() { }

        public NewRecordArgs(string name) 
        {
            Name = name;
            Record = new RecordArgs();
        }
    }
}
