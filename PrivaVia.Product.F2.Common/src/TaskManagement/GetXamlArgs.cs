/*
 * Request arguments identifying a task guide by id and key, plus a dictionary of strings kept in
 * an XML-serializable wrapper.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetXamlArgs
    {
        public long TaskGuideId { get; set; }
        public string TaskGuideKey { get; set; }
        public XmlSerializableDictionaryWrapper<string> Md5Dict { get; set; }
    }
}
