/*
 * Request body wrapping record fields. It starts empty, or copies each field of an existing Record
 * through RecordArgs.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class UpdateRecordArgs
    {
        public RecordArgs Record { get; set; }

        public UpdateRecordArgs() 
        {
            this.Record = new RecordArgs();
        }
        
        public UpdateRecordArgs(Record src)
        {
            this.Record = new RecordArgs(src);
        }
    }
}
